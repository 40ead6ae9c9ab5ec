/*
 * Builds a menu category that holds one large panel item, and selecting that item opens a fixed
 * web page. The category's layout follows the mother screen's scroll direction and, on phones, the
 * screen orientation. ApsPivotItem sizes itself from the same rules. Content is built on a
 * background thread. While the main menu's startTime is positive, the category ignores input and
 * is drawn fully transparent. ApsPivotItem draws the panel itself: a split background, a tinted
 * fill, a centred icon, a "Coming soon.." caption, and a "READ MORE" bar with a button icon.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using FloodedRenderEngine.Managers;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Graphics2D;
using System.Threading;
using Arranger.GameOptions;

namespace Arranger.PivotMenuSystem
{
    class ApsPivot : SharedClasses.PivotMenuSystem.PivotCategory
    {
        public ApsPivot(string _name, SharedClasses.PivotMenuSystem.PivotMenuScreenBase _motherScreen):
            base(_name, _motherScreen)
        {
            // Default ordering until ResolutionChanged picks the real layout.
            sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.TopToBottom;
        }
        public override void ResolutionChanged()
        {
            // Vertical scrolling lays items out left to right in at most 2 columns. Otherwise
            // items run top to bottom, with 2 rows on a landscape phone and 3 rows everywhere
            // else.
            if (motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SharedClasses.PivotMenuSystem.PivotCategory.SortDirection.TopToBottom;
                maxRows = (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y) ? 2 : 3;
            }
            // Called after the layout fields are updated, so the base class works from the new
            // values.
            base.ResolutionChanged();
        }
        public override void LoadContent(ContentManager _content)
        {
            // Returns at once while the item is built on a new thread, so menuItems can still be
            // empty for a while after this call.
            new Thread(new ThreadStart(() =>
            {
                Load(_content);
            })).Start();
        }
        private void Load(ContentManager _content)
        {
            SharedClasses.PivotMenuSystem.PivotMenuItem item = null;
            // Prepares the shared item content before any item is constructed.
            APivotMenuItem.LoadContent(_content);

            item = new ApsPivotItem(null, this, motherScreen);
            item.Selected += new EventHandler<EventArgs>(link_Selected);
            menuItems.Add(item);

            // Runs on the loader thread, after the item has been added.
            base.LoadContent(_content);
        }

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            // Input is swallowed until the main menu's start delay has run out.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                return;
            }

            base.HandleInput(_input, _position);
        }
        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
            // Checked after base.Update, so the zero alpha overrides whatever fade the base
            // computed, and the category stays hidden during the delay.
            if (((MainMenuScreen)motherScreen).startTime > 0)
            {
                alpha = 0;
            }
        }
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);
        }

        /// <summary>
        /// The only handler; it is attached to the single panel item in Load.
        /// </summary>
        void link_Selected(object sender, EventArgs e)
        {
            GameSettings.Global.OpenUrl("http://www.gamestudio.example/animatedpuzzlesstar");
        }
    }

    class ApsPivotItem : APivotMenuItem
    {
        /// <summary>
        /// Source rectangles into the menu material, looked up once in the constructor.
        /// </summary>
        Rectangle menuitem_supportbtn_srcRec;
        Rectangle menuitem_support_srcRec;
        Rectangle blank_srcRec;
        SharedClasses.PivotMenuSystem.PivotMenuScreenBase motherScreen;
        /// <summary>
        /// The starting size spans 2 by 2 menu cells, where each cell is the item size plus
        /// spacing. For example, a size of 200x100 with 10x10 spacing gives 420x220.
        /// </summary>
        public ApsPivotItem(String _name, SharedClasses.PivotMenuSystem.PivotCategory _motherPivot, SharedClasses.PivotMenuSystem.PivotMenuScreenBase _motherScreen)
            : base(_name, _motherPivot, null, new Rectangle(0, 0, (int)((_motherPivot.MenuItemSize.X + _motherPivot.MenuItemSpacing.X) * 2), (int)((_motherPivot.MenuItemSize.Y + _motherPivot.MenuItemSpacing.Y) * 2)))
        {
            // Must be assigned before ResolutionChanged runs below, because that method skips the
            // resize while motherScreen is null.
            motherScreen = _motherScreen;
            menuitem_supportbtn_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_supportbtn").SourceRectangle;
            menuitem_support_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("menuitem_support").SourceRectangle;
            blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            ResolutionChanged();
        }
        public static void LoadContent(ContentManager _content)
        {
        }
        /// <summary>
        /// Mirrors the category's row rules: 2 cells tall for vertical scrolling or a landscape
        /// phone, and 3 cells tall otherwise. The width is always 2 cells.
        /// </summary>
        public override void ResolutionChanged()
        {
            if (motherScreen != null)
            {
                if (motherScreen.scrollDirection == SharedClasses.PivotMenuSystem.PivotMenuScreenBase.ScrollDirection.Vertical)
                {
                    backSourceRectangle = new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 2));
                }
                else
                {
                    if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
                        backSourceRectangle = new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 2));
                    else
                        backSourceRectangle = new Rectangle(0, 0, (int)((motherPivot.MenuItemSize.X + motherPivot.MenuItemSpacing.X) * 2), (int)((motherPivot.MenuItemSize.Y + motherPivot.MenuItemSpacing.Y) * 3));
                }
            }
            base.ResolutionChanged();
        }
        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            // Stored so that later input handling can relate touches to where the item was last
            // drawn.
            lastDrawPosition = _position;
            float scale = GameSettings.Global.MenuScale;
            Color color = Color.White * _alpha;
            Color blankColor = new Color(4, 100, 167) * _alpha;

            // The pressed flag is cleared here, so the black pressed tint lasts only one drawn
            // frame.
            if (isPressed)
            {
                isPressed = false;
                color = Color.Black * _alpha;
            }

            // h is the drawn height, 2 units short of the back rectangle.
            int h = backSourceRectangle.Height - 2;

            int w = backSourceRectangle.Width;
            ArrangerGame.screenManager.DrawBigBackSplit(1, _position, scale, color, false, false, h, 40, false, w);

            // The blank tile is centred on the panel and stretched to leave a 14-unit margin on
            // every side. Dividing by the tile width turns the target size into a scale factor.
            // For example, w = 420 and a 16-wide tile give an x scale of (420 − 28) / 16 = 24.5.
            Vector2 origin = new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(w * 0.5f * scale, h * 0.5f * scale), blank_srcRec, blankColor * 0.6f, 0, origin, new Vector2(w - 28, h - 28) * scale / blank_srcRec.Width, SpriteEffects.None, 0, 1);


            // The height of the bottom "READ MORE" bar, in screen units.
            float addH = 35 * scale;
            String str;
            Vector2 textOrigin;
            // The icon's vertical centre sits half a bar height above the panel's middle.
            float y = backSourceRectangle.Height * 0.5f * scale - addH * 0.5f;
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, y), menuitem_support_srcRec, color, 0, new Vector2(menuitem_support_srcRec.Width * 0.5f, menuitem_support_srcRec.Height * 0.5f), scale, SpriteEffects.None, 0, 1);

            str = "Coming soon..";
            textOrigin = motherScreen.ScreenManager.Font.MeasureString(str) * 0.5f;
            // The caption is placed at half of y, lifted by a quarter of the icon height, so it
            // sits above the icon.
            DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, str, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, y*0.5f - menuitem_support_srcRec.Height*0.25f*scale), color, 0, textOrigin, scale * 0.55f, SpriteEffects.None, 0, 1);

            // The bar's centre is half a bar height above h − 14, so its lower edge lines up with
            // the inner margin of the fill.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(w * 0.5f * scale, (h * 1 - 14) * scale - addH * 0.5f), blank_srcRec, color, 0, origin, new Vector2((w - 28) * scale, addH) / blank_srcRec.Width, SpriteEffects.None, 0, 1);
            // The button icon sits at 85% of the panel width, on the right end of the bar.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.85f * scale, (h * 1 - 14) * scale - addH * 0.5f), menuitem_supportbtn_srcRec, color, 0, new Vector2(menuitem_supportbtn_srcRec.Width * 0.5f, menuitem_supportbtn_srcRec.Height * 0.5f), scale, SpriteEffects.None, 0, 1);
            str = "READ MORE";
            textOrigin = motherScreen.ScreenManager.Font.MeasureString(str) * 0.5f;
            // The label is centred horizontally and set 2 units lower than the bar's centre.
            DrawingManager.DrawOnHudLayer(motherScreen.ScreenManager.Font, str, _position + new Vector2(backSourceRectangle.Width * 0.5f * scale, (h * 1 - 14+2) * scale - addH * 0.5f), new Color(49, 127, 184) * _alpha, 0, textOrigin, scale * 0.6f, SpriteEffects.None, 0, 1);
        }
    }
}
