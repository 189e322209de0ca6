/*
 * Adds a JSON "offset" vector, read with Vector2Converter, which StaticEnemy uses as its
 * geometry's Center.
 */
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;

namespace Poison
{
    class StaticEnemyInfo : StandingEntityInfo
    {
        [JsonProperty("offset")]
        [JsonConverter(typeof(Vector2Converter))]
        public Vector2 Offset { get; set; }
    }
}
