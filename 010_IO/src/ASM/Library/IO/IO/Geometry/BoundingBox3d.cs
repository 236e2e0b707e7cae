/*
 * Converts a three-dimensional bounding box between the wrapped PrimitivesAPI box and two JSON
 * forms, change-set and APS. Both forms read and write a min corner and a max corner through
 * Point3d. In the change-set form both corners sit in one object keyed by the Point3d type's full
 * id, so parsing looks that group up twice and picks min and max out of it. The APS form keeps min
 * and max as plain top-level keys. Parse failures are rethrown as JSONParseException, and unknown
 * change-set versions as JSONVersionException.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using System;
    using Newtonsoft.Json.Linq;

    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;

    /// <summary>
    /// A class that models a 3-dimensional bounding-box.
    /// </summary>
    public class BoundingBox3d : Base
    {
        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        public BoundingBox3d()
        {
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="json">The JSON string for this instance.</param>
        public BoundingBox3d(string json)
        {
            this.Parse(json);
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="version">The version of JSON string.</param>
        /// <param name="jsonToken">The <see cref="JToken"/> object containing the object's
        /// JSON representation.</param>
        public BoundingBox3d(string version, JToken jsonToken)
        {
            this.Parse(version, jsonToken);
        }

        /// <summary>
        /// The wrapped instance of <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d"/>.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d Data
        {
            // The explicit cast throws InvalidCastException if the base holds a different data
            // type.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d)base.Data;
            set { base.Data = value; }
        }

        /// <inheritdoc />
        public override TypeId TypeId => DXTypes.Ids.BoundingBox3d;

        /// <inheritdoc />
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Only versions 1.0.0 and 2.0.0 are accepted. The check sits outside the try, so
            // JSONVersionException reaches the caller unwrapped rather than inside a
            // JSONParseException.
            if ((version == Versions.Version_1_0_0) || (version == Versions.Version_2_0_0))
            {
                try
                {
                    var co = (JObject)jsonToken;
                    // Item1 of the lookup is passed to the Point3d constructor in the version
                    // position, and Item2 is the typed group that holds both corners.
                    var p1 = co.LookupTypedProperty(DXTypes.Ids.Point3d);
                    var p1d = new Point3d(p1.Item1, p1.Item2["min"]);
                    // The same type id is looked up again, so both lookups yield the same group
                    // and differ only in the key they read, min or max.
                    var p2 = co.LookupTypedProperty(DXTypes.Ids.Point3d);
                    var p2d = new Point3d(p2.Item1, p2.Item2["max"]);
                    // The box constructor takes the min corner first and the max corner second.
                    this.Data = new(p1d.Data, p2d.Data);
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing boundingbox3d JSON.", e);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        /// <inheritdoc />
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var p1d = new Point3d();
                // The null-forgiving operator does not check anything, so a missing min or max key
                // reaches Point3d as null; any exception that follows is wrapped below.
                p1d.ParseAPSJSON(jsonToken["min"]!);
                var p2d = new Point3d();
                p2d.ParseAPSJSON(jsonToken["max"]!);
                this.Data = new(p1d.Data, p2d.Data);
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing boundingbox3d JSON.", e);
            }
        }

        /// <inheritdoc />
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // An unset box is refused here rather than written as an empty object.
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var p1d = new Point3d() { Data = this.Data.Min };
            var p2d = new Point3d() { Data = this.Data.Max };

            // Both corners go under one key, the Point3d full id, which is the grouping that
            // ParseChangeSetJSON looks up.
            var co = new JObject
            {
                {
                    DXTypes.Ids.Point3d.FullId, new JObject
                    {
                        { "min", p1d.ToChangeSetJSON() },
                        { "max", p2d.ToChangeSetJSON() }
                    }
                }
            };

            return co.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <inheritdoc />
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var p1d = new Point3d() { Data = this.Data.Min };
            var p2d = new Point3d() { Data = this.Data.Max };

            // Plain min and max keys, the names that ParseAPSJSON reads back.
            var co = new JObject
            {
                {"min", p1d.ToAPSJSON()},
                {"max", p2d.ToAPSJSON()}
            };

            return co.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // A null or differently typed object is unequal; otherwise the result rests on the !=
            // comparison of the wrapped boxes.
            if (obj is not BoundingBox3d rhs)
            {
                return false;
            }

            if (this.Data != rhs.Data)
            {
                return false;
            }

            return true;
        }

    }
}
