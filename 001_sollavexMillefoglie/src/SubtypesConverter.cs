/*
 * Json.NET converter for a base type T. It picks the concrete class from a "Type" property in the
 * JSON, looks that name up in T's namespace and assembly, and deserializes the whole object as
 * that class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace sollavex.Millefoglie
{

    public class SubtypesConverter<T> : JsonConverter
    {

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var subtypeName = jObject["Type"].Value<string>();
            // Example: with T in sollavex.Millefoglie and "Type": "Sprite", this asks for
            // sollavex.Millefoglie.Sprite from T's assembly.
            var subtype = Type.GetType($"{typeof(T).Namespace}.{subtypeName},{typeof(T).Assembly}");
            // A name that resolves to no type also gives null here, since IsAssignableFrom(null)
            // is false.
            if (!typeof(T).IsAssignableFrom(subtype))
            {
                // type not found
                return null;
            }

            // JObject.ToObject<subtype>() 
            var convert = typeof(JObject).GetMethod("ToObject", Type.EmptyTypes).MakeGenericMethod(subtype);
            var converted = convert.Invoke(jObject, null);
            return converted;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var jObj = JObject.FromObject(value);
            jObj.WriteTo(writer);
        }
    }

}
