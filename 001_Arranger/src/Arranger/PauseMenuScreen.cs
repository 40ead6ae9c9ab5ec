/*
 * Shows a popup pause menu over the gameplay: a bar at the top of the screen holds home, preview
 * and reset buttons plus an up button, and the rest of the gameplay is tinted. LoadContent reads
 * the tile source rectangles and then ResolutionChanged turns them into screen hit rectangles,
 * which HandleInput tests the pointer against. HandleInput sets per-frame pressed flags that Draw
 * reads to darken buttons, and Draw slides the bar and buttons down from above the screen as the
 * transition runs. Home saves and leaves through ExitGameEH, reset asks for confirmation before
 * raising ResetGameEH, preview toggles a puzzle image, and up or a tap below the bar only closes
 * the menu.
 */
using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

using MexondGamesServices.MexondGamesServiceReference;
using SharedClasses;
using SharedClasses.Helpers.Ads;

namespace Arranger
{
	class PauseMenuScreen : MenuScreen
	{
		/// <summary>
		/// Raised by SaveAndExit; when nothing is subscribed, SaveAndExit requests a save itself,
		/// but only in single player.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> ExitGameEH;
		/// <summary>
		/// Raised only after the reset confirmation is accepted; with no subscriber the reset
		/// button is neither drawn nor hit-tested.
		/// </summary>
		public event EventHandler<PlayerIndexEventArgs> ResetGameEH;

		/// <summary>
		/// Tile source rectangles in the menu material texture, in unscaled texture pixels; every
		/// layout value below is derived from them.
		/// </summary>
		private Rectangle ingamebtn_home_srcRec;
		private Rectangle ingamebtn_preview_srcRec;
		private Rectangle ingamebtn_reset_srcRec;
		private Rectangle ingamebtn_up_srcRec;
		private Rectangle ingamemenu_back_srcRec;

		/// <summary>
		/// Screen-space hit rectangles; Draw moves copies of them by the slide offset, while input
		/// tests these unmoved ones, which line up once the transition has finished.
		/// </summary>
		private Rectangle home_btnRec;
		private Rectangle preview_btnRec;
		private Rectangle reset_btnRec;
		private Rectangle up_btnRec;
		/// <summary>
		/// Cleared at the start of every HandleInput call and set again while the pointer is held
		/// on a button, so each flag covers only the current frame.
		/// </summary>
		private bool home_Pressed = false;
		private bool preview_Pressed = false;
		private bool reset_Pressed = false;
		private bool up_Pressed = false;
		/// <summary>
		/// Toggled by the preview button; Draw shows the puzzle image while it is true.
		/// </summary>
		private bool showPreview = false;

		public PauseMenuScreen()
			: this(-1)
		{ }
		public PauseMenuScreen(int _playerIndex)
		{
			// Flag that there is no need for the game to transition
			// off when the pause menu is on top of it.
			this.playerIndex = _playerIndex;
			this.IsPopup = true;
			this.showPreview = false;

			this.TransitionOffTime = 0.5f;
			this.TransitionOnTime = 0.5f;
		}

		public override void LoadContent()
		{
			this.ingamebtn_home_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ingamebtn_home").SourceRectangle;
			this.ingamebtn_preview_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ingamebtn_preview").SourceRectangle;
			this.ingamebtn_reset_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ingamebtn_reset").SourceRectangle;
			this.ingamebtn_up_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ingamebtn_up").SourceRectangle;
			this.ingamemenu_back_srcRec = GameSettings.Global.MenuMaterial.GetTileByName("ingamemenu_back").SourceRectangle;

			// The layout reads the source rectangles set just above, so it has to run after them.
			this.ResolutionChanged();
			base.LoadContent();
		}
		public override void UnloadContent()
		{
			base.UnloadContent();
		}

		public override void ResolutionChanged()
		{
			// Home, preview and reset are centred at 25%, 50% and 75% of the screen width and
			// vertically centred in the scaled bar; for example, with an 800 wide screen, a 100
			// wide tile and MenuScale 1, home X = 200 - 50 = 150.
			this.home_btnRec = new Rectangle((int)(GameSettings.Global.screenResolution.X * 0.25f - this.ingamebtn_home_srcRec.Width * 0.5f * GameSettings.Global.MenuScale),
				(int)((this.ingamemenu_back_srcRec.Height - this.ingamebtn_home_srcRec.Height) * 0.5f * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_home_srcRec.Width * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_home_srcRec.Height * GameSettings.Global.MenuScale));
			this.preview_btnRec = new Rectangle((int)(GameSettings.Global.screenResolution.X * 0.5f - this.ingamebtn_preview_srcRec.Width * 0.5f * GameSettings.Global.MenuScale),
				(int)((this.ingamemenu_back_srcRec.Height - this.ingamebtn_preview_srcRec.Height) * 0.5f * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_preview_srcRec.Width * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_preview_srcRec.Height * GameSettings.Global.MenuScale));
			this.reset_btnRec = new Rectangle((int)(GameSettings.Global.screenResolution.X * 0.75f - this.ingamebtn_reset_srcRec.Width * 0.5f * GameSettings.Global.MenuScale),
				(int)((this.ingamemenu_back_srcRec.Height - this.ingamebtn_reset_srcRec.Height) * 0.5f * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_reset_srcRec.Width * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_reset_srcRec.Height * GameSettings.Global.MenuScale));
			// The up hit rectangle is twice the tile size and sits 10 scaled units from the left
			// edge, centred vertically in the bar the same way.
			this.up_btnRec = new Rectangle((int)(10 * GameSettings.Global.MenuScale), (int)((this.ingamemenu_back_srcRec.Height - this.ingamebtn_up_srcRec.Height * 2) * 0.5f * GameSettings.Global.MenuScale),
				(int)(this.ingamebtn_up_srcRec.Width * 2 * GameSettings.Global.MenuScale), (int)(this.ingamebtn_up_srcRec.Height * 2 * GameSettings.Global.MenuScale));

			base.ResolutionChanged();
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			// Hides the ad when it is placed at the top, where the bar covers it, when no ad
			// position is active, or when the ad is taller than the space left below the bar.
			if ((AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.smallTop || AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.smallTopLeft
							|| AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.landscapeTopLeft || AdHelperBase.Current.activeAdPos == AdHelperBase.adPos.none
							|| AdHelperBase.Current.AdHeight > GameSettings.Global.screenResolution.Y - this.ingamemenu_back_srcRec.Height * GameSettings.Global.MenuScale))
				this.ScreenManager.HideAd();

			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void HandleInput(InputState input)
		{
			this.home_Pressed = false;
			this.preview_Pressed = false;
			this.reset_Pressed = false;
			this.up_Pressed = false;
			// Input is ignored until the screen is fully transitioned on, when the unmoved hit
			// rectangles match what is drawn.
			if (this.TransitionAlpha == 1f)
			{
				// A held pointer only lights a button; the button's action runs once, on the new
				// click.
				if (input.IsMouseDown() || input.NewClick)
				{
					if (SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), this.home_btnRec))
					{
						if (input.NewClick)
						{
							this.SaveAndExit();
						}
						this.home_Pressed = true;
					}
					else if (GameplayScreen.multiplayer_ID < 0 && SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), this.reset_btnRec) && ResetGameEH != null)
					{
						if (input.NewClick)
						{
							this.ResetPuzzle();
						}
						this.reset_Pressed = true;
					}
					else if (SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), this.preview_btnRec))
					{
						if (input.NewClick)
						{
							this.showPreview = !this.showPreview;
						}
						this.preview_Pressed = true;
					}
					else if (SharedClasses.InputHelper.ClickedOnObject(input.GetMousePosition(), this.up_btnRec))
					{
						if (input.NewClick)
						{
							this.Close();
						}
						this.up_Pressed = true;
					}
					else if (input.NewClick && input.GetMousePosition().Y > this.ingamemenu_back_srcRec.Height * GameSettings.Global.MenuScale)
					{
						this.Close();
					}
				}
			} // Don't respond to any inputs until the screen is fully after its transition.
			base.HandleInput(input);
		}

		/// <summary>
		/// Cancel behaves like the home button.
		/// </summary>
		protected override void OnCancel() { this.SaveAndExit(); }

		protected void Close()
		{
			this.ExitScreen();
		}
		protected void SaveAndExit()
		{
			BackgroundScreen.Hidden = false;
			this.ExitScreen();

			if (this.ExitGameEH != null)
			{
				// The sender is null and the args carry this screen's playerIndex.
				this.ExitGameEH(null, new PlayerIndexEventArgs(playerIndex));
			}
			else if (GameSettings.Global != null && GameplayScreen.multiplayer_ID < 0)
				GameSettings.Global.SaveRequest();
		}
		protected void ResetPuzzle()
		{
			// Resets only if the user picks OK. The args built here are ignored, because
			// ResetMessageBoxAccepted raises the event with this.playerIndex.
			MessageBox.Show(StringsBase.Get("msg_surewantresetpuzzle_text"),
				StringsBase.Get("msg_surewantresetpuzzle_title"), delegate(object s, MessageBoxEventArgs args)
				{
					if (args.Result == MessageBoxResult.OK)
						ResetMessageBoxAccepted(this, new PlayerIndexEventArgs(GameSettings.Global.Host));
				}, MessageBoxButton.OKCancel);
		}

		protected void ResetMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
		{
			this.ExitScreen();

			if (ResetGameEH != null)
			{
				ResetGameEH(null, new PlayerIndexEventArgs(this.playerIndex));
			}
		}

		/// <summary>
		/// Draws the pause menu screen.
		/// This fades the gameplay screen that is underneath us and
		/// then draws the menu bar with its buttons.
		/// </summary>
		public override void Draw(float elapsedTime)
		{
			// Tint any other screens that were drawn beneath the popup.
			this.ScreenManager.FadeBackBufferToColor((1f - this.TransitionPosition) * 0.8f, new Color(29, 112, 180), 1);

			// Ranges from minus the scaled bar height at TransitionPosition 1 to 0 when fully on;
			// for example, a 100 pixel bar at scale 1 and position 0.5 gives -50.
			float vOffset = this.TransitionPosition * -this.ingamemenu_back_srcRec.Height * GameSettings.Global.MenuScale;
			Vector2 pos_base = new Vector2(0, vOffset);

			// The horizontal scale is the screen width in pixels and the vertical scale is
			// MenuScale.
			DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, pos_base, this.ingamemenu_back_srcRec,
				Color.White * this.TransitionAlpha, 0f, new Vector2(), new Vector2(GameSettings.Global.screenResolution.X, GameSettings.Global.MenuScale), SpriteEffects.None, 0);

			// Drawn at MenuScale around the centre of a hit rectangle twice that size, so the
			// touch area reaches past the icon.
			DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Vector2(this.up_btnRec.X + this.up_btnRec.Width * 0.5f, this.up_btnRec.Y + this.up_btnRec.Height * 0.5f + vOffset), ingamebtn_up_srcRec,
				this.up_Pressed ? new Color(50, 50, 50) * this.TransitionAlpha : Color.White * this.TransitionAlpha, 0f, new Vector2(this.ingamebtn_up_srcRec.Width * 0.5f, this.ingamebtn_up_srcRec.Height * 0.5f), GameSettings.Global.MenuScale, SpriteEffects.None, 0);

			// Copies, so that the slide offset never moves the stored hit rectangles.
			Rectangle home_btnRec_new = this.home_btnRec;
			Rectangle preview_btnRec_new = this.preview_btnRec;
			Rectangle reset_btnRec_new = this.reset_btnRec;

			if (vOffset != 0)
			{
				home_btnRec_new.Y += (int)vOffset;
				preview_btnRec_new.Y += (int)vOffset;
				reset_btnRec_new.Y += (int)vOffset;
			}

			DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, home_btnRec_new, ingamebtn_home_srcRec,
				this.home_Pressed ? new Color(50, 50, 50) * this.TransitionAlpha : Color.White * this.TransitionAlpha);
			// Dark when showPreview and pressed differ, so holding the button shows the state a
			// release would switch to.
			DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, preview_btnRec_new, ingamebtn_preview_srcRec,
				((this.showPreview && !this.preview_Pressed) || (!this.showPreview && this.preview_Pressed)) ? new Color(50, 50, 50) * this.TransitionAlpha : Color.White * this.TransitionAlpha);
			if (GameplayScreen.multiplayer_ID < 0 && ResetGameEH != null)
			{
				DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, reset_btnRec_new, ingamebtn_reset_srcRec,
					this.reset_Pressed ? new Color(50, 50, 50) * this.TransitionAlpha : Color.White * this.TransitionAlpha);
			}

			if (showPreview && GameplayScreen.puzzleTexture != null)
			{
				int puzzleWidth = GameplayScreen.puzzleTexture.Width;
				int puzzleHeight = GameplayScreen.puzzleTexture.Height;
				float prevAngle = 0f;
				// For rotate90 the image is turned a quarter turn about its centre, so width and
				// height swap for the fit calculation.
				if (GameplayScreen.CurrentPuzzle.PuzzleOption == (int)PuzzleOptionType.rotate90)
				{
					prevAngle = (float)Math.PI * 0.5f;
					puzzleWidth = GameplayScreen.puzzleTexture.Height;
					puzzleHeight = GameplayScreen.puzzleTexture.Width;
				}
				// The smallest of half the DPIScale, 80% of the width, and 80% of the height minus
				// 1.2 bar heights. For example, on an 800x480 screen with a 100 pixel bar, a
				// 400x300 puzzle and DPIScale 2: min(1, min(1.6, 264/300 = 0.88)) = 0.88.
				float prevScale = Math.Min(GameSettings.Global.DPIScale * 0.5f, Math.Min(GameSettings.Global.screenResolution.X * 0.8f / puzzleWidth, (GameSettings.Global.screenResolution.Y * 0.8f - (ingamemenu_back_srcRec.Height * 1.2f * GameSettings.Global.MenuScale)) / puzzleHeight));

				// Centred horizontally, and moved down by 0.55 bar heights so that it sits clear
				// of the bar.
				DrawingManager.DrawOnHudLayer(GameplayScreen.puzzleTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, (GameSettings.Global.screenResolution.Y * 0.5f) + (ingamemenu_back_srcRec.Height * 1.1f * GameSettings.Global.MenuScale * 0.5f)),
					null, Color.White * this.TransitionAlpha, prevAngle, new Vector2(GameplayScreen.puzzleTexture.Width * 0.5f, GameplayScreen.puzzleTexture.Height * 0.5f), prevScale);
			}
		}
	}
}
