/*
 * Defines a pivot menu item that carries a puzzle list index and a puzzle index, and draws like
 * the base item while clearing its pressed flag each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Content;
using Microsoft.Xna.Framework.Content;
using FloodedRenderEngine.Contents.Texture;
using SharedClasses.PivotMenuSystem;

namespace Arranger.PivotMenuSystem
{
    class BattleNewPuzzleItem : APivotMenuItem
    {
        /// <summary>
        /// Index into the puzzle lists, paired with PuzzleIndex inside that list.
        /// </summary>
        public int PuzzleListIndex;
        public int PuzzleIndex;

        public BattleNewPuzzleItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle, int _puzzleListIndex, int _puzzleIndex)
            : base(_name, _motherPivot, _sourceRectangle, _backSourceRectangle)
        {
            PuzzleListIndex = _puzzleListIndex;
            PuzzleIndex = _puzzleIndex;
        }

        public static void LoadContent(ContentManager _content)
        {

        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _alpha, _selected);
            Color spriteColor = Color.White * _alpha;
            // The pressed flag is cleared on the first draw after it is set, so a press lasts one
            // frame here.
            if (isPressed)
            {
                isPressed = false;
                spriteColor = Color.Black * _alpha;
            }
        }
    }
}
