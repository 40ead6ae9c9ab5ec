/*
 * Checks, through the running game, that a quit and restart brings back a half-done board, best
 * times, local scores, unlock and volumes. It also checks that wins reach achievements,
 * leaderboards, cloud saves and turn notifications, and that old-format or broken settings files
 * are read back. Field and Call reach private members by reflection. The private helpers turn
 * these into menu-level steps such as open, place, win, close all and restart, and the tests are
 * built from those steps. Game state is touched inside game.Run and awaited through
 * game.WaitUntil. The global settings and GameplayScreen statics are shared by every test in the
 * "Game" collection, so several tests end by clearing what they wrote and saving again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using SharedClasses;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// Save and resume, leaderboards, achievements, notifications and cloud saves, through the
    /// running game. A restart is played by the game's own code: closing the window
    /// (ArrangerGame.OnExiting saves), then the settings forgotten and read back through
    /// GameSettingsBase.InitializeComponent, as the next start does.
    /// </summary>
    [Collection("Game")]
    public class PersistTests
    {
        readonly GameFixture game;

        public PersistTests(GameFixture _game)
        {
            game = _game;
        }

        /// <summary>
        /// Shorthand for the one global settings object; every test reads and writes this same
        /// instance, so anything left in it carries over to later tests.
        /// </summary>
        static GameSettings Settings
        {
            get { return GameSettings.Global; }
        }

        /// <summary>
        /// Walks from the object's runtime type, or from the given Type for statics, up through
        /// each base type, because GetField does not return private fields declared on a base
        /// class. For a Type target it passes null as the instance so a static field is read. If no
        /// type in the chain has the field it throws MissingFieldException, so a renamed field
        /// fails the test instead of quietly giving null.
        /// </summary>
        static object Field(object target, string name)
        {
            for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null)
                    return field.GetValue(target is Type ? null : target);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Looks the method up on the object's own type with instance flags only; anything the
        /// invoked method throws comes back wrapped in a TargetInvocationException.
        /// </summary>
        static void Call(object target, string name, params object[] arguments)
        {
            target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, arguments);
        }

        /// <summary>
        /// Gives the first open screen of type T, or null, which the waits below use to tell which
        /// screens are up.
        /// </summary>
        T Screen<T>() where T : GameScreenBase
        {
            return game.ScreenManager.GetScreens().OfType<T>().FirstOrDefault();
        }

        /// <summary>Waits for the main menu, then gives the named puzzle.</summary>
        PuzzleListItem Puzzle(string name)
        {
            // Start-up may still be running, so the lookup first waits for the main menu to be
            // shown with the logo screen gone.
            game.WaitUntil(() => game.ScreenManager != null && Screen<MainMenuScreen>() != null && Screen<LogoScreen>() == null, 60);
            // Searches the non-null puzzle lists in order and returns the first match; First
            // throws when no list has the name, which fails the test.
            return game.Run(() => GameSettings.PuzzleLists.Where(l => l != null).Select(l => l.GetPuzzleByName(name)).First(p => p != null));
        }

        /// <summary>Opens a puzzle from the main menu as its tile does, through the loading screen.</summary>
        GameplayScreen Open(PuzzleListItem puzzle, bool reset)
        {
            // The reset flag is handed to the loading screen: Win opens with true, and the restart
            // test reopens with false to resume the saved board.
            game.Run(() => game.ScreenManager.AddScreen(new LoadingScreen(puzzle, reset)));
            // Waits for both the loading screen to leave and the gameplay screen to report its
            // load finished, so its tiles and panels exist before being used.
            game.WaitUntil(() => Screen<LoadingScreen>() == null && Screen<GameplayScreen>() != null && Screen<GameplayScreen>().LoadComplete);
            return game.Run(() => Screen<GameplayScreen>());
        }

        /// <summary>Puts the piece that belongs at (x, y) there from the panel, turned as given.</summary>
        static void Place(GameplayScreen screen, int x, int y, float rotation)
        {
            // The first tool panel is the tiles panel that AddImage is called on.
            TilesToolPanel panel = (TilesToolPanel)((IList)Field(screen, "toolPanels"))[0];
            // Pieces are numbered column by column: with GridSize.Y of 3, the piece for (2, 1) is
            // 2 * 3 + 1 = 7.
            int piece = x * GameSettings.GridSize.Y + y;
            // The rotation is set on the piece before it is added, and SelectedCordinates tells
            // AddImage which cell to drop it in.
            GameplayScreen.PictureTiles[piece].Rotation = rotation;
            GameplayScreen.SelectedCordinates = new Point(x, y);
            panel.AddImage(piece);
        }

        /// <summary>Plays a puzzle to its end in the time given and leaves it as the pause menu's home button does.</summary>
        void Win(PuzzleListItem puzzle, int milliseconds)
        {
            GameplayScreen screen = Open(puzzle, true);
            // Waits for the on-screen message to clear before any piece is placed.
            game.WaitUntil(() => !GameplayScreen.stringMessageOn);
            game.Run(() =>
            {
                // The played time is set just before the last piece goes down, so the win records
                // this time: 95000 ms is 950,000,000 ticks.
                puzzle.SavedPuzzle.TimePlayed = TimeSpan.FromMilliseconds(milliseconds).Ticks;
                // Pieces go down turned a quarter when PuzzleOption is 1 and unturned otherwise;
                // the assert below checks that this completes the board.
                float rotation = puzzle.PuzzleOption == 1 ? MathHelper.PiOver2 : 0f;
                for (int x = 0; x < GameSettings.GridSize.X; x++)
                    for (int y = 0; y < GameSettings.GridSize.Y; y++)
                        Place(screen, x, y, rotation);
                Assert.True(GameplayScreen.IsPuzzleComplete);
                // Invokes the pause menu's private exit handler directly, with a null sender and
                // player index 0.
                Call(screen, "pms_ExitGameEH", null, new PlayerIndexEventArgs(0));
            });
            // Leaving a won puzzle must bring its info screen up in place of the gameplay screen.
            game.WaitUntil(() => Screen<GameplayScreen>() == null && Screen<PuzzleInfoScreen>() != null);
        }

        void CloseAll()
        {
            // Exits every screen, passing the main menu type, and then waits until only main menu
            // screens remain.
            game.Run(() => game.ScreenManager.ExitScreens(true, typeof(MainMenuScreen)));
            game.WaitUntil(() => game.ScreenManager.GetScreens().All(s => s is MainMenuScreen));
        }

        /// <summary>
        /// Quits as closing the window does, with whatever screen is open, then starts again: the
        /// open screens go, what the file holds is forgotten, and the settings are read back.
        /// </summary>
        void Restart()
        {
            game.Run(() =>
            {
                // OnExiting is protected, so it is reached by reflection with the game as sender;
                // it is the step that saves.
                typeof(ArrangerGame).GetMethod("OnExiting", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(game.Game, new object[] { game.Game, EventArgs.Empty });
                // The flag is cleared again because the process keeps running after the simulated
                // quit.
                GameSettingsBase.GameIsExiting = false;
            });
            CloseAll();
            game.Run(() =>
            {
                // Everything the file should restore is overwritten in memory first, so any value
                // seen afterward must have come back from the file.
                Settings.UnlockAllPuzzles = false;
                // The score lists are emptied rather than removed, because the tests index
                // LocalScores by puzzle name afterward.
                foreach (List<ScoreboardEntry> scores in Settings.LocalScores.Values)
                    scores.Clear();
                foreach (PuzzleList list in GameSettings.PuzzleLists.Where(l => l != null))
                    foreach (PuzzleListItem puzzle in list.PuzzleItems)
                        puzzle.Load(game.ScreenManager.Content);
                ScreenManager.AchievementManager.Reset();

                // Reads the settings file back as the next start would.
                Settings.InitializeComponent(game.ScreenManager.Content, GameSettings.gameName);
            });
        }

        [Fact]
        public void QuitAndStartAgainBringsBackTheHalfDoneBoardBestTimeScoresUnlockAndVolumes()
        {
            PuzzleListItem puzzle = Puzzle("anim_2_162");
            GameplayScreen screen = Open(puzzle, true);
            long best = TimeSpan.FromMinutes(3).Ticks;
            int right = 0, wrong = 0;
            long played = 0;
            game.Run(() =>
            {
                // Puts piece 0 in its own cell (0, 0), turned a quarter.
                Place(screen, 0, 0, MathHelper.PiOver2);
                // Puts the piece that belongs at (2, 1) in that cell, turned a half turn the other
                // way.
                Place(screen, 2, 1, -MathHelper.Pi);
                right = 0;
                // Piece index for (2, 1), worked as 2 * GridSize.Y + 1; with a grid Y of 3 this is
                // 7.
                wrong = 2 * GameSettings.GridSize.Y + 1;
                // A best time of three minutes is 1,800,000,000 ticks.
                puzzle.SavedPuzzle.BestTimePlayed = best;
                played = puzzle.SavedPuzzle.TimePlayed;
                Settings.LocalScores[puzzle.Name].Clear();
                // Points are stored negated, so a lower time gives the higher score.
                Settings.LocalScores[puzzle.Name].Add(new ScoreboardEntry() { username = "Tester", data = "", points = -180000, date = new DateTime(2020, 1, 2), isOnline = true });
                Settings.UnlockAllPuzzles = true;
                Settings.musicVolume = 0f;
                Settings.sfxVolume = 0f;
            });

            Restart();

            game.Run(() =>
            {
                Assert.True(Settings.UnlockAllPuzzles);
                Assert.Equal(0f, Settings.musicVolume);
                Assert.Equal(0f, Settings.sfxVolume);
                Assert.Equal(best, puzzle.SavedPuzzle.BestTimePlayed);
                // The played time must be restored and not be lower than it was before the quit,
                // and it must have been counting while the board was open.
                Assert.True(puzzle.SavedPuzzle.TimePlayed >= played && played > 0);
                ScoreboardEntry score = Assert.Single(Settings.LocalScores[puzzle.Name]);
                Assert.Equal(("Tester", -180000, new DateTime(2020, 1, 2), true), (score.username, score.points, score.date, score.isOnline));
            });
            // Reopens without reset so the saved board is resumed rather than cleared.
            screen = Open(puzzle, false);
            game.Run(() =>
            {
                for (int x = 0; x < GameSettings.GridSize.X; x++)
                    for (int y = 0; y < GameSettings.GridSize.Y; y++)
                        Assert.Equal(x == 0 && y == 0 ? right : x == 2 && y == 1 ? wrong : -1, puzzle.SavedPuzzle.Tiles[x][y]);
                // Rotations are compared to three decimal places.
                Assert.Equal(MathHelper.PiOver2, GameplayScreen.PictureTiles[right].Rotation, 3);
                Assert.Equal(-MathHelper.Pi, GameplayScreen.PictureTiles[wrong].Rotation, 3);
                List<int> panel = ((TilesToolPanel)((IList)Field(screen, "toolPanels"))[0]).TileList;
                // The panel must hold every piece except the two already on the board.
                Assert.Equal(GameplayScreen.PictureTiles.Count - 2, panel.Count);
                Assert.DoesNotContain(right, panel);
                Assert.DoesNotContain(wrong, panel);
            });

            CloseAll();
            game.Run(() =>
            {
                // Cleanup: the puzzle is reloaded, scores, unlock and volumes are put back to
                // defaults, and the settings are saved so later tests start from them.
                puzzle.Load(game.ScreenManager.Content);
                Settings.LocalScores[puzzle.Name].Clear();
                Settings.UnlockAllPuzzles = false;
                Settings.musicVolume = GameSettings.defaultMusicVolume;
                Settings.sfxVolume = GameSettings.defaultSFXVolume;
                Settings.SaveRequest(true, GameSettingsBase.SaveTypeEnum.Normal);
            });
        }

        [Fact]
        public void SolvingANamedPuzzleEarnsItsAchievementSavesItAndPostsItOnline()
        {
            PuzzleListItem puzzle = Puzzle("anim_15_140");
            // The achievement is only posted online once a user is signed in, so the test waits
            // for one.
            game.WaitUntil(() => Settings.OnlineUser != null);
            // Achievements are cleared first so the check can only pass through this win.
            game.Run(() => ScreenManager.AchievementManager.Reset());

            Win(puzzle, 95000);

            game.Run(() => Assert.True(ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle10_anim_15_140)));
            Restart();
            // The achievement must survive the restart, that is, be read back from the saved file.
            game.Run(() => Assert.True(ScreenManager.AchievementManager.HasAchievement(AchievementType.Puzzle10_anim_15_140)));
            int[] online = null;
            game.Run(() =>
            {
                // The handler is attached before the request so a fast reply is not missed; it
                // stays attached after the test.
                Settings.GlobalServices.GetEarnedAchievementsCompletedEvent += (sender, e) => online = e.earnedAchievements;
                Settings.GlobalServices.GetEarnedAchievements(Settings.OnlineUserID, Settings.GameId);
            });
            game.WaitUntil(() => online != null);
            Assert.Contains(37, online);
            CloseAll();
        }

        /// <summary>The rows of the info screen's first leaderboard once it has the title asked for.</summary>
        List<ScoreboardEntry> Board(string title)
        {
            object board = null;
            // The assignment inside the condition keeps the board found by the last check. The
            // wait goes on until the first leaderboard page shows the localized title asked for.
            game.WaitUntil(() => (board = ((IList)Field(Screen<PuzzleInfoScreen>(), "categories")).OfType<PivotMenuSystem.LeaderboardPivot>().First()) != null
                && (string)Field(board, "name") == StringsBase.Get(title));
            // ToList copies the rows, so a later refresh of the board does not change what the
            // caller checks.
            return game.Run(() => ((List<ScoreboardEntry>)Field(board, "sblist")).ToList());
        }

        [Fact]
        public void LeaderboardsShowTheLocalTopTenThenAWinsTimeOnline()
        {
            PuzzleListItem unplayed = Puzzle("xanim_treehearts_120");
            game.WaitUntil(() => Settings.OnlineUser != null);
            game.Run(() =>
            {
                Settings.LocalScores[unplayed.Name].Clear();
                // Two scores are seeded; the higher points, -61000, must rank first.
                Settings.LocalScores[unplayed.Name].Add(new ScoreboardEntry() { username = "Ann", points = -61000, isOnline = true });
                Settings.LocalScores[unplayed.Name].Add(new ScoreboardEntry() { username = "Bob", points = -75000, isOnline = true });
                game.ScreenManager.AddScreen(new PuzzleInfoScreen(unplayed, true));
            });
            // Each row is compared as position, name and points joined by spaces.
            Assert.Equal(new[] { "1 Ann -61000", "2 Bob -75000" }, Board("leaderboard_tit_local").Select(r => r.positionstring + " " + r.username + " " + r.points));
            CloseAll();
            game.Run(() => Settings.LocalScores[unplayed.Name].Clear());

            // The won puzzle's info screen is open while it is played. Its empty pages (no buttons,
            // no rivals' or friends' scores yet) take no room, nor does the scroll count them.
            PuzzleListItem played = Puzzle("anim_21_120");
            game.Run(() => game.ScreenManager.AddScreen(new PuzzleInfoScreen(played, true)));
            Board("leaderboard_tit_local");
            PuzzleInfoScreen info = game.Run(() => Screen<PuzzleInfoScreen>());
            // Forces a relayout; the wait below holds until both width refresh flags are cleared,
            // that is, until the widths are worked out again.
            game.Run(() => info.ResolutionChanged());
            game.WaitUntil(() => !(bool)Field(info, "refresh_TotalWidth_ad") && !(bool)Field(info, "refresh_TotalWidth"));
            game.Run(() =>
            {
                float spacing = (float)Field(info, "spacing");
                float[] widths = ((IList)Field(info, "categories")).Cast<SharedClasses.PivotMenuSystem.PivotCategory>().Select(c => c.Width).ToArray();
                Assert.Contains(0f, widths);
                // Non-empty pages are laid out with one spacing between each pair: widths 100, 0
                // and 200 with spacing 10 give 110 + 210 - 10 = 310.
                Assert.Equal(widths.Where(w => w != 0f).Sum(w => w + spacing) - spacing, (float)Field(info, "totalWidth"), 1);
            });

            // A 900 ms win gives a score of -900 points.
            Win(played, 900);

            string user = game.Run(() => Settings.OnlineUser.UserName);
            Assert.Contains(Board("leaderboard_tit_daily"), r => r.username == user && r.points == -900);
            // Back on the info screen, the rivals board is fetched again and shows the new time.
            object rivals = game.Run(() => ((IList)Field(info, "categories")).OfType<PivotMenuSystem.LeaderboardPivot>().Single(b => (bool)Field(b, "isRivals")));
            game.WaitUntil(() => ((List<ScoreboardEntry>)Field(rivals, "sblist")).Any(r => r.username == user && r.points == -900));
            CloseAll();
        }

        [Fact]
        public void AWinsBestTimeIsSavedInTheCloudAndMergedBack()
        {
            PuzzleListItem puzzle = Puzzle("anim_1_180");
            game.WaitUntil(() => Settings.OnlineUser != null);

            Win(puzzle, 95000);

            long best = game.Run(() => puzzle.SavedPuzzle.BestTimePlayed);
            // The best time must be positive and no longer than the 95 seconds played.
            Assert.InRange(best, 1, TimeSpan.FromSeconds(95).Ticks);
            // Reads the private cloud saves; the null checks allow for the dictionary or the
            // puzzle's entry not being there yet. The entry's data must begin with the best ticks
            // followed by a bar.
            game.WaitUntil(() => ((Dictionary<string, MexondGamesServices.MexondGamesServiceReference.SavedData>)Field(Settings, "cloud_saves"))?.GetValueOrDefault(puzzle.Name)?.SaveData.StartsWith(best + "|") == true);
            CloseAll();
            game.Run(() =>
            {
                // Reloading the puzzle drops the best time held in memory, so after the user is
                // fetched again, only the cloud copy can bring it back.
                puzzle.Load(game.ScreenManager.Content);
                Settings.GlobalServices_GetUser();
            });
            game.WaitUntil(() => puzzle.SavedPuzzle.BestTimePlayed == best);
        }

        [Fact]
        public void JaggedArraysAndStringsRoundTripThroughTheSaveHelpers()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(new float[][] { new float[] { 0.5f, -3.14f }, new float[] { 1f, 2f } });
            writer.Write(new int[][] { new int[] { -1, 7, 3 } });
            writer.Write((int[][])null);
            // WriteAlways writes a null string so that it reads back as an empty string, keeping
            // the stream in step.
            writer.WriteAlways(null);
            writer.WriteAlways("\u00e9t\u00e9");
            stream.Position = 0;
            BinaryReader reader = new BinaryReader(stream);
            Assert.Equal(new float[][] { new float[] { 0.5f, -3.14f }, new float[] { 1f, 2f } }, reader.ReadSingleMultiArray());
            Assert.Equal(new int[][] { new int[] { -1, 7, 3 } }, reader.ReadIntegerMultiArray());
            Assert.Null(reader.ReadIntegerMultiArray());
            Assert.Equal("", reader.ReadString());
            Assert.Equal("\u00e9t\u00e9", reader.ReadString());
            // The position must reach the end, so no helper wrote or left unread extra bytes.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void ATurnsDataStringGivesBackItsPiecesShapeSetAndBoard()
        {
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            game.Run(() =>
            {
                // The current puzzle and turn piece list are static and shared, so they are saved
                // here and put back in the finally block.
                PuzzleListItem current = GameplayScreen.CurrentPuzzle;
                List<int> pieces = GameplayScreen.turn_puzzlePieceIndex;
                try
                {
                    PuzzleListItem turn = (PuzzleListItem)puzzle.Clone();
                    // A 4 by 3 board holds 12 pieces, numbered 0 to 11.
                    turn.SavedPuzzle = new SavedPuzzle(turn.Name, new Point(4, 3));
                    turn.SavedPuzzle.Tiles[0][0] = 0;
                    turn.SavedPuzzle.Tiles[3][2] = 11;
                    // 200 lies outside the 12 pieces and is expected not to come back on the
                    // board.
                    turn.SavedPuzzle.Tiles[1][2] = 200;
                    turn.SavedPuzzle.ShapeTileSet = 1;
                    GameplayScreen.CurrentPuzzle = turn;
                    // The duplicate 5 is expected to come back only once, while 200 stays in the
                    // piece list.
                    GameplayScreen.turn_puzzlePieceIndex = new List<int>() { 5, 9, 200, 5 };
                    string data = Settings.Turn_WriteValuesToDataString();

                    // A fresh save replaces the board, so the asserted values can only come from
                    // the data string.
                    turn.SavedPuzzle = new SavedPuzzle(turn.Name, new Point(4, 3));
                    Settings.Turn_LoadValuesFromDataString(data);

                    Assert.Equal(new List<int>() { 5, 9, 200 }, GameplayScreen.turn_puzzlePieceIndex);
                    Assert.Equal(1, turn.SavedPuzzle.ShapeTileSet);
                    int[][] board = Enumerable.Range(0, 4).Select(x => Enumerable.Repeat(-1, 3).ToArray()).ToArray();
                    board[0][0] = 0;
                    board[3][2] = 11;
                    Assert.Equal(board, turn.SavedPuzzle.Tiles);
                }
                finally
                {
                    GameplayScreen.CurrentPuzzle = current;
                    GameplayScreen.turn_puzzlePieceIndex = pieces;
                }
            });
        }

        [Fact]
        public void TurnNewsQueuesABannerThatLeavesByItselfAndOpensTheBattlesWhenTapped()
        {
            Puzzle("anim_1_180");
            game.WaitUntil(() => Settings.OnlineUser != null && Settings.CurrentWebServiceUserAction == GameSettingsBase.WebServiceUserAction.none);
            // A second services client acts as another user, separate from the game's own.
            MexondGamesServices.GlobalServices rival = new MexondGamesServices.GlobalServices();
            MexondGamesServices.MexondGamesServiceReference.UserData rivalUser = null;
            MexondGamesServices.MexondGamesServiceReference.TurnInfo started = null;
            // The tick count suffix gives the rival a different name from run to run.
            string name = "Rival" + Environment.TickCount % 100000;
            rival.CreateUserCompletedEvent += (sender, e) => rivalUser = e.userData;
            rival.Turn_NewGameCompletedEvent += (sender, e) => started = e.turnInfo;
            rival.CreateUser(name, null, "secret", 4);
            game.WaitUntil(() => rivalUser != null);
            string me = game.Run(() => Settings.OnlineUserID.ToString());
            // The rival starts a turn game against the game's signed-in user.
            rival.Turn_NewGame(rivalUser.UserID, rivalUser.UserKey, me, null, MexondGamesServices.MexondGamesServiceReference.UserServiceEnum.OtherFriend, "anim_1_180", 4);
            game.WaitUntil(() => started != null);

            // Passing the Type makes Field read the static notification list.
            IList banners = (IList)Field(typeof(NotificationManagerBase), "notifications");
            Func<object, string> text = banner => (string)Field(banner, "Text");
            // Fetching the user's games is what should raise the banner for the new turn.
            game.Run(() => Settings.GlobalServices_Turn_GetGames(true, true));
            game.WaitUntil(() => banners.Cast<object>().Any(b => text(b).Contains(name)));
            object news = game.Run(() => banners.Cast<object>().First(b => text(b).Contains(name)));
            // The banner must point at the new turn by its id, with the item type "turn".
            Assert.Equal((started.turnID, "turn"), ((int)Field(news, "ItemID"), (string)Field(news, "ItemType")));
            // The banner must leave on its own within the limit of 10, without being tapped.
            game.WaitUntil(() => !banners.Cast<object>().Any(b => text(b).Contains(name)), 10);

            // ItemClicked is private, so the tap is played by reflection with the kept banner.
            game.Run(() => typeof(NotificationManager).GetMethod("ItemClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ScreenManager.NotificationManager, new object[] { news }));
            // Tapping the turn banner must open the battle screen.
            game.WaitUntil(() => Screen<BattleScreen>() != null);
            CloseAll();
        }

        /// <summary>Writes the settings file as an older version of the game wrote it.</summary>
        static void WriteOldFile(int version, string scoreName)
        {
            StorageContainerUniversal storage = new StorageContainerUniversal(GameSettings.gameName);
            // Writes the older layout by hand, field by field, over the current settings file.
            using (BinaryWriter writer = new BinaryWriter(storage.CreateFile(GameSettings.gameName + "_settings.dat", false)))
            {
                // The version comes first, and the reader is expected to choose the layout from
                // it.
                writer.Write(version);
                // Music volume 0 and sound volume 0.1 follow.
                writer.Write(0f);
                writer.Write(0.1f);
                writer.Write(Settings.OnlineUserID);
                writer.Write(Settings.OnlineUserKey);
                writer.Write(1);
                writer.Write(scoreName);
                writer.Write(2);
                // Two score entries follow, each with a name, a data string, an int time, date
                // ticks and an online flag.
                foreach (int ticks in new[] { int.MaxValue, 50000000 })
                {
                    writer.Write("Old");
                    writer.Write("anim_replay");
                    writer.Write(ticks);
                    writer.Write(new DateTime(2012, 3, 4).Ticks);
                    writer.Write(true);
                }
                writer.Write(1);
                writer.Write(1);
                writer.Write(TimeSpan.FromMinutes(2).Ticks);
                writer.Write("50%");
                writer.Write("00:01:00");
                writer.Write("anim_3_150");
                // 4 by 3 boards of rotations and pieces, with piece 0 at (0, 0) and piece 11 at
                // (3, 2) turned 1.5.
                writer.Write(new float[][] { new float[] { 0f, 0f, 0f }, new float[] { 0f, 0f, 0f }, new float[] { 0f, 0f, 0f }, new float[] { 0f, 0f, 1.5f } });
                writer.Write(new int[][] { new int[] { 0, -1, -1 }, new int[] { -1, -1, -1 }, new int[] { -1, -1, -1 }, new int[] { -1, -1, 11 } });
                writer.Write(TimeSpan.FromMinutes(1).Ticks);
                // The 1300 layout carries one more flag than the 1000 layout.
                if (version == 1300)
                    writer.Write(true);
                writer.Write(true);
                writer.Write(0);
            }
        }

        [Fact]
        public void OlderFilesAreReadAsTheirVersionAndABrokenFileFallsBackToTheBackupThenTheDefaults()
        {
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            foreach (int version in new[] { 1000, 1300 })
            {
                game.Run(() =>
                {
                    WriteOldFile(version, puzzle.Name);
                    // The option is cleared first, so reading true back shows that the file set
                    // it.
                    Settings.Controls_RequireTilesToBeSelected = false;
                    Settings.InitializeComponent(game.ScreenManager.Content, GameSettings.gameName);

                    // The two versions are expected to read the same bytes differently: the 1000
                    // layout gives a single -5000 score, and the 1300 layout gives both entries
                    // negated.
                    Assert.Equal(version == 1000 ? new[] { -5000 } : new[] { -int.MaxValue, -50000000 }, Settings.LocalScores[puzzle.Name].Select(e => e.points));
                    // The stored data string is expected to come back empty.
                    Assert.Equal(("Old", "", new DateTime(2012, 3, 4)), (Settings.LocalScores[puzzle.Name][0].username, Settings.LocalScores[puzzle.Name][0].data, Settings.LocalScores[puzzle.Name][0].date));
                    Assert.Equal((0f, 0.1f, true, true), (Settings.musicVolume, Settings.sfxVolume, Settings.UnlockAllPuzzles, Settings.Controls_RequireTilesToBeSelected));
                    Assert.Equal((TimeSpan.FromMinutes(2).Ticks, TimeSpan.FromMinutes(1).Ticks, 11), (puzzle.SavedPuzzle.BestTimePlayed, puzzle.SavedPuzzle.TimePlayed, puzzle.SavedPuzzle.Tiles[3][2]));
                    Assert.Equal(1.5f, puzzle.SavedPuzzle.TileRotations[3][2]);
                });
            }

            game.Run(() =>
            {
                StorageContainerUniversal storage = new StorageContainerUniversal(GameSettings.gameName);
                string file = GameSettings.gameName + "_settings.dat";
                // The backup now holds the state from the last file read: unlock on and music 0.
                Settings.SaveRequest(true, GameSettingsBase.SaveTypeEnum.Normal_Backup);
                Settings.UnlockAllPuzzles = false;
                // The main file is saved with unlock off, so a read that shows unlock on can only
                // have come from the backup.
                Settings.SaveRequest(true, GameSettingsBase.SaveTypeEnum.Normal);
                foreach (string broken in new[] { "not a settings file", "\u00dc" })
                {
                    using (StreamWriter writer = new StreamWriter(storage.CreateFile(file, false)))
                        writer.Write(broken);
                    // The main file is broken here, so the settings must be taken from the backup.
                    Settings.InitializeComponent(game.ScreenManager.Content, GameSettings.gameName);
                    Assert.True(Settings.UnlockAllPuzzles);
                    Assert.Equal(0f, Settings.musicVolume);
                }

                // Copying the broken main file over the backup leaves no readable file, so the
                // defaults must be used, and the settings must still count as initialized.
                storage.CopyFile(file, GameSettings.gameName + "_settings_backup.dat", true, false);
                Settings.InitializeComponent(game.ScreenManager.Content, GameSettings.gameName);
                Assert.Equal((GameSettings.defaultMusicVolume, GameSettings.defaultSFXVolume), (Settings.musicVolume, Settings.sfxVolume));
                Assert.True(Settings.IsInitialized);

                // Cleanup: unlock off, scores cleared and the puzzle reloaded, then both the main
                // file and the backup are saved.
                Settings.UnlockAllPuzzles = false;
                Settings.LocalScores[puzzle.Name].Clear();
                puzzle.Load(game.ScreenManager.Content);
                Settings.SaveRequest(true, GameSettingsBase.SaveTypeEnum.Normal_Backup);
            });
        }

        [Fact]
        public void LocalScoresKeepTheTenBestTimesBestFirst()
        {
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            int posted = 0;
            game.Run(() =>
            {
                long played = puzzle.SavedPuzzle.TimePlayed;
                Settings.LocalScores[puzzle.Name].Clear();
                // Counts every score sent online; the handler stays attached after the test.
                Settings.GlobalServices.SaveScoreCompletedEvent += (sender, e) => posted++;
                // Eleven times are submitted out of order, so both the sort and the cut to ten are
                // exercised.
                foreach (int seconds in new[] { 50, 20, 110, 30, 90, 10, 70, 100, 40, 80, 60 })
                {
                    puzzle.SavedPuzzle.TimePlayed = TimeSpan.FromSeconds(seconds).Ticks;
                    Settings.SubmitScore(puzzle);
                }
                // Points are negated milliseconds: 10 s gives -10000 and 100 s gives -100000. The
                // 110 s time is the one dropped.
                Assert.Equal(Enumerable.Range(1, 10).Select(i => -i * 10000), Settings.LocalScores[puzzle.Name].Select(e => e.points));
                // The puzzle's own played time is put back after the loop.
                puzzle.SavedPuzzle.TimePlayed = played;
            });
            // All eleven submissions must be posted, and the best entry marked online.
            game.WaitUntil(() => posted == 11 && Settings.LocalScores[puzzle.Name][0].isOnline);
            game.Run(() => Settings.LocalScores[puzzle.Name].Clear());
        }

        [Fact]
        public void AnAchievementIsKeptOnceAndComesBackFromTheServer()
        {
            Puzzle("anim_3_150");
            game.WaitUntil(() => Settings.OnlineUser != null);
            AchievementManager achievements = ScreenManager.AchievementManager;
            game.Run(() =>
            {
                achievements.Reset();
                achievements.Add(AchievementType.Puzzle3_anim_3_150);
                // Adding the same achievement twice must keep only one.
                achievements.Add(AchievementType.Puzzle3_anim_3_150);
                MemoryStream stream = new MemoryStream();
                bool hasData = false;
                // hasData is passed by ref for Write to set; it is not checked here.
                achievements.Write(new BinaryWriter(stream), ref hasData);
                stream.Position = 0;
                AchievementManagerBase.AchivementSaveData saved = Assert.Single(achievements.Read(new BinaryReader(stream)));
                Assert.Equal((int)AchievementType.Puzzle3_anim_3_150, saved.achievementType);
            });
            // Waits until the one earned achievement is marked online; Single also holds that no
            // other one is earned.
            game.WaitUntil(() => ((IDictionary)Field(achievements, "achievements")).Values.Cast<Achievement>().Single(a => a.Earned).IsOnline);

            game.Run(() =>
            {
                achievements.Reset();
                // After a reset, only the server can bring the achievement back.
                achievements.CheckEarnedAchivementsOnline();
            });
            game.WaitUntil(() => achievements.HasAchievement(AchievementType.Puzzle3_anim_3_150));
        }
    }
}
