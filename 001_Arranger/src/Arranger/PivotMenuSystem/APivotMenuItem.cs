/*
 * Shared base for this game's pivot menu items. Both constructors hand their arguments straight to
 * PivotMenuItem, the static LoadContent does nothing, and ResolutionChanged only defers to the
 * base. Draw lets the base draw the item first and then clears the pressed flag.
 */
using FloodedRenderEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework.Content;

namespace Arranger.PivotMenuSystem
{
    /// <summary>
    /// Base menu item for this game. The static LoadContent is empty.
    /// </summary>
    class APivotMenuItem : PivotMenuItem
    {
        public APivotMenuItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : base(_name, _motherPivot, _sourceRectangle, _backSourceRectangle)
        {
        }

        /// <summary>
        /// This variant also supplies the texture that the tile rectangles refer to; the other
        /// constructor leaves that to the base.
        /// </summary>
        public APivotMenuItem(string _name, PivotCategory _motherPivot, Texture2D _tileSetTexture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
            : base(_name, _motherPivot, _tileSetTexture, _sourceRectangle, _backSourceRectangle)
        {
        }

        #region Content Load & Unload

        public static void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
        }

        #endregion

        #region Resolution Changed

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        #endregion
        #region Update and Draw

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);

            Color foreColor = Color.White * _alpha;

            // A press stays recorded only until the next draw call, which clears it after the base
            // has drawn the item.
            if (isPressed)
            {
                isPressed = false;
                foreColor = new Color(100, 100, 100);
            }
        }
        #endregion
    }
}
