/*
 * Converts a PrimitivesAPI.Polyline (a parameter range, a closed flag and an ordered list of 3D
 * points) to and from JSON. Points travel as one flat array of doubles, three per point, so two
 * points become [x0, y0, z0, x1, y1, z1]. In the change-set layout the range sits under the
 * ParamRange type id, the flag under the Bool type id and the numbers under the Float64 array type
 * id; the APS layout keeps range, closed and points as plain keys. Parsing sets range and flag on
 * a new polyline, assigns it to Data, then appends the points to Data.Points.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// JSON type for a Polyline in 3 dimensional space. Note that the points are flattened to an array of 3n points.
    /// </summary>
    public class Polyline : Curve
    {
        public Polyline()
        { }

        public Polyline(string json)
        {
            Parse(json);
        }

        public Polyline(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }

        public new PrimitivesAPI.Polyline Data
        {
            get
            {
                // The as cast returns null when the base holds a value that is not a polyline.
                return base.Data as PrimitivesAPI.Polyline;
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
                return DXTypes.Ids.Polyline;
            }
        }

        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 share this layout; any other version raises
            // JSONVersionException.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    var tuple = ((JObject)jsonToken).LookupTypedProperty(DXTypes.Ids.ParamRange);
                    var range = new ParamRange(tuple.Item1, tuple.Item2["range"]);
                    // The flag is read by indexing the Bool type id directly rather than through
                    // LookupTypedProperty; a missing entry or key throws inside the try and is
                    // rewrapped.
                    var closed = (bool)jsonToken[DXTypes.Ids.Bool.FullId]["closed"];

                    var polyline = new PrimitivesAPI.Polyline();
                    polyline.Range = range.Data;
                    polyline.Closed = closed;
                    // Data is assigned before the points are read, so if a later point conversion
                    // throws, Data already holds this polyline with the points added so far.
                    this.Data = polyline;

                    // note: this is specified in the json as .doubleArray, however we allow it to just be doubles.
                    // We want this to change to ArrayFloat64HDFMs on changeset write, so we always poll for the doubles here.
                    var points = jsonToken.FromArrayObject("points", DXTypes.Ids.Float64);
                    // Values are taken in triples and the loop stops when fewer than three remain:
                    // for 7 values i runs 0 and 3, giving (v0, v1, v2) and (v3, v4, v5), and the
                    // seventh is ignored.
                    for (int i = 0; i < points.Count - 2; i += 3)
                    {
                        this.Data.Points.Add(new Point3d((double)points[i], (double)points[i + 1], (double)points[i + 2]));
                    }
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing polyline JSON.", ex);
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
                var range = new ParamRange();
                range.ParseAPSJSON(jsonToken["range"]);
                // Here closed is a plain boolean key; a missing key makes the cast throw, which is
                // rewrapped below.
                var closed = (bool)jsonToken["closed"];

                var polyline = new PrimitivesAPI.Polyline();
                polyline.Range = range.Data;
                polyline.Closed = closed;
                this.Data = polyline;

                // Points must be a JSON array here, since the cast fails for any other token; the
                // triples are then read just as in the change-set form.
                var points = (JArray)jsonToken["points"];
                for (int i = 0; i < points.Count - 2; i += 3)
                {
                    this.Data.Points.Add(new Point3d((double)points[i], (double)points[i + 1], (double)points[i + 2]));
                }
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing Polyline curve JSON.", ex);
            }
        }

        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var range = new ParamRange { Data = Data.Range };
            var closed = Data.Closed;
            // Each point adds X, Y and Z in that order, the order both parsers regroup them in.
            var points = new JArray();
            foreach (var point in Data.Points)
            {
                points.Add(point.X);
                points.Add(point.Y);
                points.Add(point.Z);
            }

            var serializedJSON = new JObject();

            var rangeId = DXTypes.Ids.ParamRange.FullId;
            serializedJSON[rangeId] = new JObject { ["range"] = range.ToChangeSetJSON() };

            var closedId = DXTypes.Ids.Bool.FullId;
            serializedJSON[closedId] = new JObject { ["closed"] = closed };

            var pointsId = DXTypes.Ids.Float64.FullArrayId;
            // Unlike the APS output, the change-set numbers go through ToHFDMArray and sit under
            // the Float64 array type id, which the parser reads back with FromArrayObject.
            serializedJSON[pointsId] = new JObject { ["points"] = points.ToHFDMArray() };

            return serializedJSON.ConditionallyType(this.TypeId, includeTypeId);
        }

        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var range = new ParamRange { Data = Data.Range };
            var closed = Data.Closed;
            var points = new JArray();
            foreach (var point in Data.Points)
            {
                points.Add(point.X);
                points.Add(point.Y);
                points.Add(point.Z);
            }

            // The APS output is {"range": ..., "closed": true or false, "points": [x0, y0, z0,
            // ...]}, with the array written as built.
            return new JObject
            {
                ["range"] = range.ToAPSJSON(),
                ["closed"] = closed,
                ["points"] = points
            }.ConditionallyType(this.TypeId, includeTypeId);
        }

        #region Object members

        public override bool Equals(object obj)
        {
            var other = obj as Polyline;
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
            // Validation is passed to the wrapped polyline, so Data must be set first.
            Data.Validate();
        }

        #endregion
    }
}
