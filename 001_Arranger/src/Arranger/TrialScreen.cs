/*
 * Shows a trial message image over a menu card, painting a sky backdrop itself while the shared
 * background screen is hidden. Back or B raises Cancelled, unless the screen is already exiting,
 * and then closes the screen.
 */
using System;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;

namespace Arranger
{
	class TrialScreen : GameScreen
	{
		private Texture2D mainBackgroundTexture;
		private Rectangle card1Texture;

		public event EventHandler<EventArgs> Cancelled;

		public TrialScreen()
		{
			this.TransitionOnTime = 0.5f;
			this.TransitionOffTime = 0.5f;
		}

		public override void LoadContent()
		{
			// Loading runs on a new thread, so LoadContent returns before the fields are set;
			// until then Draw skips the message image and draws the card with an empty source
			// rectangle.
			new System.Threading.Thread(delegate()
			{
				mainBackgroundTexture = ScreenManager.Content.Load<Texture2D>("Textures/messTrial");
				card1Texture = GameSettings.Global.MenuMaterial.GetTileByName("MenuCard1").SourceRectangle;
				base.LoadContent();
			}).Start();
		}
		public override void UnloadContent()
		{
			this.mainBackgroundTexture = null;
			base.UnloadContent();
		}

		public override void HandleInput(InputState input)
		{
			// Cancelled is raised only while not already exiting, so a repeated press during the
			// transition off does not raise it again.
			if (input.IsNewButtonPress(Buttons.Back)
				|| input.IsNewButtonPress(Buttons.B))
			{
				if (this.Cancelled != null && !this.IsExiting)
					this.Cancelled(this, EventArgs.Empty);
				this.ExitScreen();
			}
		}

		public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
		{
			base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
		}

		public override void Draw(float elapsedTime)
		{
			// Zero when fully on; for example, TransitionPosition 0.5 gives -(0.25 × 20) = -5, so
			// the image slides in from slightly above.
			float yOffset = -(float)Math.Pow(this.TransitionPosition, 2) * 20;

			// The sky is drawn only when the background screen is hidden and both sky rectangles
			// have loaded with nonzero width.
			if (BackgroundScreen.Hidden && ScreenManager != null && ScreenManager.skyRectangle.Width > 0 && ScreenManager.sky_cloudsRectangle[0].Width > 0)
			{
				DrawingManager.DrawFilledRectangle((int)DrawingLayers.GameBackground, new Rectangle(0, 0, GameSettings.Global.screenResolution.X, GameSettings.Global.screenResolution.Y), new Color(45, 79, 127) * this.TransitionAlpha, true, DrawingBlendingType.Additive);

				// The scale is the screen width divided by the sky tile width, so the sky spans
				// the screen width; the cloud layer below uses the same factor.
				DrawRequest dReq = new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
					Vector2.Zero, true, ScreenManager.skyRectangle, 0f, new Vector2((float)GameSettings.Global.screenResolution.X / ScreenManager.skyRectangle.Width), Vector2.Zero, false, Color.White, false, false, null);
				DrawingManager.DrawOnLayer(dReq, (int)DrawingLayers.GameBackground, DrawingBlendingType.Additive);

				DrawRequest dReq2 = new DrawRequest(GameSettings.Global.MenuMaterial.Texture,
					Vector2.Zero, true, ScreenManager.sky_cloudsRectangle[0], 0f, new Vector2((float)GameSettings.Global.screenResolution.X / ScreenManager.skyRectangle.Width), Vector2.Zero, false, Color.White, false, false, null);
				DrawingManager.DrawOnLayer(dReq2, (int)DrawingLayers.GameBackground, DrawingBlendingType.Additive);
			}

			DrawingManager.DrawOnHudLayer(GameSettings.Global.MenuMaterial.Texture, new Vector2(0, 0),
				card1Texture, Color.White * this.TransitionAlpha);

			if (mainBackgroundTexture != null)
			{
				DrawingManager.DrawOnHudLayer(mainBackgroundTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f + yOffset),
					color: Color.White * this.TransitionAlpha,
					origin: new Vector2(mainBackgroundTexture.Width * 0.5f, mainBackgroundTexture.Height * 0.5f));
			}
		}
	}
}
