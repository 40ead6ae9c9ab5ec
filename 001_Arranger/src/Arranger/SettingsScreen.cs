/*
 * A pivot menu screen showing Puzzles and Sound settings categories. LoadContent adds the
 * categories, sets the scroll direction and runs the base load on a new thread, returning without
 * waiting for it. Back or cancel exits, and Draw darkens the backbuffer toward blue as the screen
 * transitions in.
 */
using Microsoft.Xna.Framework;
using SharedClasses.PivotMenuSystem;
using SharedClasses.IAPSystem;
using Microsoft.Xna.Framework.Input.Touch;

namespace Arranger
{
    class SettingsScreen : PivotMenuScreen
    {
        public SettingsScreen()
        {
            DisplayBackBtn = true;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;

            EnabledGestures = GestureType.Tap;

        }

        public override void LoadContent()
        {
            // The categories, layout and base content load happen on this new thread.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                categories.Add(new SettingsPivot(StringsBase.Get("puzzle_puzzles"), this, SettingsPivot.SettingCategory.Puzzles));
                categories.Add(new SettingsPivot(StringsBase.Get("settings_sound"), this, SettingsPivot.SettingCategory.Sound));

                // Called before the base load so the scroll direction is set first.
                ResolutionChanged();
                base.LoadContent();
            });
            thread.Start();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        public override void ResolutionChanged()
        {
            // A portrait phone scrolls vertically. Landscape phones and tablets follow
            // UseVerticalMenu.
            if (GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X <= GameSettings.Global.screenResolution.Y)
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

        /// <summary>
        /// Handles user input.
        /// </summary>
        public override void HandleInput(InputState input)
        {
            if (IsExiting)
            {
                return;
            }

            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                // OnCancel here only calls ExitScreen; the base handling still runs afterwards.
                OnCancel();
            }

            base.HandleInput(input);
        }

        protected override void OnCancel()
        {
            ExitScreen();
        }

        /// <summary>
        /// Updates the menu.
        /// </summary>
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(float elapsedTime)
        {
            // TransitionPosition 0 (fully shown) gives 0.9 opacity, and 1 gives none; halfway
            // gives 0.45.
            ScreenManager.FadeBackBufferToColor((1f - TransitionPosition) * 0.9f, new Color(23, 98, 153), 1);
            base.Draw(elapsedTime);
        }
    }

}
