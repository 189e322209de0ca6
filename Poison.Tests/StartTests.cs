using System.Threading;
using Xunit;

namespace Poison.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_DefaultsWithoutConfig_TitleAndMusic()
        {
            using var h = new GameHarness();
            Assert.IsType<Title>(h.Scene);
            Assert.Equal(1280, h.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(720, h.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Equal(1f, h.Game.SEVolume);
            Assert.Equal(1f, h.Game.BGMPlayer.Volume);
            Assert.IsType<sollavex.Millefoglie.DirectInputManager>(typeof(sollavex.Millefoglie.InputManager)
                .GetField("Joystick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(h.Game.InputManager));
        }
    }
}
