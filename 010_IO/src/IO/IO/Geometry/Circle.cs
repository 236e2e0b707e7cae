/*
 * Converts a 3-d circle, given by a center, a normal vector, a radius vector and a parameter
 * range, between the wrapped PrimitivesAPI circle and the change-set and APS JSON forms. Each
 * field goes through its own IO wrapper, ParamRange, Point3d or Vector3d, which does the per-value
 * work. In the change-set form, fields are grouped by type id, so normal and radius share one
 * Vector3d group. The APS form uses four flat keys instead. Parse failures become
 * JSONParseException, and unknown change-set versions become JSONVersionException.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using System;
    using Newtonsoft.Json.Linq;

    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;

    /// <summary>
    /// A class that models a 3-d circle.
    /// </summary>
    public class Circle : Curve
    {
        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        public Circle()
        {
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="json">The JSON for the instance.</param>
        public Circle(string json)
        {
            this.Parse(json);
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="version">The version associated with the JSON string.</param>
        /// <param name="jsonToken">The <see cref="JToken"/> object containing the object's
        /// JSON representation.</param>
        public Circle(string version, JToken jsonToken)
        {
            this.Parse(version, jsonToken);
        }

        /// <summary>
        /// The wrapped instance of <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.Circle"/>.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.Circle Data
        {
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.Circle)base.Data;
            set { base.Data = value; }
        }

        /// <inheritdoc />
        public override TypeId TypeId => DXTypes.Ids.Circle;

        /// <inheritdoc />
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Only versions 1.0.0 and 2.0.0 are parsed. The check is outside the try, so
            // JSONVersionException is not wrapped.
            if ((version == Versions.Version_1_0_0) || (version == Versions.Version_2_0_0))
            {
                try
                {
                    var co = (JObject)jsonToken;
                    var p1 = co.LookupTypedProperty(DXTypes.Ids.ParamRange);
                    var paramRange = new ParamRange(p1.Item1, p1.Item2["range"]);
                    var p2 = co.LookupTypedProperty(DXTypes.Ids.Point3d);
                    var point3d = new Point3d(p2.Item1, p2.Item2["center"]);
                    // One Vector3d lookup serves both vectors, because normal and radius are two
                    // keys in the same group, matching the single group that ToChangeSetJSON
                    // writes.
                    var p3 = co.LookupTypedProperty(DXTypes.Ids.Vector3d);
                    var normalVec = new Vector3d(p3.Item1, p3.Item2["normal"]);
                    var radiusVec = new Vector3d(p3.Item1, p3.Item2["radius"]);
                    // The constructor takes center, normal and radius in that order. The range is
                    // applied afterwards through the initializer.
                    this.Data = new(point3d.Data, normalVec.Data, radiusVec.Data)
                    { Range = paramRange.Data };
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing circle JSON.", e);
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
                var paramRange = new ParamRange();
                // Every key is read into its own wrapper before anything is assigned, so a failure
                // on any key leaves Data as it was before the call.
                paramRange.ParseAPSJSON(jsonToken["range"]!);

                var point3d = new Point3d();
                point3d.ParseAPSJSON(jsonToken["center"]!);

                var normalVec = new Vector3d();
                normalVec.ParseAPSJSON(jsonToken["normal"]!);

                var radiusVec = new Vector3d();
                radiusVec.ParseAPSJSON(jsonToken["radius"]!);

                this.Data = new(point3d.Data, normalVec.Data, radiusVec.Data) { Range = paramRange.Data };
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing circle JSON.", e);
            }
        }

        /// <inheritdoc />
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            // Range, center and both vectors are each placed in a fresh IO wrapper only to reuse
            // that wrapper's serialisation.
            ParamRange paramRange = new() { Data = this.Data.Range };
            var point3d = new Point3d() { Data = this.Data.Center };
            var normalVec = new Vector3d() { Data = this.Data.Normal };
            var radiusVec = new Vector3d() { Data = this.Data.Radius };

            // Fields are grouped under their type's full id; this nesting is what
            // LookupTypedProperty finds in ParseChangeSetJSON.
            var co = new JObject
            {
                {
                    DXTypes.Ids.ParamRange.FullId, new JObject
                    {
                        {"range", paramRange.ToChangeSetJSON()}
                    }
                },
                {
                    DXTypes.Ids.Point3d.FullId, new JObject
                    {
                        {"center", point3d.ToChangeSetJSON()}
                    }
                },
                {
                    DXTypes.Ids.Vector3d.FullId, new JObject
                    {
                        {"normal", normalVec.ToChangeSetJSON()},
                        {"radius", radiusVec.ToChangeSetJSON()}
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

            ParamRange paramRange = new() { Data = this.Data.Range };
            var point3d = new Point3d() { Data = this.Data.Center };
            var normalVec = new Vector3d() { Data = this.Data.Normal };
            var radiusVec = new Vector3d() { Data = this.Data.Radius };

            // Four flat keys, with the same names that ParseAPSJSON reads back.
            var co = new JObject
            {
                { "range", paramRange.ToAPSJSON() },
                { "center", point3d.ToAPSJSON() },
                { "normal", normalVec.ToAPSJSON() },
                { "radius", radiusVec.ToAPSJSON() }
            };

            return co.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // A null or differently typed object is unequal; otherwise the result rests on the !=
            // comparison of the wrapped circles.
            if (obj is not Circle rhs)
            {
                return false;
            }

            if (this.Data != rhs.Data)
            {
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public override void Validate()
        {
            // Delegates to the wrapped circle; if Data is null this throws NullReferenceException.
            this.Data.Validate();
        }

    }
}
