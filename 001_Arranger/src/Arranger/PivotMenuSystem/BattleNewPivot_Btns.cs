/*
 * Builds the button list for the "new battle" pivot and turns each button press into a request to
 * the shared game services or a new screen. Load runs on a background thread from LoadContent,
 * fills the list, applies the layout and then calls the base load. Friends, random opponent and
 * search each subscribe a completion handler on GameSettings.Global, and each handler unsubscribes
 * itself first so it runs once per request. On success the handler queues the next screen and
 * closes the pivot's mother screen. lastSearchUserName carries the search text from TryFindFriend
 * through to the not-found and invite handlers.
 */
using System;
using System.Linq;
using FloodedRenderEngine.General;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using FloodedRenderEngine.IO;
using FloodedRenderEngine.Sprites;
using FloodedRenderEngine.Drawing;
using FloodedRenderEngine.Drawing.RenderTarget;
using FloodedRenderEngine.Contents.Texture;
using FloodedRenderEngine.Contents.Animation;
using FloodedRenderEngine.Tiles;
using BriteTo_ArrangerGame.CompanyLogoScreens;
using SharedClasses.PivotMenuSystem;
using SharedClasses;

namespace Arranger.PivotMenuSystem
{
    class BattleNewPivot_Btns : PivotCategory
    {
        /// <summary>
        /// When true, Load only clears the list and adds no buttons of its own.
        /// </summary>
        bool socialmediabtns = false;

        public BattleNewPivot_Btns(string _name, bool _socialmediabtns, PivotMenuScreenBase _motherScreen)
            : base(_name, _motherScreen)
        {
            socialmediabtns = _socialmediabtns;
            // Halving the Y of spacing and size gives thin rows; for example, a base item height
            // of 100 becomes 50 and its spacing is halved the same way.
            this.menuItemSpacing = new Vector2(this.menuItemSpacing.X, this.menuItemSpacing.Y * 0.5f);
            this.menuItemSize = new Vector2(this.menuItemSize.X, this.menuItemSize.Y * 0.5f);
            sortDirection = SortDirection.TopToBottom;
        }

        public override void LoadContent(ContentManager _content)
        {
            // Load runs on a new thread, so this returns before the buttons exist and the list can
            // be empty for the first frames.
            System.Threading.Thread loadingThread = new System.Threading.Thread(delegate() { Load(_content); });
            loadingThread.Start();
        }

        void Load(ContentManager _content)
        {
            // Clearing first keeps a repeated load from adding the same three buttons twice.
            this.menuItems.Clear();
            PivotMenuItem pivotItem;

            // All three buttons share one long background tile and differ only in icon, label and
            // handler.
            Rectangle item_src = BattleScreen.BattleMenuMaterial.GetTileByName("menuitem_long").SourceRectangle;

            if (!socialmediabtns)
            {
                Rectangle _friendIcon_srcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_friend").SourceRectangle;
                pivotItem = new ThinPivotItem(StringsBase.Get("btn_friends"), this, BattleScreen.BattleMenuMaterial.Texture, _friendIcon_srcRec, item_src, null);
                pivotItem.Selected += new EventHandler<EventArgs>(friends_Selected);
                AddMenuItem(pivotItem);

                Rectangle _randomIcon_srcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_ranomop").SourceRectangle;
                pivotItem = new ThinPivotItem(StringsBase.Get("btn_randomopponent"), this, BattleScreen.BattleMenuMaterial.Texture, _randomIcon_srcRec, item_src, null);
                pivotItem.Selected += new EventHandler<EventArgs>(randomOpponent_Selected);
                AddMenuItem(pivotItem);

                Rectangle _searchIcon_srcRec = BattleScreen.BattleMenuMaterial.GetTileByName("ico_search").SourceRectangle;
                pivotItem = new ThinPivotItem(StringsBase.Get("btn_search"), this, BattleScreen.BattleMenuMaterial.Texture, _searchIcon_srcRec, item_src, null);
                pivotItem.Selected += new EventHandler<EventArgs>(search_Selected);
                AddMenuItem(pivotItem);
            }
            
            // Layout is set before the base load so the new items are placed with the current row
            // or column limits.
            ResolutionChanged();
            base.LoadContent(_content);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
        }


        public override void ResolutionChanged()
        {
            // Vertical scrolling lays items left to right in two columns; horizontal scrolling
            // stacks them top to bottom with six rows, or four on a phone whose screen is wider
            // than tall.
            if (motherScreen.scrollDirection == PivotMenuScreenBase.ScrollDirection.Vertical)
            {
                sortDirection = SortDirection.LeftToRight;
                maxColumns = 2;
            }
            else
            {
                sortDirection = SortDirection.TopToBottom;
                maxRows = 6;
                if (GameSettings.Global.IsPhone)
                {
                    if (GameSettings.Global.screenResolution.X > GameSettings.Global.screenResolution.Y)
                        maxRows = 4;
                }
            }
            base.ResolutionChanged();
        }

        public override void Draw(SpriteBatch _spriteBatch, Vector2 _position, bool _selected)
        {
            base.Draw(_spriteBatch, _position, _selected);

            // While a friend search is pending, a loading image is drawn at the screen centre; its
            // origin is half its size, so it is centred there and fades with the pivot.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.findfriend)
            {
                DrawingManager.DrawOnHudLayer(GameSettings.Global.LoadingTexture,
                    new Vector2(GameSettings.Global.screenResolution.X * 0.5f, GameSettings.Global.screenResolution.Y * 0.5f), null,
                    Color.White * this.alpha, 0, new Vector2(GameSettings.Global.LoadingTexture.Width * 0.5f, GameSettings.Global.LoadingTexture.Height * 0.5f),
                    GameSettings.Global.Scale, SpriteEffects.None, 0, 1);
            }
        }

        void friends_Selected(object sender, EventArgs e)
        {
            // A selected friend leads to friendScreen_SelectFriendEH, which opens a new puzzle
            // battle with that friend and closes this menu.
            FriendsScreen friendsScreen = new FriendsScreen(true);
            friendsScreen.SelectFriendEH += new EventHandler<FriendsScreen.SelectFriendEventArgs>(friendScreen_SelectFriendEH);
            motherScreen.ScreenManager.AddScreen(friendsScreen);
        }

        void friendScreen_SelectFriendEH(object sender, FriendsScreen.SelectFriendEventArgs e)
        {
            motherScreen.ScreenManager.AddScreen(new BattlesScreen_new_puzzle(e.Friend));
            motherScreen.ExitScreen();
        }

        void contact_Selected(object sender, EventArgs e)
        {
            throw new Exception("Not implemented!");
        }

        void randomOpponent_Selected(object sender, EventArgs e)
        {
            // A random game is only requested when no other web action is running, so repeated
            // taps do not stack requests or handlers.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
            {
                GameSettings.Global.GlobalServices_JoinRandomGameCompletedEH += new MexondGamesServices.TurnInfoEventHandler(Global_GlobalServices_JoinRandomGameCompletedEH);
                // The map is a random entry of the first puzzle list: Next(Count) returns 0 to
                // Count-1, so that list needs at least one item.
                GameSettings.Global.GlobalServices_Turn_JoinRandomGame(GameSettings.PuzzleLists[0].PuzzleItems[RandomMath.Random.Next(GameSettings.PuzzleLists[0].PuzzleItems.Count)].Name);
            }
        }

        void Global_GlobalServices_JoinRandomGameCompletedEH(object sender, MexondGamesServices.TurnInfoEventArgs e)
        {
            // Unsubscribing first means a failed or later reply does not call this pivot again.
            GameSettings.Global.GlobalServices_JoinRandomGameCompletedEH -= new MexondGamesServices.TurnInfoEventHandler(Global_GlobalServices_JoinRandomGameCompletedEH);
            if (e == null || e.turnInfo == null)
            {
                GameSettings.Global.DisplayMessage("Something went wrong.. :(  Please try again!");
                return;
            }
            // With fewer than two player IDs the game has no opponent yet, so the player is told
            // to wait and the menu still closes below.
            if (e.turnInfo.playerIDs.Length < 2)
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_waitforopponent"));
            }
            else
            {
                //Open the battle puzzle
                PuzzleListItem puzzleItem = null;
                // The map name from the reply is looked up across all lists; break leaves only the
                // inner loop, so a match in a later list replaces an earlier one, and with no
                // match LoadingScreen receives null.
                for (int i = 0; i < GameSettings.PuzzleLists.Length; i++)
                {
                    if (GameSettings.PuzzleLists[i] != null)
                    {
                        for (int j = 0; j < GameSettings.PuzzleLists[i].PuzzleItems.Count; j++)
                        {
                            if (GameSettings.PuzzleLists[i].PuzzleItems[j] != null && GameSettings.PuzzleLists[i].PuzzleItems[j].Name == e.turnInfo.mapName)
                            {
                                puzzleItem = GameSettings.PuzzleLists[i].PuzzleItems[j];
                                break;
                            }
                        }
                    }
                }
                motherScreen.ScreenManager.AddScreen(new LoadingScreen(puzzleItem, false, e.turnInfo.turnID, 0));
            }
            motherScreen.ExitScreen();
        }

        /// <summary>
        /// The trimmed entry is kept so the result handler can test it as an e-mail and use
        /// it as the invite recipient.
        /// </summary>
        private string lastSearchUserName;

        void search_Selected(object sender, EventArgs e)
        {
            // The callback only acts once the mother screen has finished its transition and the
            // box was not cancelled.
            if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
            {
                Input_MessageBox.Show(string.Format("{0} / {1}", StringsBase.Get("title_username"), StringsBase.Get("title_email")), "", "", false, StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"),
                    new Input_MessageBoxEventHandler(delegate(object senderi, Input_MessageBoxEventArgs ei)
                    {
                        if (motherScreen.TransitionPosition == 0f && !ei.Canceled)
                        {
                            TryFindFriend(ei.Result);
                        }
                    }));
            }
        }

        private void TryFindFriend(string username)
        {
            if (username == null)
                return;
            // Surrounding spaces are trimmed before the checks, so " ab " counts as two
            // characters.
            string user = username.Trim();

            if (GameSettingsBase.ContainsIlligalEmailCharacter(user))
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nousername"));
                return;
            }
            // At least three characters are needed; "ab" shows the no-user message and "abc"
            // starts a search. The text is stored even if a web action is already running and no
            // search starts.
            if (user.Length > 2)
            {
                lastSearchUserName = user;
                if (GameSettings.Global.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none)
                {
                    GameSettings.Global.GlobalServices_FindFriendCompletedEH += new MexondGamesServices.UserDataEventHandler(Global_GlobalServices_FindFriendCompletedEH);
                    GameSettings.Global.GlobalServices_FindFriend(user, false);
                }
            }
            else
            {
                GameSettings.Global.DisplayMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nousername"));
            }
        }

        void Global_GlobalServices_FindFriendCompletedEH(object sender, MexondGamesServices.UserDataEventArgs e)
        {
            GameSettings.Global.GlobalServices_FindFriendCompletedEH -= new MexondGamesServices.UserDataEventHandler(Global_GlobalServices_FindFriendCompletedEH);
            // A missing reply, missing user name or any error all count as not found.
            if (e == null || e.userData == null || e.userData.UserName == null || e.userData.Error != null)
            {
                //Check if the user is searching for an email
                if (GameSettings.Global.IsValidEmail(lastSearchUserName))
                {
                    GameSettings.Global.DisplayQuestionMessageEH += new GameSettingsBase.DisplayQuestionEventHandler(Global_DisplayQuestionMessageEH);
                    GameSettings.Global.DisplayQuestionMessage(StringsBase.Get("msg_nouser_title"), StringsBase.Get("msg_nouseremail_sendinvite"), StringsBase.Get("btn_ok"), StringsBase.Get("btn_cancel"));
                }
                else
                {
                    GameSettings.Global.DisplayMessage(
                        StringsBase.Get("msg_nouser_title"),
                        StringsBase.Get("msg_nousername"));
                }
            }
            else
            {
                // A found user becomes an OnlineFriend from the returned ID and name, and a new
                // puzzle battle opens with them.
                motherScreen.ScreenManager.AddScreen(new BattlesScreen_new_puzzle(new GameSettingsBase.OnlineFriend() { UserID = e.userData.UserID, DisplayName = e.userData.UserName }));
                motherScreen.ExitScreen();
            }
        }

        void Global_DisplayQuestionMessageEH(object sender, GameSettingsBase.DisplayQuestionEventArgs e)
        {
            GameSettings.Global.DisplayQuestionMessageEH -= new GameSettingsBase.DisplayQuestionEventHandler(Global_DisplayQuestionMessageEH);
            // Only Yes opens the mail composer and closes the menu; any other answer leaves the
            // menu open.
            if (e.result == GameSettingsBase.DisplayQuestionResult.Yes)
            {
                string _txt = StringsBase.Get("msg_emailinvite");
                string _subject = StringsBase.Get("msg_emailinvitesubject");
                // The body is formatted with the game title and the player's own name, the subject
                // with the game title, and the stored search text is the recipient.
                GameSettings.Global.OpenComposeEmail(string.Format(_txt, ProjectSettings.GameTitle, GameSettings.Global.OnlineUser.UserName), string.Format(_subject, ProjectSettings.GameTitle), lastSearchUserName);
                motherScreen.ExitScreen();
            }
        }
    }
}
