/*
 * Runs one slide-out tool panel docked to the left, right or bottom screen edge, where width is
 * how far the panel reaches in from that edge. HandleInput turns taps and drags on the panel's
 * button into a new width or a snap target in wantedWidth. Update eases width toward that target.
 * Both methods read and write GameplayScreen.SelectedToolButtonIndex, the static slot that lets
 * only one panel react to a drag at a time. lastOut, shared by the two methods, records whether
 * the panel last settled open, and that decides whether a tap closes it. The static LoadContent
 * must run before Draw, which places the button and a stretched background strip at the current
 * width.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    class ToolPanel
    {
        /// <summary>
        /// Collapsed extent before scaling. It is negative, so a collapsed panel covers no screen
        /// area in IsOverPanel and its button starts beyond the screen edge.
        /// </summary>
        protected float minWidth = -25.0f;

        /// <summary>
        /// Target extent in scaled pixels that Update moves width toward; width itself is also
        /// written directly while the button is dragged.
        /// </summary>
        public float wantedWidth;
        public float width;
        public float buttonPositionY;

        public const int DrawLayer = 3;

        public const int DrawLayerTiles = 2;

        public float maxWidth;
        /// <summary>
        /// Intermediate snap stops, unscaled like maxWidth. HandleInput reads index 0 and the last
        /// entry, so this must be assigned and non-empty before input arrives, and the snap loop
        /// only picks the nearest stop if the entries ascend.
        /// </summary>
        public float[] medWidth;
        public ToolBarSide toolBarSide;

        protected float toolBarScale;

        protected Rectangle buttonTexture;
        /// <summary>
        /// Shared by every panel and filled by LoadContent, so Draw fails to place the strip
        /// correctly until LoadContent has run.
        /// </summary>
        protected static Rectangle backTexture;
        protected int index;

        /// <summary>
        /// Button press state for the previous and current frame; a drag keeps control only while
        /// the previous frame was pressed.
        /// </summary>
        bool lastBtnPressed;
        bool btnPressed;
        bool newClick;
        bool lastOut;
        protected bool allowMinimize = true;

        public ToolPanel(Rectangle _buttonTexture, int _buttonPositionY, ToolBarSide _toolBarDirection, int _index)
        {
            // The scale is taken once here, so a later DPIScale change does not reach existing
            // panels.
            toolBarScale = GetToolBarScale();

            // A new panel starts collapsed and at rest; with a scale of 1.4, both values are -35.
            wantedWidth = minWidth * toolBarScale;
            width = minWidth * toolBarScale;


            buttonTexture = _buttonTexture;
            buttonPositionY = _buttonPositionY;

            toolBarSide = _toolBarDirection;

            index = _index;
        }

        public static void LoadContent(ContentManager content, SpriteFont _font, ScreenManager _screenManager)
        {
            backTexture = GameSettings.Global.MenuMaterial.GetTileByName("DragMenu_Back").SourceRectangle;

            TilesToolPanel.LoadContent(content);
        }

        public static void UnloadContent()
        {
            TilesToolPanel.UnloadContent();
        }
        public static float GetToolBarScale()
        {
            // For example, a DPIScale of 2 gives 1.4.
            return GameSettings.Global.DPIScale *0.7f;
        }

        protected bool IsCoveringCard()
        {
            // On-screen rectangle of the play grid: the camera position and half a tile are scaled
            // by zoom and taken from the screen center, and the size is the grid's tile count
            // times tile size times zoom.
            Rectangle cardRect = new Rectangle((int)(GameplayScreen.Camera.ScreenCenter.X - (((FloodedRenderEngine.SceneItem)GameplayScreen.Camera).Position.X * GameplayScreen.Camera.Zoom.X + GameSettings.TileSize.X * 0.5f * GameplayScreen.Camera.Zoom.X)),
                (int)(GameplayScreen.Camera.ScreenCenter.Y - (((FloodedRenderEngine.SceneItem)GameplayScreen.Camera).Position.Y * GameplayScreen.Camera.Zoom.Y + GameSettings.TileSize.Y * 0.5f * GameplayScreen.Camera.Zoom.Y)),
                (int)(GameSettings.GridSize.X * GameSettings.TileSize.X * GameplayScreen.Camera.Zoom.X), (int)(GameSettings.GridSize.Y * GameSettings.TileSize.Y * GameplayScreen.Camera.Zoom.Y));

            // The panel covers the card once its inner edge passes the card's near side for the
            // edge it is docked to.
            if ((toolBarSide == ToolBarSide.Right && GameSettings.Global.screenResolution.X - width < cardRect.Right) ||
                (toolBarSide == ToolBarSide.Bottom && GameSettings.Global.screenResolution.Y - width < cardRect.Bottom) ||
                (toolBarSide == ToolBarSide.Left && width > cardRect.Left)) return true;

            return false;
        }

        public bool IsOverPanel(Vector2 _position)
        {
            if ((toolBarSide == ToolBarSide.Left && _position.X < width) ||
                (toolBarSide == ToolBarSide.Right && _position.X > GameSettings.Global.screenResolution.X - width) ||
                (toolBarSide == ToolBarSide.Bottom && _position.Y > GameSettings.Global.screenResolution.Y - width)) return true;

            return false;
        }

		/// <summary>
		/// Returns -1 when this panel takes no part in the input, 1 when its button is pressed or
		/// dragged, and 0 otherwise. It also sets wantedWidth for Update to animate.
		/// </summary>
		public virtual int HandleInput(InputState input, bool isTouchingPlayField, bool waitingForTurn)
		{
            lastBtnPressed = btnPressed;
            btnPressed = false;

            var mousePosition = input.GetMousePosition();
            newClick = input.NewClick;

            // While waiting for a turn, the target is forced to the first stop on every call.
            if (waitingForTurn) wantedWidth = medWidth[0] * toolBarScale;

            bool mouseDown = true;
            // With no touch this frame or last, and no new click, the panel ignores input; past
            // this point mouseDown is always true.
            if (!SharedClasses.InputStateBase.TouchStates[0].TouchDown && !SharedClasses.InputStateBase.TouchStates[0].LastDown && !input.NewClick)
            {
                mouseDown = false;
                return -1;
            }

            // Another panel owns the current drag.
            if (GameplayScreen.SelectedToolButtonIndex != index && GameplayScreen.SelectedToolButtonIndex > -1) return -1;

            // Width is below the collapsed value, for example while Update pulls this panel back
            // because another one is selected.
            if (width < minWidth * toolBarScale) return -1;

            // The pointer is further in than the button's outer edge and no press is carrying
            // over, so the button cannot be hit.
            if ((toolBarSide == ToolBarSide.Left && mousePosition.X >= width + buttonTexture.Width * toolBarScale) ||
                (toolBarSide == ToolBarSide.Right && mousePosition.X <= GameSettings.Global.screenResolution.X - (width + buttonTexture.Width * toolBarScale)) ||
                (toolBarSide == ToolBarSide.Bottom && mousePosition.Y <= GameSettings.Global.screenResolution.Y - (width + buttonTexture.Width * toolBarScale)))
            {
                //No touch Down, button was not clicked. So return -1
                if (!lastBtnPressed) return -1;
            }

            // Button hit areas sit at the panel's inner edge; on the bottom side the button is
            // drawn rotated, so its width and height swap.
            if ((toolBarSide == ToolBarSide.Left && SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(width, buttonPositionY), (int)(buttonTexture.Width * toolBarScale), (int)(buttonTexture.Height * toolBarScale))) ||
                (toolBarSide == ToolBarSide.Right && SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(GameSettings.Global.screenResolution.X - (width + buttonTexture.Width * toolBarScale), buttonPositionY), (int)(buttonTexture.Width * toolBarScale), (int)(buttonTexture.Height * toolBarScale))) ||
                (toolBarSide == ToolBarSide.Bottom && SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(buttonPositionY, GameSettings.Global.screenResolution.Y - (width + buttonTexture.Width * toolBarScale)), (int)(buttonTexture.Height * toolBarScale), (int)(buttonTexture.Width * toolBarScale))))
            {
                if (mouseDown && !isTouchingPlayField)
                {
                    // A press starts only on a fresh touch or continues an existing one, so a drag
                    // that began elsewhere and slides onto the button does not grab it.
                    if (lastBtnPressed || !SharedClasses.InputStateBase.TouchStates[0].LastDown) btnPressed = true;
                }
            }
            else
            {
                if (lastBtnPressed && !isTouchingPlayField && mouseDown)
                {
                    // A press carries over while the pointer stays in the button's band, which
                    // runs the full screen length, so a drag can follow the finger past the
                    // button.
                    if(SharedClasses.InputHelper.ClickedOnObject(mousePosition,
                        toolBarSide == ToolBarSide.Bottom ? new Vector2(buttonPositionY, 0) : new Vector2(0, buttonPositionY),
                        toolBarSide == ToolBarSide.Bottom ? (int)(buttonTexture.Height * toolBarScale) : Math.Max(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y),
                        toolBarSide == ToolBarSide.Bottom ? Math.Max(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y) : (int)(buttonTexture.Height * toolBarScale)))
                    {
                        btnPressed = true;

                        // When the pointer is out beyond the fully open edge and the movement has
                        // the sign that shrinks width below, the movement is zeroed. The panel
                        // then keeps its full width until the pointer comes back.
                        if ((toolBarSide == ToolBarSide.Left && SharedClasses.InputStateBase.TouchStates[0].Movement.X > 0 && mousePosition.X > maxWidth * toolBarScale + buttonTexture.Width * toolBarScale) ||
                            (toolBarSide == ToolBarSide.Right && SharedClasses.InputStateBase.TouchStates[0].Movement.X < 0 && mousePosition.X < GameSettings.Global.screenResolution.X - (maxWidth * toolBarScale + buttonTexture.Width * toolBarScale)) ||
                            (toolBarSide == ToolBarSide.Bottom && SharedClasses.InputStateBase.TouchStates[0].Movement.Y < 0 && mousePosition.Y < GameSettings.Global.screenResolution.Y - (maxWidth * toolBarScale + buttonTexture.Width * toolBarScale)))
                        {
                            SharedClasses.InputStateBase.TouchStates[0].Movement = Vector2.Zero;
                        }
                    }
                }

                if (!btnPressed)
                {
                    if (GameplayScreen.SelectedToolButtonIndex != index) return -1;

                    // Without a press, only the selected panel passes, and only while the pointer
                    // is inside its open strip; it then returns 0.
                    if (((toolBarSide == ToolBarSide.Left) && !SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(0, 0), (int)width, GameSettings.Global.screenResolution.Y)) ||
                       (toolBarSide == ToolBarSide.Right && !SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(GameSettings.Global.screenResolution.X - width, 0), (int)width, GameSettings.Global.screenResolution.Y)) ||
                       (toolBarSide == ToolBarSide.Bottom && !SharedClasses.InputHelper.ClickedOnObject(mousePosition, new Vector2(0, GameSettings.Global.screenResolution.Y - width),GameSettings.Global.screenResolution.X, (int)width)))
                        return -1;
                }
            }

            if (!mouseDown) return -1;
            if (!isTouchingPlayField)
            {
                // On release, or every frame of a continuing drag, the target snaps to the stop
                // whose midpoint band holds width. For example, with min -25, stops {100, 200},
                // max 300 and scale 1: a width of 140 snaps to 100, 170 snaps to 200, and 260
                // snaps to 300.
                if (lastBtnPressed || (btnPressed && !input.IsMouseDown()))
                {

                    // The panel closes only if it had settled open and was pushed below halfway
                    // between closed and the first stop.
                    if (lastOut && allowMinimize && width < minWidth * toolBarScale + (medWidth[0] * toolBarScale - minWidth * toolBarScale) / 2.0f)
                    {
                        wantedWidth = minWidth * toolBarScale;
                    }
                    else if (width < (medWidth[medWidth.Length - 1] * toolBarScale + (maxWidth * toolBarScale - medWidth[medWidth.Length - 1] * toolBarScale) / 2.0f))
                    {
                        for (int i = 0; i < medWidth.Length; ++i)
                        {
                            float dif = maxWidth * toolBarScale;
                            if (i < medWidth.Length - 1) dif = medWidth[i + 1] * toolBarScale;
                            if (width < medWidth[i] * toolBarScale + (dif - medWidth[i] * toolBarScale) / 2.0f)
                            {
                                wantedWidth = medWidth[i] * toolBarScale;
                                break;
                            }
                        }
                    }
                    else wantedWidth = maxWidth * toolBarScale;
                }

                if (btnPressed)
                {
                    if (!isTouchingPlayField)
                    {
                        //If mouse is released on the button without moving
                        if (!input.IsMouseDown())//Mouse up!
                        {
                            // A tap released on the button toggles the panel. With a first stop of
                            // 100, a target of 200 drops to 100, and a target of 100 closes the
                            // panel (it is under 125 and at least 25). A closed panel keeps the
                            // first-stop target set by the snap above.
                            if (input.NewClick)
                            {
                                if (lastOut && (wantedWidth >= medWidth[0] * toolBarScale + medWidth[0] * toolBarScale / 4.0f))
                                {
                                    wantedWidth = medWidth[0] * toolBarScale;
                                }
                                else if (lastOut && allowMinimize && minWidth != -100f && (wantedWidth >= medWidth[0] * toolBarScale / 4.0f))
                                {
                                    wantedWidth = minWidth * toolBarScale;
                                }
                                else if (lastOut || width != minWidth * toolBarScale)
                                {
                                    wantedWidth = medWidth[0] * toolBarScale;
                                }
                            }
                        }
                        else//Mouse down and finger movement
                        {
                            // Claiming the selection makes Update stop easing while the touch is
                            // held, so width follows the finger alone.
                            GameplayScreen.SelectedToolButtonIndex = index;

                            // The sign is flipped for the Left side, so dragging toward the screen
                            // center widens each side.
                            float axis = toolBarSide == ToolBarSide.Bottom ? -SharedClasses.InputStateBase.TouchStates[0].Movement.Y : -SharedClasses.InputStateBase.TouchStates[0].Movement.X;
                            // Panels that may not minimize cannot be dragged below the first stop.
                            float minWidthPos = allowMinimize ? minWidth : medWidth[0];
                            if (toolBarSide == ToolBarSide.Left)
                                width = MathHelper.Clamp(width + axis, minWidthPos * toolBarScale, maxWidth * toolBarScale);
                            else
                                width = MathHelper.Clamp(width - axis, minWidthPos * toolBarScale, maxWidth * toolBarScale);
                        }


                    }

                    return 1;
                }
            }

            return 0;
		}

		public virtual void Update(float elapsedTime)
		{
			// During this panel's own held drag, width is left to HandleInput, unless an image is
			// being placed.
			if (GameplayScreen.SelectedToolButtonIndex == index && SharedClasses.InputStateBase.TouchStates[0].LastDown && !GameplayScreen.IsPlacingImage) return;

			if (width != wantedWidth)
			{
				if (width < wantedWidth)
				{
					// Moves at 800 scaled pixels per second; at scale 1.4 and 1/60 s that is about
					// 18.7 pixels per frame, stopping exactly on the target.
					width = Math.Min(wantedWidth, width + 800 * toolBarScale * elapsedTime);
				}
				else
				{
					width = Math.Max(wantedWidth, width - 800 * toolBarScale * elapsedTime);
				}

				// The selection is released once a closing animation reaches the collapsed width.
				if (GameplayScreen.SelectedToolButtonIndex == index && width == wantedWidth && wantedWidth == minWidth * toolBarScale)
				{
					GameplayScreen.SelectedToolButtonIndex = -1;
				}
			}
			else if (GameplayScreen.SelectedToolButtonIndex == index && width == minWidth * toolBarScale && !SharedClasses.InputStateBase.TouchStates[0].TouchDown && !newClick)
			{
				GameplayScreen.SelectedToolButtonIndex = -1;
			}

			if (GameplayScreen.SelectedToolButtonIndex == -1)
			{
				wantedWidth = minWidth * toolBarScale;
			}
			else if (GameplayScreen.SelectedToolButtonIndex != index)
            {
                // While another panel is selected, this one slides back by its button width so the
                // button leaves the screen too.
                wantedWidth = -(buttonTexture.Width* toolBarScale);
            }
			// lastOut turns true when the panel rests at a non-collapsed width and false once it
			// is headed closed; between those it keeps its value.
			if (wantedWidth == width && width != minWidth * toolBarScale)
			{
				lastOut = true;
				return;
			}
			else
			{
				if (wantedWidth == minWidth * toolBarScale)
					lastOut = false;
			}
		}

        /// <summary>
        /// Draws the button at the panel's inner edge and a background strip behind the panel, both
        /// faded by the screen transition.
        /// </summary>
        public virtual void Draw(float _transitionPosition)
        {
            Vector2 position;
            Vector2 backPosition;
            Vector2 backscale = Vector2.One;
			float backR = 0.0f;
            bool mirror = false;

            if (toolBarSide == ToolBarSide.Left)
            {
                position = new Vector2(width, buttonPositionY);
                // The left strip is mirrored and offset left of width by the strip's texture
                // width, scaled by toolBarScale, less 3 scaled pixels.
                backPosition = new Vector2(width - (backTexture.Width * toolBarScale - 3 * toolBarScale), 0);

                mirror = true;
                // The strip scales at least 1 across and stretches to the full screen height.
                backscale = new Vector2(Math.Max(1, (width) / backTexture.Width), (float)GameSettings.Global.screenResolution.Y / (float)backTexture.Height);
            }
            else if (toolBarSide == ToolBarSide.Bottom)
            {
                backscale = new Vector2(Math.Max(1, (width) / backTexture.Width), (float)GameSettings.Global.screenResolution.X / (float)backTexture.Height);
                // A quarter-turn rotation swings the button's local x axis downward and its y axis
                // leftward. The extra button height in X puts it back over buttonPositionY, which
                // matches the bottom hit area in HandleInput.
                position = new Vector2(buttonPositionY + buttonTexture.Height * toolBarScale, GameSettings.Global.screenResolution.Y - (width + buttonTexture.Width * toolBarScale));
                // Rotated from the screen's right edge, the strip's stretched height spans the
                // full screen width.
                backPosition = new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y - (width + 3 * toolBarScale));
                backR = (float)Math.PI / 2.0f;
            }
            else//Right
            {
                position = new Vector2(GameSettings.Global.screenResolution.X - (width + buttonTexture.Width * toolBarScale), buttonPositionY);
                backPosition = new Vector2(GameSettings.Global.screenResolution.X - (width + 3 * toolBarScale), 0);
                backscale = new Vector2(Math.Max(1, (width) / backTexture.Width), (float)GameSettings.Global.screenResolution.Y / (float)backTexture.Height);
            }
			// Fully opaque at transition 0 and invisible at 1; the premultiplied blend needs the
			// whole color scaled, not just its alpha.
			var finishAlpha = 1.0f - _transitionPosition;
			DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, position, true, buttonTexture, backR, Vector2.One * toolBarScale, Vector2.Zero, false, Color.White * finishAlpha, false, false), DrawLayer, DrawingBlendingType.PreMultiplied);
            DrawingManager.DrawOnLayer(new DrawRequest(GameSettings.Global.MenuMaterial.Texture, backPosition, true, backTexture, backR, backscale, new Vector2(0), false, Color.White * finishAlpha, mirror, false), DrawLayer, DrawingBlendingType.PreMultiplied);
        }
    }
}
