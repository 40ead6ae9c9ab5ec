/*
 * A pivot menu screen holding a single FriendsPivot for the online friends list. In select mode
 * the pivot passes the chosen friend to SelectedFriend, which closes the screen and raises
 * SelectFriendEH. Loading requests the friends list. Every update closes the screen when there is
 * no online user or that user was created automatically.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;
using FloodedRenderEngine.Drawing;
using SharedClasses.PivotMenuSystem;

namespace Arranger
{
    class FriendsScreen : PivotMenuScreen
    {
        /// <summary>
        /// Raised only by SelectedFriend, and only when there is at least one subscriber.
        /// </summary>
        public event EventHandler<SelectFriendEventArgs> SelectFriendEH;
        public class SelectFriendEventArgs
        {
            public GameSettingsBase.OnlineFriend Friend;
            public SelectFriendEventArgs(GameSettingsBase.OnlineFriend _friend)
            {
                Friend = _friend;
            }
        }

        /// <summary>
        /// selectMode is handed to the pivot, which decides whether tapping a friend selects it.
        /// </summary>
        public FriendsScreen(bool selectMode)
        {
            DisplayBackBtn = true;

            TransitionOnTime = 0.5f;
            TransitionOffTime = 0.5f;
            
            categories.Add(new PivotMenuSystem.FriendsPivot(StringsBase.Get("btn_friends"), selectMode, this));
            
            // Only taps and holds reach this screen as gestures.
            EnabledGestures = GestureType.Tap | GestureType.Hold;
        }

        public override void LoadContent()
        {
            // The friend request is made before the base loads, and ResolutionChanged runs first
            // so the scroll direction is set before the categories load.
            GameSettings.Global.GlobalServices_GetFriends();
            ResolutionChanged();

            base.LoadContent();
        }

        public override void ResolutionChanged()
        {
            // A phone held in portrait, for example 720x1280, always scrolls vertically. Landscape
            // phones and tablets follow UseVerticalMenu.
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
        /// With no subscriber this does nothing and the screen stays open.
        /// </summary>
        public void SelectedFriend(SelectFriendEventArgs e)
        {
            if (SelectFriendEH != null)
            {
                // The screen begins exiting before handlers run, so a handler may push another
                // screen.
                ExitScreen();
                SelectFriendEH(this, e);
            }
        }

        protected override void OnCancel()
        {
            ExitScreen();
            base.OnCancel();
        }

        public override void HandleInput(InputState input)
        {
            if (IsExiting)
            {
                return;
            }

            // Back or cancel starts exiting, but base input handling still runs this frame.
            if (input.MenuCancel(GameSettings.Global.Host, true))
            {
                ExitScreen();
            }
            base.HandleInput(input);
        }

        public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);

            // Refreshes the profile display on every update.
            ScreenManager.DisplayProfileInfo();

            if (!IsExiting)
            {
                // Friends need a real online account, so the screen closes when there is no user
                // or an auto-created one.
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
