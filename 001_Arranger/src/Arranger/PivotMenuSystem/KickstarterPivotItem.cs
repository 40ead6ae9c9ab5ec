/*
 * Large support panel spanning two grid cells in width and two or three in height, drawn by hand
 * rather than from a single tile. The constructor caches four tile rectangles from the menu
 * material and sizes the back rectangle. ResolutionChanged resizes it when the scroll direction or
 * orientation changes. Draw places everything relative to that size and the menu scale: a framed,
 * tinted panel, a centered image with text above and below, and a bottom button bar with two icons
 * and a label.
 */
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Arranger.PivotMenuSystem
{
    class KickstarterPivotItem : APivotMenuItem
    {
        /// <summary>
        /// These tile rectangles are looked up by name once in the constructor and reused on every
        /// draw.
        /// </summary>
        Rectangle menuitem_supportbtn_srcRec, menuitem_supportbtn_k_srcRec, menuitem_support_srcRec, blank_srcRec;
        PivotMenuScreenBase motherScreen;

        #region Initialization

        /// <summary>
        /// The back is two cells wide and two tall, where a cell is item size plus spacing. With a
        /// size of 200x100 and spacing of 10x10, it comes to 420x220.
        /// </summary>
        public KickstarterPivotItem(string _name, PivotCategory _motherPivot, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherPivot, null, new Rectangle(0, 0, (int)((_motherPivot.MenuItemSize.X + _motherPivot.MenuItemSpacing.X) * 2), (int)((_motherPivot.MenuItemSize.Y + _motherPivot.MenuItemSpacing.Y) * 2)))
        {
            motherScreen = _motherScreen;
            menuitem_supportbtn_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_supportbtn").SourceRectangle;
            menuitem_supportbtn_k_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_supportbtn_k").SourceRectangle;
            menuitem_support_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_support").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            // This call runs after motherScreen is set, so the height follows the current
            // orientation.
            ResolutionChanged();
        }

        #endregion

        #region Content Load & Unload

        /// <summary>
        /// Hides the static APivotMenuItem.LoadContent with another empty body.
        /// </summary>
        public static new void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
        }

        #endregion

        #region Resolution Changed

        public override void ResolutionChanged()
        {
            // motherScreen is null until the constructor body assigns it, so any call made before
            // that only runs the base.
            if (motherScreen != null)
            {
                if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    backSourceRectangle = new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 2));
                }
                else
                {
                    // On a landscape phone the panel stays two cells tall. Elsewhere it grows to
                    // three, e.g. (100+10)*3 = 330, matching the three rows the parent pivot
                    // allows.
                    backSourceRectangle = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y
                    ? new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 2))
                    : new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 3));
                }
            }
            base.ResolutionChanged();
        }

        #endregion
        #region Update and Draw

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            lastDrawPosition = _position;
            float scale = GameSettings.Global.MenuScale;

            Color foreColor = Color.White * _alpha;
            Color backColor = new Color(4, 100, 167) * _alpha;

            // A press turns the foreground black for that one frame and clears the flag.
            if (isPressed)
            {
                isPressed = false;
                foreColor = Color.Black * _alpha;

            }
            // height is two units short of the back rectangle; the panel and the button bar below
            // are placed from these two values.
            int height = backSourceRectangle.Height - 2, width = backSourceRectangle.Width;
            ArrangerGame.screenManager.DrawBigBackSplit(1, _position, scale, foreColor, false, false, height, 40, false, width);
            Vector2 origin = new Vector2(blank_srcRec.Width * .5f, blank_srcRec.Height * .5f);
            // The blank tile is tinted at 60% of the blue back color and centered in the item. It
            // is sized from width - 28 and height - 28, i.e. inset 14 units per side, before
            // scaling.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(width * .5f * scale, height * .5f * scale),
                   blank_srcRec, backColor * .6f, 0f, origin, new Vector2(width - 28, height - 28) * scale / blank_srcRec.Width, SpriteEffects.None, 0, 1f);

            float btnHeight = 35 * scale;
            string text;
            Vector2 dimen;

            // y is the item's vertical center minus half a button height. For example, height 220
            // at scale 1 gives 110 - 17.5 = 92.5.
            float y = backSourceRectangle.Height * .5f * scale - btnHeight * .5f;
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * .5f * scale, y), menuitem_support_srcRec, foreColor, 0f, new Vector2(menuitem_support_srcRec.Width * .5f, menuitem_support_srcRec.Height * .5f), scale, SpriteEffects.None, 0, 1f);



            string message = "Help us create..";
            // Half the measured text size is used as the origin, so each text is centered on the
            // item's middle: 72 scaled units above y and 90 below it.
            Vector2 ori = motherScreen.ScreenManager.Font.MeasureString(message) * .5f;
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, message, _position + new Vector2(backSourceRectangle.Width * .5f * scale, y - 72 * scale), foreColor, 0f, ori, scale * .55f, SpriteEffects.None, 0, 1f);

            string message2 = "  ..with much more\nfeatures & playtime!";
            Vector2 ori2 = motherScreen.ScreenManager.Font.MeasureString(message2) * .5f;
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, message2, _position + new Vector2(backSourceRectangle.Width * .5f * scale, y + 90 * scale), foreColor, 0f, ori2, scale * .55f, SpriteEffects.None, 0, 1f);
            
            
            // The button bar is centered at (height - 14) * scale minus half a button height. For
            // example, 218 at scale 1 gives 204 - 17.5 = 186.5.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(width * .5f * scale, (height * 1 - 14f) * scale -btnHeight * .5f),
                   blank_srcRec, foreColor, 0f, origin, new Vector2((width - 28) * scale, btnHeight), SpriteEffects.None, 0, 1f);

            // The icons sit at 15% and 85% of the width on the bar; the left one is raised a
            // further 6 scaled units.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * .15f * scale, (height * 1f - 14f - 6) * scale - btnHeight * .5f), menuitem_supportbtn_k_srcRec, foreColor, 0f, new Vector2(menuitem_supportbtn_k_srcRec.Width * .5f, menuitem_supportbtn_k_srcRec.Height * .5f), scale, SpriteEffects.None, 0, 1f);
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * .85f * scale, (height * 1 - 14f) * scale - btnHeight * .5f), menuitem_supportbtn_srcRec, foreColor, 0f, new Vector2(menuitem_supportbtn_srcRec.Width * .5f, menuitem_supportbtn_srcRec.Height * .5f), scale, SpriteEffects.None, 0, 1f);

            text = "READ MORE";
            dimen = motherScreen.ScreenManager.Font.MeasureString(text) * .5f;
            // The label is centered on the bar, 2 scaled units lower, in a blue shade faded by the
            // item alpha.
            FloodedRenderEngine.Drawing.DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, text, _position + new Vector2(backSourceRectangle.Width * .5f * scale, (height * 1 - 14 + 2) * scale - btnHeight * .5f), new Color(49, 127, 184) * _alpha, 0f, dimen, scale * .6f, SpriteEffects.None, 0f, 1);
        }
        #endregion
    }
}
