/*
 * Holds one Book.json entry: a card's name, character atlas key, description and image scale,
 * where the scale stays 1 if omitted.
 */
using Newtonsoft.Json;

namespace Poison
{
    class BookCard
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("scale")]
        public float Scale { get; set; } = 1;
    }
}
