/*
 * Drives the shared running game's main menu and the screens it opens from the test thread,
 * reaching private fields by reflection and feeding input as the platform would. A tap goes
 * through TouchPanel's non-public AddEvent: a press queued between frames, plus a Lift component
 * that releases the same touch id on a later update. Dialog answers come from console input, and
 * intents and dialog texts are read back from captured console output. Each test saves the global
 * settings it changes and restores them in a finally block, and Dispose exits every screen above
 * the main menu so the next test starts from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Views;
using Arranger.PivotMenuSystem;
using FloodedRenderEngine.Drawing;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// The main menu and the screens it opens, driven as a user does: taps on the touch panel,
    /// the device's Back key, dialogs answered on the console.
    /// </summary>
    [Collection("Game")]
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// The one fixture for the whole collection; every read or change of game state goes
        /// through its Run or WaitUntil, so it happens on the game's thread between frames.
        /// </summary>
        readonly GameFixture game;

        /// <summary>
        /// Looked up once by its exact parameter list (id, state, position, bool), because the
        /// method is not public and cannot be called directly.
        /// </summary>
        static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
        /// <summary>
        /// Static, and increased before each tap, so every tap gets a touch id no earlier tap used,
        /// even across test instances.
        /// </summary>
        static int touchId = 1000;

        public MenuTests(GameFixture _game)
        {
            game = _game;
        }

        /// <summary>Leaves the main menu alone on top for the next test, whatever this one left.</summary>
        public void Dispose()
        {
            // Runs on the game's thread because the screen list must not change while a frame is
            // updating or drawing it.
            game.Run(() => game.ScreenManager.ExitScreens(typeof(MainMenuScreen)));
        }

        #region Helpers

        /// <summary>
        /// Walks from the type up through its base types, because GetField does not return private
        /// fields declared on a base class. When owner is itself a Type, the field is read as
        /// static and GetValue gets null. A name found on no type throws MissingFieldException, so
        /// a renamed field fails the test at once.
        /// </summary>
        internal static T Get<T>(object owner, string name)
        {
            for (Type type = owner is Type ? (Type)owner : owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    return (T)field.GetValue(owner is Type ? null : owner);
                }
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Same walk as Get but for instance fields only, so owner must be an object and not a
        /// Type.
        /// </summary>
        static void Set(object owner, string name, object value)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(owner, value);
                    return;
                }
            }
            throw new MissingFieldException(name);
        }

        internal static List<PivotCategory> Categories(PivotMenuScreenBase screen)
        {
            return Get<List<PivotCategory>>(screen, "categories");
        }

        static List<PivotMenuItem> Items(PivotCategory category)
        {
            return Get<List<PivotMenuItem>>(category, "menuItems");
        }

        /// <summary>A point inside the item where it was last drawn.</summary>
        static Vector2 Spot(PivotMenuItem item)
        {
            // Offsets 20 pixels right and down from the item's last drawn corner; callers wait for
            // a positive X first, so the item has really been drawn.
            return Get<Vector2>(item, "lastDrawPosition") + new Vector2(20, 20);
        }

        /// <summary>The main menu, alone and done with its start.</summary>
        MainMenuScreen MainMenu()
        {
            // Passes only when the screen manager exists, exactly one screen is open, that screen
            // is the main menu, its startTime has run down to zero or below and it is Active. The
            // 60-second limit also covers the game's own start-up on the first call.
            game.WaitUntil(() => game.ScreenManager != null && game.ScreenManager.NrOfScreens() == 1
                && game.ScreenManager.GetScreens()[0] is MainMenuScreen menu && menu.startTime <= 0 && menu.ScreenState == ScreenState.Active, 60);
            // Read in a separate call because the condition can only return a bool.
            return game.Run(() => (MainMenuScreen)game.ScreenManager.GetScreens()[0]);
        }

        T Top<T>() where T : GameScreenBase
        {
            // Waits on the last screen in the list, the one on top, until it has the wanted type
            // and has finished coming on.
            game.WaitUntil(() => game.ScreenManager.GetScreens().Last() is T screen && screen.ScreenState == ScreenState.Active);
            return game.Run(() => (T)game.ScreenManager.GetScreens().Last());
        }

        /// <summary>Scrolls the pivot menu so the category starts near the left edge, and lets it draw.</summary>
        void Show(PivotMenuScreenBase screen, int category)
        {
            // Category positions and widths are only known once its content has loaded and it has
            // a width.
            game.WaitUntil(() => Categories(screen)[category].ContentLoaded && Categories(screen)[category].Width > 0);
            game.Run(() =>
            {
                Vector2 scroll = Get<Vector2>(screen, "scrollPosition");
                // Moves the scroll by the category's drawn X minus 100: a category drawn at 1380
                // adds 1280 to scroll.X.
                scroll.X += Get<Vector2>(Categories(screen)[category], "lastDrawPosition").X - 100;
                Set(screen, "scrollPosition", scroll);
                // Zeroing the speed stops leftover swipe momentum from moving the menu away from
                // the set position.
                Set(screen, "scrollSpeed", Vector2.Zero);
            });
            // Two updates pass so the items are drawn at the new scroll before anyone reads their
            // lastDrawPosition.
            Frame();
            Frame();
        }

        /// <summary>Lets at least one whole update pass.</summary>
        void Frame()
        {
            // The clock is read on the game's thread, so only an update that starts after this
            // read can make it grow.
            float time = game.Run(() => GameSettings.Global.TotalElapsedTime);
            game.WaitUntil(() => GameSettings.Global.TotalElapsedTime > time);
        }

        /// <summary>
        /// A tap: pressed in one update, lifted in the next, at one point. (A slow game catching up
        /// runs many updates at once, and a press held over a second of them is a hold.)
        /// </summary>
        void Tap(Vector2 at)
        {
            // Taken before the lambda so that both the press and its Lift carry the same id.
            int id = ++touchId;
            game.Run(() =>
            {
                // Pressed inside the queued call and paired with a Lift added alongside it, so
                // press and release never fall in the same update.
                addTouch.Invoke(null, new object[] { id, TouchLocationState.Pressed, at, false });
                game.Game.Components.Add(new Lift(game.Game, id, at));
            });
            // The Lift removes itself once it has released the touch; one more update then lets
            // the screen act on the release.
            game.WaitUntil(() => !game.Game.Components.OfType<Lift>().Any());
            Frame();
        }

        /// <summary>Lifts the finger on the update after the one that pressed it.</summary>
        sealed class Lift : GameComponent
        {
            readonly int id;
            readonly Vector2 at;

            public Lift(Game game, int _id, Vector2 _at) : base(game)
            {
                id = _id;
                at = _at;
                // Highest update order, so in an update pass it runs after the game's other
                // components.
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                // Releases at the same point with the same id and then removes itself, so it fires
                // once and Tap's wait can end.
                addTouch.Invoke(null, new object[] { id, TouchLocationState.Released, at, false });
                Game.Components.Remove(this);
            }
        }

        void Tap(PivotMenuItem item)
        {
            // Read on the game's thread because drawing moves lastDrawPosition.
            Tap(game.Run(() => Spot(item)));
        }

        /// <summary>What the game writes to the console (intents, dialogs) while the action runs.</summary>
        static string Console(Action action)
        {
            // Console.Out is process-wide, so lines the game's thread writes while the action runs
            // also land in this writer.
            StringWriter writer = new StringWriter();
            TextWriter old = System.Console.Out;
            System.Console.SetOut(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so a failing assertion inside the action does not leave
                // later output captured.
                System.Console.SetOut(old);
            }
            return writer.ToString();
        }

        void Close(GameScreenBase screen)
        {
            // ExitScreen only starts the screen's exit; it stays in the list until its transition
            // off is done.
            game.Run(() => screen.ExitScreen());
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(screen));
        }

        /// <summary>The puzzle tiles as the menu builds them from the lists now, in view.</summary>
        PuzzlesPivot Tiles(MainMenuScreen menu)
        {
            // Asks for a rebuild, then waits until both the static and the instance refresh flags
            // are clear and more than two tiles exist. Category 3 is the puzzles pivot.
            game.Run(() => PuzzlesPivot.RefreshAsap());
            PuzzlesPivot puzzles = (PuzzlesPivot)Categories(menu)[3];
            game.WaitUntil(() => !Get<bool>(typeof(PuzzlesPivot), "setNeedRefresh") && !puzzles.NeedRefresh && puzzles.MenuItems.Count > 2);
            Show(menu, 3);
            return puzzles;
        }

        #endregion

        [Fact]
        public void BrowsePuzzles_TileUnderTheFingerFlipsToItsButtons_LockedTileOffersSettings()
        {
            MainMenuScreen menu = MainMenu();
            // The first puzzle's best time and the unlock-all flag are saved here so the finally
            // block can put them back.
            List<PuzzleListItem> list = GameSettings.PuzzleLists[0].PuzzleItems;
            long best = list[0].SavedPuzzle.BestTimePlayed;
            bool unlockAll = GameSettings.Global.UnlockAllPuzzles;
            try
            {
                game.Run(() =>
                {
                    // No best time on the first puzzle leaves the second one locked, and index -1
                    // means no tile starts out selected.
                    list[0].SavedPuzzle.BestTimePlayed = 0;
                    GameSettings.Global.UnlockAllPuzzles = false;
                    PuzzlesPivot.selectedPuzzleIndex = -1;
                });
                PuzzlesPivot puzzles = Tiles(menu);
                PuzzlePivotItem first = (PuzzlePivotItem)puzzles.MenuItems[0];
                PuzzlePivotItem second = (PuzzlePivotItem)puzzles.MenuItems[1];
                // The first puzzle is open and the second is locked, because a puzzle opens only
                // once the one before it is solved.
                Assert.False(first.Locked);
                Assert.True(second.Locked);

                // The first tap flips the tile under the finger, and only that one.
                Tap(first);
                Assert.True(Get<bool>(first, "isSelected"));
                Assert.False(Get<bool>(second, "isSelected"));
                // Button positions are only set once the flip has ended and a frame has drawn the
                // tile's other side.
                game.WaitUntil(() => !Get<bool>(first, "isRotating"));
                Frame();

                // Its highscore button then opens the puzzle's scores.
                Tap(game.Run(() => Get<Vector2>(first, "highscoreBtnPos")));
                // Assert.Same checks that the info screen holds the very list item tapped, not an
                // equal copy.
                PuzzleInfoScreen info = Top<PuzzleInfoScreen>();
                Assert.Same(list[0], Get<PuzzleListItem>(info, "puzzleListItem"));
                Close(info);
                // Waits until the info screen is gone and the menu is back on top and active.
                MainMenu();

                // A locked tile asks; yes opens the settings.
                second = (PuzzlePivotItem)Tiles(menu).MenuItems[1];
                // The dialog the locked tile shows reads its answer from console input; this
                // answer leads on to the settings screen that Top waits for.
                System.Console.SetIn(new StringReader("1\n"));
                string shown = Console(() =>
                {
                    Tap(second);
                    Close(Top<SettingsScreen>());
                });
                // The captured output holds the dialog's text, looked up from the same string
                // table the game uses.
                Assert.Contains(StringsBase.Get("msg_unlockpuzzles_gotosettings"), shown);
            }
            finally
            {
                // Empty input makes later dialogs read end of input rather than a leftover answer.
                System.Console.SetIn(new StringReader(""));
                game.Run(() =>
                {
                    list[0].SavedPuzzle.BestTimePlayed = best;
                    GameSettings.Global.UnlockAllPuzzles = unlockAll;
                    // Rebuilds the tiles so they show the restored values.
                    PuzzlesPivot.RefreshAsap();
                });
            }
        }

        [Fact]
        public void LockChain_APuzzleOpensOnceThePreviousOneIsSolved_UnlockAllOpensEveryOne()
        {
            MainMenuScreen menu = MainMenu();
            List<PuzzleListItem> list = GameSettings.PuzzleLists[0].PuzzleItems;
            // Every puzzle's best time is saved, because the loop below overwrites all of them.
            long[] best = list.Select(p => p.SavedPuzzle.BestTimePlayed).ToArray();
            bool unlockAll = GameSettings.Global.UnlockAllPuzzles;
            try
            {
                game.Run(() =>
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Only the first puzzle counts as solved, with a best time of 75.
                        list[i].SavedPuzzle.BestTimePlayed = i == 0 ? 75 : 0;
                    }
                    GameSettings.Global.UnlockAllPuzzles = false;
                    PuzzlesPivot.selectedPuzzleIndex = -1;
                });
                PuzzlesPivot puzzles = Tiles(menu);
                bool[] locked = puzzles.MenuItems.Select(p => ((PuzzlePivotItem)p).Locked).ToArray();
                // The first tile is always open and the second opens because the first is solved,
                // so with five puzzles the expected order is false, false, true, true, true.
                Assert.Equal(new[] { false, false }.Concat(Enumerable.Repeat(true, list.Count - 2)), locked);

                // With every puzzle unlocked a locked tile flips like any other, without asking.
                game.Run(() => GameSettings.Global.UnlockAllPuzzles = true);
                // The third tile is still locked at this point; the test shows that unlock-all
                // changes what a tap does but not the Locked flag.
                PuzzlePivotItem third = (PuzzlePivotItem)puzzles.MenuItems[2];
                string shown = Console(() => Tap(third));
                Assert.True(third.Locked);
                Assert.True(Get<bool>(third, "isSelected"));
                Assert.DoesNotContain(StringsBase.Get("msg_unlockpuzzles_gotosettings"), shown);
            }
            finally
            {
                game.Run(() =>
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Restores each puzzle's own saved best time by index.
                        list[i].SavedPuzzle.BestTimePlayed = best[i];
                    }
                    GameSettings.Global.UnlockAllPuzzles = unlockAll;
                    PuzzlesPivot.RefreshAsap();
                });
            }
        }

        [Fact]
        public void Settings_TogglesUnlockAllMusicAndSound()
        {
            MainMenu();
            bool unlockAll = GameSettings.Global.UnlockAllPuzzles;
            // Both volumes are saved so the finally block can restore them.
            float music = GameSettings.Global.musicVolume;
            float sfx = GameSettings.Global.sfxVolume;
            try
            {
                game.Run(() =>
                {
                    GameSettings.Global.UnlockAllPuzzles = false;
                    // Nonzero values that differ from each other, so turning the sound off and
                    // back on can be told apart from a default.
                    GameSettings.Global.musicVolume = 0.4f;
                    GameSettings.Global.sfxVolume = 0.1f;
                });
                // The top-left corner of the main menu opens the settings.
                Tap(new Vector2(20, 20));
                SettingsScreen settings = Top<SettingsScreen>();
                // Waits for both categories to load and for every item to be drawn at a positive
                // X, so Spot gives real points.
                game.WaitUntil(() => Categories(settings).Count == 2 && Categories(settings).All(c => c.ContentLoaded && Items(c).All(i => Spot(i).X > 0)));
                PivotMenuItem unlock = Items(Categories(settings)[0])[0];
                PivotMenuItem musicItem = Items(Categories(settings)[1])[0];
                PivotMenuItem sfxItem = Items(Categories(settings)[1])[1];

                // The first round of taps turns unlock-all on and both volumes off.
                Tap(unlock);
                Tap(musicItem);
                Tap(sfxItem);
                game.Run(() =>
                {
                    Assert.True(GameSettings.Global.UnlockAllPuzzles);
                    Assert.Equal(0f, GameSettings.Global.musicVolume);
                    // The player's volume follows the music setting as soon as it changes.
                    Assert.Equal(0f, MediaPlayer.Volume);
                    Assert.Equal(0f, GameSettings.Global.sfxVolume);
                });

                // The second round brings back 0.4 and 0.1, so the toggle remembers the earlier
                // volume instead of setting a fixed one.
                Tap(unlock);
                Tap(musicItem);
                Tap(sfxItem);
                game.Run(() =>
                {
                    Assert.False(GameSettings.Global.UnlockAllPuzzles);
                    Assert.Equal(0.4f, GameSettings.Global.musicVolume);
                    Assert.Equal(0.4f, MediaPlayer.Volume);
                    Assert.Equal(0.1f, GameSettings.Global.sfxVolume);
                });

                // The back button closes the settings.
                Tap(game.Run(() => settings.BackBtn_Rectangle.Center.ToVector2()));
                game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(settings));
            }
            finally
            {
                game.Run(() =>
                {
                    GameSettings.Global.UnlockAllPuzzles = unlockAll;
                    GameSettings.Global.musicVolume = music;
                    GameSettings.Global.sfxVolume = sfx;
                    // Applies the restored volumes to the player; setting the fields alone does
                    // not.
                    AudioManagerBase.setVolumes();
                });
            }
        }

        [Fact]
        public void BackgroundMusic_ARandomSongPlays_MusicOffStopsIt()
        {
            MainMenu();
            float music = GameSettings.Global.musicVolume;
            try
            {
                game.Run(() =>
                {
                    // With custom music off, the songs come from ProjectSettings.Songs, which
                    // bounds the index checked below.
                    Assert.False(GameSettings.Global.CustomMusic);
                    GameSettings.Global.musicVolume = 0.4f;
                });
                // Music off (as the settings' music item sets it) stops the playing song at once,
                // and no new song starts.
                MediaState stopped = MediaState.Playing;
                // Checked on the game's thread: once a song plays, the same call checks its index,
                // turns the music off and reads the state right away, so the state read shows an
                // immediate stop.
                game.WaitUntil(() =>
                {
                    if (MediaPlayer.State != MediaState.Playing)
                    {
                        return false;
                    }
                    Assert.InRange(Get<int>(GameSettings.Global, "currentSongIndex"), 0, ProjectSettings.Songs.Length - 1);
                    GameSettings.Global.musicVolume = 0;
                    AudioManagerBase.setVolumes();
                    stopped = MediaPlayer.State;
                    return true;
                }, 20);
                Assert.Equal(MediaState.Stopped, stopped);
                // Four seconds of running frames, in which any restarted song would show up as
                // Playing again.
                System.Threading.Thread.Sleep(4000);
                Assert.Equal(MediaState.Stopped, game.Run(() => MediaPlayer.State));
            }
            finally
            {
                game.Run(() =>
                {
                    GameSettings.Global.musicVolume = music;
                    AudioManagerBase.setVolumes();
                });
            }
        }

        [Fact]
        public void Credits_NamesScroll_WebAndContactSendTheirIntents()
        {
            MainMenuScreen menu = MainMenu();
            // The credits entry is item 4 of category 1.
            Show(menu, 1);
            Tap(Items(Categories(menu)[1])[4]);
            CreditsScreen credits = Top<CreditsScreen>();
            game.WaitUntil(() => Categories(credits).All(c => c.ContentLoaded && Items(c).All(i => Spot(i).X > 0)));

            // scrollPosY is a static field of CreditsPivot; it must fall across one update for the
            // names to be scrolling.
            float before = game.Run(() => Get<float>(typeof(CreditsPivot), "scrollPosY"));
            Frame();
            Assert.True(game.Run(() => Get<float>(typeof(CreditsPivot), "scrollPosY")) < before);

            List<PivotMenuItem> buttons = Items(Categories(credits)[0]);
            // The platform layer prints each intent it starts, so the action and address appear in
            // the captured text.
            string web = Console(() => Tap(buttons[0]));
            string contact = Console(() => Tap(buttons[1]));
            Assert.Contains("android.intent.action.VIEW", web);
            Assert.Contains("http://www.studio.example/PuzzleGame", web);
            Assert.Contains("android.intent.action.SEND", contact);
            Assert.Contains("info@puzzlestudio.example", contact);

            Tap(game.Run(() => credits.BackBtn_Rectangle.Center.ToVector2()));
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(credits));
        }

        [Fact]
        public void RateSocialContactAndAppsCard_EachSendsItsIntent()
        {
            MainMenuScreen menu = MainMenu();
            Show(menu, 0);
            List<PivotMenuItem> rate = Items(Categories(menu)[1]);
            // The first item of category 0 is the apps card; the rate and social items sit in
            // category 1.
            string apps = Console(() => Tap(Items(Categories(menu)[0])[0]));
            string twitter = Console(() => Tap(rate[0]));
            string facebook = Console(() => Tap(rate[1]));
            string contact = Console(() => Tap(rate[2]));
            string review = Console(() => Tap(rate[3]));

            Assert.Contains("http://www.gamestudio.example/animatedpuzzlesstar", apps);
            Assert.Contains("https://twitter.com/GameStudio", twitter);
            Assert.Contains("https://www.facebook.com/pages/GameStudio/000000000000", facebook);
            Assert.Contains("android.intent.action.SEND", contact);
            Assert.Contains("https://play.google.com/store/apps/details?id=arranger", review);
            // None of the taps opened a screen; only intents were sent.
            Assert.Equal(1, game.Run(() => game.ScreenManager.NrOfScreens()));
        }

        [Fact]
        public void LeaveTheGame_BackMovesTheTaskBack_DeactivatingSaves()
        {
            MainMenuScreen menu = MainMenu();
            // Lets an update pass after attaching, before any press is made.
            game.Run(() => BackButton.Attach());
            Frame();
            float sfx = GameSettings.Global.sfxVolume;
            try
            {
                // A distinctive value that can be found in the saved settings file.
                game.Run(() => GameSettings.Global.sfxVolume = 0.05f);
                // A short press: down and up before the game's next update.
                string back = Console(() =>
                {
                    game.Run(() =>
                    {
                        // Down and up in one call between updates, so the game sees only a short
                        // press.
                        BackButton.Set(true);
                        BackButton.Set(false);
                    });
                    // The game deactivates after moving its task to the back.
                    game.WaitUntil(() => !game.Game.IsActive);
                });
                Assert.Contains("MoveTaskToBack", back);
                // Single asserts that exactly one settings file exists under the fresh data
                // folder.
                string file = Directory.GetFiles(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "ArrangerAvatar_settings.dat", SearchOption.AllDirectories).Single();
                // The test expects the sound volume as a float at byte offset 8 of the saved file,
                // which shows that deactivating wrote the settings.
                Assert.Equal(0.05f, BitConverter.ToSingle(File.ReadAllBytes(file), 8));
            }
            finally
            {
                // The user touches the window again, which the Host hands on as this.
                game.Run(() => Microsoft.Xna.Framework.Game.Activity.PerformResume());
                // Waits until the game is active again, before restoring the volume.
                game.WaitUntil(() => game.Game.IsActive);
                game.Run(() => GameSettings.Global.sfxVolume = sfx);
            }
            // Leaving and coming back keeps the same menu object, not a new one.
            Assert.Same(menu, MainMenu());
        }

        [Fact]
        public void TurningTheDevice_TheGameReadsTheNewDisplay_AndEveryScreenLaysItselfOut()
        {
            MainMenuScreen menu = MainMenu();
            // The display and metrics objects the game reads its screen size and rotation from.
            Display display = Microsoft.Xna.Framework.Game.Activity.WindowManager.DefaultDisplay;
            Android.Util.DisplayMetrics metrics = Microsoft.Xna.Framework.Game.Activity.Resources.DisplayMetrics;
            try
            {
                game.Run(() =>
                {
                    // Width and height are swapped together with the rotation, as they are on a
                    // turned device.
                    metrics.WidthPixels = 720;
                    metrics.HeightPixels = 1280;
                    display.Rotation = SurfaceOrientation.Rotation90;
                });
                // The game picks up the new display on its own; the settings' resolution changes
                // once it has.
                game.WaitUntil(() => GameSettings.Global.screenResolution == new Point(720, 1280));
                game.Run(() =>
                {
                    Assert.Equal(720, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                    Assert.Equal(1280, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                    Assert.Equal(new Point(720, 1280), DrawingManager.Cameras[0].ViewPortSize);
                    Assert.Equal(new Point(720, 1280), game.ScreenManager.CameraMain.ViewPortSize);
                    // The menu's base position is 10% of the width, so 72 at a width of 720.
                    Assert.Equal(720 * 0.1f, Get<Vector2>(menu, "basePosition_tl").X);
                });
            }
            finally
            {
                game.Run(() =>
                {
                    // Puts the landscape size back even when an assertion has failed.
                    metrics.WidthPixels = 1280;
                    metrics.HeightPixels = 720;
                    display.Rotation = SurfaceOrientation.Rotation0;
                });
                game.WaitUntil(() => GameSettings.Global.screenResolution == new Point(1280, 720));
            }
            // After restoring, the menu lays itself out again: 10% of 1280 is 128.
            game.Run(() => Assert.Equal(1280 * 0.1f, Get<Vector2>(menu, "basePosition_tl").X));
        }
    }
}
