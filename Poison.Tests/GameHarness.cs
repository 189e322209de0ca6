using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Poison;
using SharpDX.DirectInput;
using sollavex.Millefoglie;

namespace Poison.Tests
{
    /// <summary>
    /// Boots the real PoisonGame (under Xvfb, ALSOFT_DRIVERS=null) with the built archives, on the
    /// test's own thread, and steps it frame by frame. Input goes through the DirectInput stand-in's
    /// virtual pad, which the game reads by default through gamecontrollerdb.txt's fallback entry:
    /// b0 A, b1 B (Space), b2 X (Enter), b7 Start, X axis = left stick.
    /// </summary>
    internal sealed class GameHarness : IDisposable
    {
        public const int A = 0, B = 1, X = 2, Y = 3, Start = 7;
        public static readonly TimeSpan Frame = TimeSpan.FromSeconds(1 / 60.0);

        public PoisonGame Game { get; }
        public VirtualPad Pad { get; } = new VirtualPad { VendorId = 0x1BAD, ProductId = 0xFD00 };
        private TimeSpan Total;

        public GameHarness(string config = null)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            if (config is null) File.Delete("config.json"); else File.WriteAllText("config.json", config);
            // The shader is cached for the whole process; a new game has a new graphics device.
            typeof(AsIsBasicEffect).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Disposing a game shuts the sound system down; the next game starts it again.
            typeof(Microsoft.Xna.Framework.Audio.SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
            DirectInput.Attach(Pad);
            Pad.Objects.Add(DeviceObjectTypeFlags.AbsoluteAxis);
            try
            {
                Game = new PoisonGame();
            }
            catch
            {
                // A start that throws leaves its window open; close it before the next game.
                DirectInput.Detach(Pad);
                ((Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Dispose();
                throw;
            }
            Game.RunOneFrame();
        }

        public Scene Scene => Game.CurrentScene;

        public void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Total += Frame;
                var time = new GameTime(Total, Frame);
                Invoke("Update", time);
                Invoke("Draw", time);
            }
        }

        public void StepSeconds(float seconds) => Step((int)Math.Ceiling(seconds * 60));

        private void Invoke(string name, GameTime time)
        {
            try
            {
                typeof(Game).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Game, new object[] { time });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>Holds a pad button for one frame, then releases it for one.</summary>
        public void Tap(int button)
        {
            Pad.State.Buttons[button] = true;
            Step();
            Pad.State.Buttons[button] = false;
            Step();
        }

        /// <summary>Pushes the left stick (-1 left, 1 right, 0 centre).</summary>
        public void Stick(int direction) => Pad.State.X = direction * 1024;

        /// <summary>Steps until the running transition has finished.</summary>
        public void FinishTransition()
        {
            for (int i = 0; i < 200 && Game.Transition.IsTransiting; i++) Step();
        }

        public void Dispose()
        {
            DirectInput.Detach(Pad);
            Game.Dispose();
            File.Delete("config.json");
        }
    }
}
