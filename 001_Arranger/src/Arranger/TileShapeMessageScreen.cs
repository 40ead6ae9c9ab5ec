/*
 * Shows a pivot menu for picking a tile shape for a puzzle and reports the pick through the
 * Accepted event. The reset and exit flags given to the constructor are only copied into the event
 * arguments, for the listener to act on. The single TileShapeMessagePivot category calls
 * SelectShape with the chosen index, which raises Accepted and then closes the screen. A cancel
 * closes the screen without raising the event.
 */
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses.GameScreenSystem;
using SharedClasses.Helpers.Ads;

namespace Arranger
{
    class TileShapeMessageScreen : PivotMenuScreen
    {
        #region Fields ####################################
        /// <summary>
        /// Carries the chosen shape's index in ShapeName, along with the puzzle and the two flags
        /// from the constructor.
        /// </summary>
        public class TileShapeMessageEventArgs
        {
            public bool ExitScreen;
            public bool ResetPuzzle;
            public PuzzleListItem PuzzleListItem;
            public int ShapeName;

            public TileShapeMessageEventArgs(PuzzleListItem _puzzleListItem, int _shapeName, bool _resetPuzzle, bool _exitScreen)
            {
                PuzzleListItem = _puzzleListItem;
                ShapeName = _shapeName;
                ResetPuzzle = _resetPuzzle;
                ExitScreen = _exitScreen;
            }
        }
        PuzzleListItem puzzleListItem;
        bool resetPuzzle;
        bool exitScreen;

        public event EventHandler<TileShapeMessageScreen.TileShapeMessageEventArgs> Accepted;
        #endregion

        #region Initialization ####################################

        public TileShapeMessageScreen(PuzzleListItem _pli, bool _doReset, bool _exitScreen)
        {
            puzzleListItem = _pli;
            resetPuzzle = _doReset;
            exitScreen = _exitScreen;

            this.DisplayBackBtn = true;

            TransitionOnTime = .5f;
            TransitionOffTime = .5f;

            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            // The category and layout are built on a new thread, so LoadContent returns before the
            // category exists. base.LoadContent runs only after the category has been added and
            // ResolutionChanged has run.
            new System.Threading.Thread(new System.Threading.ThreadStart(
                delegate
                {
                    categories.Add(new TileShapeMessagePivot(this, puzzleListItem));


                    this.ResolutionChanged();

                    base.LoadContent();
                })).Start();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }
        #endregion

        #region World Interaction ####################################
        /// <summary>
        /// Accepted is raised before ExitScreen, so listeners run while the screen is still open;
        /// with no listeners the screen simply closes.
        /// </summary>
        public void SelectShape(int _shapeName)
        {
            if (Accepted != null)
                Accepted(this, new TileShapeMessageScreen.TileShapeMessageEventArgs(puzzleListItem, _shapeName, resetPuzzle, exitScreen));

            this.ExitScreen();
        }
        #endregion

        #region Sizing and position update for resoltion ######################
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }
        #endregion

        #region Handle input ####################################
        
        public override void HandleInput(InputState input)
        {
            // No input is handled while the exit transition runs.
            if (this.IsExiting)
            {
                return;
            }
            
            // A cancel closes the screen without raising Accepted, and base input handling still
            // runs afterwards.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                this.OnCancel();
            }

            base.HandleInput(input);
        }

        protected override void OnCancel()
        {
            this.ExitScreen();
        }
        #endregion

        #region Update and Draw ###########################

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Hides the ad on every update while ads are enabled.
            if (AdHelperBase.Current != null && AdHelperBase.Current.DisplayAds)
            {
                ScreenManager.HideAd();
            }
        }

        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
        #endregion
    }
}
