/*
 * Converts B-spline curve data between a PrimitivesAPI.BCurve object and two JSON layouts: a
 * change-set layout that groups fields under typed property keys, and a flat layout keyed by plain
 * field names. Each parse method builds a fresh data object from the range, degree, knots,
 * flattened control points and optional weights, then sets UserRange. Each serialize method writes
 * the same fields back out in the matching layout. Any failure while parsing is rethrown as
 * JSONParseException with the cause attached. Serializing with no data raises
 * JSONSerializeException.
 */
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    public class BCurve : Curve
    {
        public BCurve() { }

        /// <summary>
        /// Both input constructors hand their input straight to the inherited Parse overloads.
        /// </summary>
        public BCurve(string json)
        {
            Parse(json);
        }

        public BCurve(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }

        /// <summary>
        /// Hides the base Data with a typed view. The getter casts, so it throws
        /// InvalidCastException if base.Data holds some other non-null type.
        /// </summary>
        public new PrimitivesAPI.BCurve Data
        {
            get { return (PrimitivesAPI.BCurve)base.Data; }
            set { base.Data = value; }
        }

        public override JSON.TypeId TypeId => JSON.DXTypes.Ids.BCurve;

        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // The version check sits outside the try, so an unknown version surfaces as
            // JSONVersionException rather than being wrapped as a parse error.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // The range sits under a property whose key carries the ParamRange type;
                    // LookupTypedProperty returns that type with the token, and ParamRange reads
                    // the inner "range" value using it.
                    var (paramRangeType, paramRangeToken) = ((JObject)jsonToken).LookupTypedProperty(JSON.DXTypes.Ids.ParamRange);
                    var paramRangeIO = new ParamRange(paramRangeType, paramRangeToken["range"]);

                    Data = new PrimitivesAPI.BCurve
                    {
                        Range = paramRangeIO.Data
                    };

                    // Degree lives under the Uint32 type key; a missing or non-numeric value
                    // throws here and the catch reports it as a parse error.
                    Data.Degree = (int)jsonToken[JSON.DXTypes.Ids.Uint32.FullId]["degree"];

                    Data.Knots.Clear();
                    var jsonArr = jsonToken.FromArrayObject("knots", JSON.DXTypes.Ids.Float64);
                    foreach (var knot in jsonArr)
                    {
                        var knotVal = (double)knot;
                        Data.Knots.Add(knotVal);
                    }

                    Data.ControlPoints.Clear();
                    jsonArr = jsonToken.FromArrayObject("controlPoints", JSON.DXTypes.Ids.Float64);
                    // Control points arrive as a flat x,y,z sequence, and the Count - 2 bound
                    // stops at the last complete triple. For example, 7 values give points from
                    // indices 0-2 and 3-5, and the seventh value is ignored.
                    for (int i = 0; i < jsonArr.Count - 2; i += 3)
                    {
                        Data.ControlPoints.Add(new PrimitivesAPI.Point3d((double)jsonArr[i], (double)jsonArr[i + 1], (double)jsonArr[i + 2]));
                    }

                    Data.Weights.Clear();
                    // Weights are optional. If the Float64 array object is absent or has no
                    // "weights" key, the list stays empty, which matches the serializers leaving
                    // the key out for an empty list.
                    if (jsonToken[JSON.DXTypes.Ids.Float64.FullArrayId] is JObject weightsToken && weightsToken.ContainsKey("weights"))
                    {
                        jsonArr = jsonToken.FromArrayObject("weights", JSON.DXTypes.Ids.Float64);
                        foreach (var weight in jsonArr)
                        {
                            var weightVal = (double)weight;
                            Data.Weights.Add(weightVal);
                        }
                    }

                    Data.UserRange = !Data.IsDefaultRange;
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing B-spline curve JSON.", e);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + GetType().Name + "\" JSON.");
            }
        }

        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var paramRangeIO = new ParamRange();
                paramRangeIO.ParseAPSJSON(jsonToken["range"]);

                Data = new PrimitivesAPI.BCurve
                {
                    Range = paramRangeIO.Data
                };

                Data.Degree = (int)jsonToken["degree"];

                Data.Knots.Clear();
                // A missing "knots" key casts to null, so the foreach throws
                // NullReferenceException, which the catch turns into JSONParseException.
                var jsonArr = (JArray)jsonToken["knots"];
                foreach (var knot in jsonArr)
                {
                    var knotVal = (double)knot;
                    Data.Knots.Add(knotVal);
                }

                Data.ControlPoints.Clear();
                jsonArr = (JArray)jsonToken["controlPoints"];
                for (int i = 0; i < jsonArr.Count - 2; i += 3)
                {
                    Data.ControlPoints.Add(new PrimitivesAPI.Point3d((double)jsonArr[i], (double)jsonArr[i + 1], (double)jsonArr[i + 2]));
                }

                Data.Weights.Clear();
                // Unlike knots, weights are tested with a type pattern, so a missing or non-array
                // value just leaves the list empty.
                if (jsonToken["weights"] is JArray wArr)
                {
                    foreach (var weight in wArr)
                    {
                        var weightVal = (double)weight;
                        Data.Weights.Add(weightVal);
                    }
                }

                Data.UserRange = !Data.IsDefaultRange;
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing B-spline curve JSON.", e);
            }
        }

        /// <summary>
        /// Writes the layout that ParseChangeSetJSON reads: range under the ParamRange key, degree
        /// under the Uint32 key, and knots, control points and weights in one Float64 array object.
        /// </summary>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var paramRange = new ParamRange { Data = base.Data.Range };

            JArray knotsArr = new JArray();
            foreach (var knot in Data.Knots)
            {
                knotsArr.Add(knot);
            }

            JArray controlPointsArr = new JArray();
            // Each point adds three entries in X, Y, Z order, so two points give six values,
            // matching the triple reading in both parsers.
            foreach (var cp in Data.ControlPoints)
            {
                controlPointsArr.Add(cp.X);
                controlPointsArr.Add(cp.Y);
                controlPointsArr.Add(cp.Z);
            }

            JArray weightsArr = new JArray();
            foreach (var weight in Data.Weights)
            {
                weightsArr.Add(weight);
            }

            var jsonObject = new JObject
            {
                [JSON.DXTypes.Ids.ParamRange.FullId] = new JObject
                {
                    ["range"] = paramRange.ToChangeSetJSON()
                },
                [JSON.DXTypes.Ids.Uint32.FullId] = new JObject
                {
                    ["degree"] = Data.Degree
                },
                [JSON.DXTypes.Ids.Float64.FullArrayId] = new JObject
                {
                    ["knots"] = knotsArr.ToHFDMArray(),
                    ["controlPoints"] = controlPointsArr.ToHFDMArray()
                },
            };

            // An empty weights list becomes an absent key, which parses back as an empty list.
            if (weightsArr.Count > 0)
            {
                jsonObject[JSON.DXTypes.Ids.Float64.FullArrayId]["weights"] = weightsArr.ToHFDMArray();
            }

            return jsonObject.ConditionallyType(TypeId, includeTypeId);
        }

        /// <summary>
        /// Carries the same content as ToChangeSetJSON, but uses plain keys and ordinary JArrays,
        /// matching what ParseAPSJSON reads.
        /// </summary>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var paramRange = new ParamRange { Data = base.Data.Range };

            JArray knotsArr = new JArray();
            foreach (var knot in Data.Knots)
            {
                knotsArr.Add(knot);
            }

            JArray controlPointsArr = new JArray();
            foreach (var cp in Data.ControlPoints)
            {
                controlPointsArr.Add(cp.X);
                controlPointsArr.Add(cp.Y);
                controlPointsArr.Add(cp.Z);
            }

            JArray weightsArr = new JArray();
            foreach (var weight in Data.Weights)
            {
                weightsArr.Add(weight);
            }

            var jsonObject = new JObject
            {
                ["range"] = paramRange.ToAPSJSON(),
                ["degree"] = Data.Degree,
                ["knots"] = knotsArr,
                ["controlPoints"] = controlPointsArr
            };

            if (weightsArr.Count > 0)
            {
                jsonObject["weights"] = weightsArr;
            }

            return jsonObject.ConditionallyType(TypeId, includeTypeId);
        }

        /// <summary>
        /// Any argument that is not a BCurve, including null, gives false. Otherwise the result is
        /// whatever the == operator of PrimitivesAPI.BCurve gives for the two data objects.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is BCurve tBCurve))
            {
                return false;
            }

            return Data == tBCurve.Data;
        }

        /// <summary>
        /// With no data set, this throws NullReferenceException.
        /// </summary>
        public override void Validate()
        {
            Data.Validate();
        }
    }
}
