using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Util;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Arranger.Tests
{
    /// <summary>
    /// Starts the game once per test run as the Host does: a 1280x720 device at density 1, then
    /// MainActivity.OnCreate, which builds ArrangerGame and runs it on a thread of its own. Run and
    /// WaitUntil execute test code on the game's thread between frames. The settings file goes to
    /// a fresh folder (isolated storage follows XDG_DATA_HOME).
    /// </summary>
    public sealed class GameFixture
    {
        static readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();
        static readonly Lazy<Game> game = new Lazy<Game>(Start, LazyThreadSafetyMode.ExecutionAndPublication);

        public Game Game
        {
            get { return game.Value; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        /// <summary>The screen manager, once start-up has made it.</summary>
        public ScreenManager ScreenManager
        {
            get { return GameSettings.Global.GetScreenManager() as ScreenManager; }
        }

        static Game Start()
        {
            string data = Path.Combine(Path.GetTempPath(), "arranger-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Console.SetIn(new StringReader(""));

            Game started = null;
            using (ManualResetEventSlim ready = new ManualResetEventSlim())
            {
                Thread thread = new Thread(() =>
                {
                    MainActivity activity = new MainActivity();
                    DisplayMetrics metrics = activity.Resources.DisplayMetrics;
                    metrics.WidthPixels = 1280;
                    metrics.HeightPixels = 720;
                    metrics.Density = 1;
                    activity.ContentViewSet += (sender, e) =>
                    {
                        started = GameSettings.Global.Game;
                        // As the Host does: a borderless window of the screen's size, since
                        // DesktopGL's full screen leaves the window's size to a window manager.
                        ((GraphicsDeviceManager)started.Services.GetService(typeof(IGraphicsDeviceManager))).IsFullScreen = false;
                        started.Window.IsBorderless = true;
                        started.Components.Add(new Pump(started));
                        ready.Set();
                    };
                    activity.PerformCreate(null);
                });
                thread.IsBackground = true;
                thread.Name = "Game";
                thread.Start();
                ready.Wait();
            }
            return started;
        }

        /// <summary>Runs queued test code on the game's thread, once per update.</summary>
        sealed class Pump : GameComponent
        {
            public Pump(Game game) : base(game)
            {
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                Action action;
                while (work.TryDequeue(out action))
                {
                    action();
                }
            }
        }

        /// <summary>Runs the function on the game's thread between frames; exceptions pass through.</summary>
        public T Run<T>(Func<T> function)
        {
            _ = game.Value;
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Enqueue(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception exception)
                    {
                        error = ExceptionDispatchInfo.Capture(exception);
                    }
                    done.Set();
                });
                Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "the game's thread did not answer");
            }
            error?.Throw();
            return result;
        }

        public void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>Lets the game run frames until the condition, checked between frames, holds.</summary>
        public void WaitUntil(Func<bool> condition, double seconds = 30)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Run(condition))
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for the game");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>Every test class that uses the one running game shares it and runs one at a time.</summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
