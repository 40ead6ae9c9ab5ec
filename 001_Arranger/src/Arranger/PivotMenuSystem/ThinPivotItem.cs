/*
 * Draws a thin pivot-menu entry: a back tile, an optional name over a tinted panel, and an
 * optional spot icon taken from sourceRectangle. When ButtonInButtonSelected has a subscriber, the
 * spot acts as a button nested inside the item. Draw stores the spot's centre in bibPos and
 * HandleInput hit-tests against it on the next call, so the hit area follows the most recent draw.
 * A hit on the spot greys it in the next draw and keeps the base item from handling that input.
 */
using System;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace Arranger.PivotMenuSystem
{
    class ThinPivotItem : PivotMenuItem
    {
        /// <summary>
        /// Static and shared by every instance. The first constructor to find its width still zero
        /// loads the "blank" tile.
        /// </summary>
        private static Rectangle blank_srcRec = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Having a subscriber changes the behaviour in two ways: HandleInput tests for hits on the
        /// spot, and Draw splits the name panel to leave room for it.
        /// </summary>
        public event EventHandler<EventArgs> ButtonInButtonSelected;
        /// <summary>
        /// Caller-supplied value, stored as given; nothing in this class reads it.
        /// </summary>
        public object Object;

        /// <summary>
        /// Set anew on each HandleInput call and read by the following Draw to grey the spot.
        /// </summary>
        private bool bibPressed = false;
        private Vector2 bibPos;

        /// <summary>
        /// Passes a null texture, so Draw falls back to the menu material's texture.
        /// </summary>
        public ThinPivotItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle, object _object)
            : this(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle, _object)
        {
        }

        public ThinPivotItem(string _name, PivotCategory _motherPivot, Texture2D _tileSetTexture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle, object _object)
            : base(_name, _motherPivot, _tileSetTexture, _sourceRectangle, _backSourceRectangle)
        {
            this.Object = _object;

            if (blank_srcRec.Width == 0)
            {
                blank_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("blank").SourceRectangle;
            }
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        public override void HandleInput(InputState _input, bool _selected)
        {
            // Cleared first, so a press lasts only until the next input pass.
            bibPressed = false;
            if (ButtonInButtonSelected != null && this.sourceRectangle.HasValue)
            {
                bool newClick = false;
                bool pressed = false;

                Vector2 mousePosition = _input.GetMousePosition();
                // The hit box is centred on bibPos and sized from sourceRectangle times the menu
                // scale. For example, a 64x64 spot at scale 1.5 gives half-size 48 and a 96x96 box
                // starting at bibPos minus 48.
                Vector2 halfSize = new Vector2((float)sourceRectangle.Value.Width * GameSettings.Global.MenuScale * 0.5f, (float)sourceRectangle.Value.Height * GameSettings.Global.MenuScale * 0.5f);
                // Only a new click inside the box raises the event. Holding the mouse down over
                // the box just marks it pressed, so it greys without firing again.
                if (_input.NewClick && InputHelper.ClickedOnObject(_input.ClickPosition, bibPos - halfSize, (int)(halfSize.X * 2), (int)(halfSize.Y * 2)))
                {
                    newClick = true;
                }
                else if (_input.IsMouseDown() && InputHelper.ClickedOnObject(mousePosition, bibPos - halfSize, (int)(halfSize.X * 2), (int)(halfSize.Y * 2)))
                {
                    pressed = true;
                }

                if (newClick || pressed)
                {
                    if (newClick && ButtonInButtonSelected != null)
                    {
                        ButtonInButtonSelected(this, EventArgs.Empty);
                    }
                    bibPressed = true;
                }
            }
            // When the spot is hit, the base input handling is skipped, so the outer item does not
            // also react to the same press.
            if (!bibPressed)
                base.HandleInput(_input, _selected);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            this.lastDrawPosition = _position;
            Color color_main = Color.White * _alpha;
            Color color_sub = new Color(4, 100, 167) * _alpha;
            // isPressed is consumed here: it greys one frame and is then reset.
            if (isPressed)
            {
                isPressed = false;
                color_main = new Color(100, 100, 100);
            }

            Texture2D textureToUse = texture == null ? GameSettings.Global.MenuMaterial.Texture : texture;

            //Draw Big Tile
            DrawingManager.DrawOnHudLayer(textureToUse, _position, backSourceRectangle, color_main, 0.0f, Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0.0f);

            Vector2 bibOffset = Vector2.Zero;

            if (name != null && name.Length > 0)
            {
                //Draw Linebackground
                Color c_back = color_main;
                Vector2 halfBlank = new Vector2(blank_srcRec.Width * 0.5f, blank_srcRec.Height * 0.5f);

                // With a subscriber the panel is split in two. Unscaled, the left part runs from
                // 14 to width-68 and the right part, anchored by its right edge, from width-66 to
                // width-14. That leaves a 2-unit gap before the spot's area.
                if (ButtonInButtonSelected != null)
                {
                    float inset = (52f) * GameSettings.Global.MenuScale;
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2((14f) * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec,
                    color_sub * 0.6f, 0.0f, new Vector2(0.0f, halfBlank.Y), new Vector2((backSourceRectangle.Width - 30) * GameSettings.Global.MenuScale - inset, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.0f);

                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2((backSourceRectangle.Width - 14f) * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec,
                       color_sub * 0.6f, 0.0f, new Vector2(halfBlank.X * 2.0f, halfBlank.Y), new Vector2(inset, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.0f);
                }
                else
                {

                    // Without a subscriber, a single panel is centred with a 14-unit margin on
                    // every side.
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, _position + new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale), blank_srcRec,
                        color_sub * 0.6f, 0.0f, halfBlank, new Vector2((backSourceRectangle.Width - 28) * GameSettings.Global.MenuScale, (backSourceRectangle.Height - 28) * GameSettings.Global.MenuScale) / blank_srcRec.Width, SpriteEffects.None, 0.0f);
                }

                //Draw Text
                DrawingManager.DrawOnHudLayer(PivotCategory.font, name,
                    _position + new Vector2(20f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale),
                    c_back, 0.0f, new Vector2(0, textPivot.Y * 0.5f), GameSettings.Global.MenuScale * PivotCategory.tileFontScale, SpriteEffects.None, 0.0f);

                if (this.sourceRectangle.HasValue)
                {
                    //Calculate position
                    bibOffset = new Vector2((backSourceRectangle.Width - 40.0f) * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale);
                }
            }
            else
            {
                //Calculate position
                if (this.sourceRectangle.HasValue)
                {
                    // With no name, the spot is centred on the whole tile.
                    bibOffset = new Vector2(backSourceRectangle.Width * 0.5f * GameSettings.Global.MenuScale, backSourceRectangle.Height * 0.5f * GameSettings.Global.MenuScale);
                }
            }

            // Updated on every draw; when there is no sourceRectangle the offset stays zero.
            bibPos = _position + bibOffset;
            if (this.sourceRectangle.HasValue)
            {
                if (bibPressed)
                {
                    // Greys the spot while HandleInput found it clicked or held.
                    color_main = new Color(100, 100, 100);
                }
                //Draw Spot
                DrawingManager.DrawOnHudLayer(textureToUse, bibPos, sourceRectangle, color_main, 0.0f, texturePivot, GameSettings.Global.MenuScale, SpriteEffects.None, 0.0f);
            }
        }
    }
}
