/*
 * Friends list category whose rows come from GameSettings.Global.OnlineFriends. Draw rebuilds the
 * list whenever its count stops matching one add-friend row plus one row per friend, and shows a
 * loading label meanwhile. The add row opens a text prompt whose input is checked and sent to a
 * friend search; if the search fails and the text is a valid address, it offers an e-mail
 * invitation. Each friend row has a delete button that asks for confirmation before removing the
 * friend online, from the global list and from the rows. In select mode, tapping a friend passes
 * it to the parent FriendsScreen.
 */
using System;
using SharedClasses.PivotMenuSystem;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FloodedRenderEngine;
using FloodedRenderEngine.Drawing;
using MexondGamesServices;
using SharedClasses;

namespace Arranger.PivotMenuSystem
{
    class FriendsPivot : PivotCategory
    {
        /// <summary>
        /// When true, friend rows also get a Selected handler that reports the chosen friend to the
        /// parent FriendsScreen.
        /// </summary>
        bool selectMode;
        /// <summary>
        /// This friend ID and the list index below are saved by menuItem_DeleteSelected and read
        /// back when the confirmation answer arrives through the question event.
        /// </summary>
        int friendIDToRemove;
        int menuItemIndexToRemove;
        string lastSearchUserName;

        #region Initialization & Destruction

        public FriendsPivot(string _name, bool _selectMode, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            selectMode = _selectMode;
            sortDirection = SortDirection.TopToBottom;
            // Rows use half the base spacing and half the base height, so a base item height of
            // 200 becomes 100.
            menuItemSpacing = new Vector2(menuItemSpacing.X, menuItemSpacing.Y * .5f);
            menuItemSize = new Vector2(menuItemSize.X, menuItemSize.Y * .5f);
        }
        #endregion

        #region Content Load & Unload

        public override void LoadContent(Microsoft.Xna.Framework.Content.ContentManager _content)
        {
            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }

        #endregion

        private void menuItem_addFriend_Selected(object sender, EventArgs e)
        {
            // The prompt only opens while no web-service user action is in progress.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
            {
                Input_MessageBox.Show(string.Format("{0} / {1}", StringsBase.Get("title_username"), StringsBase.Get("title_email")), "", "", false, StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"), new Input_MessageBoxEventHandler((senderi, ei) =>
                {
                    // Input is acted on only if the prompt was not canceled and the parent screen
                    // is fully shown (transition position 0).
                    if (motherScreen.TransitionPosition == 0 && !ei.Canceled)
                    {
                        TryAddFriend(ei.Result);
                    }
                }));
            }
        }

        private void menuItem_Selected(object sender, EventArgs e)
        {
            if (selectMode)
            {
                ThinPivotItem item = (ThinPivotItem)sender;

                if (item.Object != null)
                {
                    GameSettingsBase.OnlineFriend inv = (GameSettingsBase.OnlineFriend)item.Object;

                    ((FriendsScreen)motherScreen).SelectedFriend(new FriendsScreen.SelectFriendEventArgs(inv));
                }
            }
        }

        private void TryAddFriend(string username)
        {
            if (username == null)
            {
                return;
            }
            // Surrounding whitespace is dropped before validation, so "  abc " is checked as
            // "abc".
            string user = username.Trim();

            if (GameSettingsBase.ContainsIlligalEmailCharacter(user))
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nousername"));
                return;
            }

            // The text needs at least three characters: "ab" shows the no-user message, while
            // "abc" starts a search.
            if (user.Length > 2)
            {
                // The trimmed text is kept for the later e-mail check and invitation.
                lastSearchUserName = user;
                GameSettings.Global.GlobalServices_FindFriend(user, true);
                // The completion handler removes itself when it runs, so each search gets exactly
                // one response.
                GameSettings.Global.GlobalServices_FindFriendCompletedEH += new UserDataEventHandler(Global_GlobalServices_FindFriendCompletedEH);
            }
            else
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nousername"));
            }
        }

        void Global_GlobalServices_FindFriendCompletedEH(object sender, UserDataEventArgs e)
        {
            GameSettings.Global.GlobalServices_FindFriendCompletedEH -= new UserDataEventHandler(Global_GlobalServices_FindFriendCompletedEH);
            // A missing result, a missing user name or a reported error all count as not found. A
            // found user needs no action in this handler.
            if (e == null || e.userData == null || e.userData.UserName == null || e.userData.Error != null)
            {
                // Not-found text that is a valid e-mail address leads to an invitation question
                // instead of the plain no-user message.
                if (GameSettings.Global.IsValidEmail(lastSearchUserName))
                {
                    GameSettings.Global.DisplayQuestionMessageEH += new GameSettingsBase.DisplayQuestionEventHandler(Global_EmailInvitationQuestionMessageEH);
                    GameSettings.Global.DisplayQuestionMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nouseremail_sendinvite"), StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"));
                }
                else
                {
                    GameSettings.Global.DisplayMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nousername"));
                }
            }
        }

        void Global_EmailInvitationQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
        {
            // The handler detaches first, so it answers only this one question.
            GameSettings.Global.DisplayQuestionMessageEH -= new GameSettingsBase.DisplayQuestionEventHandler(Global_EmailInvitationQuestionMessageEH);
            if (e.result == GameSettingsBase.DisplayQuestionResult.Yes)
            {
                // The invitation body and subject are formatted with the game title and the
                // signed-in user's name, and the mail is addressed to the searched text; the
                // screen then closes.
                GameSettings.Global.OpenComposeEmail(string.Format(StringsBase.Get("msg_emailinvite"), ProjectSettings.GameTitle, GameSettings.Global.OnlineUser.UserName), string.Format(StringsBase.Get("msg_emailinvitesubject"), ProjectSettings.GameTitle), lastSearchUserName);
                motherScreen.ExitScreen();
            }
        }

        private void menuItem_DeleteSelected(object sender, EventArgs e)
        {
            ThinPivotItem item = (ThinPivotItem)sender;
            if (item != null)
            {
                GameSettingsBase.OnlineFriend friend = (GameSettingsBase.OnlineFriend)item.Object;
                // The answer to the question arrives later through an event, so the target friend
                // and its row are remembered here.
                friendIDToRemove = friend.UserID;
                menuItemIndexToRemove = menuItems.IndexOf(item);
                GameSettings.Global.DisplayQuestionMessageEH += new GameSettingsBase.DisplayQuestionEventHandler(Global_RemoveQuestionMessageEH);
                GameSettings.Global.DisplayQuestionMessage(StringsBase.Get("msg_removefriend_title"), string.Format(StringsBase.Get("msg_removefriend_text"), friend.DisplayName), StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"));
            }
        }

        void Global_RemoveQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
        {
            GameSettings.Global.DisplayQuestionMessageEH -= new GameSettingsBase.DisplayQuestionEventHandler(Global_RemoveQuestionMessageEH);
            if (e.result == GameSettingsBase.DisplayQuestionResult.Yes)
            {
                // On Yes, the friend is removed on the service, then from the global list, then
                // its row at the saved index is removed. With one friend per ID, this keeps
                // menuItems at friends + 1, so Draw does not rebuild.
                GameSettings.Global.GlobalServices.RemoveFriend(GameSettings.Global.OnlineUserID, GameSettings.Global.OnlineUserKey, friendIDToRemove.ToString(), MexondGamesServices.MexondGamesServiceReference.UserServiceEnum.Trial, GameSettings.Global.GameId);
                GameSettings.Global.OnlineFriends.RemoveAll(x => x.UserID == friendIDToRemove);
                menuItems.RemoveAt(menuItemIndexToRemove);
            }
        }

        #region Resolution Changed

        public override void ResolutionChanged()
        {
            // Vertical scrolling uses two columns, left to right. Otherwise rows run top to
            // bottom: four on a landscape phone and six elsewhere.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = GameSettings.Global.IsPhone && GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y ? 4 : 6;
            }
            base.ResolutionChanged();
        }

        #endregion

        #region Input

        public override void HandleInput(InputState _input, Vector2 _position)
        {
            base.HandleInput(_input, _position);
        }
        #endregion

        #region Update and Draw

        public override void Update(float _elapsedTime)
        {
            base.Update(_elapsedTime);
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            // The list is rebuilt when it is empty or when its count differs from friends + 1 (the
            // extra one is the add row). For example, three friends need four items.
            if (menuItems == null || menuItems.Count == 0 || (GameSettings.Global.OnlineFriends != null && menuItems.Count != GameSettings.Global.OnlineFriends.Count + 1))
            {
                if (GameSettings.Global.OnlineFriends != null)
                {
                    // No rebuild happens while the friends list is being fetched or while
                    // OnlineFriends is null; the loading label is drawn instead.
                    if (GameSettings.Global.CurrentWebServiceUserAction != GameSettingsBase.WebServiceUserAction.getfriends)
                    {
                        Rectangle backRec = BattleScreen.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;
                        Rectangle delRec = BattleScreen.BattleMenuMaterial.GetTileByName("menuitem_delete").SourceRectangle;
                        Rectangle plusRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_plus").SourceRectangle;

                        // The add row comes first, with the plus icon and a null Object. Friend
                        // rows follow, each with the delete icon and its friend as the Object.
                        menuItems.Clear();

                        ThinPivotItem menuItem = new ThinPivotItem(null, this, BattleScreen.BattleMenuMaterial.Texture, plusRec, backRec, null);
                        menuItem.Selected += new EventHandler<EventArgs>(menuItem_addFriend_Selected);
                        AddMenuItem(menuItem);

                        foreach (GameSettingsBase.OnlineFriend item in GameSettings.Global.OnlineFriends)
                        {
                            menuItem = new ThinPivotItem(item.DisplayName, this, BattleScreen.BattleMenuMaterial.Texture, delRec, backRec, item);
                            // Every friend row gets the delete handler; only select mode adds the
                            // Selected handler.
                            menuItem.ButtonInButtonSelected += new EventHandler<EventArgs>(menuItem_DeleteSelected);
                            if (selectMode)
                            {
                                menuItem.Selected += new EventHandler<EventArgs>(menuItem_Selected);
                            }
                            AddMenuItem(menuItem);
                        }
                        // Re-running ResolutionChanged lays out the freshly added rows.
                        ResolutionChanged();
                    }
                }

                // This frame always shows the loading label, even right after a rebuild; the
                // matched list is drawn from the next frame on.
                alpha = 0;
                DrawingManager.DrawOnHudLayer(font, "Loading..", _position, titleColor, 0, Vector2.Zero, GameSettings.Global.MenuScale * categoryFontScale, SpriteEffects.None, 0, 1);

            }
            else
            {
                base.Draw(_spriteBatch, _position, _selected);
                // While a friend search runs, the loading texture is drawn centered on the screen
                // over the list, faded by the category's alpha.
                if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.findfriend)
                {
                    DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture, new Vector2(GameSettings.Global.screenResolution.X * .5f, GameSettings.Global.screenResolution.Y * .5f), null, Color.White * alpha, 0f, new Vector2(GameSettings.Global.LoadingTexture.Width * .5f, GameSettings.Global.LoadingTexture.Height * .5f), GameSettings.Global.Scale, SpriteEffects.None, 0f, 1);
                }
            }
        }
        #endregion
    }
}
