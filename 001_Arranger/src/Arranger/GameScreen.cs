/*
 * Narrows the shared screen base so Arranger screens get the game's own ScreenManager type, cast
 * from the base field on each read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SharedClasses;

namespace Arranger
{
    class GameScreen : GameScreenBase
    {
        public new ScreenManager ScreenManager
        {
            get { return (ScreenManager)screenManager; }
            internal set { screenManager = value; }
        }

    }
}
