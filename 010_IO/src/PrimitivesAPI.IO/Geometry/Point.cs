/*
 * Converts a PrimitivesAPI.Point, which carries only a position, to and from JSON. The change-set
 * layout stores the position under the Point3d type id as {"<Point3d id>": {"position": ...}},
 * while the APS layout is just {"position": ...}. In both directions a Point3d wrapper does the
 * coordinate work. Parse errors become JSONParseException, unknown change-set versions
 * JSONVersionException, and writing a null Data JSONSerializeException.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;
    /// <summary>
    /// A representation of a Autodesk.GeometryUtilities.PrimitivesAPI.Point in terms of
    /// JSON types.
    /// </summary>
    public class Point : Geometry
    {
        public Point()
        { }

        public Point(string json)
        {
            Parse(json);
        }

        public Point(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }

        #region Public members

        // This is a new type of Data object which overrides the base class version.
        public new PrimitivesAPI.Point Data
        {
            get
            {
                // Returns null, not an exception, when the base holds a value that is not a point.
                return base.Data as PrimitivesAPI.Point;
            }
            set
            {
                base.Data = value;
            }
        }

        public override TypeId TypeId
        {
            get
            {
                return DXTypes.Ids.Point;
            }
        }

        #endregion

        #region SerializableObject members

        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 are read the same way; others fall to the
            // JSONVersionException branch.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // The cast throws for a token that is not a JSON object, and that is rewrapped
                    // below as a parse error.
                    var tuple = ((JObject)jsonToken).LookupTypedProperty(DXTypes.Ids.Point3d);
                    var position = new Point3d(tuple.Item1, tuple.Item2["position"]);
                    // A new point replaces Data only once the position has parsed.
                    this.Data = new PrimitivesAPI.Point(position.Data);
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing point JSON.", ex);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var position = new Point3d();
                // A missing "position" key hands null to Point3d's parser; any exception it raises
                // is rewrapped below.
                position.ParseAPSJSON(jsonToken["position"]);
                this.Data = new PrimitivesAPI.Point(position.Data);
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing point JSON.", ex);
            }
        }

        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // Null Data is reported as JSONSerializeException before Position is read.
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var point = new Point3d { Data = Data.Position };

            var serializedJSON = new JObject();

            var positionId = DXTypes.Ids.Point3d.FullId;
            // The position is nested under the Point3d type id, the same place ParseChangeSetJSON
            // looks for it.
            serializedJSON[positionId] = new JObject { ["position"] =point.ToChangeSetJSON() };

            return serializedJSON.ConditionallyType(this.TypeId, includeTypeId);
        }

        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var position = new Point3d { Data = Data.Position };

            return new JObject
            {
                ["position"] = position.ToAPSJSON()
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        #endregion

        #region Object members

        public override bool Equals(object obj)
        {
            var other = obj as Point;
            if (other == null)
            {
                return false;
            }
            else
            {
                // Only the two Data values are compared, with ==.
                return this.Data == other.Data;
            }
        }

        public override void Validate()
        {
            // Validation is passed to the wrapped point, so Data must be set first.
            Data.Validate();
        }

        #endregion
    }
}
