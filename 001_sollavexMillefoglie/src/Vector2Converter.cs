/*
 * Json.NET converter that stores Vector2 values as one comma-separated string and reads the same
 * format back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace sollavex.Millefoglie
{

    /// <summary>
    /// Reads and writes a Vector2 as a single string such as "1.5,-2", so the result is (1.5, -2).
    /// </summary>
    public class Vector2Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(Vector2).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Assumes a string token with at least two comma-separated parts; anything after the
            // second part is ignored.
            var split = reader.Value.ToString().Split(',');
            // InvariantCulture keeps '.' as the decimal separator whatever the machine's locale,
            // so files read the same everywhere.
            var x = float.Parse(split[0], CultureInfo.InvariantCulture);
            var y = float.Parse(split[1], CultureInfo.InvariantCulture);
            return new Vector2(x, y);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var vector = (Vector2)value;
            // Uses the same culture as reading, so written values round-trip.
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "{0},{1}", vector.X, vector.Y));
        }
    }

}
