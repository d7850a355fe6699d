/*
 * Lets Json.NET read a bool from a number, a string or a JSON bool: 1, "1" and any casing of
 * "true" give true, and anything else, null included, gives false. Writing emits a plain JSON
 * bool.
 */
using Newtonsoft.Json;
using System;

namespace PrileRel.Helpers
{
    public class BoolConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string value = Convert.ToString(reader.Value);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((bool)value);
        }
    }
}
