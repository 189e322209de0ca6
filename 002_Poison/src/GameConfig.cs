/*
 * Settings from config.json; a missing file or missing key keeps these defaults, and PoisonGame
 * divides both volumes by 10.
 */
using Newtonsoft.Json;

namespace Poison
{
    class GameConfig
    {
        [JsonProperty("bgmVolume")]
        public int BGMVolume { get; set; } = 10;

        [JsonProperty("seVolume")]
        public int SEVolume { get; set; } = 10;

        [JsonProperty("directInput")]
        public bool DirectInput { get; set; } = true;

        [JsonProperty("vSync")]
        public bool VSync { get; set; } = true;
    }
}
