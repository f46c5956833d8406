using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bubble_Gum_Air.Tests
{
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<TheGame> { }

    /// <summary>
    /// One running Start for the whole test run, on a thread of its own, since MonoGame keeps its
    /// graphics on the thread that made them. Its board and isolated storage are the tests' own.
    /// </summary>
    public class TheGame : IDisposable
    {
        public static readonly string BoardFolder = Path.Combine(Path.GetTempPath(), "bga-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Board = Path.Combine(BoardFolder, "scoreloop.txt");
        public static IsolatedStorageFile Store { get { return IsolatedStorageFile.GetUserStoreForApplication(); } }

        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        internal Start Game;

        public TheGame()
        {
            Directory.CreateDirectory(BoardFolder);
            Environment.SetEnvironmentVariable("SCORELOOP_BOARD", Board);
            Store.Remove();
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
            On(g => { Game = new Start(); Game.RunOneFrame(); });
        }

        public void Dispose()
        {
            Store.Remove();
            Directory.Delete(BoardFolder, true);
        }

        internal void On(Action<Start> action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(Game); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        internal T On<T>(Func<Start, T> read)
        {
            T value = default(T);
            On(g => { value = read(g); });
            return value;
        }

        /// <summary>
        /// A fresh level on the menu, no files in isolated storage, and a new board holding the lines given (the first is the
        /// player's).
        /// </summary>
        internal void Reset(params string[] board)
        {
            File.WriteAllLines(Board, board);
            foreach (string file in new[] { "RateIt\\currentshows.txt", "RateIt\\nevershow_1.0.0.0", "tombstone.txt", "scores.txt" })
                if (Store.FileExists(file))
                    Store.DeleteFile(file);
            On(g => { g.kill_level(null); g.gameState = GameState.Menu; g.rateIt.doCloseRateItScreen(); });
        }

        /// <summary>
        /// Frames of one Update each, however long the test took between them.
        /// </summary>
        internal void Frames(int count = 1)
        {
            On(g =>
            {
                for (int i = 0; i < count; i++)
                {
                    g.ResetElapsedTime();
                    g.RunOneFrame();
                }
            });
        }

        /// <summary>
        /// Runs frames until the condition holds, at most about ten seconds of them.
        /// </summary>
        internal bool Until(Func<Start, bool> condition)
        {
            for (int i = 0; i < 600; i++)
            {
                if (On(condition))
                    return true;
                Frames();
            }
            return false;
        }

        /// <summary>
        /// A finger on the touch panel, seen from the next frame on: handed over the way Start
        /// hands over the mouse.
        /// </summary>
        internal void Touch(TouchLocationState state, float x, float y, int finger = 1)
        {
            On(g => Start.addTouch.Invoke(null, new object[] { finger, state, new Vector2(x, y), true }));
        }

        internal void Tap(float x, float y)
        {
            Touch(TouchLocationState.Pressed, x, y);
            Frames();
            Touch(TouchLocationState.Released, x, y);
            Frames();
        }

        /// <summary>
        /// The Back key: Escape held for one frame.
        /// </summary>
        internal void Back()
        {
            var keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            On(g => keys.Add(Keys.Escape));
            Frames();
            On(g => keys.Remove(Keys.Escape));
            Frames();
        }

        /// <summary>
        /// What Start draws in its next frame, read back pixel by pixel.
        /// </summary>
        internal Color[] Render()
        {
            return On(g =>
            {
                var pixels = new Color[g.width * g.height];
                var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16));
                using (var target = new RenderTarget2D(g.GraphicsDevice, g.width, g.height))
                {
                    g.GraphicsDevice.SetRenderTarget(target);
                    foreach (string step in new[] { "Update", "Draw" })
                        typeof(Start).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(g, new object[] { frame });
                    g.GraphicsDevice.SetRenderTarget(null);
                    target.GetData(pixels);
                }
                return pixels;
            });
        }

        internal static T Get<T>(object part, string field)
        {
            return (T)part.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(part);
        }

        /// <summary>
        /// Runs the action with the board's folder missing, so that every request fails.
        /// </summary>
        internal static void WithoutBoardFolder(Action action)
        {
            Directory.Delete(BoardFolder, true);
            try { action(); }
            finally { Directory.CreateDirectory(BoardFolder); }
        }

        internal static string[] BoardLines()
        {
            return File.ReadAllLines(Board);
        }
    }
}
