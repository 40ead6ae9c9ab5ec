/*
 * Keeps a list of buttons, reports which one a new click or a held mouse button falls on, and
 * draws all of them. A new click is checked first, and a held button is checked only when there is
 * no click. The first button in list order whose TouchArea contains the point wins, so where
 * buttons overlap the one added earlier takes the input.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MonoGame.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace SharedClasses.Helpers
{
	class ButtonsHelper : List<Button>
	{
		/// <summary>
		/// All items return : 0,1,2,...
		/// Item down : -2
		/// Nothing : -1
		/// </summary>
		public int HandleInput(InputState input)
		{
			bool hasClick = false;
			bool hasMouseDown = false;

			if (input.NewClick)
			{
				hasClick = true;
			}
			else if (input.IsMouseDown())
			{
				hasMouseDown = true;
			}
			if (hasClick || hasMouseDown)
			{
				int i = 0;
				foreach (var item in this)
				{
					// A click is tested at ClickPosition and a hold at the current mouse position.
					// For example, a click over the third button returns 2, while a hold over it
					// sets its TouchDown and returns -2.
					if ((hasClick && InputHelper.ClickedOnObject(input.ClickPosition, item.TouchArea)) ||
					    (!hasClick && InputHelper.ClickedOnObject(input.GetMousePosition(), item.TouchArea))
					   )
					{
						if (hasClick)
						{
							return i;
						}
						else//hasMouseDown
						{
							item.TouchDown = true;
							return -2;
						}
					}

					i++;
				}

			}

			return -1;
		}

		public void Draw(float alpha, SpriteBatch _spriteBatch)
		{
			Draw(alpha);
		}
        public void Draw(float alpha)
        {
            for (int i = 0; i < this.Count; i++)
            {
                this[i].Draw(alpha);
            }
        }
	}
}
