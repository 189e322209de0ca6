/*
 * Builds a fresh GameHarness in each test and disposes it afterwards. The tests check start-up
 * defaults and config reading, the title and book scenes, scene transitions and music looping.
 * Input comes from Tap, Stick and Step calls, so every assertion depends on how many frames were
 * stepped before it. Private uses reflection to reach non-public state such as the joystick
 * backend and the current book page.
 */
using System;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;
using sollavex.Millefoglie;
using Xunit;

namespace Poison.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Looks for a property first. A missing property, or one whose value is null, falls
        /// through to the field lookup.
        /// </summary>
        private static object Private(object target, string name) =>
            target.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(target)
            ?? target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        [Fact]
        public void Start_DefaultsWithoutConfig_TitleAndMusic()
        {
            using var h = new GameHarness();
            Assert.IsType<Title>(h.Scene);
            Assert.Equal(1280, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, h.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(1f, h.Game.SEVolume);
            Assert.Equal(1f, h.Game.BGMPlayer.Volume);
            // With no config, DirectInput is the joystick backend. The second test shows that
            // "directInput": false selects XInput instead.
            Assert.IsType<DirectInputManager>(Private(h.Game.InputManager, "Joystick"));
            Assert.NotNull(h.Game.BGMPlayer.Reader);
        }

        [Fact]
        public void Start_ReadsConfig_AndMalformedConfigStopsStart()
        {
            using (var h = new GameHarness("{\"directInput\": false, \"bgmVolume\": 5, \"seVolume\": 2}"))
            {
                // Config volumes are given in tenths: 5 becomes 0.5 and 2 becomes 0.2.
                Assert.Equal(0.5f, h.Game.BGMPlayer.Volume);
                Assert.Equal(0.2f, h.Game.SEVolume);
                Assert.IsType<XInputManager>(Private(h.Game.InputManager, "Joystick"));
            }
            // Truncated JSON throws out of construction, so a malformed config aborts start-up
            // instead of falling back to the defaults.
            Assert.ThrowsAny<JsonException>(() => new GameHarness("{\"bgmVolume\": "));
        }

        [Fact]
        public void Title_IgnoresEarlyKeys_EnterOpensBook_SpaceReturnsWithMusic()
        {
            using var h = new GameHarness();
            h.Tap(GameHarness.X);
            // A key tapped at once is ignored. After 2.1 s the same key starts a transition.
            Assert.False(h.Game.Transition.IsTransiting);

            h.StepSeconds(2.1f);
            var music = h.Game.BGMPlayer.Reader;
            h.Tap(GameHarness.X);
            Assert.True(h.Game.Transition.IsTransiting);
            h.FinishTransition();
            var book = Assert.IsType<Book>(h.Scene);

            // Paging stops at both ends.
            h.Stick(-1); h.Step(); h.Stick(0); h.Step();
            Assert.Equal(0, Private(book, "Current"));
            // The stick returns to 0 between flicks, so each flick counts once. Twenty flicks stop
            // at page 17, which is the last page.
            for (int i = 0; i < 20; i++) { h.Stick(1); h.Step(); h.Stick(0); h.Step(); }
            Assert.Equal(17, Private(book, "Current"));
            h.Stick(-1); h.Step(); h.Stick(0); h.Step();
            Assert.Equal(16, Private(book, "Current"));

            h.Tap(GameHarness.B);
            h.FinishTransition();
            Assert.IsType<Title>(h.Scene);
            // Music keeps the same reader when returning to the title, so the track is not
            // restarted.
            Assert.Same(music, h.Game.BGMPlayer.Reader);
        }

        [Fact]
        public void Transition_SwapsSceneAtBlackAndIgnoresASecondStart()
        {
            using var h = new GameHarness();
            var next = new Book(h.Game, h.Game.ContentManager);
            h.Game.ChangeScene(next);
            // This second change is ignored because a transition is already running. The title
            // remains until the book swaps in.
            h.Game.ChangeScene(new Title(h.Game, h.Game.ContentManager, true));
            h.Step(59);
            Assert.IsType<Title>(h.Scene);
            // On the 60th step the screen is black, so the scene swaps. Another 60 steps end the
            // transition.
            h.Step();
            Assert.Same(next, h.Scene);
            Assert.True(h.Game.Transition.IsTransiting);
            h.Step(60);
            Assert.False(h.Game.Transition.IsTransiting);
        }

        [Fact]
        public void Music_LoopsWhenTheTrackEnds()
        {
            using var h = new GameHarness();
            var reader = h.Game.BGMPlayer.Reader;
            var length = reader.WaveFormat.SampleRate * 2;
            // The title track lasts 2 s; the stand-in device plays it at real-time pace.
            Thread.Sleep(3000);
            // After 3 s of a 2 s track, a position inside the track shows that it wrapped around
            // to the start.
            Assert.InRange(reader.SamplePosition, 1, length - 1);
        }
    }
}
