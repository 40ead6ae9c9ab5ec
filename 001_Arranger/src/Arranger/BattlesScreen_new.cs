/*
 * Holds the first two steps of starting a battle: choosing an opponent, then choosing a puzzle.
 * Each step is a pivot menu screen with a single category from Arranger.PivotMenuSystem, and both
 * use the same orientation rule for scrolling. The puzzle screen keeps the chosen friend and a
 * puzzle position that starts at (-1, -1) until one is picked. Backing out of the puzzle screen
 * reopens opponent selection rather than just closing it. Both screens close themselves in Update
 * once no signed-in, non-auto-created online user remains.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using FloodedRenderEngine;
using FloodedRenderEngine.Containers;
using FloodedRenderEngine.Drawing;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class BattlesScreen_new_opponent : PivotMenuScreen
    {
        public BattlesScreen_new_opponent()
            : base()
        {
            // The opponent category is added in the constructor, before LoadContent, with false
            // and this screen passed as its owner.
            categories.Add(new Arranger.PivotMenuSystem.BattleNewPivot_Btns("Select opponent", false, this));

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            DisplayBackBtn = true;

            EnabledGestures = GestureType.Tap;
        }
        public override void LoadContent()
        {
            // Scroll direction is set before base.LoadContent runs.
            ResolutionChanged();

            base.LoadContent();
        }
        public override void ResolutionChanged()
        {
            // Portrait phones scroll vertically; any other screen does so only when
            // UseVerticalMenu is set.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }

            base.ResolutionChanged();
        }
        protected override void OnCancel()
        {
            ExitScreen();

            base.OnCancel();
        }

        public override void ExitScreen()
        {
            base.ExitScreen();
        }

        public override void HandleInput(InputState input)
        {
            // Once the screen is exiting, input is ignored so a repeated cancel cannot call
            // ExitScreen again.
            if (IsExiting)
            {
                return;
            }

            // Cancel is checked before the base handles input, so back closes this screen
            // directly.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }

            base.HandleInput(input);
        }
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            // This check runs every frame, so the flow closes if the user signs out or is swapped
            // for an auto-created account while picking. The IsExiting guard stops ExitScreen
            // being called again on later frames.
            if (!IsExiting)
            {
                if (GameSettings.Global.OnlineUser == null || GameSettings.Global.OnlineUser.IsAutoCreated)
                {
                    ExitScreen();
                }
            }
        }
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }

    class BattlesScreen_new_puzzle : PivotMenuScreen
    {
        /// <summary>
        /// Public so code holding this screen can read the opponent chosen on the previous step.
        /// </summary>
        public GameSettingsBase.OnlineFriend selectedFriend;
        /// <summary>
        /// (-1, -1) marks that no puzzle has been chosen. A chosen value indexes
        /// GameSettings.PuzzleLists by X and that list's PuzzleItems by Y, as
        /// BattlesScreen_new_confirm does.
        /// </summary>
        public Point selectedPuzzle = new Point(-1,-1);
        public BattlesScreen_new_puzzle(GameSettingsBase.OnlineFriend _selectedFriend)
            : base()
        {
            selectedFriend = _selectedFriend;

            // The puzzle category is added in the constructor with this screen as its owner.
            categories.Add(new Arranger.PivotMenuSystem.BattleNewPivot_Maps("SELECT PUZZLE", this));

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            DisplayBackBtn = true;

            EnabledGestures = GestureType.Tap;
        }
        public override void LoadContent()
        {
            ResolutionChanged();

            base.LoadContent();
        }
        public override void ResolutionChanged()
        {
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else if (GameSettings.UseVerticalMenu)
            {
                scrollDirection = ScrollDirection.Vertical;
            }
            else
            {
                scrollDirection = ScrollDirection.Horizontal;
            }

            base.ResolutionChanged();
        }
        protected override void OnCancel()
        {
            // Back replaces this screen with a fresh opponent screen, so the user steps back one
            // stage instead of leaving the flow. The IsExiting check stops a second cancel from
            // pushing another opponent screen.
            if (!IsExiting)
            {
                ScreenManager.AddScreen(new BattlesScreen_new_opponent());
                ExitScreen();
            }

            base.OnCancel();
        }
        public override void HandleInput(InputState input)
        {
            if (IsExiting)
            {
                return;
            }

            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                // Routes back through OnCancel rather than ExitScreen, so the opponent screen is
                // reopened.
                OnCancel();
            }

            base.HandleInput(input);
        }
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
            if (!IsExiting)
            {
                if (GameSettings.Global.OnlineUser == null || GameSettings.Global.OnlineUser.IsAutoCreated)
                {
                    ExitScreen();
                }
            }
        }
        public override void Draw(float elapsedTime)
        {
            base.Draw(elapsedTime);
        }
    }
}
