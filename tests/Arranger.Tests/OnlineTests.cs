/*
 * Runs the online account and battle flows through the game's own screens and service calls, with
 * tests in the shared game collection. Taps are handed straight to a screen's HandleInput with the
 * game's InputState set up as a click, and only while no service call runs. Dialogs read their
 * answers from console input and print to console output, which a synchronized writer collects for
 * Expect to scan in order. Each test makes fresh users with random names through a separate
 * client, which also sets up games and checks what the server holds. Battles are played by placing
 * pieces with the piece panel's AddImage on the game's thread and reading the board back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using MexondGamesServices;
using MexondGamesServices.MexondGamesServiceReference;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using SharedClasses;
using SharedClasses.Helpers;
using SharedClasses.PivotMenuSystem;
using Arranger.PivotMenuSystem;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// The online jobs: sign in, create user, forgot password, user home, friends and battles,
    /// through the screens' own handlers against the in-memory game server. Dialogs are answered
    /// on standard input and read back from standard output.
    /// </summary>
    [Collection("Game")]
    public class OnlineTests : IDisposable
    {
        /// <summary>
        /// The shared fixture; game state is read and changed only through its Run and WaitUntil.
        /// </summary>
        readonly GameFixture game;
        /// <summary>
        /// Collects everything written to the console during one test; a new instance is made for
        /// each test.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        /// <summary>
        /// The console output in place when the test starts, put back by Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;
        /// <summary>
        /// Dialog threads and the game's thread write through this wrapper at the same time, and
        /// Shown locks it while it reads log.
        /// </summary>
        readonly TextWriter shared;
        /// <summary>
        /// Offset in log where Expect's next search starts; it moves past each matched dialog, so
        /// the same text has to appear again to match twice.
        /// </summary>
        int expected;

        public OnlineTests(GameFixture _game)
        {
            game = _game;
            // Waits for the main menu to exist and the logo screen to be gone, allowing 60 seconds
            // for a first start.
            game.WaitUntil(() => game.ScreenManager != null && game.ScreenManager.GetScreens().Any(s => s is MainMenuScreen)
                && !game.ScreenManager.GetScreens().Any(s => s is LogoScreen), 60);
            ToMainMenu();
            // Output is captured only once the menu is reached, so start-up text stays out of log.
            Console.SetOut(shared = TextWriter.Synchronized(log));
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Empty input makes any dialog still open read end of input instead of waiting on the
            // console.
            Console.SetIn(new StringReader(""));
            ToMainMenu();
        }

        #region Helpers

        /// <summary>What the game has written so far; the dialogs write from threads of their own.</summary>
        string Shown()
        {
            lock (shared)
                return log.ToString();
        }

        static GameSettings Settings
        {
            get { return GameSettings.Global; }
        }

        static bool Idle
        {
            // True while no service call is running, as the game itself tracks it.
            get { return Settings.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none; }
        }

        void ToMainMenu()
        {
            game.Run(() => game.ScreenManager.ExitScreens(typeof(MainMenuScreen)));
            // Waits for one screen and no running call, so a new test never starts during a call
            // left from the last one.
            game.WaitUntil(() => game.ScreenManager.NrOfScreens() == 1 && Idle);
        }

        /// <summary>
        /// Walks base types for private fields declared higher up; instance fields only, and a
        /// missing name throws with the type's name.
        /// </summary>
        static T Get<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>Adds the screen and waits until it has come on.</summary>
        T Push<T>(T screen) where T : GameScreenBase
        {
            // Adding happens between frames; WaitForScreen then waits for the screen to finish
            // coming on.
            game.Run(() => game.ScreenManager.AddScreen(screen));
            return WaitForScreen<T>();
        }

        T WaitForScreen<T>() where T : GameScreenBase
        {
            T screen = null;
            // Takes the last instance of T that is not exiting and passes once its transition
            // position is 0, that is fully on; the lambda's assignment carries it out.
            game.WaitUntil(() => (screen = game.ScreenManager.GetScreens().OfType<T>().LastOrDefault(s => !s.IsExiting)) != null
                && screen.TransitionPosition == 0f);
            return screen;
        }

        /// <summary>
        /// A tap, handed to the screen as the game's input on a frame when every service call is
        /// answered: the user screens and the battles list take no tap while one runs, and a slow
        /// frame can bring a screen on before its calls return.
        /// </summary>
        void Tap(Action<InputState> handleInput, Vector2 at)
        {
            game.WaitUntil(() =>
            {
                // Skips frames while a call runs, because some screens ignore taps until every
                // call has been answered.
                if (!Idle)
                    return false;
                // Uses the game's own InputState and sets the click and the first touch position,
                // since handlers may read either.
                InputState input = Settings.GetInputState();
                input.NewClick = true;
                input.ClickPosition = at;
                InputStateBase.TouchStates[0].Position = at;
                try
                {
                    handleInput(input);
                }
                finally
                {
                    // Cleared even if the handler throws, so the click is not seen again on later
                    // frames.
                    input.NewClick = false;
                }
                return true;
            });
        }

        void Tap(GameScreenBase screen, Rectangle area)
        {
            // Taps the centre of the given area.
            Tap(screen.HandleInput, area.Center.ToVector2());
        }

        /// <summary>Types the text into a field's dialog and presses its OK button.</summary>
        void Fill(GameScreenBase screen, int field, string text)
        {
            // The text goes into the field's dialog, and the next line presses its OK button.
            Console.SetIn(new StringReader(text + "\n1\n"));
            Tap(screen, Get<Rectangle[]>(screen, "input_Rec")[field]);
            // Done once the dialog has closed and the screen's field holds exactly the typed text.
            game.WaitUntil(() => !Input_MessageBox.IsOpen && Get<string[]>(screen, "inputValues")[field] == text);
        }

        void Press(GameScreenBase screen, int button)
        {
            // Presses the screen's button by its index in the buttons helper.
            Tap(screen, Get<ButtonsHelper>(screen, "buttons")[button].TouchArea);
        }

        /// <summary>
        /// Waits until a dialog shown since the last one expected has shown the text and has been
        /// closed, and the game's text field has taken its answer: the field's dialog runs its
        /// button after it has printed its end of input.
        /// </summary>
        void Expect(string text)
        {
            game.WaitUntil(() =>
            {
                string shown = Shown();
                // Searches only from expected onward, so texts from earlier dialogs cannot match
                // again.
                int at = shown.IndexOf(text, expected, StringComparison.Ordinal);
                int end = at < 0 ? -1 : shown.IndexOf("[Android] End of input", at, StringComparison.Ordinal);
                // Matches only after the end-of-input line that follows the text, and only when no
                // input dialog is still open.
                if (end < 0 || Input_MessageBox.IsOpen)
                    return false;
                // With the text at 500 and the end line at 540, the next search starts at 541.
                expected = end + 1;
                return true;
            });
        }

        /// <summary>Runs one call on the server through a client of its own and returns its answer.</summary>
        static E Server<E>(string completedEvent, Action<GlobalServices> call) where E : class
        {
            // A client of its own, so its answers never reach the game's client or change the
            // game's settings.
            GlobalServices client = new GlobalServices();
            E answer = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                Action<object, E> handler = (sender, e) =>
                {
                    answer = e;
                    done.Set();
                };
                EventInfo completed = typeof(GlobalServices).GetEvent(completedEvent);
                // The event is found by name, and the lambda is turned into the event's own
                // handler type, since an Action cannot be added to it directly.
                completed.AddEventHandler(client, Delegate.CreateDelegate(completed.EventHandlerType, handler.Target, handler.Method));
                call(client);
                // Fails after ten seconds with the event's name as the message.
                Assert.True(done.Wait(10000), completedEvent);
            }
            return answer;
        }

        static UserData NewUser(string password)
        {
            // Twelve hex digits of a new GUID make a name unlikely to clash with users from other
            // tests on the same server.
            string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // A null Error means the server created the user.
            UserData user = Server<UserDataEventArgs>("CreateUserCompletedEvent", c => c.CreateUser(name, name + "@example.com", password, Settings.GameId)).userData;
            Assert.Null(user.Error);
            return user;
        }

        void SignInAs(UserData user, string password)
        {
            // Signs in through the game's own call, then waits for that user's ID to arrive.
            game.Run(() => Settings.GlobalServices_SignIn(user.UserName, password));
            game.WaitUntil(() => Idle && Settings.OnlineUser != null && Settings.OnlineUser.UserID == user.UserID);
        }

        void SignOut()
        {
            game.Run(() =>
            {
                // Signs out only when a user is signed in, then waits for no user and no running
                // call.
                if (Settings.OnlineUser != null)
                    Settings.GlobalServices_SignOut();
            });
            game.WaitUntil(() => Idle && Settings.OnlineUser == null);
        }

        static List<PivotMenuItem> Items(PivotMenuScreenBase screen, int category)
        {
            return Get<List<PivotMenuItem>>(Get<List<PivotCategory>>(screen, "categories")[category], "menuItems");
        }

        /// <summary>Waits until the list holds that many items and each has been drawn.</summary>
        void WaitDrawn(List<PivotMenuItem> items, int count)
        {
            // Passes when the list has exactly count items and each item's draw position X is
            // above -1000.
            game.WaitUntil(() => items.Count == count && items.All(i => Get<Vector2>(i, "lastDrawPosition").X > -1000));
        }

        void TapItem(PivotMenuItem item, string at = "lastDrawPosition")
        {
            // Only lastDrawPosition gets a 10-pixel offset to land inside the item; other named
            // positions are tapped exactly. The item's own HandleInput is called with false.
            Tap(input => item.HandleInput(input, false), Get<Vector2>(item, at) + (at == "lastDrawPosition" ? new Vector2(10) : Vector2.Zero));
        }

        static string PuzzleName(int index)
        {
            return GameSettings.PuzzleLists[0].PuzzleItems[index].Name;
        }

        static int NewGame(UserData user, UserData opponent, string map)
        {
            // Creates a game with the opponent as an OtherFriend and returns the new turn's ID.
            return Server<TurnInfoEventArgs>("Turn_NewGameCompletedEvent", c => c.Turn_NewGame(user.UserID, user.UserKey, opponent.UserID.ToString(),
                opponent.UserName, UserServiceEnum.OtherFriend, map, Settings.GameId)).turnInfo.turnID;
        }

        static TurnInfo JoinRandom(UserData user, string map)
        {
            return Server<TurnInfoEventArgs>("Turn_JoinRandomGameCompletedEvent", c => c.Turn_JoinRandomGame(user.UserID, user.UserKey, map, Settings.GameId)).turnInfo;
        }

        static TurnData ServerGame(UserData user, int turnId)
        {
            return Server<TurnDataEventArgs>("Turn_GetGameCompletedEvent", c => c.Turn_GetGame(user.UserID, user.UserKey, turnId, Settings.GameId)).turnData;
        }

        LoginScreen OpenLogin()
        {
            // Signs out first so the sign-in screen shows its sign-in mode, then waits for that
            // mode to fade fully in.
            SignOut();
            LoginScreen login = Push(new LoginScreen());
            game.WaitUntil(() => Get<float>(login, "loginMode_alpha") == 1f);
            return login;
        }

        #endregion

        #region Users

        [Fact]
        public void SignInRefusesEmptyFieldsAndShowsTheServersErrorsThenSignsIn()
        {
            UserData user = NewUser("secret1");
            LoginScreen login = OpenLogin();
            // A format string with one slot for the field's name, used for each empty-field
            // message.
            string incorrect = Get<string>(login, "incorrectString");

            // With both fields empty, the user-name field is reported first; the password is
            // checked only once a name is given.
            Press(login, 0);
            Expect(string.Format(incorrect, Get<string>(login, "userNameString")));
            Fill(login, 0, user.UserName);
            Press(login, 0);
            Expect(string.Format(incorrect, Get<string>(login, "passWordString")));

            Fill(login, 1, "wrong1");
            Press(login, 0);
            Expect("Wrong password.");
            Fill(login, 0, "nobody" + user.UserName);
            Press(login, 0);
            Expect("Unknown user name or e-mail.");
            // A failed sign-in keeps the auto-created user and leaves the sign-in screen open.
            game.Run(() => Assert.True(Settings.OnlineUser.IsAutoCreated && !login.IsExiting));

            Fill(login, 0, user.UserName);
            Fill(login, 1, "secret1");
            Press(login, 0);
            game.WaitUntil(() => login.IsExiting && Settings.OnlineUser.UserID == user.UserID && !Settings.OnlineUser.IsAutoCreated);
        }

        [Fact]
        public void CreateUserFromTheSignInScreenSignsTheNewUserIn()
        {
            LoginScreen login = OpenLogin();
            // Button 1 of the sign-in screen opens the create-user screen.
            Press(login, 1);
            CreateUserScreen create = WaitForScreen<CreateUserScreen>();
            string name = "c" + Guid.NewGuid().ToString("N").Substring(0, 12);

            Fill(create, 0, name);
            Fill(create, 1, name + "@example.com");
            Fill(create, 2, "pass1");
            Press(create, 0);

            game.WaitUntil(() => create.IsExiting && login.IsExiting && Settings.OnlineUser.UserName == name && !Settings.OnlineUser.IsAutoCreated);
            // Signing in by e-mail on a separate client returns the same user ID the game now
            // holds.
            UserData signedIn = Server<UserDataEventArgs>("SignInCompletedEvent", c => c.SignIn(name + "@example.com", "pass1", Settings.GameId)).userData;
            Assert.Equal(Settings.OnlineUserID, signedIn.UserID);
        }

        [Fact]
        public void CreateUserChecksLengthsCharactersAndEmailAndShowsTheServersError()
        {
            UserData taken = NewUser("pass1");
            LoginScreen login = OpenLogin();
            CreateUserScreen create = Push(new CreateUserScreen());
            string userName = Get<string>(create, "userNameString");
            string allowed = Get<string>(create, "onlyAZ09SpecialString");
            int min = Settings.username_MinNrOfCharacters, max = Settings.username_MaxNrOfCharacters;

            // Refused as typed: the field keeps its value.
            Fill(create, 0, "ab");
            // The space makes the dialog refuse the name; the list of allowed special characters
            // is empty for names.
            Console.SetIn(new StringReader("bad name\n1\n"));
            Tap(create, Get<Rectangle[]>(create, "input_Rec")[0]);
            Expect(string.Format(allowed, ""));
            Console.SetIn(new StringReader("pass word\n1\n"));
            Tap(create, Get<Rectangle[]>(create, "input_Rec")[2]);
            // For passwords the message lists a comma followed by the allowed special characters.
            Expect(string.Format(allowed, "," + Settings.password_AllowedSpecialCharacters));
            // Refused input leaves the fields as they were.
            game.Run(() => Assert.Equal(new[] { "ab", "", "" }, Get<string[]>(create, "inputValues")));

            Press(create, 0);
            Expect(string.Format(Get<string>(create, "minimumCharactersString"), userName, min));
            // With the password now too short and a valid user name, the password's length is
            // reported next.
            Fill(create, 2, "pa");
            Fill(create, 0, "abc");
            Press(create, 0);
            Expect(string.Format(Get<string>(create, "minimumCharactersString"), Get<string>(create, "passWordString"), min));
            Fill(create, 2, "pass1");
            // One character over the maximum makes the name too long.
            Fill(create, 0, new string('a', max + 1));
            Press(create, 0);
            Expect(string.Format(Get<string>(create, "maxCharactersString"), userName, max));

            Fill(create, 0, taken.UserName);
            string incorrectEmail = string.Format(Get<string>(create, "incorrectString"), Get<string>(create, "emailString"));
            // Neither address passes the e-mail check that runs when the form is sent.
            foreach (string email in new[] { "a@b", "ab.cd" })
            {
                Fill(create, 1, email);
                Press(create, 0);
                Expect(incorrectEmail);
            }
            // A space in the address is refused while typing.
            Console.SetIn(new StringReader("a b@c.d\n1\n"));
            Tap(create, Get<Rectangle[]>(create, "input_Rec")[1]);
            Expect(incorrectEmail);
            Fill(create, 1, "new" + taken.UserName + "@example.com");
            Press(create, 0);
            // The server, not the screen, refuses a taken name; the screen stays open and the user
            // stays auto-created.
            Expect("The user name is already taken.");
            game.Run(() => Assert.True(Settings.OnlineUser.IsAutoCreated && !create.IsExiting));
        }

        [Fact]
        public void ForgotPasswordSendsForAKnownUserAndShowsTheServersErrorForAnUnknownOne()
        {
            UserData user = NewUser("pass1");
            LoginScreen login = OpenLogin();
            // Button 2 of the sign-in screen opens the forgot-password screen.
            Press(login, 2);
            ForgotPasswordScreen forgot = WaitForScreen<ForgotPasswordScreen>();

            ForgotPasswordEventArgs answer = null;
            // Listens on the game's own client to get the server's answer to the screen's call.
            ForgotPasswordEventHandler heard = (sender, e) => answer = e;
            Settings.GlobalServices.ForgotPasswordCompletedEvent += heard;
            Fill(forgot, 0, user.UserName);
            // Only output written after this point is checked for a dialog.
            int sent = Shown().Length;
            Press(forgot, 0);
            game.WaitUntil(() => answer != null && !Get<bool>(forgot, "processingRequest"));
            Settings.GlobalServices.ForgotPasswordCompletedEvent -= heard;
            // Gives any dialog time to print before the output is checked.
            Thread.Sleep(200);
            Assert.Null(answer.error);
            Assert.DoesNotContain("[Android] Dialog", Shown().Substring(sent));

            Fill(forgot, 0, "nobody" + user.UserName);
            Press(forgot, 0);
            Expect("Unknown user name or e-mail.");
        }

        [Fact]
        public void UserHomeOpensTheBattlesAndSignsOut()
        {
            UserData user = NewUser("pass1");
            SignInAs(user, "pass1");
            UserHomeScreen home = Push(new UserHomeScreen());
            // Button 2 opens the battles; button 0 signs out.
            Press(home, 2);
            game.WaitUntil(() => home.IsExiting && game.ScreenManager.GetScreens().Any(s => s is BattleScreen));
            ToMainMenu();

            home = Push(new UserHomeScreen());
            Press(home, 0);
            game.WaitUntil(() => home.IsExiting && Settings.OnlineUser == null && Settings.OnlineUserKey == null);
        }

        [Fact]
        public void EmailsNamesAndPasswordsAreCheckedCharacterByCharacter()
        {
            Assert.True(Settings.IsValidEmail("ann.lee+x@mail.example.com"));
            // Null, empty, missing parts, two @ signs and a space are each refused.
            foreach (string email in new[] { null, "", "ann", "ann@", "@mail.com", "ann@mail", "ann@.com", "ann@mail.", "a@b@c.com", "ann lee@mail.com" })
                Assert.False(Settings.IsValidEmail(email), email);
            Assert.False(GameSettingsBase.ContainsIlligalUsernameCharacter("Ann1970"));
            Assert.True(GameSettingsBase.ContainsIlligalUsernameCharacter("ann_1970") && GameSettingsBase.ContainsIlligalUsernameCharacter("Anné"));
            Assert.False(GameSettingsBase.ContainsIlligalPasswordCharacter("p4SS" + Settings.password_AllowedSpecialCharacters));
            Assert.True(GameSettingsBase.ContainsIlligalPasswordCharacter("pass word") && GameSettingsBase.ContainsIlligalPasswordCharacter("pass,1"));
            Assert.False(GameSettingsBase.ContainsIlligalEmailCharacter("a.b-c+d_e@x.y"));
            Assert.True(GameSettingsBase.ContainsIlligalEmailCharacter("a,b@x.y"));
            // Where a phone number may stand for the e-mail, one with its country code passes.
            Assert.True(Input_MessageBox.ValidateCharSet("+46 70-123 45 67", Input_MessageBox.CharacterSet.emailorphone, false));
        }

        [Fact]
        public void ServiceCallsShowTheirActionUntilAllAreAnsweredAndReportFailures()
        {
            UserData me = NewUser("pass1");
            SignInAs(me, "pass1");
            game.Run(() =>
            {
                // Cleared so that the answers can be seen to have arrived.
                Settings.OnlineFriends = null;
                Settings.Turn_MyTurn = null;
                GameplayScreen.GetGameFailed = false;
                Settings.GlobalServices_GetFriends();
                // The current action names the latest call made; the later call replaces it.
                Assert.Equal(GameSettingsBase.WebServiceUserAction.getfriends, Settings.CurrentWebServiceUserAction);
                Settings.GlobalServices_Turn_GetGames(false, true);
                // No game has turn ID -1, so this call fails.
                Settings.GlobalServices_Turn_GetGame(-1, false, false);
                Assert.Equal(GameSettingsBase.WebServiceUserAction.turn_getgame, Settings.CurrentWebServiceUserAction);
            });
            game.WaitUntil(() =>
            {
                // Checked on every pass: the game must not turn idle before the failed call has
                // been reported.
                Assert.False(Idle && !GameplayScreen.GetGameFailed);
                return Idle;
            });
            game.Run(() => Assert.True(Settings.OnlineFriends.Count == 0 && Settings.Turn_MyTurn.Length == 0 && GameplayScreen.GetGameFailed));
            GameplayScreen.GetGameFailed = false;

            SignOut();
            // Without a signed-in user the server answers with an error, which the game shows.
            game.Run(() => Settings.GlobalServices_Turn_GetGames(false, true));
            Expect("Unknown user.");
        }

        #endregion

        #region Friends and battles

        [Fact]
        public void FriendsAddsByNameOffersAnInviteForAnUnknownEmailAndRemoves()
        {
            UserData friend = NewUser("pass1"), me = NewUser("pass1");
            SignInAs(me, "pass1");
            Push(new BattleScreen());
            FriendsScreen screen = Push(new FriendsScreen(true));
            List<PivotMenuItem> rows = Items(screen, 0);
            // Before any friend is added the list holds a single row, the one for adding a friend.
            WaitDrawn(rows, 1);

            // The friend's name, then OK.
            Console.SetIn(new StringReader(friend.UserName + "\n1\n"));
            TapItem(rows[0]);
            WaitDrawn(rows, 2);
            Assert.Equal(friend.UserID, game.Run(() => ((GameSettingsBase.OnlineFriend)((ThinPivotItem)rows[1]).Object).UserID));

            // An unknown address gets a second dialog after OK; the second answer sends an invite
            // intent and the screen exits.
            Console.SetIn(new StringReader("nobody@example.com\n1\n1\n"));
            TapItem(rows[0]);
            game.WaitUntil(() => screen.IsExiting);
            string shown = Shown();
            // Looks at the output from the last SEND intent onward, so the address must be in that
            // intent.
            Assert.Contains("nobody@example.com", shown.Substring(shown.LastIndexOf("[Android] StartActivity: action=android.intent.action.SEND", StringComparison.Ordinal)));

            screen = Push(new FriendsScreen(true));
            rows = Items(screen, 0);
            WaitDrawn(rows, 2);
            Console.SetIn(new StringReader("1\n"));
            // Tapping the friend row's bib position asks to remove it, and the answer confirms.
            TapItem(rows[1], "bibPos");
            game.WaitUntil(() => rows.Count == 1 && Settings.OnlineFriends.Count == 0);
            // The server also holds no friends for this user.
            Assert.Empty(Server<FriendsEventArgs>("GetFriendsCompletedEvent", c => c.GetFriends(me.UserID, me.UserKey, Settings.GameId)).friends);
        }

        [Fact]
        public void BattlesListsMyTurnTheirTurnAndCompletedAndOpensMyTurn()
        {
            UserData me = NewUser("pass1"), other = NewUser("pass1");
            // One game waits on me, one on the other player, and the third is completed by the
            // played turn below.
            int mine = NewGame(me, other, PuzzleName(0)), theirs = NewGame(other, me, PuzzleName(1)), done = NewGame(me, other, PuzzleName(2));
            Server<TurnDataEventArgs>("Turn_PlayedCompletedEvent", c => c.Turn_Played(me.UserID, me.UserKey, done, 3, true, other.UserID, "", Settings.GameId));
            SignInAs(me, "pass1");
            BattleScreen battles = Push(new BattleScreen());
            // Categories 1, 2 and 3 hold my turn, their turn and completed battles, in that order.
            List<PivotMenuItem>[] lists = { Items(battles, 1), Items(battles, 2), Items(battles, 3) };
            foreach (List<PivotMenuItem> list in lists)
                WaitDrawn(list, 1);
            Assert.Equal(new[] { mine, theirs, done }, game.Run(() => lists.Select(l => ((BattlesPivotItem)l[0]).turnInfo.turnID).ToArray()));

            BattlesPivotItem battle = (BattlesPivotItem)lists[0][0];
            TapItem(battle);
            // A frame draws the items before it turns them, so the play button is drawn on the
            // frame after the turn ends.
            game.WaitUntil(() => !Get<bool>(battle, "isRotating") && Get<Vector2>(battle, "playBtnPos") != Vector2.Zero);
            TapItem(battle, "playBtnPos");
            WaitForBattle(mine);
        }

        [Fact]
        public void NewBattleAgainstAFriendOnAPickedPuzzleStartsOnConfirm()
        {
            UserData friend = NewUser("pass1"), me = NewUser("pass1");
            // Makes the friend a friend of mine on the server, so it shows in the friends list
            // below.
            Server<UserDataEventArgs>("FindFriendCompletedEvent", c => c.FindFriend(me.UserID, me.UserKey, friend.UserName, true, Settings.GameId));
            SignInAs(me, "pass1");
            BattleScreen battles = Push(new BattleScreen());
            WaitDrawn(Items(battles, 0), 1);
            TapItem(Items(battles, 0)[0]);

            BattlesScreen_new_opponent opponent = WaitForScreen<BattlesScreen_new_opponent>();
            // The new-opponent screen shows three buttons.
            WaitDrawn(Items(opponent, 0), 3);
            TapItem(Items(opponent, 0)[0]);
            FriendsScreen friends = WaitForScreen<FriendsScreen>();
            // The add row plus the one friend.
            WaitDrawn(Items(friends, 0), 2);
            TapItem(Items(friends, 0)[1]);

            BattlesScreen_new_puzzle puzzles = WaitForScreen<BattlesScreen_new_puzzle>();
            Assert.Equal(friend.UserID, puzzles.selectedFriend.UserID);
            game.WaitUntil(() => Items(puzzles, 0).Count > 1);
            WaitDrawn(Items(puzzles, 0), Items(puzzles, 0).Count);
            // Item 1 is the puzzle at index 1, as the final check expects.
            TapItem(Items(puzzles, 0)[1]);
            BattlesScreen_new_confirm confirm = WaitForScreen<BattlesScreen_new_confirm>();
            // An empty call waits for the game's thread to reach a point between frames.
            game.Run(() => { });
            Tap(confirm, Get<Rectangle>(confirm, "confirmBtnRectangle"));

            // Done when my-turn holds a battle against the friend on that puzzle.
            game.WaitUntil(() => Idle && Settings.Turn_MyTurn != null && Settings.Turn_MyTurn.Any(t => t.playerIDs[1] == friend.UserID && t.mapName == PuzzleName(1)));
        }

        [Fact]
        public void NewBattleFindsAnOpponentBySearchAndWaitsForOrJoinsARandomOne()
        {
            UserData other = NewUser("pass1"), me = NewUser("pass1");
            SignInAs(me, "pass1");
            Push(new BattleScreen());
            BattlesScreen_new_opponent opponent = Push(new BattlesScreen_new_opponent());
            List<PivotMenuItem> buttons = Items(opponent, 0);
            WaitDrawn(buttons, 3);

            // A search for an unknown name shows the no-user-name message.
            Console.SetIn(new StringReader("nobody" + other.UserName + "\n1\n"));
            TapItem(buttons[2]);
            Expect(StringsBase.Get("msg_nousername"));
            Console.SetIn(new StringReader(other.UserName + "\n1\n"));
            TapItem(buttons[2]);
            Assert.Equal(other.UserID, WaitForScreen<BattlesScreen_new_puzzle>().selectedFriend.UserID);

            opponent = Push(new BattlesScreen_new_opponent());
            buttons = Items(opponent, 0);
            WaitDrawn(buttons, 3);
            // With no open game on this puzzle, the random search waits for an opponent.
            TapItem(buttons[1]);
            Expect(StringsBase.Get("msg_waitforopponent"));
            // The other player's random join on puzzle 0 lands in my waiting game, which then has
            // two players.
            Assert.Equal(2, JoinRandom(other, PuzzleName(0)).playerIDs.Length);

            // The other player opens a game on puzzle 2 that nobody has joined yet, and my next
            // random join lands in it.
            TurnInfo open = JoinRandom(other, PuzzleName(2));
            Assert.Single(open.playerIDs);
            opponent = Push(new BattlesScreen_new_opponent());
            buttons = Items(opponent, 0);
            WaitDrawn(buttons, 3);
            TapItem(buttons[1]);
            WaitForBattle(open.turnID);
            Assert.Equal(PuzzleName(2), game.Run(() => GameplayScreen.CurrentPuzzle.Name));
        }

        /// <summary>Waits until the battle's screen is up with the battle's turn applied.</summary>
        GameplayScreen WaitForBattle(int turnId)
        {
            GameplayScreen play = WaitForScreen<GameplayScreen>();
            // Done when the screen's battle ID and the current turn data both match, the tool
            // panel is not waiting for a refresh and the turn has been dealt pieces.
            game.WaitUntil(() => GameplayScreen.multiplayer_ID == turnId && !GameplayScreen.RefreshToolPanel && Settings.Turn_CurrentData != null
                && Settings.Turn_CurrentData.turnInfo.turnID == turnId && GameplayScreen.turn_puzzlePieceIndex.Count > 0);
            return play;
        }

        /// <summary>Opens the battle as the battles list does and waits for the turn's pieces.</summary>
        TilesToolPanel OpenBattle(int turnId)
        {
            // Puzzle 0 is passed, but the battle's ID decides which game opens.
            game.Run(() => game.ScreenManager.AddScreen(new LoadingScreen(GameSettings.PuzzleLists[0].PuzzleItems[0], false, turnId, 0)));
            WaitForBattle(turnId);
            return Panel();
        }

        /// <summary>The battle's piece panel; the screen makes a new one whenever it lays the board out.</summary>
        TilesToolPanel Panel()
        {
            // Read anew each time, since the screen replaces the panel whenever it lays out the
            // board.
            return game.Run(() => (TilesToolPanel)Get<ToolPanels>(game.ScreenManager.GetScreens().OfType<GameplayScreen>().Single(), "toolPanels")[0]);
        }

        static int[] Board()
        {
            // Flattens the board column by column, so cell (x, y) sits at index x * GridSize.Y +
            // y.
            return GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles.SelectMany(column => column).ToArray();
        }

        /// <summary>
        /// Places the turn's pieces as the panel's drop does, the first one home and turned
        /// upright, each other one into the first free cell not its own, then sends the turn.
        /// </summary>
        int[] PlayTurn(TilesToolPanel panel)
        {
            int[] turn = null;
            game.Run(() =>
            {
                int free = panel.TileList.Count;
                turn = GameplayScreen.turn_puzzlePieceIndex.ToArray();
                // A turn gets a fifth of the pieces left, from one up to six: 23 pieces give four.
                Assert.Equal(Math.Min(6, Math.Max(1, free / 5)), turn.Length);
                // The test needs at least two pieces, one to place right and one to place wrong,
                // and all of them in the panel.
                Assert.True(turn.Length > 1 && turn.All(panel.TileList.Contains));
                // Selecting the piece's own position first makes AddImage drop it home; a rotation
                // of 0 turns it upright.
                GameplayScreen.SelectedCordinates = GameplayScreen.PictureTiles[turn[0]].TilePosition;
                panel.AddImage(turn[0]);
                GameplayScreen.PictureTiles[turn[0]].Rotation = 0f;
                // The cells are rebuilt from the flat board index, using the same column-by-column
                // order as Board.
                Point[] cells = Enumerable.Range(0, Board().Length).Select(i => new Point(i / GameSettings.GridSize.Y, i % GameSettings.GridSize.Y)).ToArray();
                foreach (int piece in turn.Skip(1))
                {
                    // The first empty cell that is not this piece's home, so the piece is placed
                    // wrong.
                    GameplayScreen.SelectedCordinates = cells.First(c => GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[c.X][c.Y] < 0 && c != GameplayScreen.PictureTiles[piece].TilePosition);
                    panel.AddImage(piece);
                }
                // Every dealt piece has left the panel.
                Assert.Equal(free - turn.Length, panel.TileList.Count);
            });
            // The play button must have faded fully in before a click on it counts.
            game.WaitUntil(() => GameplayScreen.turn_playButton_alpha == 1f);
            game.Run(() => GameplayScreen.turn_playBtnClicked = true);
            // The turn is sent once the server names someone other than me as next up.
            game.WaitUntil(() => Idle && Settings.Turn_CurrentData.turnInfo.nextupUserID > 0 && Settings.Turn_CurrentData.turnInfo.nextupUserID != Settings.OnlineUserID);
            return turn;
        }

        /// <summary>A finger pressed, moved and lifted, each step read on a frame of its own.</summary>
        void Drag(Vector2 from, Vector2 to)
        {
            MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
            // Each step is sent between frames and followed by an update, so the game reads press,
            // move and release separately.
            foreach ((TouchLocationState state, Vector2 at) in new[] { (TouchLocationState.Pressed, from), (TouchLocationState.Moved, to), (TouchLocationState.Released, to) })
            {
                // Touch id 2000 is used for every step, so the three events belong to one finger.
                game.Run(() => addTouch.Invoke(null, new object[] { 2000, state, at, false }));
                Frame();
            }
        }

        /// <summary>Lets at least one whole update pass.</summary>
        void Frame()
        {
            // The clock is read on the game's thread, so only an update after this read makes it
            // grow.
            float time = game.Run(() => Settings.TotalElapsedTime);
            game.WaitUntil(() => Settings.TotalElapsedTime > time);
        }

        [Fact]
        public void WhileTheOpponentIsUpThePiecesStayAndBackOpensThePauseMenuWhoseHomeLeavesTheBattle()
        {
            UserData me = NewUser("pass1"), other = NewUser("pass1");
            int id = NewGame(me, other, PuzzleName(0));
            SignInAs(me, "pass1");
            PlayTurn(OpenBattle(id));
            GameplayScreen play = game.Run(() => game.ScreenManager.GetScreens().OfType<GameplayScreen>().Single());
            // Waits until the screen shows no message before dragging.
            game.WaitUntil(() => !GameplayScreen.stringMessageOn);

            // Dragging the panel's first piece (slot 0 holds the turn button) onto an empty cell places nothing.
            int[] board = game.Run(Board);
            TilesToolPanel panel = Panel();
            Vector2 slot = game.Run(() =>
            {
                // GetTilePos is called by reflection for panel slot 1; its out parameter comes
                // back in args[3].
                object[] args = { 1, 0f, 0f, Vector2.Zero, 0f };
                typeof(TilesToolPanel).GetMethod("GetTilePos", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, args);
                return (Vector2)args[3];
            });
            // The first empty cell, turned from its flat index into a column and a row.
            Point empty = game.Run(() => new Point(Array.IndexOf(Board(), -1) / GameSettings.GridSize.Y, Array.IndexOf(Board(), -1) % GameSettings.GridSize.Y));
            // Turns the cell's world position into a screen point with the camera's position, zoom
            // and screen centre.
            Drag(slot, game.Run(() => (new Vector2(empty.X * GameSettings.TileSize.X, empty.Y * GameSettings.TileSize.Y) - GameplayScreen.Camera.Position)
                * GameplayScreen.Camera.Zoom.X + GameplayScreen.Camera.ScreenCenter));
            // With the opponent next up, the drag leaves the board unchanged.
            game.Run(() => Assert.Equal(board, Board()));

            game.Run(() => BackButton.Attach());
            Frame();
            game.Run(() =>
            {
                BackButton.Set(true);
                BackButton.Set(false);
            });
            PauseMenuScreen pause = WaitForScreen<PauseMenuScreen>();
            // The pause menu's home button leaves the battle.
            Tap(pause, Get<Rectangle>(pause, "home_btnRec"));
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(play));
        }

        [Fact]
        public void BattleTurnScoresTheRightPiecesDropsTheWrongOnesAndTheOpponentPlaysOnThatBoard()
        {
            UserData me = NewUser("pass1"), other = NewUser("pass1");
            int id = NewGame(me, other, PuzzleName(0));
            SignInAs(me, "pass1");
            int[] turn = PlayTurn(OpenBattle(id));
            Point right = game.Run(() => GameplayScreen.PictureTiles[turn[0]].TilePosition);
            TurnData sent = ServerGame(other, id);
            // Only the piece placed home scored: the scores are 1 for me and 0 for the opponent.
            Assert.True(sent.turnInfo.nextupUserID == other.UserID && sent.turnInfo.scores.SequenceEqual(new[] { 1, 0 }));
            // Wrongly placed pieces do not stay on the board; only the right one remains.
            game.Run(() => Assert.Equal(new[] { turn[0] }, Board().Where(t => t >= 0)));
            ToMainMenu();

            // The opponent sees the battle under "my turn" and gets the board as it was sent.
            SignInAs(other, "pass1");
            Assert.Contains(id, game.Run(() => Settings.Turn_MyTurn.Select(t => t.turnID)));
            TilesToolPanel panel = OpenBattle(id);
            game.Run(() =>
            {
                Assert.Equal(new[] { turn[0] }, Board().Where(t => t >= 0));
                Assert.Subset(new HashSet<int>(GameplayScreen.turn_puzzlePieceIndex), new HashSet<int>(turn.Skip(1)));

                // Only the turn's pieces move: the piece placed before stays where it is.
                GameplayScreen.SelectedCordinates = right;
                // Dropping on a cell that already holds a placed piece changes nothing, and the
                // piece stays in the panel.
                panel.AddImage(GameplayScreen.turn_puzzlePieceIndex[0]);
                Assert.Equal(turn[0], GameplayScreen.CurrentPuzzle.SavedPuzzle.Tiles[right.X][right.Y]);
                Assert.Contains(GameplayScreen.turn_puzzlePieceIndex[0], panel.TileList);
            });
            PlayTurn(panel);
            sent = ServerGame(me, id);
            // The opponent's right piece makes the scores 1 and 1.
            Assert.True(sent.turnInfo.nextupUserID == me.UserID && sent.turnInfo.scores.SequenceEqual(new[] { 1, 1 }));

            // A turn gets a fifth of the pieces left, at least one and at most six.
            panel = Panel();
            game.Run(() =>
            {
                MethodInfo pick = typeof(GameplayScreen).GetMethod("TrySetRandomMultiplayerTiles", BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (int left in new[] { panel.TileList.Count, 4 })
                {
                    // Cuts the panel down to the first left pieces, then deals again from a
                    // cleared turn.
                    panel.TileList.RemoveRange(left, panel.TileList.Count - left);
                    GameplayScreen.turn_puzzlePieceIndex.Clear();
                    pick.Invoke(game.ScreenManager.GetScreens().OfType<GameplayScreen>().Single(), new object[] { false });
                    // The turn takes the first pieces of the panel; with 4 left, 4 / 5 is 0, which
                    // is raised to one piece.
                    Assert.Equal(panel.TileList.Take(Math.Min(6, Math.Max(1, left / 5))), GameplayScreen.turn_puzzlePieceIndex);
                }
            });
        }

        #endregion
    }
}
