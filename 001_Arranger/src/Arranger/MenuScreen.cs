/*
 * Lays out a screen's menu entries as a row of buttons and slides them in or out while the screen
 * transitions. Draw checks the screen resolution on every call. In portrait the buttons start near
 * the bottom-left and step rightward, and in landscape they start near the top-right and step
 * downward. It can also darken what lies behind, then hands each entry its centre and selected
 * state. The static load and unload calls just forward to MenuEntry's shared content, so they must
 * run before entries are sized.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SharedClasses;

namespace Arranger
{
    class MenuScreen : MenuScreenBase
    {
        public new ScreenManager ScreenManager
        {
            get { return (ScreenManager)screenManager; }
            internal set { screenManager = value; }
        }

        protected MenuScreen()
        {
        
        }

        public override void LoadContent()
        {
            base.LoadContent();
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        /// <summary>
        /// Loads art shared by every MenuEntry; call before creating menu screens.
        /// </summary>
        public static void StaticLoadContent(ContentManager content)
        {
            MenuEntry.LoadContent(content);
        }

        public static void StaticUnloadContent()
        {
            MenuEntry.UnloadContent();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void Draw(float elapsedTime)
        {
            // Portrait only when height exceeds width; a square screen counts as landscape.
            bool vertical = true;
            if (GameSettings.Global.screenResolution.Y <= GameSettings.Global.screenResolution.X)
                vertical = false;

            // The same 29% and 85% fractions are swapped between axes, so the first button sits
            // bottom-left in portrait and top-right in landscape.
            Vector2 pos = vertical ? new Vector2(0.29f * GameSettings.Global.screenResolution.X, 0.85f * GameSettings.Global.screenResolution.Y) : new Vector2(0.85f * GameSettings.Global.screenResolution.X, 0.29f * GameSettings.Global.screenResolution.Y);

            if (Darken)
            {
                // Dims the background more as the screen comes on, up to 60% black at
                // TransitionPosition 0.
                ScreenManager.FadeBackBufferToBlack((1f - TransitionPosition) * 0.6f, 1);
            }

            // Squaring eases the slide so motion slows as the transition ends.
            float transitionOffset = (float)Math.Pow(TransitionPosition, 2);
            
            float r = 0.6f * GameSettings.Global.MenuScale;
            // Exiting screens and newly added screens slide down, others slide up. The full offset
            // is 30 × 0.6 × MenuScale, which is 18 pixels at MenuScale 1 and TransitionPosition 1.
            if ((ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.TransitionOff) && IsExiting)
            {
                pos.Y += transitionOffset * (30.0f * r);
            }
            else if (ScreenState == ScreenState.TransitionOff)
            {
                pos.Y -= transitionOffset * (30.0f * r);
            }
            else if(ScreenState == ScreenState.TransitionOn && IsNew)
            {
                pos.Y += transitionOffset * (30.0f * r);
            }
            else if(ScreenState == ScreenState.TransitionOn)
            {
                pos.Y -= transitionOffset * (30.0f * r);
            }

            // Every entry must be an Arranger MenuEntry, or the cast throws.
            for (int i = 0; i < menuEntries.Count; i++)
            {
                MenuEntry menuEntry = (MenuEntry)menuEntries[i];

                bool isSelected = IsActive && (i == selectedEntry);

                menuEntry.Draw(this, pos, isSelected, elapsedTime);
                // Buttons are spaced 160 units times MenuScale apart along the layout axis.
                if (vertical)
                    pos.X += 160 * GameSettings.Global.MenuScale;
                else
                    pos.Y += 160 * GameSettings.Global.MenuScale;
            }
        }
    }
}
