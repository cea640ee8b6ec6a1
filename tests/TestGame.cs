/*
 * Builds a NanaGame1, drives it frame by frame and feeds it taps, all on one background worker
 * thread. Run queues a job that creates the game, runs the test body, then disposes the game and
 * resets the sound state, while the calling thread blocks and then rethrows any failure. The
 * constructor runs one frame, then pumps queued work until the game's private isLoading flag
 * clears. Private members are reached through reflection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EldaVan.Nana.Tests
{
    /// <summary>
    /// A NanaGame1 joined as the start joins it, loaded, and stepped by hand. MonoGame keeps its
    /// graphics to the thread that first used it, so every game runs on one thread. A disposed game
    /// shuts the sound system down, and marking it uninitialised lets the next game start it again.
    /// </summary>
    internal sealed class TestGame
    {
        /// <summary>
        /// Jobs run in the order they are added, and the single consumer means only one test body
        /// runs at a time.
        /// </summary>
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static readonly MethodInfo runQueued = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        /// <summary>
        /// Update is reached through reflection so time can be stepped without Game.Run's own loop.
        /// </summary>
        private static readonly MethodInfo update = typeof(NanaGame1).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly FieldInfo soundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);

        static TestGame()
        {
            // The thread is a background thread so the test process can exit while it waits for
            // more work.
            new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        public static void Run(bool zoomMode, Action<TestGame> body)
        {
            // The worker writes this and the caller reads it only after done.Wait, so the event
            // orders the write before the read.
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try
                    {
                        var game = new TestGame(zoomMode);
                        try
                        {
                            body(game);
                        }
                        finally
                        {
                            // This cleanup runs whether or not the body threw.
                            game.Game.Dispose();
                            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
                        }
                    }
                    catch (Exception e)
                    {
                        // Capture keeps the original stack, so the rethrow below points into the
                        // test body.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    // This is reached after both success and a caught failure, so the caller is
                    // released in either case.
                    done.Set();
                });
                done.Wait();
            }
            error?.Throw();
        }

        /// <summary>
        /// An exit request during a test does nothing, so the game stays usable for later steps.
        /// </summary>
        private class NoExit : ExitGameAction
        {
            public override void Exit()
            {
            }
        }

        public readonly NanaGame1 Game;

        private TestGame(bool zoomMode)
        {
            Game = new NanaGame1(new NoExit(), zoomMode);
            Game.Components.Add(new MouseTouch(Game));
            Game.RunOneFrame();
            var watch = Stopwatch.StartNew();
            while (Get<bool>(Game, "isLoading"))
            {
                // The test fails instead of hanging if loading takes 30 seconds or more.
                Assert.True(watch.Elapsed.TotalSeconds < 30, "the game stays on its loading screen");
                // The worker never runs the game's own loop, so each pass runs this queued work by
                // hand.
                runQueued.Invoke(null, null);
                Thread.Sleep(1);
            }
            Step(16);
        }

        public static T Get<T>(object owner, string field)
        {
            // A private field declared only on a base class is not found. A wrong name makes
            // GetField return null, and GetValue then throws.
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public TouchableAsset Asset(int index) => Get<System.Collections.Generic.List<TouchableAsset>>(Game, "TouchableAssets")[index];

        public Vector2 View => Get<Vector2>(Game, "moveCurrentPosition");

        /// <summary>Runs NanaGame1.Update with the given milliseconds, in steps of at most 50.</summary>
        public void Step(float milliseconds)
        {
            // For example, 120 ms gives updates of 50, 50 and 20 ms. Zero or a negative amount
            // does nothing.
            for (; milliseconds > 0; milliseconds -= 50)
            {
                // Total time stays zero, and only the elapsed time changes.
                update.Invoke(Game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(Math.Min(50, milliseconds))) });
            }
        }

        /// <summary>A press and release at a window point, one update each.</summary>
        public void Tap(float x, float y)
        {
            MouseTouch.Touch(TouchLocationState.Pressed, new Vector2(x, y));
            Step(16);
            MouseTouch.Touch(TouchLocationState.Released, new Vector2(x, y));
            Step(16);
        }
    }
}
