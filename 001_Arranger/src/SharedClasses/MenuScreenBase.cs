/*
 * A menu screen holding a list of entries and a selected index. HandleInput hit-tests a click or
 * held pointer against each entry's Rectangle, firing the entry on a click and marking it
 * TouchDown while held, and treats a Back button release as cancel. Update passes each entry
 * whether it is selected, and Draw stacks the entries 80 pixels apart below a start point that
 * slides with the screen transition.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SharedClasses
{
    internal abstract class MenuScreenBase : GameScreenBase
    {
        protected List<MenuEntryBase> MenuEntries { get { return menuEntries; } }
        protected List<MenuEntryBase> menuEntries = new List<MenuEntryBase>();
        protected int selectedEntry;
        protected int SelectedEntry { get { return selectedEntry; } set { selectedEntry = value; } }
        protected bool Darken;

        protected int playerIndex = -1;  //-1 is everyone, otherwise just the player holding the controller.

        public MenuScreenBase()
        {
            // The screen starts out bound to the host's controller, not to everyone.
            playerIndex = GameSettings.Global.Host;
            Darken = false;
            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
            // Only tap gestures are requested while this screen is shown.
            EnabledGestures = Microsoft.Xna.Framework.Input.Touch.GestureType.Tap;
        }
        public override void LoadContent()
        {
            NewResolution();
            base.LoadContent();
        }
        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
            foreach (MenuEntryBase entry in menuEntries)
            {
                entry.ResolutionChanged();
            }
        }
        public override void HandleInput(InputState input)
        {
            if (input.NewClick || input.IsMouseDown())
            { //Just handle the tap rather than a gesture so it fizzles faster.
                // A click uses the click position, otherwise the current pointer position.
                Microsoft.Xna.Framework.Vector2 pos = input.NewClick ? input.ClickPosition : input.GetMousePosition();
                foreach (MenuEntryBase menuEntry in menuEntries)
                {
                    // The loop does not stop at the first hit, so every entry whose rectangle
                    // contains the point is fired or marked.
                    if (InputHelper.ClickedOnObject(pos, menuEntry.Rectangle))
                    {
                        if (input.NewClick)
                            menuEntry.OnSelectEntry(playerIndex);
                        else
                            menuEntry.TouchDown = true;
                    }
                }
            }
            if (playerIndex > -1)
            {
                // Cancel is only honoured when the transition is under 0.1 or over 0.9, so a Back
                // release halfway through a slide is ignored.
                if ((TransitionPosition > 0.9f || TransitionPosition < 0.1f) && input.MenuCancel(playerIndex, true))
                    OnCancel();
            }
            else
            {
                // With no bound player, the host's index is used for the cancel check.
                if ((TransitionPosition > 0.9f || TransitionPosition < 0.1f) && input.MenuCancel(GameSettings.Global.Host, true))
                    OnCancel();
            }
        }
        /// <summary>
        /// Fires the entry at selectedEntry, and does nothing if that index is past the end of the
        /// list.
        /// </summary>
        protected virtual void OnSelectEntry(int entryIndex, int playerIndex)
        {
            // Otherwise pass the selection event on to the selected entry.
            if (menuEntries.Count > selectedEntry) menuEntries[selectedEntry].OnSelectEntry(playerIndex);
        }
        protected virtual void OnCancel()
        {
            // When the user cancels the menu, exit the menu system.
            ExitScreen();
        }
        /// <summary>
        /// Lets OnCancel be attached directly to an EventHandler event.
        /// </summary>
        protected void OnCancel(object sender, EventArgs e)
        {
            OnCancel();
        }
        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Update each nested MenuEntry object.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                // No entry counts as selected while another screen has focus, so the fade on every
                // entry runs down.
                bool isSelected = this.IsActive && (i == selectedEntry);
                menuEntries[i].Update(this, isSelected, elapsedTime);
            }
        }
        public void NewResolution()
        {
        }
        public override void Draw(float elapsedTime)
        {
            // Entries start at the horizontal centre, 200 pixels from the top.
            Vector2 position = new Vector2((float)GameSettings.Global.screenResolution.X * 0.5f, 200);
            if (Darken)
                ScreenManager.FadeBackBufferToBlack((1f - TransitionPosition) * 0.6f, 2);
            // Make the entries transition in and out.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            // Squaring the transition eases the slide: at TransitionPosition 0.5 on a
            // 720-pixel-high screen the offset is 0.25 × 72 = 18 pixels.
            float tenthScreen = GameSettings.Global.screenResolution.Y * 0.1f;
            // An exiting screen slides down and a screen turning off without exiting slides up; a
            // new screen turning on slides in from below, and any other screen turning on slides
            // in from above.
            if ((ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.TransitionOff) && IsExiting)
            {
                position.Y += transitionOffset * tenthScreen;
            }
            else if (ScreenState == ScreenState.TransitionOff && !IsExiting)
            {
                position.Y -= transitionOffset * tenthScreen;
            }
            else if (ScreenState == ScreenState.TransitionOn && IsNew)
            {
                position.Y += transitionOffset * tenthScreen;
            }
            else if (ScreenState == ScreenState.TransitionOn)
            {
                position.Y -= transitionOffset * tenthScreen;
            }

            // Draw each menu entry in turn.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntryBase menuEntry = menuEntries[i];
                bool isSelected = this.IsActive && (i == selectedEntry);

                menuEntry.Draw(this, position, isSelected, elapsedTime);

                // The spacing is fixed and is not taken from each entry's Rectangle or GetSize.
                position.Y += 80;
            }
        }
    }
}
