using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// Design Point component wrapper class
    /// </summary>
    public class DesignPoint : Geometry.Geometry
    {
        /// <summary>
        /// The Data component as the DesignPoint data type
        /// </summary>
        /// <remarks>
        /// Overrides the Base.Data object
        /// </remarks>
        public new DX.DesignPoint Data
        {
            // The getter throws InvalidCastException if base.Data holds a different subtype.
            get => (DX.DesignPoint)base.Data;
            set => base.Data = value;
        }

        /// <summary>
        /// The DesignPoint has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.DesignPoint;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DesignPoint() { }

        /// <summary>
        /// Constructor based on the JSON text
        /// </summary>
        /// <param name="json"></param>
        public DesignPoint(string json) { Parse(json); }

        /// <summary>
        /// Constructor base on already parsed JToken
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public DesignPoint(string version, JToken jsonToken) { Parse(version, jsonToken); }

        /// <summary>
        /// Parser utility - de-serialize to the Data component from JSON.
        /// </summary>
        /// <exception cref="JSONParseException"></exception>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // The point is stored under "geometry", keyed by the Point type id. The
                    // version found there is passed on, not the design point's own version.
                    var pointPair = ((JObject)jsonToken["geometry"]).LookupTypedProperty(DXTypes.Ids.Point);
                    // Only the "position" subtree is handed to Point, matching where
                    // ToChangeSetJSON nests the Point output.
                    var point = new Geometry.Point(pointPair.version, pointPair.jsonToken["position"]);
                    // Only the position is carried over; nothing else from the parsed Point
                    // reaches Data.
                    Data = new DX.DesignPoint(point.Data.Position);
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing design point JSON.", e);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        /// <summary>
        /// Parser utility - serialize from the Data component to JSON.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="JSONSerializeException"></exception>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            // Data.Geometry is wrapped in an IO Point to reuse Point serialization. Its whole
            // output becomes the "position" value that the parser reads back.
            var p = new Geometry.Point() { Data = Data.Geometry } ;

            return new JObject
            {
                ["geometry"] = new JObject
                {
                    [DXTypes.Ids.Point.FullId] = new JObject
                    {
                        ["position"] = p.ToChangeSetJSON()
                    }
                }
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Parser utility - de-serialize to the Data component from APS JSON.
        /// </summary>
        /// <exception cref="JSONParseException"></exception>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var point = new Geometry.Point();
                // This calls the Point's APS parser directly, bypassing the format switch in
                // Parse. In APS the position sits under "geometry" with no type-id key.
                point.ParseAPSJSON(jsonToken["geometry"]["position"]);
                Data = new DX.DesignPoint(point.Data.Position);
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing design point JSON.", e);
            }
        }

        /// <summary>
        /// Parser utility - serialize from the Data component to APS JSON.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="JSONSerializeException"></exception>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            // Data is required here too; there is no default point.
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var p = new Geometry.Point() { Data = Data.Geometry };

            return new JObject
            {
                ["geometry"] = new JObject
                {
                    ["position"] = p.ToAPSJSON()
                }
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is DesignPoint dp))
            {
                return false;
            }
            // This uses the == operator on Data, not Equals.
            return Data == dp.Data;
        }

        /// <summary>
        /// Data must be set, or validation throws a NullReferenceException.
        /// </summary>
        public override void Validate()
        {
            Data.Validate();
        }
    }
}
