using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ButtonMemory.Tests
{
    /// <summary>
    /// Runs the real Game1 with the gamepad stand-in, as Program joins them, one frame each time
    /// the test asks; the test reads Game1's private fields by reflection. MonoGame keeps to the
    /// thread that first used it, so every game runs on one thread of the harness's.
    /// </summary>
    sealed class Harness : IDisposable
    {
        static readonly BlockingCollection<Action> games = new BlockingCollection<Action>();
        readonly SemaphoreSlim toGame = new SemaphoreSlim(0), toTest = new SemaphoreSlim(0);
        Exception error;
        bool stop;
        public bool Ended;
        public Game1 Game;
        public VirtualGamePad Pad;

        static Harness()
        {
            new Thread(() => { foreach (Action run in games.GetConsumingEnumerable()) run(); }) { IsBackground = true }.Start();
        }

        public Harness()
        {
            games.Add(() =>
            {
                try
                {
                    using (Game = new Game1())
                    {
                        Pad = new VirtualGamePad(Game);
                        Game.Components.Add(Pad);
                        Game.Components.Add(new Stepper(this));
                        Game.IsFixedTimeStep = false;
                        Game.InactiveSleepTime = TimeSpan.Zero;
                        Game.Run();
                    }
                }
                catch (Exception e) { error = e; }
                // MonoGame runs one game a process. A disposed game leaves its GL context queued for
                // deletion after SDL has quit, and its sound shut down but marked as started: drop
                // the one and mark the other unstarted, so that the next game starts afresh.
                ((IList)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
                FieldInfo sound = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
                sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
                Ended = true;
                toTest.Release();
            });
            toTest.Wait();
            Check();
        }

        /// <summary>Lets the game run count more frames, or fewer if it exits.</summary>
        public void Frames(int count)
        {
            Assert.False(Ended, "the game has ended");
            for (int i = 0; i < count && !Ended; i++)
            {
                toGame.Release();
                toTest.Wait();
                Check();
            }
        }

        /// <summary>Runs frames until done holds, failing after a thousand.</summary>
        public void Until(Func<bool> done)
        {
            for (int i = 0; !done(); i++)
            {
                Assert.True(i < 1000 && !Ended, "the game never got there");
                Frames(1);
            }
        }

        /// <summary>Holds the button for one frame, then lets it go for one.</summary>
        public void Tap(Buttons button)
        {
            Pad.Set(button, true);
            Frames(1);
            Pad.Set(button, false);
            Frames(1);
        }

        public object this[string field]
        {
            get { return typeof(Game1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }

        public string State { get { return this["fullGameState"].ToString(); } }

        public string Turn { get { return this["gameState"].ToString(); } }

        void Check()
        {
            if (error != null) throw new Exception("the game failed", error);
        }

        public void Dispose()
        {
            if (!Ended)
            {
                stop = true;
                toGame.Release();
                toTest.Wait();
            }
        }

        class Stepper : GameComponent
        {
            readonly Harness harness;

            public Stepper(Harness harness)
                : base(harness.Game)
            {
                this.harness = harness;
            }

            public override void Update(GameTime gameTime)
            {
                if (harness.stop) return;
                harness.toTest.Release();
                harness.toGame.Wait();
                if (harness.stop) Game.Exit();
            }
        }
    }
}
