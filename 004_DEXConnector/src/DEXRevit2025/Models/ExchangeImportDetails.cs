/*
 * Describes how an exchange is placed on import and round-trips that description through
 * Newtonsoft JSON. ExchangeImportDetails holds flags, a placement option and several 3D points.
 * Each point property, and the per-element origin dictionary, is bound to a custom converter
 * because IXYZProxy is an interface the default serializer cannot construct. Both converters use
 * the same shape, an object with X, Y and Z numbers, and build concrete XYZProxy instances when
 * reading.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Transactions;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.Helpers;
using Newtonsoft.Json.Linq;
using RevitConnector.Enum;
using System;

namespace RevitConnector.Models
{
    internal class ExchangeImportDetails
    {
        public bool ImportLevel { get; set; }
        public ExchangePlacementOptions ExchangePlacementOptions { get; set; }

        [JsonConverter(typeof(XYZProxyConverter))]
        public IXYZProxy ExchangeOrigin { get; set; }  // Vector
        
        [JsonConverter(typeof(XYZProxyConverter))]
        public IXYZProxy ExchangePlacement { get; set; }    // Point

        public bool ExchangeGroup { get; set; }

        [JsonConverter(typeof(XYZProxyDictionaryConverter))]
        public Dictionary<string, IXYZProxy> ElementOrigins { get; set; }

        [JsonConverter(typeof(XYZProxyConverter))]
        public IXYZProxy ReferenceTransformOrigin { get; set; }
    }

    /// <summary>
    /// Writes the point (1,2,3) as {"X":1.0,"Y":2.0,"Z":3.0} and reads the same shape back into a
    /// new XYZProxy.
    /// </summary>
    internal class XYZProxyConverter : JsonConverter<IXYZProxy>
    {
        public override IXYZProxy ReadJson(JsonReader reader, Type objectType, IXYZProxy existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // A JSON null maps to a null property rather than to a zero point.
            if (reader.TokenType == JsonToken.Null) return null;

            var obj = JObject.Load(reader);
            // Only the X, Y and Z properties are read; any other properties in the object are
            // ignored.
            return new XYZProxy(obj.Value<double>("X"), obj.Value<double>("Y"), obj.Value<double>("Z"));
        }

        public override void WriteJson(JsonWriter writer, IXYZProxy value, JsonSerializer serializer)
        {
            if (value == null) { writer.WriteNull(); return; }

            writer.WriteStartObject();
            writer.WritePropertyName("X"); writer.WriteValue(value.X);
            writer.WritePropertyName("Y"); writer.WriteValue(value.Y);
            writer.WritePropertyName("Z"); writer.WriteValue(value.Z);
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Serializes the element-origin map as one JSON object whose property names are the dictionary
    /// keys and whose values are point objects.
    /// </summary>
    internal class XYZProxyDictionaryConverter : JsonConverter<Dictionary<string, IXYZProxy>>
    {
        public override Dictionary<string, IXYZProxy> ReadJson(JsonReader reader, Type objectType, Dictionary<string, IXYZProxy> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var result = new Dictionary<string, IXYZProxy>();
            var obj = JObject.Load(reader);

            foreach (var prop in obj.Properties())
            {
                // Entries whose value is not an object, including null, are skipped, so a key
                // written with a null point comes back absent from the dictionary.
                if (prop.Value is JObject valueObj)
                {
                    result[prop.Name] = new XYZProxy(valueObj.Value<double>("X"), valueObj.Value<double>("Y"), valueObj.Value<double>("Z"));
                }
            }

            return result;
        }

        public override void WriteJson(JsonWriter writer, Dictionary<string, IXYZProxy> value, JsonSerializer serializer)
        {
            if (value == null) { writer.WriteNull(); return; }

            writer.WriteStartObject();
            foreach (var kvp in value)
            {
                writer.WritePropertyName(kvp.Key);
                // A null point is written as JSON null under its key, so the key still appears in
                // the output.
                if (kvp.Value == null)
                {
                    writer.WriteNull();
                    continue;
                }
                writer.WriteStartObject();
                writer.WritePropertyName("X"); writer.WriteValue(kvp.Value.X);
                writer.WritePropertyName("Y"); writer.WriteValue(kvp.Value.Y);
                writer.WritePropertyName("Z"); writer.WriteValue(kvp.Value.Z);
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }
    }
}
