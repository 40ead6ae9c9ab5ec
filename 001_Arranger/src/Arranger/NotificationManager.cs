/*
 * Configures the game's notification boxes and filters turn notifications against the game being
 * played. Add refreshes turn data from GameSettings before deciding whether to show a
 * notification. ItemClicked takes the user to the battle list when a notification concerns a
 * different game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Arranger
{
    public class NotificationManager : SharedClasses.NotificationManagerBase
    {
        /// <summary>
        /// Text scale is 0.55 of DPIScale, the colours are 80% opaque, and boxes are capped at
        /// 480x65.
        /// </summary>
        public NotificationManager(ContentManager content, SpriteFont _font)
            : base(content, _font, GameSettings.Global.DPIScale * 0.55f)
        {
            boxColor = new Color(191, 207, 220) * 0.8f;
            boxBorderColor = new Color(255, 255, 255) * 0.8f;
            borderWidth = 2;
            maxBoxWidth = 480;
            maxBoxHeight = 65;
        }
        public override void Add(string message, int itemid, string itemtype, int userid)
        {
            // If either the screen manager or the settings are not set, the notification is
            // dropped entirely.
            if (ArrangerGame.screenManager != null && GameSettings.Global != null)
            {
                if (ArrangerGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && GameplayScreen.multiplayer_ID == itemid)
                {
                    // Refetches only while someone other than the local user is next up, i.e.
                    // while the local user is waiting for a move.
                    if (GameSettings.Global.Turn_CurrentData != null && GameSettings.Global.Turn_CurrentData.turnInfo.nextupUserID != GameSettings.Global.OnlineUserID)
                    {
                        //try to fetch the updated game since it belongs to the screen we are currently playing
                        GameSettings.Global.GlobalServices_Turn_GetGame(GameplayScreen.multiplayer_ID, false, false);
                    }
                }
                else if (!ArrangerGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameplayScreen.multiplayer_ID < 0)
                {
                    //try to fetch the updated games, so that the screen gets updated
                    GameSettings.Global.GlobalServices_Turn_GetGames(false, false);
                }

                // A notification for the game already on screen is not shown, while item IDs of
                // zero or less are always shown.
                if (itemid <= 0 || !ArrangerGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || GameplayScreen.multiplayer_ID != itemid)
                {
                    base.Add(message, itemid, itemtype, userid);
                }
            }
        }

        protected override void ItemClicked(Notification notification)
        {
            if (ArrangerGame.screenManager != null && GameSettings.Global != null)
            {
                // Only notifications tied to a positive item ID lead anywhere when clicked.
                if (notification.ItemID > 0)
                {
                    if (ArrangerGame.screenManager.ContainsScreen(typeof(GameplayScreen)) && GameplayScreen.multiplayer_ID == notification.ItemID)
                    {
                        //its for us
                    }
                    else
                    {
                        // With a BattleScreen open and no gameplay screen, the click does nothing.
                        // Otherwise ExitScreens is called with MainMenuScreen and a new
                        // BattleScreen is pushed.
                        if(ArrangerGame.screenManager.ContainsScreen(typeof(GameplayScreen)) || !ArrangerGame.screenManager.ContainsScreen(typeof(BattleScreen)))
                        {
                            ArrangerGame.screenManager.ExitScreens(typeof(MainMenuScreen));
                            ArrangerGame.screenManager.AddScreen(new BattleScreen());
                        }

                    }
                }
            }
        }
    }
}
