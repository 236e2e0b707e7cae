/*
 * Converts a DX.GeometryContainer to and from the change-set JSON schema. Parsing reads the
 * "geometry" object and starts from a fresh data object. For each typed array key that is present
 * (curves, points, surfaces, BReps, meshes), it builds the matching array wrapper and appends each
 * item's Data to the container's list. Serializing does the reverse: it wraps each data item in
 * its IO type and writes an array only when it has items. Both directions pair each array class's
 * PropertyName key with the same inner name, such as "curves", so written output parses back into
 * the same lists.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// Geometry Container wrapper class
    /// </summary>
    public class GeometryContainer : BinaryGeometry
    {
        /// <summary>
        /// The Data component as the GeometryContainer data type
        /// </summary>
        /// <remarks>
        /// Overrides the <see cref="Components.Base.Data"/>
        /// </remarks>
        public new DX.GeometryContainer Data
        {
            // The cast throws InvalidCastException if base.Data was set, through the base type, to
            // an object that is not a DX.GeometryContainer.
            get => (DX.GeometryContainer)base.Data;
            set => base.Data = value;
        }

        /// <summary>
        /// The GeometryContainer has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.GeometryContainer;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeometryContainer() { }

        /// <summary>
        /// Constructor relying on a JSON string
        /// </summary>
        /// <param name="json"></param>
        public GeometryContainer(string json) { Parse(json); }

        /// <summary>
        /// Constructor on a JToken
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonObj"></param>
        public GeometryContainer(string version, JObject jsonObj) { Parse(version, jsonObj); }

        /// <summary>
        /// Deserialize from the change set JSON schema.
        /// </summary>
        /// <param name="jsonToken"></param>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // This cast runs outside the try, so a "geometry" value that is not an object surfaces
            // as InvalidCastException. A missing key gives null, and the first ContainsKey then
            // fails inside the try and is wrapped as JSONParseException.
            var geomObj = (JObject)jsonToken["geometry"];
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // Any earlier contents are discarded. If a later array fails to parse, Data
                    // keeps the lists filled so far.
                    Data = new DX.GeometryContainer();

                    if (geomObj.ContainsKey(CurveArray.PropertyName))
                    {
                        // The array constructor skips items whose type id is unknown. An item of a
                        // known but different type fails the cast to the element type, and that
                        // error is wrapped below.
                        foreach (var curve in new CurveArray(geomObj[CurveArray.PropertyName], "curves"))
                        {
                            Data.Curves.Add(curve.Data);
                        }
                    }
                    if (geomObj.ContainsKey(PointArray.PropertyName))
                    {
                        foreach (var point in new PointArray(geomObj[PointArray.PropertyName], "points"))
                        {
                            Data.Points.Add(point.Data);
                        }
                    }
                    if (geomObj.ContainsKey(SurfaceArray.PropertyName))
                    {
                        foreach (var surface in new SurfaceArray(geomObj[SurfaceArray.PropertyName], "surfaces"))
                        {
                            Data.Surfaces.Add(surface.Data);
                        }
                    }
                    if (geomObj.ContainsKey(BRepArray.PropertyName))
                    {
                        foreach (var brep in new BRepArray(geomObj[BRepArray.PropertyName], "breps"))
                        {
                            Data.BReps.Add(brep.Data);
                        }
                    }
                    if (geomObj.ContainsKey(MeshArray.PropertyName))
                    {
                        foreach (var mesh in new MeshArray(geomObj[MeshArray.PropertyName], "polygonmeshes"))
                        {
                            Data.Meshes.Add(mesh.Data);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing point JSON.", e);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        /// <summary>
        /// Serialize to the change set JSON schema.
        /// </summary>
        /// <exception cref="JSONSerializeException"></exception>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            JObject geomObj = new JObject();

            var curveArray = new CurveArray();
            foreach (var c in Data.Curves)
            {
                // Curves and surfaces hold several concrete types, so ObjectFactory picks the IO
                // wrapper. The cast throws if it returns a type that is not a curve.
                curveArray.Add((Geometry.Curve)ObjectFactory.ToIOObject(c));
            }
            // An empty list writes no key. On parse the key is then absent, so the list stays
            // empty; for example, two points and no curves give only the point array key.
            if (curveArray.Count > 0)
            {
                geomObj[CurveArray.PropertyName] = curveArray.ToHFDMArray("curves");
            }


            var pointArray = new PointArray();
            foreach (var p in Data.Points)
            {
                // Points, BReps and meshes each have a single IO wrapper, so the wrapper is built
                // directly around the data item.
                pointArray.Add(new Geometry.Point() { Data = p });
            }
            if (pointArray.Count > 0)
            {
                geomObj[PointArray.PropertyName] = pointArray.ToHFDMArray("points");
            }

            var surfaceArray = new SurfaceArray();
            foreach (var s in Data.Surfaces)
            {
                surfaceArray.Add((Geometry.Surface)ObjectFactory.ToIOObject(s));
            }
            if (surfaceArray.Count > 0)
            {
                geomObj[SurfaceArray.PropertyName] = surfaceArray.ToHFDMArray("surfaces");
            }

            var brepArray = new BRepArray();
            foreach (var b in Data.BReps)
            {
                brepArray.Add(new BRep() { Data = b });
            }
            if (brepArray.Count > 0)
            {
                geomObj[BRepArray.PropertyName] = brepArray.ToHFDMArray("breps");
            }

            var meshArray = new MeshArray();
            foreach (var b in Data.Meshes)
            {
                meshArray.Add(new Mesh() { Data = b });
            }
            if (meshArray.Count > 0)
            {
                geomObj[MeshArray.PropertyName] = meshArray.ToHFDMArray("polygonmeshes");
            }

            // With every list empty, this still produces {"geometry":{}}, which parses back to an
            // empty container.
            return new JObject
            {
                ["geometry"] = geomObj
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Compare this instance to another for data equality.
        /// </summary>
        /// <param name="obj"></param>
        public override bool Equals(object obj)
        {
            if (!(obj is GeometryContainer geom))
            {
                return false;
            }
            // This uses the == operator of DX.GeometryContainer. Without an overload on that type,
            // this is reference equality.
            return Data == geom.Data;
        }

        public override void Validate()
        {
            // Throws NullReferenceException when Data has not been set or parsed.
            Data.Validate();
        }
    }
}
