/*
 * Shows a centred loading image that fades in. Once the image has been drawn at full opacity, the
 * screen starts its own exit and adds a gameplay screen for the given puzzle below the top screen.
 * The gameplay screen is therefore constructed while the image is still visible and fading out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;

namespace Arranger
{
    /// <summary>
    /// The loading screen coordinates transitions between the menu system and the
    /// game itself, normally one or the other.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        /// <summary>
        /// Set only by Draw when TransitionAlpha reaches 1, so Update waits until the image has
        /// been shown fully opaque at least once.
        /// </summary>
        private bool hasBeenDrawn = false;
        private PuzzleListItem puzzeListItem;
        /// <summary>
        /// loadStarted stops a second gameplay screen from being queued. reset, turnID and
        /// turnShapeTileSet are passed unchanged to GameplayScreen.
        /// </summary>
        bool reset, loadStarted;
        int turnID, turnShapeTileSet;

        /// <summary>
        /// Defaults are no reset, turnID -1 and tile set 0.
        /// </summary>
        public LoadingScreen(PuzzleListItem _puzzeListItem) : this(_puzzeListItem, false, -1, 0)
        {
        }

        public LoadingScreen(PuzzleListItem _puzzeListItem, bool _reset) : this(_puzzeListItem, _reset, -1, 0)
        {
        }

        public LoadingScreen(PuzzleListItem _puzzeListItem, bool _reset, int _turnID, int _turnShapeTileSet)
        {
            reset = _reset;
            turnID = _turnID;
            turnShapeTileSet = _turnShapeTileSet;
            hasBeenDrawn = false;
            this.puzzeListItem = _puzzeListItem;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // The hand-off happens exactly once: loadStarted and the IsExiting check both block
            // re-entry during the fade-out.
            if (!loadStarted && !IsExiting && hasBeenDrawn)
            {
                ExitScreen();
                loadStarted = true;
                screenManager.AddScreenBelowTop(new GameplayScreen(puzzeListItem, reset, turnID, turnShapeTileSet));
            }
        }


        /// <summary>
        /// Draws the loading screen.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
            // The origin is the texture's centre, so the image sits at the screen centre whatever
            // its size. It is scaled by Scale and faded with TransitionAlpha.
            DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null, Color.White * TransitionAlpha, 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f), GameSettings.Global.Scale, SpriteEffects.None, 0, 1);
            if (TransitionAlpha == 1)
                hasBeenDrawn = true;
        }


    }
}
