/*
 * Converts geometry between JSON text and a binary blob that holds that JSON as one
 * length-prefixed string. SerializeGeometryData reads the blob, dispatches on
 * PrimitiveGeometryType to a per-type method, rebuilds the typed geometry through
 * DeserializeGeometryFromBinary and emits it again as JSON. DeserializeGeometryJson goes the other
 * way and writes through SerializeGeometryToBinary, so the two directions round-trip. No state is
 * shared between calls.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design;
using Autodesk.GeometryUtilitiesService.Grpc;
using System;
using System.IO;
using static Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON.ObjectFactory;
using DX = Autodesk.GeometryUtilities.PrimitivesAPI.DX;

namespace Autodesk.GeometryUtilitiesService.Services.Handlers
{
    /// <summary>
    /// Handles serialization and deserialization of geometry data to/from JSON representation.
    /// </summary>
    public static class SerializationHandler
    {
        /// <summary>
        /// Serializes geometry data to JSON format based on the primitive type.
        /// </summary>
        /// <param name="geometryData">Binary geometry data</param>
        /// <param name="primitiveType">Type of primitive geometry</param>
        /// <returns>JSON string representation</returns>
        public static string SerializeGeometryData(byte[] geometryData, PrimitiveGeometryType primitiveType)
        {
            // A null array makes the MemoryStream constructor throw ArgumentNullException. Both
            // streams are disposed only after the switch has produced its string.
            using var memoryStream = new MemoryStream(geometryData);
            using var reader = new BinaryReader(memoryStream);

            // Unknown, or any number not declared in the enum, falls to the discard arm and throws
            // ArgumentException.
            return primitiveType switch
            {
                PrimitiveGeometryType.DesignPoint => SerializeDesignPoint(reader),
                PrimitiveGeometryType.DesignBrep => SerializeDesignBRep(reader),
                PrimitiveGeometryType.DesignMesh => SerializeDesignMesh(reader),
                PrimitiveGeometryType.GeometryContainer => SerializeGeometryContainer(reader),
                _ => throw new ArgumentException($"Unknown geometry type: {primitiveType}")
            };
        }

        /// <summary>
        /// Deserializes JSON geometry to binary format.
        /// </summary>
        /// <param name="json">JSON string</param>
        /// <param name="primitiveType">Type of primitive geometry</param>
        /// <returns>Binary geometry data</returns>
        public static byte[] DeserializeGeometryJson(string json, PrimitiveGeometryType primitiveType)
        {
            // The JSON is parsed into the type that primitiveType names and then serialized again,
            // so the blob holds the JSON as ToJSON emits it, not the caller's text verbatim.
            Geometry geometry = primitiveType switch
            {
                PrimitiveGeometryType.DesignPoint => new DesignPoint(json).Data,
                PrimitiveGeometryType.DesignBrep => new BRep(json).Data,
                PrimitiveGeometryType.DesignMesh => new Mesh(json).Data,
                PrimitiveGeometryType.GeometryContainer => new GeometryContainer(json).Data,
                _ => throw new ArgumentException($"Unknown geometry type: {primitiveType}")
            };

            using var memoryStream = new MemoryStream();
            using var writer = new BinaryWriter(memoryStream);
            SerializeGeometryToBinary(geometry, writer);
            // BinaryWriter writes through to the MemoryStream, so ToArray already holds the whole
            // length-prefixed string before the writer is disposed.
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Each per-type method parses the stored JSON into its geometry type before emitting fresh
        /// JSON, so JSON that cannot be parsed fails here instead of passing through unchanged.
        /// </summary>
        private static string SerializeDesignPoint(BinaryReader reader)
        {
            var geometry = DeserializeGeometryFromBinary<DX.DesignPoint>(reader);
            return geometry.ToIOObject().ToJSON(false).ToString();
        }

        private static string SerializeDesignBRep(BinaryReader reader)
        {
            var geometry = DeserializeGeometryFromBinary<DX.BRep>(reader);
            return geometry.ToIOObject().ToJSON(false).ToString();
        }

        private static string SerializeDesignMesh(BinaryReader reader)
        {
            var geometry = DeserializeGeometryFromBinary<DX.Mesh>(reader);
            return geometry.ToIOObject().ToJSON(false).ToString();
        }

        private static string SerializeGeometryContainer(BinaryReader reader)
        {
            var geometry = DeserializeGeometryFromBinary<DX.GeometryContainer>(reader);
            return geometry.ToIOObject().ToJSON(false).ToString();
        }

        private static T DeserializeGeometryFromBinary<T>(BinaryReader reader) where T : Geometry, new()
        {
            // ReadString expects the 7-bit encoded length prefix that BinaryWriter.Write(string)
            // produces, followed by UTF-8 bytes. An empty array throws EndOfStreamException.
            var jsonString = reader.ReadString();
            // Dispatch is by simple type name, and only the Mesh arm also requires T to be exactly
            // DX.Mesh.
            object geometry = typeof(T).Name switch
            {
                "DesignPoint" => new DesignPoint(jsonString).Data,
                "BRep" => new BRep(jsonString).Data,
                "Mesh" when typeof(T) == typeof(DX.Mesh) => new Mesh(jsonString).Data,
                "GeometryContainer" => new GeometryContainer(jsonString).Data,
                _ => throw new ArgumentException($"Unsupported geometry type: {typeof(T).Name}")
            };
            // If the built object is not a T, this cast throws InvalidCastException.
            return (T)geometry;
        }

        private static void SerializeGeometryToBinary(Geometry geometry, BinaryWriter writer)
        {
            // Written with BinaryWriter.Write(string), as a length prefix followed by UTF-8 bytes,
            // which matches what ReadString expects in DeserializeGeometryFromBinary.
            string jsonString = geometry.ToIOObject().ToJSON(false).ToString();
            writer.Write(jsonString);
        }
    }
}
