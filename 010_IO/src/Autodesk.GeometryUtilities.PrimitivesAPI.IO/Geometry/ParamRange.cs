/*
 * Converts a parameter range (range type, low, high) between the PrimitivesAPI type and JSON. In
 * the change-set layout, high and low sit in a Float64-keyed object and the type is an integer
 * under an enum key. That key's name depends on the version read or on the schema being written.
 * In the APS layout, high and low are plain numbers and the type is written as its enum member
 * name. Curve classes such as Line and Ellipse build this component to handle their range field.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// Provides definition of parameter range. Parameter range is similar, conceptually,
    /// to a Box3d which has similar behavior but instead of a 3 dimensional box represents
    /// a single dimensional range (line) using 'High' and 'Low' ranges.
    /// </summary>
    /// <seealso cref="Components.Base"/>
    public class ParamRange : Components.Base
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ParamRange"/> class.
        /// </summary>
        public ParamRange() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParamRange"/> class.
        /// </summary>
        /// <param name="json"></param>
        public ParamRange(string json) => Parse(json);

        /// <summary>
        /// Initializes a new instance of the <see cref="ParamRange"/> class.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public ParamRange(string version, JToken jsonToken) => Parse(version, jsonToken);

        /// <summary>
        /// Gets or sets an instances of <see cref="ParamRange"/>.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange Data
        {
            // The explicit cast throws InvalidCastException if the base slot holds a non-null
            // object of another type.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange)base.Data;
            set => base.Data = value;
        }

        /// <inheritdoc/>
        public override TypeId TypeId => DXTypes.Ids.ParamRange;

        /// <inheritdoc/>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 differ only in the key holding the range type; any other
            // version is rejected.
            switch (version)
            {
                case Versions.Version_1_0_0:
                    try
                    {
                        // The high and low values are read from one Float64-keyed object, for
                        // example {"high": 1.0, "low": 0.0}.
                        double high = (double)jsonToken[DXTypes.Ids.Float64.FullId]["high"];
                        double low = (double)jsonToken[DXTypes.Ids.Float64.FullId]["low"];
                        // In 1.0.0 the type sits under the literal key "enum<Enum>". The integer
                        // cast to RangeType does not check that the value names a defined member.
                        Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange.RangeType type = (Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange.RangeType)(int)jsonToken["enum<Enum>"]["type"];

                        // The constructor takes type, low, high, which is a different order from
                        // the reads above.
                        Data = new Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange(type, low, high);
                    }
                    catch (Exception e)
                    {
                        // Missing keys or non-numeric values end here and are rethrown as
                        // JSONParseException with the cause attached.
                        throw new JSONParseException($"Error parsing paramrange JSON.", e);
                    }
                    break;
                case Versions.Version_2_0_0:
                    try
                    {
                        double high = (double)jsonToken[DXTypes.Ids.Float64.FullId]["high"];
                        double low = (double)jsonToken[DXTypes.Ids.Float64.FullId]["low"];
                        // In 2.0.0 the enum key is built from the ParamRangeType full id instead
                        // of the literal "Enum".
                        Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange.RangeType type = (Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange.RangeType)(int)jsonToken[$"enum<{DXTypes.Ids.ParamRangeType.FullId}>"]["type"];

                        Data = new Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange(type, low, high);
                    }
                    catch (Exception e)
                    {
                        throw new JSONParseException($"Error parsing paramrange JSON.", e);
                    }
                    break;
                default:
                    // The exception is thrown outside the try blocks, so it reaches the caller
                    // unwrapped.
                    throw new JSONVersionException($"Unknown version parsing \"{GetType().Name}\" JSON.");
            }
        }

        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                // Enum.TryParse accepts case-sensitive member names and numeric strings. A missing
                // "type" key gives a null string, which fails here and leads to the exception
                // below.
                if (Enum.TryParse((string)jsonToken["type"], out Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange.RangeType type))
                {
                    // High and low are read only after the type has parsed successfully.
                    double high = (double)jsonToken["high"];
                    double low = (double)jsonToken["low"];

                    Data = new Autodesk.GeometryUtilities.PrimitivesAPI.ParamRange(type, low, high);
                }
                else
                    throw new Exception("Could not parse Range Type");
            }
            catch (Exception e)
            {
                // The failed type parse and any conversion error are both wrapped as
                // JSONParseException.
                throw new JSONParseException($"Error parsing paramrange JSON.", e);
            }
        }

        /// <inheritdoc/>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // Data is dereferenced below, so a null Data is reported as JSONSerializeException.
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            // High and low are written for every schema; only the type key varies.
            JObject result = new JObject()
            {
                [DXTypes.Ids.Float64.FullId] = new JObject()
                {
                    ["high"] = Data.High,
                    ["low"] = Data.Low
                }
            };

            // The enum key is chosen from DXTypes.Schema rather than from a version argument: V1
            // writes "enum<Enum>" and V2 writes the ParamRangeType-based key, each holding the
            // integer type. Any other schema writes no type entry.
            if (DXTypes.Schema == SchemaVersion.V1)
                result["enum<Enum>"] = new JObject()
                {
                    ["type"] = (int)Data.Type
                };
            else if (DXTypes.Schema == SchemaVersion.V2)
                result[$"enum<{DXTypes.Ids.ParamRangeType.FullId}>"] = new JObject()
                {
                    ["type"] = (int)Data.Type
                };

            return result.ConditionallyType(TypeId, includeTypeId);
        }

        /// <inheritdoc/>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            // The type is written as its enum name through ToString, which Enum.TryParse in
            // ParseAPSJSON reads back.
            return new JObject
            {
                ["high"] = Data.High,
                ["low"] = Data.Low,
                ["type"] = Data.Type.ToString()
            }.ConditionallyType(TypeId, includeTypeId);
        }


        #region Equality methods

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // The as-cast yields null for null input and for other types, so both return false.
            ParamRange other = obj as ParamRange;
            if (other == null)
                return false;

            // Only the two range data objects are compared, through their == operator.
            return this.Data == other.Data;
        }

        #endregion

        /// <summary>
        /// Indicates the validity of the range.
        /// </summary>
        public bool IsValid => Data != null && Data.IsValid;
    }
}
