/*
 * Converts a B-spline surface between the wrapped PrimitivesAPI surface object and the APS JSON
 * form, in both directions, and refuses the change-set form. Parsing first builds a new surface
 * from the two parameter ranges and degrees. It then appends knots, control points and optional
 * weights, and finally derives the user-range flags from the result. Serialising walks the same
 * fields in reverse and flattens each control point into three numbers, which the parser's
 * triple-reading loop rebuilds. Any failure while parsing reaches the caller as a
 * JSONParseException that wraps the original error.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using System;
    using Newtonsoft.Json.Linq;

    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

    /// <summary>
    /// A class that models a B-spline surface.
    /// </summary>
    public class BSurface : Surface
    {
        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        public BSurface()
        {
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="json">The JSON string for the instance.</param>
        public BSurface(string json)
        {
            this.Parse(json);
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="version">The version of the JSON.</param>
        /// <param name="jsonToken">The <see cref="JToken"/> object containing the object's
        /// JSON representation.</param>
        public BSurface(string version, JToken jsonToken)
        {
            this.Parse(version, jsonToken);
        }

        /// <summary>
        /// The wrapped instance of <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.BSurface"/>.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.BSurface Data
        {
            // The explicit cast throws InvalidCastException if the base holds some other data
            // type; a null base value comes back as null.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.BSurface)base.Data;
            set { base.Data = value; }
        }

        /// <inheritdoc />
        public override JSON.TypeId TypeId => DXTypes.Ids.BSurface;

        /// <inheritdoc />
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Both change-set directions refuse this type, so only the APS form can carry a
            // B-spline surface in and out.
            throw new NotSupportedException("Change-set JSON is not supported for B-spline surfaces.");
        }

        /// <inheritdoc />
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            // Everything runs inside this try, including casts of missing or wrongly typed values,
            // so callers see one exception type with the cause kept as the inner exception.
            try
            {
                var urange = new ParamRange();
                urange.ParseAPSJSON(jsonToken["uRange"]!);

                var vrange = new ParamRange();
                vrange.ParseAPSJSON(jsonToken["vRange"]!);

                int udegree = (int)jsonToken["uDegree"]!;
                int vdegree = (int)jsonToken["vDegree"]!;

                // Data is replaced before the lists are filled, so the knots, control points and
                // weights appended below go into this new surface and not into any earlier one.
                this.Data = new() { URange = urange.Data, VRange = vrange.Data, UDegree = udegree, VDegree = vdegree };

                // A failure from here on leaves Data holding the new, partly filled surface,
                // because it was already assigned above.
                var uknots = (JArray)jsonToken["uKnots"]!;
                foreach (var uknot in uknots)
                {
                    double value = (double)uknot!;
                    this.Data.UKnots.Add(value);
                }

                var vknots = (JArray)jsonToken["vKnots"]!;
                foreach (var vknot in vknots)
                {
                    double value = (double)vknot!;
                    this.Data.VKnots.Add(value);
                }

                // Emptied so that the list ends up holding only the points read from this token.
                this.Data.ControlPoints.Clear();

                var controlPoints = (JArray)jsonToken["controlPoints"]!;
                // The array holds flat x, y, z triples, and the bound stops before an incomplete
                // tail. For 7 values, i takes 0 and 3, giving two points, and the seventh value is
                // ignored; an empty array gives no points.
                for (int i = 0; (i < (controlPoints.Count - 2)); i += 3)
                {
                    this.Data.ControlPoints.Add(new(
                        (double)controlPoints[i]!,
                        (double)controlPoints[i + 1]!,
                        (double)controlPoints[i + 2]!));
                }

                //If Weights exist then parse
                if (jsonToken["weights"] is JArray weights)
                {
                    // A missing key, or a value that is not an array, skips this loop entirely.
                    foreach (var weight in weights)
                    {
                        double value = (double)weight!;
                        this.Data.Weights.Add(value);
                    }
                }

                // These flags are computed from the parsed data rather than read from JSON, so
                // they must come after Data is built; ToAPSJSON writes neither flag.
                this.Data.UserURange = !this.Data.IsDefaultURange;
                this.Data.UserVRange = !this.Data.IsDefaultVRange;
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing B-spline surface JSON.", e);
            }
        }

        /// <inheritdoc />
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // The null check comes first, so an unset surface reports a serialisation error rather
            // than the unsupported-format error.
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            throw new NotSupportedException("Change-set JSON is not supported for B-spline surfaces.");
        }

        /// <inheritdoc />
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            ParamRange urange = new() { Data = this.Data.URange };
            ParamRange vrange = new() { Data = this.Data.VRange };

            var uknots = new JArray();
            foreach (var uknot in this.Data.UKnots)
            {
                uknots.Add(uknot);
            }

            var vknots = new JArray();
            foreach (var vknot in this.Data.VKnots)
            {
                vknots.Add(vknot);
            }

            var cps = new JArray();
            // Each point adds X, Y, Z in that order, which is the layout the parse loop reads back
            // three values at a time.
            foreach (var cp in this.Data.ControlPoints)
            {
                cps.Add(cp.X);
                cps.Add(cp.Y);
                cps.Add(cp.Z);
            }

            var weights = new JArray();
            foreach (var weight in this.Data.Weights)
            {
                weights.Add(weight);
            }

            var surf = new JObject
            {
                { "uRange", urange.ToAPSJSON()},
                { "vRange", vrange.ToAPSJSON() }
            };

            surf.Add("uDegree", this.Data.UDegree);
            surf.Add("vDegree", this.Data.VDegree);
            surf.Add("uKnots", uknots);
            surf.Add("vKnots", vknots);
            surf.Add("controlPoints", cps);

            // An empty weights array is left out, which matches the parser: a missing weights key
            // means no weights.
            if (weights.Count > 0)
            {
                surf.Add("weights", weights);
            }

            return surf.ConditionallyType(TypeId, includeTypeId);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // A null or differently typed object is unequal; otherwise the result rests on the !=
            // comparison of the two wrapped surfaces.
            if (obj is not BSurface rhs)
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
            // Delegates to the wrapped surface; if Data is null this throws
            // NullReferenceException.
            this.Data.Validate();
        }

    }
}
