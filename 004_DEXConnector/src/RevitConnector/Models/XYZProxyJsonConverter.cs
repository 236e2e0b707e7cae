/*
 * Converts IXYZProxy values to and from JSON objects with X, Y and Z number fields. This lets
 * points round-trip through the exchange list that ExchangeManager stores. A null value is written
 * as JSON null and read back as null.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector;

internal class XYZProxyJsonConverter : JsonConverter<IXYZProxy?>
{
    public override IXYZProxy? ReadJson(JsonReader reader, Type objectType, IXYZProxy? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        // A non-null token must be an object, because JObject.Load throws on any other token type.
        if (reader.TokenType == JsonToken.Null)
            return null;

        var jo = JObject.Load(reader);
        // A missing coordinate reads as 0.0, so {"X":1.5} becomes (1.5, 0, 0).
        var x = jo["X"]?.Value<double>() ?? 0.0;
        var y = jo["Y"]?.Value<double>() ?? 0.0;
        var z = jo["Z"]?.Value<double>() ?? 0.0;
        // Always builds a new XYZProxy and ignores existingValue.
        return new XYZProxy(x, y, z);
    }

    public override void WriteJson(JsonWriter writer, IXYZProxy? value, JsonSerializer serializer)
    {
        if (value == null)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName("X");
        writer.WriteValue(value.X);
        writer.WritePropertyName("Y");
        writer.WriteValue(value.Y);
        writer.WritePropertyName("Z");
        writer.WriteValue(value.Z);
        writer.WriteEndObject();
    }
}
