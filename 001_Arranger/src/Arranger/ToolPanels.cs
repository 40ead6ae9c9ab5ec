/*
 * Holds a list of tool panels and passes input, update and draw calls to each one in list order,
 * while puzzle queries go only to the first panel, which must be a TilesToolPanel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Arranger
{
    class ToolPanels : List<ToolPanel>
    {
        public ToolPanels() : base()
        {
            // Nothing is created here
        }

		public int HandleInput(InputState input, bool isTouchingPlayField, bool waitingForTurn)
        {
			// Every panel gets the input, a non-negative result from a later panel overrides an
			// earlier one, and -1 means no panel chose a stock piece.
			int stockPieceSelectedId = -1;
			foreach(ToolPanel panel in this) {
				int result = panel.HandleInput(input, isTouchingPlayField, waitingForTurn);
				if(result >= 0) {
					stockPieceSelectedId = result;
				}
			}

			return stockPieceSelectedId;
		}

		public bool IsPieceInPosition(int x, int y) {
			// Throws if the list is empty or the first panel is of another type.
			return ((TilesToolPanel)this[0]).IsPieceInPosition(x,y);
		}

		public bool IsPuzzleComplete() {
			return ((TilesToolPanel)this[0]).IsPuzzleComplete();
		}

        public void Update(float elapsedTime)
        {
			foreach(ToolPanel panel in this) {
				panel.Update(elapsedTime);
			}
		}

		public void Draw(float transitionPosition)
        {
			foreach(ToolPanel panel in this) {
				panel.Draw(transitionPosition);
			}
		}
    }
}
