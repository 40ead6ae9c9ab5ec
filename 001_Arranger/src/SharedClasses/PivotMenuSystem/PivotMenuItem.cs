/*
 * Implements one tile of a pivot menu: a background tile, an optional centred image and a name
 * label drawn at a position given by its owning PivotCategory, with clicks inside the last drawn
 * area raising Selected. ResolutionChanged, which Initialize calls, computes the layout values
 * that HandleInput and Draw read. Within a frame, HandleInput sets isPressed, PreRender moves
 * selectionAlpha toward pressed or released, and Draw tints with that alpha, records
 * lastDrawPosition for the next hit test and clears isPressed.
 */
using System;
using System.Linq;
using MonoGame.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using GameUtils = SharedClasses.GameUtils;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

namespace SharedClasses.PivotMenuSystem
{
	// ----------------------------------------
	// --------- PivotMenuItem class ---------
	// ----------------------------------------
	class PivotMenuItem
	{
		public Point DedicatedPoint;

		protected string name;
		protected Vector2 textOffset;

		protected Rectangle? sourceRectangle;
		protected Vector2 texturePivot;
		protected Vector2 textureOffset;
		protected Rectangle backSourceRectangle;

		protected Texture2D texture;
		/// <summary>
		/// Cleared at the start of each HandleInput call and again in Draw, so it holds only for
		/// the frame in which the press was seen.
		/// </summary>
		protected bool isPressed;
		/// <summary>
		/// Runs from 0 to 1 and sets how far the tile is blended toward grey.
		/// </summary>
		protected float selectionAlpha;
		/// <summary>
		/// Top-left corner from the last Draw, which HandleInput hit-tests against. (-1000, -1000)
		/// keeps the hit area off screen until the item is drawn.
		/// </summary>
		protected Vector2 lastDrawPosition;
		protected float nameScale;
		protected bool menuSFX_select_skip;

        protected PivotCategory motherPivot;

		public event EventHandler<EventArgs> Selected;

		protected bool hasSelectedMethod
		{
			get { return Selected != null; }
		}

		// create a new pivot menu item without texture
		public PivotMenuItem(string _name, PivotCategory _motherPivot, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
			: this(_name, _motherPivot, null, _sourceRectangle, _backSourceRectangle)
		{

		}

		public int Width = 1;
		public int Height = 1;
		protected Vector2 textPivot = new Vector2(0, 1);

		// create a new pivot menu item
        public PivotMenuItem(string _name, PivotCategory _motherPivot, Texture2D _texture, Rectangle? _sourceRectangle, Rectangle _backSourceRectangle)
		{
			name = _name;
			sourceRectangle = _sourceRectangle;
			texture = _texture;
            motherPivot = _motherPivot;
			backSourceRectangle = _backSourceRectangle;

			// A source rectangle with zero width means the whole texture. When there is no
			// texture, the zero-width rectangle is kept as it is.
			if (_texture != null && _sourceRectangle.HasValue && _sourceRectangle.Value.Width == 0)
			{
				sourceRectangle = new Rectangle(0, 0, _texture.Width, _texture.Height);
			}

			lastDrawPosition = new Vector2(-1000, -1000);
		}

		public virtual void Initialize()
		{
			ResolutionChanged();
		}

		public virtual void ResolutionChanged()
		{
			if (name != null)
			{
				// calculate length and position of name text
				Vector2 textSize = PivotCategory.font.MeasureString(name);
				// The pivot is at the text's bottom-left corner, so the label sits on textOffset,
				// which lies tileTextOffset.Y above the tile's bottom edge.
				textPivot = textSize * new Vector2(0, 1);
                textOffset = new Vector2(PivotCategory.tileTextOffset.X, backSourceRectangle.Height - PivotCategory.tileTextOffset.Y) * GameSettings.Global.MenuScale;
				// Uses the smaller of tileFontScale and the scale that fits the text between the
				// side margins. For example, a tile 200 wide with margin 10 and text 300 wide
				// gives 180/300 = 0.6 when tileFontScale is larger; the result is then multiplied
				// by MenuScale.
				nameScale = Math.Min(PivotCategory.tileFontScale, (backSourceRectangle.Width - PivotCategory.tileTextOffset.X * 2) / textSize.X) * GameSettings.Global.MenuScale;
			}
            // Define some helper variables, which are used when drawing the
            // background of this menu item.
            if (sourceRectangle.HasValue)
            {
                Rectangle srcRect = sourceRectangle.Value;
                texturePivot = new Vector2(srcRect.Width * 0.5f, srcRect.Height * 0.5f);
                textureOffset = new Vector2(backSourceRectangle.Width * 0.5f, backSourceRectangle.Height * 0.5f) * GameSettings.Global.MenuScale;
            }

            // Gives the item's size in category grid cells. For example, a 400x200 back tile with
            // MenuItemSize 200x200 gives Width 2 and Height 1; any partial cell is truncated away.
            this.Width = (int)(this.backSourceRectangle.Width / this.motherPivot.MenuItemSize.X);
            this.Height = (int)(this.backSourceRectangle.Height / this.motherPivot.MenuItemSize.Y);
		}

		public virtual void HandleInput(InputState _input, bool _selected)
		{
			this.isPressed = false;

			// Only items that have a Selected handler react, and only when no gamepad is in use.
			if (this.Selected != null && !GameSettings.Global.useGamePad)
			{
                Vector2 itemSize = this.motherPivot.MenuItemSize;
                Vector2 itemSpacing = this.motherPivot.MenuItemSpacing;

				bool hasClick = _input.NewClick;
				bool hasMouseDown = _input.IsMouseDown();

				if (hasClick || hasMouseDown)
				{
					bool isClick = false;
					bool isMD = false;

					Vector2 clickPos = hasClick ? _input.ClickPosition : _input.GetMousePosition();
					// The hit area is Width by Height cells. Each cell size is MenuItemSize times
					// MenuScale, truncated to an int before multiplying.
					if (InputHelper.ClickedOnObject(clickPos, this.lastDrawPosition, this.Width * (int)(itemSize.X * GameSettings.Global.MenuScale), this.Height * (int)(itemSize.Y * GameSettings.Global.MenuScale)))
					{
						if (hasClick)
						{
							isClick = true;
						}
						else if (hasMouseDown)
						{
							isMD = true;
						}
					}

					if (isClick || isMD)
					{
						if (isClick && this.Selected != null)
						{
							this.ClickedItem(this, EventArgs.Empty);
						}
						if (!isClick)
						{
							// A fresh press stores its start point. During the same hold, hasMoved
							// is set once the horizontal distance exceeds MaxTapJitterTolerance,
							// so a drag to scroll stops showing the item as pressed.
							if (_input.IsNewMousePress())
							{
								this.touchDownPos = new Vector2(clickPos.X, clickPos.Y);
								this.hasMoved = false;
							}
							else if (!this.hasMoved &&
								(Math.Abs(this.touchDownPos.X - clickPos.X) > _input.MaxTapJitterTolerance))
							{
								this.hasMoved = true;
							}
						}
						if(!hasMoved || isClick)
							this.isPressed = true;
					}
				}
			}
		}
		/// <summary>
		/// Plays the select cue when menuSFX_select is non-negative and menuSFX_select_skip is
		/// false, then raises Selected with this item as sender. The sender and arguments passed in
		/// are not used.
		/// </summary>
		protected virtual void ClickedItem(object sender, EventArgs e)
		{
			if (this.Selected != null)
			{
                if (PivotCategory.menuSFX_select >= 0 && !menuSFX_select_skip)
                {
                    AudioManagerBase.PlayCue(SoundType.SFX, (SoundName)PivotCategory.menuSFX_select);
                }

				this.Selected(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Main class have to have accesss to these events. This allows for example to change colors of all items of pivot category.
		/// </summary>
		protected void InvokeSelected(object sender, EventArgs e)
		{
			// Raises Selected the same way ClickedItem does, but without playing the sound.
			if (this.Selected != null)
			{
				this.Selected(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Hold start point and drift flag, both used only by HandleInput.
		/// </summary>
		Vector2 touchDownPos;
		bool hasMoved;

		public virtual void PreRender(SpriteBatch _spriteBatch, float _elapsedTime, bool _selected)
        {
			if (this.isPressed)
			{
                // Fades in twice as fast as it fades out. At 60 fps, a press reaches full grey in
                // about 6 frames, and a release takes about 12 frames to return.
                selectionAlpha = Math.Min(1f, selectionAlpha + _elapsedTime * 10);
			}
			else if (this.selectionAlpha > 0)
			{
                selectionAlpha = Math.Max(0, selectionAlpha - _elapsedTime * 5);
			}
		}

		public virtual void Draw(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
		{
			this.lastDrawPosition = _position;

			Color drawColor = Color.White * _alpha;
			Color nameColor = PivotCategory.tileFontColor * _alpha;

			if (this.selectionAlpha > 0)
			{
				// At selectionAlpha 0.5 the colour is halfway between white and grey
				// (100,100,100), then multiplied by the overall alpha.
				drawColor = Color.Lerp(Color.White, new Color(100, 100, 100), this.selectionAlpha) * _alpha;
			}

			if (this.isPressed)
			{
				this.isPressed = false;
			}

			//draw background
			Texture2D tex = null;
			// Items without their own texture draw from the shared menu material, and
			// sourceRectangle then refers to that texture as well.
			if (texture != null)
				tex = texture;
			else
				tex = GameSettings.Global.MenuMaterial.Texture;

            DrawingManager.DrawOnHudLayer(tex, _position, this.backSourceRectangle, drawColor, 0.0f,
							  Vector2.Zero, GameSettings.Global.MenuScale, SpriteEffects.None, 0, 1);

			// draw optional texture
			if (sourceRectangle.HasValue)
			{
				DrawingManager.DrawOnHudLayer(tex, _position + textureOffset, sourceRectangle, drawColor, 0.0f,
                        texturePivot, GameSettings.Global.MenuScale, SpriteEffects.None, 0, 1);
			}

			if (name != null && name.Length > 0)
			{
                DrawingManager.DrawOnHudLayer(PivotCategory.font, this.name, _position + textOffset, nameColor, 0,
					textPivot, this.nameScale, SpriteEffects.None, 0f, 1);
			}
		}

		virtual protected void DrawOnBackground(SpriteBatch _spriteBatch, Vector2 _position, float _alpha, bool _selected)
		{

		}

        /// <summary>
        /// Moves the hit area off screen so that HandleInput cannot match a position where the item
        /// is no longer drawn.
        /// </summary>
        public virtual void NoDraw()
		{
			lastDrawPosition.X = -1000;
			lastDrawPosition.Y = -1000;
		}

		/// <summary>
		/// ResolutionChanged reads motherPivot, so it must not run after this call.
		/// </summary>
		public virtual void Dispose()
		{
			Selected = null;
			texture = null;
            motherPivot = null;
		}
	}
}
