using System;
using Microsoft.Xna.Framework.Input;

namespace SharedClasses
{
    /// <summary>
    /// Custom event argument which includes the index of the player who
    /// triggered the event.
    /// </summary>
    public class PlayerIndexEventArgs : EventArgs
    {
        private int playerIndex;

        public PlayerIndexEventArgs(int playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// The index of the player who triggered this event.
        /// </summary>
        public int PlayerIndex
        {
            get
            {
                return playerIndex;
            }
        }
    }
}
