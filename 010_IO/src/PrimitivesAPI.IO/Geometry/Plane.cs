/*
 * Converts a PrimitivesAPI.Plane to and from two JSON layouts. The change-set layout groups fields
 * under type-id keys: the ParamRange entry holds uRange and vRange, the Point3d entry holds
 * origin, and the Vector3d entry holds normal and uAxis. The APS layout keeps the same five names
 * flat in one object. Each field goes through its own IO wrapper (ParamRange, Point3d, Vector3d),
 * and the plane is built from origin, normal and uAxis before both ranges are set. Parse failures
 * are rewrapped as JSONParseException, and writing a null Data throws JSONSerializeException.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;
    public class Plane : Surface
    {
        public Plane()
        { }

        public Plane(string json)
        {
            Parse(json);
        }

        public Plane(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }

        #region Public members

        // This is a new type of Data object which overrides the base class version.
        public new PrimitivesAPI.Plane Data
        {
            get
            {
                // The as cast yields null if the base holds some other geometry type, which the
                // writers then reject.
                return base.Data as PrimitivesAPI.Plane;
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
                return DXTypes.Ids.Plane;
            }
        }

        #endregion

        #region SerializableObject members

        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 share one layout; anything else raises
            // JSONVersionException.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    var jobject = (JObject)jsonToken;
                    // The tuple's first item is passed on as the version and its second is the
                    // object under the type id; both ranges come from that one object, e.g.
                    // {"<ParamRange id>": {"uRange": ..., "vRange": ...}}.
                    var uRangeTuple = jobject.LookupTypedProperty(DXTypes.Ids.ParamRange);
                    var uRange = new ParamRange(uRangeTuple.Item1, uRangeTuple.Item2["uRange"]);
                    var vRange = new ParamRange(uRangeTuple.Item1, uRangeTuple.Item2["vRange"]);

                    var originTuple = jobject.LookupTypedProperty(DXTypes.Ids.Point3d);
                    var origin = new Point3d(originTuple.Item1, originTuple.Item2["origin"]);

                    var vectorTuple = jobject.LookupTypedProperty(DXTypes.Ids.Vector3d);
                    var normal = new Vector3d(vectorTuple.Item1, vectorTuple.Item2["normal"]);
                    var uAxis = new Vector3d(vectorTuple.Item1, vectorTuple.Item2["uAxis"]);

                    // The constructor takes only origin, normal and uAxis, so the ranges have to
                    // be assigned afterwards.
                    var plane = new PrimitivesAPI.Plane(origin.Data, normal.Data, uAxis.Data);
                    plane.URange = uRange.Data;
                    plane.VRange = vRange.Data;

                    // Data is replaced only after every part has parsed, so a failure leaves the
                    // previous value in place.
                    this.Data = plane;
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing plane JSON.", ex);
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
                // The APS form has no type-id grouping or version, so each wrapper starts empty
                // and reads its own named child; a missing name hands null to that wrapper's
                // parser, and any exception is rewrapped below.
                var uRange = new ParamRange();
                uRange.ParseAPSJSON(jsonToken["uRange"]);

                var vRange = new ParamRange();
                vRange.ParseAPSJSON(jsonToken["vRange"]);

                var origin = new Point3d();
                origin.ParseAPSJSON(jsonToken["origin"]);

                var normal = new Vector3d();
                normal.ParseAPSJSON(jsonToken["normal"]);

                var uAxis = new Vector3d();
                uAxis.ParseAPSJSON(jsonToken["uAxis"]);

                var plane = new PrimitivesAPI.Plane(origin.Data, normal.Data, uAxis.Data);
                plane.URange = uRange.Data;
                plane.VRange = vRange.Data;
                this.Data = plane;
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing plane JSON.", ex);
            }
        }

        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // Null Data is reported as JSONSerializeException before any of its properties are
            // read.
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            // Each part is wrapped in its IO type so that type's own writer produces the value.
            var uRange = new ParamRange { Data = Data.URange };
            var vRange = new ParamRange { Data = Data.VRange };
            var origin = new Point3d { Data = Data.Origin };
            var normal = new Vector3d { Data = Data.Normal };
            var uAxis = new Vector3d { Data = Data.UAxis };

            var serializedJSON = new JObject();

            var uRangeId = DXTypes.Ids.ParamRange.FullId;
            // uRange and vRange share one object under the ParamRange type id, the same place
            // ParseChangeSetJSON looks for both.
            serializedJSON[uRangeId] = new JObject { ["uRange"] = uRange.ToChangeSetJSON(), ["vRange"] = vRange.ToChangeSetJSON() };

            var originId = DXTypes.Ids.Point3d.FullId;
            serializedJSON[originId] = new JObject { ["origin"] = origin.ToChangeSetJSON() };

            var normalId = DXTypes.Ids.Vector3d.FullId;
            // normal and uAxis share the Vector3d entry, so this object must keep both names for
            // the parser to find them.
            serializedJSON[normalId] = new JObject { ["normal"] = normal.ToChangeSetJSON(), ["uAxis"] = uAxis.ToChangeSetJSON() };

            return serializedJSON.ConditionallyType(this.TypeId, includeTypeId);
        }

        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var uRange = new ParamRange { Data = Data.URange };
            var vRange = new ParamRange { Data = Data.VRange };
            var origin = new Point3d { Data = Data.Origin };
            var normal = new Vector3d { Data = Data.Normal };
            var uAxis = new Vector3d { Data = Data.UAxis };

            // The APS output is flat, {"uRange", "vRange", "origin", "normal", "uAxis"}, each
            // holding its wrapper's APS JSON.
            return new JObject
            {
                ["uRange"] = uRange.ToAPSJSON(),
                ["vRange"] = vRange.ToAPSJSON(),
                ["origin"] = origin.ToAPSJSON(),
                ["normal"] = normal.ToAPSJSON(),
                ["uAxis"] = uAxis.ToAPSJSON()
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        #endregion

        #region Object members

        public override bool Equals(object obj)
        {
            var other = obj as Plane;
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
            // Validation is passed to the wrapped plane, so Data must be set first.
            Data.Validate();
        }

        #endregion
    }
}
