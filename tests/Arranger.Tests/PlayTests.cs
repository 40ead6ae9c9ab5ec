/*
 * Drives the running Arranger game from xUnit. Touches are pushed into MonoGame's TouchPanel and
 * keys into Keyboard by reflection, and each fact then waits on game frames or on conditions
 * through the shared GameFixture. Helpers read private fields of screens, panels and menu items to
 * find buttons and inspect state, and they turn board cells and panel slots into screen points.
 * Every fact begins with Puzzle, which returns to a lone main menu, then prepares saves or best
 * times, plays by input, and asserts on the game's static and saved state. The class is in the
 * "Game" collection, so its facts run one after another rather than in parallel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Arranger.PivotMenuSystem;
using SharedClasses;
using SharedClasses.PivotMenuSystem;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// Playing puzzles: the screens, the board, the tool panel, the pause menu, the info screen
    /// after a win and the ad after leaving. Touches go in where MonoGame's touch panel takes
    /// them from the device, and the game reads them on its next frame.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        /// <summary>
        /// Binding flags for non-public instance fields. Field&lt;T&gt; pairs them with a walk up
        /// the base types, because GetField with these flags does not return private fields
        /// declared on a base class.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// TouchPanel's non-public static AddEvent, looked up once by its exact parameter list:
        /// touch id, state, position and a flag. Touch invokes it to queue a touch where the panel
        /// would take one from the device.
        /// </summary>
        static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);
        /// <summary>
        /// Shared touch id. It is raised by one before each Tap or Drag, so the events of a new
        /// gesture never reuse an earlier gesture's id. It is static, so the count carries on
        /// across facts.
        /// </summary>
        static int touchId = 1000;

        readonly GameFixture game;

        public PlayTests(GameFixture _game)
        {
            game = _game;
        }

        #region Driving the game

        /// <summary>
        /// Each round polls the game clock until it passes the value read at the start of that
        /// round, so Frames(2) returns after the clock has advanced twice. There is no timeout, so
        /// it keeps polling as long as the clock does not move.
        /// </summary>
        void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                float before = game.Run(() => GameSettings.Global.TotalElapsedTime);
                while (game.Run(() => GameSettings.Global.TotalElapsedTime) <= before)
                {
                }
            }
        }

        void Touch(TouchLocationState state, Vector2 at)
        {
            // Queues the event under the current id, then waits one frame so the game reads it
            // before the gesture's next event goes in.
            game.Run(() => addTouch.Invoke(null, new object[] { touchId, state, at, false }));
            Frames(1);
        }

        void Tap(Vector2 at)
        {
            // A fresh id, so this press is not read as part of the previous gesture.
            touchId++;
            Touch(TouchLocationState.Pressed, at);
            Touch(TouchLocationState.Released, at);
        }

        void Drag(Vector2 from, Vector2 to)
        {
            touchId++;
            Touch(TouchLocationState.Pressed, from);
            // One move to the midpoint comes before the final move, so the drag is seen
            // travelling. From (0, 0) to (200, 100) it passes (100, 50).
            Touch(TouchLocationState.Moved, Vector2.Lerp(from, to, 0.5f));
            Touch(TouchLocationState.Moved, to);
            Touch(TouchLocationState.Released, to);
        }

        /// <summary>Back on the device, Escape on the keyboard.</summary>
        void Back()
        {
            // MonoGame's Keyboard keeps the pressed keys in a private static list, so adding
            // Escape there makes the key read as down.
            var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            game.Run(() => keys.Add(Keys.Escape));
            // Escape is held for two frames and released for two, so the game sees the key go down
            // and come up, and a later Back starts from a released key.
            Frames(2);
            game.Run(() => keys.Remove(Keys.Escape));
            Frames(2);
        }

        T Top<T>() where T : GameScreenBase
        {
            // The last screen of type T in the manager's list is the topmost of that kind. The
            // result is null when none is open.
            return game.Run(() => game.ScreenManager.GetScreens().OfType<T>().LastOrDefault());
        }

        bool OnlyMainMenu()
        {
            GameScreenBase[] screens = game.ScreenManager.GetScreens();
            // True only when the single screen is the main menu at TransitionPosition 0, meaning
            // it is fully on and nothing is still fading out above it.
            return screens.Length == 1 && screens[0] is MainMenuScreen && screens[0].TransitionPosition == 0;
        }

        void BackToMainMenu()
        {
            game.Run(() =>
            {
                // Every screen except the main menu is told to exit. The wait then lasts until
                // their transitions finish and the main menu is fully back.
                foreach (GameScreenBase screen in game.ScreenManager.GetScreens().Where(s => !(s is MainMenuScreen)))
                    screen.ExitScreen();
            });
            game.WaitUntil(OnlyMainMenu);
        }

        static DateTime SettingsWritten()
        {
            // Returns the newest write time of any *_settings.dat below the IsolatedStorage folder
            // in XDG_DATA_HOME, which must be set or Path.Combine throws. With no folder or no
            // matching file the result is DateTime.MinValue, so any real later write compares
            // greater.
            string root = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "IsolatedStorage");
            return Directory.Exists(root) ? Directory.GetFiles(root, "*_settings.dat", SearchOption.AllDirectories).Select(File.GetLastWriteTimeUtc).DefaultIfEmpty().Max() : DateTime.MinValue;
        }

        PuzzleListItem Puzzle(string name)
        {
            // Waits for the screen manager and main menu to exist, with 60 handed to the fixture's
            // wait, then clears other screens. Only the first puzzle list is searched, and First
            // throws if no puzzle has that name.
            game.WaitUntil(() => game.ScreenManager != null && game.ScreenManager.ContainsScreen(typeof(MainMenuScreen)), 60);
            BackToMainMenu();
            return GameSettings.PuzzleLists[0].PuzzleItems.First(p => p.Name == name);
        }

        /// <summary>Starts a puzzle as the play button does, and waits until its board takes input.</summary>
        GameplayScreen Play(PuzzleListItem puzzle, bool reset)
        {
            // The loading screen is added directly instead of tapping the play button. The wait
            // ends only when loading has left and a GameplayScreen is topmost at
            // TransitionPosition 0. The probe-screen fact shows that input arrives only at that
            // position, so taps sent after Play reach the board.
            game.WaitUntil(() => game.ScreenManager != null && OnlyMainMenu(), 60);
            game.Run(() => game.ScreenManager.AddScreen(new LoadingScreen(puzzle, reset)));
            game.WaitUntil(() => !game.ScreenManager.ContainsScreen(typeof(LoadingScreen))
                && game.ScreenManager.GetScreens().Last() is GameplayScreen && game.ScreenManager.GetScreens().Last().TransitionPosition == 0);
            return Top<GameplayScreen>();
        }

        /// <summary>A saved board with every piece home at the solved rotation.</summary>
        static void SaveSolved(PuzzleListItem puzzle, Point grid, long time)
        {
            // Fills the grid column by column, so cell (x, y) holds piece x * grid.Y + y. With
            // grid (4, 3), cell (2, 1) holds piece 7. UpdateValues is called after the play and
            // best times are both set to time.
            puzzle.SavedPuzzle = new SavedPuzzle(puzzle.Name, grid);
            for (int x = 0; x < grid.X; x++)
                for (int y = 0; y < grid.Y; y++)
                {
                    puzzle.SavedPuzzle.Tiles[x][y] = x * grid.Y + y;
                    puzzle.SavedPuzzle.TileRotations[x][y] = puzzle.PuzzleOption == 1 ? MathHelper.PiOver2 : 0f;
                }
            puzzle.SavedPuzzle.TimePlayed = time;
            puzzle.SavedPuzzle.BestTimePlayed = time;
            puzzle.UpdateValues();
        }

        /// <summary>A private field of the object or of a class it derives from.</summary>
        static T Field<T>(object owner, string name)
        {
            // Walks from the runtime type up the base chain and returns the first field with that
            // name, so a same-named field further up is never reached. The cast throws if the type
            // differs, and a name found nowhere throws MissingFieldException.
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, Private);
                if (field != null)
                    return (T)field.GetValue(owner);
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        static TilesToolPanel Panel(GameplayScreen screen)
        {
            // The panel at index 0 of the screen's private toolPanels is taken as the pieces
            // panel. The cast throws if a different kind of panel sits there.
            return (TilesToolPanel)Field<ToolPanels>(screen, "toolPanels")[0];
        }

        /// <summary>Where a menu tile was drawn last, a little inside its corner.</summary>
        static Vector2 Drawn(PivotMenuItem item)
        {
            // lastDrawPosition is the tile's last drawn corner, and the 15-pixel offset on both
            // axes moves the tap inside it. Callers wait for Drawn(...).X > 0 before tapping.
            return Field<Vector2>(item, "lastDrawPosition") + new Vector2(15, 15);
        }

        /// <summary>Answers the next dialog on the console with the given button.</summary>
        static void Answer(string button)
        {
            // Facts that queue an answer put an empty reader back afterwards, so no unread answer
            // reaches a later dialog.
            Console.SetIn(new StringReader(button + "\n"));
        }

        /// <summary>The screen point of a board cell's centre.</summary>
        static Vector2 Cell(Point cell)
        {
            // Subtracting the camera position and scaling by the X zoom gives an offset from the
            // screen centre. Example: with a tile 256 wide, the camera at (256, 0), zoom 0.5 and
            // the centre at (400, 240), cell (2, 0) gives (512 - 256) * 0.5 + 400 = 528, so the
            // point is (528, 240).
            Vector2 world = new Vector2(cell.X * GameSettings.TileSize.X, cell.Y * GameSettings.TileSize.Y);
            return (world - GameplayScreen.Camera.Position) * GameplayScreen.Camera.Zoom.X + GameplayScreen.Camera.ScreenCenter;
        }

        /// <summary>The screen point of the first piece in the right-hand panel.</summary>
        static Vector2 FirstSlot(TilesToolPanel panel)
        {
            // A panel row is the ImgBox image's height times 1.2 times the toolbar scale. The
            // slot's centre is half a row in from the panel's left edge, which sits panel.width
            // from the right of the screen, and half a row down. Example: a 100-pixel image at
            // scale 1 on an 800-wide screen with a 150-wide panel gives a row of 120 and the point
            // (710, 60).
            float row = GameSettings.Global.MenuMaterial.GetTileByName("ImgBox").SourceRectangle.Height * 1.2f * ToolPanel.GetToolBarScale();
            return new Vector2(GameSettings.Global.screenResolution.X - panel.width + row * 0.5f, row * 0.5f);
        }

        static Vector2 Centre(Rectangle rectangle)
        {
            // Rectangle.Center is an integer Point, so the tap lands on whole pixels.
            return new Vector2(rectangle.Center.X, rectangle.Center.Y);
        }

        static float Solved(PuzzleListItem puzzle)
        {
            // The same solved angle that SaveSolved writes: a quarter turn for option 1, upright
            // otherwise.
            return puzzle.PuzzleOption == 1 ? MathHelper.PiOver2 : 0f;
        }

        /// <summary>Drags the first piece of the panel to its home cell and turns it upright with taps.</summary>
        void PlaceFirstPiece(TilesToolPanel panel, PuzzleListItem puzzle, bool turn)
        {
            // The piece, its home cell and the cell's screen point are read before the drag,
            // because placing the piece removes it from TileList.
            int piece = game.Run(() => panel.TileList[0]);
            Point home = game.Run(() => GameplayScreen.PictureTiles[piece].TilePosition);
            Vector2 at = game.Run(() => Cell(home));
            Drag(game.Run(() => FirstSlot(panel)), at);
            // The drag must have put the piece into its own cell in the save.
            Assert.Equal(piece, game.Run(() => puzzle.SavedPuzzle.Tiles[home.X][home.Y]));
            // Taps until the rotation is within 0.1 of the solved angle, and never when turn is
            // false. The assert comes before each tap, so a piece still wrong after four taps
            // fails on the fifth pass.
            for (int taps = 0; turn && Math.Abs(game.Run(() => GameplayScreen.PictureTiles[piece].Rotation) - Solved(puzzle)) > 0.1f; taps++)
            {
                Assert.True(taps < 4, "four taps did not turn the piece upright");
                float before = game.Run(() => GameplayScreen.PictureTiles[piece].Rotation);
                // Taps a little apart, so that two in a row are not a double tap.
                Tap(at + new Vector2(taps % 2 == 0 ? -20 : 20, 0));
                // Read after the tap has been processed, because Tap waits a frame after each
                // event.
                float after = game.Run(() => GameplayScreen.PictureTiles[piece].Rotation);
                // Each tap adds a quarter turn, and pi is written as -pi. From 0 the piece goes to
                // pi/2. Then pi/2 + pi/2 = pi, which reaches pi - 0.1, so the value becomes -pi.
                // After that come -pi/2 and 0.
                float expected = before + MathHelper.PiOver2 >= MathHelper.Pi - 0.1f ? -MathHelper.Pi : before + MathHelper.PiOver2;
                Assert.Equal(expected, after, 3);
                // Turning must not move the piece out of its cell.
                Assert.Equal(piece, game.Run(() => puzzle.SavedPuzzle.Tiles[home.X][home.Y]));
            }
        }

        #endregion

        #region Screens

        /// <summary>
        /// A bare screen with its own on and off times. It logs TransitionPosition after every base
        /// Update, and records the position at which input first reached it.
        /// </summary>
        sealed class ProbeScreen : GameScreenBase
        {
            public readonly List<float> Positions = new List<float>();
            public int Inputs;
            public float InputAt = -1;

            public ProbeScreen(float on, float off)
            {
                TransitionOnTime = on;
                TransitionOffTime = off;
            }

            public override void Update(float elapsedTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
            {
                base.Update(elapsedTime, otherScreenHasFocus, coveredByOtherScreen);
                Positions.Add(TransitionPosition);
            }

            public override void HandleInput(InputState input)
            {
                // The post-increment makes the test true only on the first call, so InputAt keeps
                // the position of the first input.
                if (Inputs++ == 0)
                    InputAt = TransitionPosition;
            }
        }

        [Fact]
        public void AScreenFadesInTakesInputOnlyWhenFullyOnAndLeavesWhenExited()
        {
            // Called only to reach a lone main menu; this puzzle is never played here.
            Puzzle("anim_1_180");
            ProbeScreen probe = new ProbeScreen(0.5f, 0.5f);
            game.Run(() => game.ScreenManager.AddScreen(probe));
            game.WaitUntil(() => probe.Inputs > 0);
            game.Run(() =>
            {
                // It faded in step by step, and took input only once fully on.
                Assert.True(probe.Positions.Count(p => p > 0 && p < 1) > 5);
                // Descending order means the position only fell while fading in, ending at 0 when
                // input began.
                Assert.Equal(probe.Positions.OrderByDescending(p => p), probe.Positions);
                Assert.Equal(0f, probe.InputAt);
                Assert.Equal(ScreenState.Active, probe.ScreenState);
                // The main menu below it is covered and hides.
                Assert.Equal(ScreenState.Hidden, game.ScreenManager.GetScreens()[0].ScreenState);
                probe.ExitScreen();
                // The logs are cleared so the fade-out checks see only the updates after
                // ExitScreen.
                probe.Positions.Clear();
                probe.Inputs = 0;
            });
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(probe));
            game.Run(() =>
            {
                // It faded out step by step, with no input, and left.
                Assert.True(probe.Positions.Count(p => p > 0 && p < 1) > 5);
                // Ascending order means the position only rose while leaving, and Inputs staying 0
                // means an exiting screen got no input.
                Assert.Equal(probe.Positions.OrderBy(p => p), probe.Positions);
                Assert.Equal(0, probe.Inputs);
                Assert.False(probe.LoadComplete);
            });
            game.WaitUntil(OnlyMainMenu);

            // With no time to transition off, exiting removes the screen at once.
            ProbeScreen quick = new ProbeScreen(0f, 0f);
            // Zero on and off times make the screen fully on at once and gone at once.
            game.Run(() => game.ScreenManager.AddScreen(quick));
            game.WaitUntil(() => quick.Inputs > 0);
            game.Run(() =>
            {
                quick.ExitScreen();
                // Checked in the same Run as ExitScreen, so the removal happens inside the call
                // rather than over later frames.
                Assert.DoesNotContain(quick, game.ScreenManager.GetScreens());
            });
            game.WaitUntil(OnlyMainMenu);

            // A popup's fade darkens what is drawn beneath it: white, half faded, is grey.
            game.Run(() =>
            {
                Microsoft.Xna.Framework.Graphics.GraphicsDevice device = game.GraphicsDevice;
                // A small 8 x 8 target keeps the read-back short. Index 27 is row 3, column 3,
                // inside the filled square.
                using (Microsoft.Xna.Framework.Graphics.RenderTarget2D target = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(device, 8, 8))
                {
                    device.SetRenderTarget(target);
                    FloodedRenderEngine.Drawing.DrawingManager.DrawFilledRectangle(2, new Rectangle(0, 0, 8, 8), Color.White);
                    game.ScreenManager.FadeBackBufferToBlack(0.5f, 1);
                    FloodedRenderEngine.FloodedCore.Render();
                    device.SetRenderTarget(null);
                    Color[] pixels = new Color[64];
                    target.GetData(pixels);
                    // White is 255, and half faded it is about 128. The range allows eight either
                    // way for rounding in blending.
                    Assert.InRange(pixels[27].R, 120, 136);
                }
            });
        }

        #endregion

        #region Jobs

        [Fact]
        public void PlayAPuzzleToItsEnd()
        {
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            // An hour is the best time so far.
            game.Run(() => puzzle.SavedPuzzle.BestTimePlayed = TimeSpan.TicksPerHour);
            // The hour set as the best time is beaten by any real solve, which the later
            // BestTimePlayed check relies on.
            GameplayScreen screen = Play(puzzle, true);
            TilesToolPanel panel = game.Run(() => Panel(screen));
            int count = game.Run(() => GameplayScreen.PictureTiles.Count);
            game.Run(() =>
            {
                // The panel lists every piece once, shuffled.
                Assert.Equal(12, count);
                // Sorted, the list equals 0 to 11, so each piece appears once. Unsorted, it must
                // differ from that order.
                Assert.Equal(Enumerable.Range(0, count), panel.TileList.OrderBy(i => i));
                Assert.NotEqual(Enumerable.Range(0, count), panel.TileList);
            });

            // Each round places the panel's current first piece and turns it upright, until the
            // panel is empty. The puzzle must not report complete before the last piece goes in.
            while (game.Run(() => panel.TileList.Count) > 0)
            {
                Assert.False(game.Run(() => GameplayScreen.IsPuzzleComplete));
                PlaceFirstPiece(panel, puzzle, true);
            }

            game.Run(() =>
            {
                // Neighbours that fit joined into one group.
                PuzzleTileGroup group = GameplayScreen.PictureTiles[0].PuzzleTileGroup;
                Assert.NotNull(group);
                // One group holding all twelve pieces means every join along the way merged into a
                // single group.
                Assert.Equal(count, group.Tiles.Count);
                Assert.All(GameplayScreen.PictureTiles, t => Assert.Same(group, t.PuzzleTileGroup));

                // The win: the completion message, and the score submitted to the local board.
                Assert.True(GameplayScreen.IsPuzzleComplete);
                Assert.True(GameplayScreen.stringMessageOn);
                Assert.Null(GameplayScreen.stringMessage);
                Assert.True(puzzle.SavedPuzzle.TimePlayed > TimeSpan.TicksPerSecond);
                // A local score is minus the play time in milliseconds, truncated by the int cast,
                // so a faster solve scores higher. 42.5 seconds gives -42500.
                Assert.Contains(GameSettings.Global.LocalScores[puzzle.Name],
                    s => s.points == -(int)TimeSpan.FromTicks(puzzle.SavedPuzzle.TimePlayed).TotalMilliseconds);
            });
            long time = game.Run(() => puzzle.SavedPuzzle.TimePlayed);
            // Thirty frames later the play time must be unchanged.
            Frames(30);
            // The timer stopped, and fireworks go up.
            Assert.Equal(time, game.Run(() => puzzle.SavedPuzzle.TimePlayed));
            // The fireworks live in a private list inside the screen's private FireWorks object;
            // at least one must be active.
            Assert.Contains(game.Run(() => Field<List<FireWork>>(Field<FireWorks>(screen, "fireWorks"), "fireWorks")), f => f.Active);

            // A tap closes the message; the pause button has become continue, which leaves.
            Tap(new Vector2(400, 400));
            Assert.False(game.Run(() => GameplayScreen.stringMessageOn));
            // After the win, the pause button's tap removes the gameplay screen. This play's time
            // becomes the best time, and a PuzzleInfoScreen is opened.
            Tap(game.Run(() => Centre(Field<Rectangle>(screen, "pauseButton_rectangle"))));
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(screen));
            Assert.Equal(time, game.Run(() => puzzle.SavedPuzzle.BestTimePlayed));
            Assert.NotNull(Top<PuzzleInfoScreen>());
            BackToMainMenu();
        }

        [Fact]
        public void LayeredPuzzlesPlayWithTheirLayers()
        {
            // Three layered puzzles, each played, checked and left before the next.
            foreach (string name in new[] { "anim_1_180", "anim_15_140", "anim_21_120" })
            {
                PuzzleListItem puzzle = Puzzle(name);
                // A best time keeps the first puzzle's help video away.
                long best = puzzle.SavedPuzzle.BestTimePlayed;
                game.Run(() => puzzle.SavedPuzzle.BestTimePlayed = Math.Max(best, 1));
                GameplayScreen screen = Play(puzzle, true);
                // The original best time is put back once Play has started, so the save keeps its
                // real value.
                game.Run(() => puzzle.SavedPuzzle.BestTimePlayed = best);
                PuzzleLayers layers = game.Run(() => Field<PuzzleLayers>(screen, "puzzleLayers"));
                // The picture has the back buffer's format, Bgr565.
                ushort[] first = new ushort[PuzzleLayers.MaxSize.X * PuzzleLayers.MaxSize.Y];
                // Both buffers hold the whole picture, sized to the largest layer at 16 bits per
                // pixel.
                ushort[] later = new ushort[first.Length];
                game.Run(() =>
                {
                    // One layer for each '|'-separated name in Textures. The grid check takes the
                    // board from MaxSize / 256, so a 1024 x 768 picture would give a 4 x 3 board.
                    Assert.Equal(puzzle.Textures.Split('|').Length, layers.Count);
                    // The layers render into one picture of the largest layer's size, which the
                    // pieces are cut from.
                    Assert.Equal(new Point(PuzzleLayers.MaxSize.X / 256, PuzzleLayers.MaxSize.Y / 256), GameSettings.GridSize);
                    // Piece 0 drawing from the shared puzzleTexture means the pieces show the
                    // rendered layers.
                    Assert.Same(GameplayScreen.puzzleTexture, GameplayScreen.PictureTiles[0].Texture);
                    GameplayScreen.puzzleTexture.GetData(first);
                });
                Frames(20);
                game.Run(() => GameplayScreen.puzzleTexture.GetData(later));
                // More than 100 pixels must differ after 20 frames.
                Assert.True(first.Where((c, i) => c != later[i]).Count() > 100, name + ": the layers did not move");

                // A piece placed from the panel shows a part of the moving picture.
                TilesToolPanel panel = game.Run(() => Panel(screen));
                PlaceFirstPiece(panel, puzzle, false);
                // Placing a piece takes exactly one piece out of the panel.
                Assert.Equal(GameSettings.GridSize.X * GameSettings.GridSize.Y - 1, game.Run(() => panel.TileList.Count));
                BackToMainMenu();
            }
        }

        [Fact]
        public void PauseMenuPreviewsClosesAsksBeforeResetAndGoesHome()
        {
            PuzzleListItem puzzle = Puzzle("anim_2_162");
            GameplayScreen screen = Play(puzzle, true);
            TilesToolPanel panel = game.Run(() => Panel(screen));
            // One piece is placed so later checks can see the board survive Cancel and be saved by
            // Home.
            PlaceFirstPiece(panel, puzzle, false);

            // Back opens the pause menu once the reset message has gone.
            game.WaitUntil(() => !GameplayScreen.stringMessageOn);
            // Back is sent only after the reset message has gone.
            Back();
            PauseMenuScreen pause = Top<PauseMenuScreen>();
            Assert.NotNull(pause);
            game.WaitUntil(() => pause.TransitionPosition == 0);
            // These local helpers re-read the pause menu's private button rectangles and preview
            // flag on every call.
            Rectangle Button(string name) => game.Run(() => Field<Rectangle>(pause, name));
            bool Preview() => game.Run(() => Field<bool>(pause, "showPreview"));

            // The preview button toggles: the first tap shows the preview and the second hides it.
            Tap(Centre(Button("preview_btnRec")));
            Assert.True(Preview());
            Tap(Centre(Button("preview_btnRec")));
            Assert.False(Preview());

            // Reset asks first; Cancel keeps the board, and the asker hears of it.
            Tap(Centre(Button("reset_btnRec")));
            // Ten frames let the reset question appear. The panel still holding 11 of 12 pieces
            // shows that nothing has been reset.
            Frames(10);
            Assert.Equal(11, game.Run(() => panel.TileList.Count));
            MessageBoxResult? answer = null;
            // A second OKCancel box is shown with a callback. The wait lasts until that callback
            // has received Cancel.
            game.Run(() => MessageBox.Show("?", "", (s, e) => answer = e.Result, MessageBoxButton.OKCancel));
            game.WaitUntil(() => answer == MessageBoxResult.Cancel);

            // Closing the pause menu returns to the board.
            Tap(Centre(Button("up_btnRec")));
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(pause));

            Back();
            pause = Top<PauseMenuScreen>();
            game.WaitUntil(() => pause.TransitionPosition == 0);
            // The single piece missing from the panel is the placed one. Its rotation is kept to
            // be found in the save.
            float rotation = game.Run(() => GameplayScreen.PictureTiles[Enumerable.Range(0, 12).Except(panel.TileList).Single()].Rotation);
            // The timestamp is taken before Home, so a newer settings file shows that Home wrote
            // one.
            DateTime before = SettingsWritten();
            Tap(Centre(Button("home_btnRec")));
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(screen));
            // Home wrote the board and its rotations to the save.
            Assert.True(SettingsWritten() > before);
            Assert.True(game.Run(() => puzzle.SavedPuzzle.HasSavedTiles(puzzle)));
            // The placed piece's rotation must appear exactly among the saved rotations.
            Assert.Contains(rotation, game.Run(() => puzzle.SavedPuzzle.TileRotations.SelectMany(r => r)));
            BackToMainMenu();
        }

        [Fact]
        public void ResetAPuzzleFromItsMenuTileAndFromPause()
        {
            // Puzzle is called twice; the second call just returns to the main menu again.
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            PuzzleListItem before = Puzzle("anim_2_162");
            game.Run(() =>
            {
                // Solved, and so is the puzzle before it, which unlocks it.
                SaveSolved(puzzle, new Point(4, 3), 5 * TimeSpan.TicksPerSecond);
                // A best time of at least 1 tick marks the earlier puzzle as played, while a
                // larger existing best is kept.
                before.SavedPuzzle.BestTimePlayed = Math.Max(before.SavedPuzzle.BestTimePlayed, 1);
            });
            // The menu rebuilds its tiles from the saves, as after a puzzle started from it.
            PuzzlesPivot pivot = game.Run(() => Field<List<PivotCategory>>(game.ScreenManager.GetScreens()[0], "categories").OfType<PuzzlesPivot>().First());
            // The main menu is screen 0, and its private categories hold the PuzzlesPivot. Setting
            // NeedRefresh makes it rebuild its tiles.
            game.Run(() => pivot.NeedRefresh = true);
            // The wait's condition also assigns tile. It ends once the opening scroll is over
            // (startTime <= 0), the refresh has run, and this puzzle's tile has been drawn.
            PuzzlePivotItem tile = null;
            // The menu takes taps once its opening scroll is over.
            game.WaitUntil(() => ((MainMenuScreen)game.ScreenManager.GetScreens()[0]).startTime <= 0f && !pivot.NeedRefresh && (tile = Field<List<PivotMenuItem>>(pivot, "menuItems")
                .Cast<PuzzlePivotItem>().First(i => i.puzzleListItem == puzzle)) != null && Drawn(tile).X > 0);

            // The first tap flips the tile to its buttons; reset asks, and OK loads the puzzle reset.
            Tap(game.Run(() => Drawn(tile)));
            // The wait covers the end of the flip plus two more frames, then OK is queued before
            // the reset button is tapped at its stored position.
            game.WaitUntil(() => !Field<bool>(tile, "isRotating"));
            Frames(2);
            Answer("OK");
            Tap(game.Run(() => Field<Vector2>(tile, "resetBtnPos")));
            game.WaitUntil(() => game.ScreenManager.GetScreens().Last() is GameplayScreen && !game.ScreenManager.ContainsScreen(typeof(LoadingScreen)));
            GameplayScreen screen = Top<GameplayScreen>();
            game.Run(() =>
            {
                // Reset leaves every cell at -1 and all 12 pieces in the panel, while the 5-second
                // best is kept.
                Assert.All(puzzle.SavedPuzzle.Tiles.SelectMany(c => c), t => Assert.Equal(-1, t));
                Assert.Equal(12, Panel(screen).TileList.Count);
                Assert.Equal(StringsBase.Get("msg_puzzlereset"), GameplayScreen.stringMessage);
                // The best time stays.
                Assert.Equal(5 * TimeSpan.TicksPerSecond, puzzle.SavedPuzzle.BestTimePlayed);
            });

            // From pause: reset asks, and OK empties the board again.
            game.WaitUntil(() => screen.TransitionPosition == 0 && !GameplayScreen.stringMessageOn);
            // The screen must be fully on and the reset message gone before a piece is placed.
            TilesToolPanel panel = game.Run(() => Panel(screen));
            PlaceFirstPiece(panel, puzzle, false);
            Back();
            PauseMenuScreen pause = Top<PauseMenuScreen>();
            game.WaitUntil(() => pause.TransitionPosition == 0);
            Answer("OK");
            Tap(game.Run(() => Centre(Field<Rectangle>(pause, "reset_btnRec"))));
            // Both conditions are needed: the pause menu has left and the panel is back to 12
            // pieces.
            game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(pause) && Panel(screen).TileList.Count == 12);
            game.Run(() =>
            {
                Assert.All(puzzle.SavedPuzzle.Tiles.SelectMany(c => c), t => Assert.Equal(-1, t));
                Assert.Equal(StringsBase.Get("msg_puzzlereset"), GameplayScreen.stringMessage);
            });
            // Clears standard input so no queued answer is left behind.
            Console.SetIn(new StringReader(""));
            BackToMainMenu();
        }

        [Fact]
        public void PuzzleInfoAfterAWinContinuesToTheNextPuzzleOrResets()
        {
            // Both lookups return to the main menu. next is the puzzle that continue is expected
            // to open.
            PuzzleListItem puzzle = Puzzle("anim_2_162");
            PuzzleListItem next = Puzzle("anim_3_150");
            // The first pass takes continue and the second takes reset.
            foreach (bool reset in new[] { false, true })
            {
                Puzzle(puzzle.Name);
                // A solved save loaded without reset, so the puzzle opens already complete.
                game.Run(() => SaveSolved(puzzle, new Point(3, 4), 5 * TimeSpan.TicksPerSecond));
                GameplayScreen screen = Play(puzzle, false);
                Assert.True(game.Run(() => GameplayScreen.IsPuzzleComplete));

                // Continue leaves the solved puzzle for its info, with continue and reset.
                game.WaitUntil(() => Field<float>(screen, "pauseButton_alpha") == 1f);
                // The wait before this tap lets the pause button become fully visible.
                Tap(game.Run(() => Centre(Field<Rectangle>(screen, "pauseButton_rectangle"))));
                game.WaitUntil(() => !game.ScreenManager.GetScreens().Contains(screen));
                PuzzleInfoScreen info = Top<PuzzleInfoScreen>();
                PuzzleInfoPivot pivot = game.Run(() => Field<List<PivotCategory>>(info, "categories").OfType<PuzzleInfoPivot>().Single());
                List<PivotMenuItem> items = null;
                // The info screen must be fully on with any FullAdScreen gone, and its pivot must
                // have exactly two items with the first already drawn. items is set inside the
                // condition.
                game.WaitUntil(() => info.TransitionPosition == 0 && !game.ScreenManager.ContainsScreen(typeof(FullAdScreen))
                    && (items = Field<List<PivotMenuItem>>(pivot, "menuItems")).Count == 2 && Drawn(items[0]).X > 0);

                if (reset)
                    Answer("OK");
                // Item 0 is continue and item 1 is reset. For reset, OK was queued just before.
                Tap(game.Run(() => Drawn(items[reset ? 1 : 0])));
                game.WaitUntil(() => game.ScreenManager.GetScreens().Last() is GameplayScreen && !game.ScreenManager.ContainsScreen(typeof(LoadingScreen))
                    && !game.ScreenManager.ContainsScreen(typeof(PuzzleInfoScreen)));
                Console.SetIn(new StringReader(""));
                game.Run(() =>
                {
                    // Continue opens the next puzzle. Reset reopens this one with every cell at
                    // -1.
                    Assert.Same(reset ? puzzle : next, GameplayScreen.CurrentPuzzle);
                    if (reset)
                        Assert.All(puzzle.SavedPuzzle.Tiles.SelectMany(c => c), t => Assert.Equal(-1, t));
                });
            }
            BackToMainMenu();
        }

        [Fact]
        public void LeavingAPuzzleShowsTheFullScreenAdWhichClosesByItself()
        {
            PuzzleListItem puzzle = Puzzle("anim_2_162");
            // Ads must be enabled before play starts.
            game.WaitUntil(() => SharedClasses.Helpers.Ads.AdHelperBase.Current.DisplayAds);
            GameplayScreen screen = Play(puzzle, true);
            game.WaitUntil(() => !GameplayScreen.stringMessageOn);
            Back();
            PauseMenuScreen pause = Top<PauseMenuScreen>();
            game.WaitUntil(() => pause.TransitionPosition == 0);
            // No ad shown for a while, so one is due.
            FieldInfo shown = typeof(FullAdScreenBase).GetField("lastshowntime", BindingFlags.NonPublic | BindingFlags.Static);
            // lastshowntime is a private static, and zero makes an ad due. After Home, the wait
            // for a lone main menu, given 20, passes only once the ad screen has left without any
            // tap. A non-zero time afterwards shows that an ad was shown.
            game.Run(() => shown.SetValue(null, 0f));
            Tap(game.Run(() => Centre(Field<Rectangle>(pause, "home_btnRec"))));
            game.WaitUntil(OnlyMainMenu, 20);
            Assert.NotEqual(0f, (float)shown.GetValue(null));
        }

        #endregion

        #region Rules

        [Fact]
        public void AWinNeedsEveryPieceHomeAtTheSolvedRotation()
        {
            // Each puzzle is checked in turn. Whether it is turned comes from its PuzzleOption,
            // not from its name.
            foreach (string name in new[] { "anim_3_150", "anim_2_162" })
            {
                PuzzleListItem puzzle = Puzzle(name);
                bool turned = puzzle.PuzzleOption == 1;
                // Turned puzzles use a 3 x 4 grid and others use 4 x 3. Piece 4 = x * grid.Y + y
                // therefore sits at (1, 0) or at (1, 1).
                Point grid = turned ? new Point(3, 4) : new Point(4, 3);
                game.Run(() => SaveSolved(puzzle, grid, TimeSpan.TicksPerSecond));
                GameplayScreen screen = Play(puzzle, false);
                game.Run(() =>
                {
                    TilesToolPanel panel = Panel(screen);
                    PuzzleTile piece = GameplayScreen.PictureTiles[4];
                    Assert.Equal(grid, GameSettings.GridSize);
                    Assert.Empty(panel.TileList);
                    Assert.True(GameplayScreen.IsPuzzleComplete);
                    Assert.True(panel.IsPuzzleComplete());

                    // Option 1 shows the picture turned a quarter: each piece is cut from the
                    // transposed cell and is solved at +pi/2 only. Piece 4 belongs in cell (1, 0)
                    // of the 3 x 4 board, which the picture's cell (0, 1) fills when turned.
                    Assert.Equal(turned ? new Rectangle(0, 256, 256, 256) : new Rectangle(256, 256, 256, 256), piece.SourceRectangle);
                    // Of the four quarter turns, only the solved angle completes the puzzle.
                    foreach (float rotation in new[] { 0f, MathHelper.PiOver2, -MathHelper.PiOver2, -MathHelper.Pi })
                    {
                        piece.Rotation = rotation;
                        Assert.Equal(rotation == Solved(puzzle), panel.IsPuzzleComplete());
                    }
                    // An angle 0.05 off the solved one still counts as complete.
                    piece.Rotation = Solved(puzzle) + 0.05f;
                    Assert.True(panel.IsPuzzleComplete());

                    // Two pieces swapped.
                    Point home = piece.TilePosition;
                    // The pieces are swapped in the save only, and then restored.
                    puzzle.SavedPuzzle.Tiles[home.X][home.Y] = 0;
                    puzzle.SavedPuzzle.Tiles[0][0] = 4;
                    Assert.False(panel.IsPuzzleComplete());
                    puzzle.SavedPuzzle.Tiles[home.X][home.Y] = 4;
                    puzzle.SavedPuzzle.Tiles[0][0] = 0;

                    // A piece back in the panel.
                    GameplayScreen.SelectedCordinates = home;
                    // RemoveImage and AddImage work on SelectedCordinates, so piece 4's home was
                    // set first.
                    panel.RemoveImage(4);
                    Assert.False(panel.IsPuzzleComplete());
                    panel.AddImage(4);
                    Assert.True(panel.IsPuzzleComplete());
                });
                BackToMainMenu();
            }
        }

        [Fact]
        public void NeighboursJoinOnlyWhenPlacedRightAndGroupsMerge()
        {
            PuzzleListItem puzzle = Puzzle("anim_3_150");
            // Played with reset, so every piece starts in the panel.
            GameplayScreen screen = Play(puzzle, true);
            game.Run(() =>
            {
                TilesToolPanel panel = Panel(screen);
                List<PuzzleTile> pieces = GameplayScreen.PictureTiles;
                // Piece x * 3 + y belongs in cell (x, y).
                void Place(int piece, int x, int y, float rotation)
                {
                    // The rotation is set before AddImage so the join check sees it.
                    pieces[piece].Rotation = rotation;
                    GameplayScreen.SelectedCordinates = new Point(x, y);
                    panel.AddImage(piece);
                    Assert.Equal(piece, puzzle.SavedPuzzle.Tiles[x][y]);
                }

                // A piece with no placed neighbour gets no group.
                Place(0, 0, 0, 0f);
                Assert.Null(pieces[0].PuzzleTileGroup);
                Place(1, 0, 1, 0f);
                Assert.NotNull(pieces[0].PuzzleTileGroup);
                Assert.Same(pieces[0].PuzzleTileGroup, pieces[1].PuzzleTileGroup);

                // Turned, or in a cell that is not its own, a piece joins nobody.
                Place(4, 1, 1, MathHelper.PiOver2);
                // A quarter-turned piece stays ungrouped even in its own cell.
                Assert.Null(pieces[4].PuzzleTileGroup);
                Place(5, 0, 2, 0f);
                Assert.Null(pieces[5].PuzzleTileGroup);
                // The right piece takes that cell back, and the other returns to the panel.
                Place(2, 0, 2, 0f);
                // Placing into an occupied cell sends the previous piece back to the panel.
                Assert.Contains(5, panel.TileList);
                Assert.Same(pieces[0].PuzzleTileGroup, pieces[2].PuzzleTileGroup);

                // A piece that fits two groups merges them.
                Place(6, 2, 0, 0f);
                Place(7, 2, 1, 0f);
                // Pieces 6 and 7 join each other but not the group of 0, 1 and 2.
                Assert.NotSame(pieces[0].PuzzleTileGroup, pieces[6].PuzzleTileGroup);
                // Piece 3 at (1, 0) sits between piece 0 at (0, 0) and piece 6 at (2, 0), so both
                // groups merge into one. Piece 4 remains outside because it is turned.
                Place(3, 1, 0, 0f);
                PuzzleTileGroup group = pieces[3].PuzzleTileGroup;
                Assert.Equal(new[] { 0, 1, 2, 3, 6, 7 }, group.Tiles.Select(t => t.Index).OrderBy(i => i));
                Assert.All(group.Tiles, t => Assert.Same(group, t.PuzzleTileGroup));
                Assert.Null(pieces[4].PuzzleTileGroup);

                // Picked up, a piece leaves its group.
                GameplayScreen.SelectedCordinates = new Point(1, 0);
                // Picking piece 3 up clears its cell to -1 and takes it out of the group.
                panel.RemoveImage(3);
                Assert.Null(pieces[3].PuzzleTileGroup);
                Assert.DoesNotContain(pieces[3], group.Tiles);
                Assert.Equal(-1, puzzle.SavedPuzzle.Tiles[1][0]);
            });
            BackToMainMenu();
        }

        #endregion
    }
}
