/*
 * Holds a player's index, a selection index starting at 0, and a colour taken from a fixed
 * four-colour table by player index.
 */
using FloodedRenderEngine;
//
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Arranger
{
    class PlayerData
    {
        private static Color[] colors = new Color[] { Color.Yellow, Color.Green, Color.Red, new Color(83, 86, 255) };

        #region Public Properties

        public PlayerIndex PlayerIndex;
        public int selectedIndex;
        public Color playerColor;

        #endregion

        #region Constructor

        public PlayerData(PlayerIndex _playerIndex)
        {

            PlayerIndex = _playerIndex;

            // Pick color
            this.selectedIndex = 0;
            // The cast maps PlayerIndex values 0 to 3 onto the four colours. For example,
            // PlayerIndex.Three (value 2) gives Red.
            this.playerColor = colors[(int)_playerIndex];
        }

        #endregion

    }
}
