/*
 * Menu item built on APivotMenuItem that draws its source rectangle over the screen manager's
 * shared menu-item back, leaving all drawing to the base class.
 */
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Arranger.PivotMenuSystem
{
    class BuyGameItem : APivotMenuItem
    {
        public BuyGameItem(string _name, PivotCategory _motherPivot, Rectangle _trialSourceRectangle, Rectangle _sourceRectangle)
            : base(_name, _motherPivot, _sourceRectangle, ArrangerGame.screenManager.menuItemBack)
        {

        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
        }
    }
}
