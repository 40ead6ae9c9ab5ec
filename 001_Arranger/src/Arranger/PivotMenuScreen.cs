/*
 * Adds a cancel sound to the shared pivot menu screen. The base class handles all input first, and
 * the cue is then played only when the transition is near either end. It exposes the game's own
 * ScreenManager type the same way the other screens do.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SharedClasses;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class PivotMenuScreen : PivotMenuScreenBase
    {
        public new ScreenManager ScreenManager
        {
            get { return (ScreenManager)screenManager; }
            internal set { screenManager = value; }
        }

        public override void ResolutionChanged()
        {
            base.ResolutionChanged();
        }

        public override void HandleInput(InputState input)
        {
            base.HandleInput(input);

            // Outside this window the screen is mid-transition, and no cancel cue is played.
            if (TransitionPosition > 0.9f || TransitionPosition < 0.1f)
            {                
                {
                    if (input.MenuCancel(GameSettings.Global.Host, true))
                        AudioManagerBase.PlayCue(SoundType.SFX, SoundName.menu_cancel);
                }
            }
        }
    }
}
