/*
 * Data model for a stage file. Load reads Data\<assetName>.json from the content directories, and
 * Newtonsoft.Json fills these classes by the lower-case names given in JsonProperty, parsing
 * vectors with Vector2Converter.
 */
using System;
using Newtonsoft.Json;
using sollavex.Millefoglie;
using Microsoft.Xna.Framework;

namespace Poison
{
  internal class StageInfo
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("bgm")]
    public string BGM { get; set; }

    [JsonProperty("terrains")]
    public string Terrains { get; set; }

    /// <summary>
    /// Player start position in pixels; PoisonSideScroller divides it by Scale.
    /// </summary>
    [JsonProperty("initial")]
    [JsonConverter(typeof(Vector2Converter))]
    public Vector2 Initial { get; set; }

    [JsonProperty("backdrops")]
    public BackdropLocation[] Backdrops { get; set; }

    [JsonProperty("enemies")]
    public EnemyLocation[] Enemies { get; set; }

    public static StageInfo Load(MultiContentManager contentManager, String assetName)
    {
      string jsonString = contentManager.ContentDirectories.ReadAllText(@"Data\" + assetName + ".json");
      StageInfo info = JsonConvert.DeserializeObject<StageInfo>(jsonString);
      return info;
    }
  }

  internal class BackdropLocation
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("ratio")]
    public float Ratio { get; set; }
  }

  internal class EnemyLocation
  {
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("position")]
    [JsonConverter(typeof(Vector2Converter))]
    public Vector2 Position { get; set; }

    /// <summary>
    /// Marks the enemy whose removal clears the stage.
    /// </summary>
    [JsonProperty("boss")]
    public bool IsBoss { get; set; }
  }
}
