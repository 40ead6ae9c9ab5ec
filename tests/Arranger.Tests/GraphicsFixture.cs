using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Arranger.Tests
{
    /// <summary>
    /// A GraphicsDevice for tests (run them under xvfb-run). MonoGame takes the first thread that
    /// touches it as its UI thread and the GL context belongs to that thread, so one Game is made
    /// once per test run on a thread of its own, and Run executes the tests' graphics work there.
    /// Use it as IClassFixture&lt;GraphicsFixture&gt;; every instance shares the same Game.
    /// </summary>
    public sealed class GraphicsFixture : IDisposable
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Lazy<Game> game = new Lazy<Game>(CreateGame, LazyThreadSafetyMode.ExecutionAndPublication);

        public Game Game
        {
            get { return game.Value; }
        }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        static Game CreateGame()
        {
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.Name = "MonoGame";
            thread.Start();

            return Execute(() =>
            {
                Game created = new Game();
                new GraphicsDeviceManager(created);
                created.Content.RootDirectory = "Content";
                // The first frame creates the GraphicsDevice and initializes the game.
                created.RunOneFrame();
                return created;
            });
        }

        static T Execute<T>(Func<T> function)
        {
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work.Add(() =>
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
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        /// <summary>
        /// Runs the function on the game's thread and returns its result; exceptions pass through.
        /// </summary>
        public T Run<T>(Func<T> function)
        {
            _ = game.Value;
            return Execute(function);
        }

        public void Run(Action action)
        {
            Run(() =>
            {
                action();
                return true;
            });
        }

        public void Dispose()
        {
            // The Game lives until the test run ends, for the other test classes that share it.
        }
    }
}
