/*
 * Converts a composite curve, made of a parameter range plus an ordered list of sub-curves,
 * between the wrapped PrimitivesAPI object and the change-set and APS JSON forms. Parsing creates
 * the data with its range first, then appends each sub-curve's data in array order. The change-set
 * form groups the range under the ParamRange type id and keeps the sub-curves in a CurveArray. The
 * APS form lists sub-curves as self-typed objects, which ObjectFactory turns back into the right
 * curve subclass. Serialising converts each sub-curve to its IO wrapper with ToIOObject before
 * writing it.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    using System;
    using Newtonsoft.Json.Linq;

    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design;
    using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

    /// <summary>
    /// A composite curve represents a continuous curve that is made up of a 
    /// list of sub-curves. It also describes a closed interval [tstart, tend] 
    /// to which all contained sub-crvs are associated.
    /// </summary>
    public class CompositeCurve : Curve
    {
        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        public CompositeCurve()
        {
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="json">The JSON for the instance.</param>
        public CompositeCurve(string json)
        {
            this.Parse(json);
        }

        /// <summary>
        /// Construct an instance of this class from the JSON string.
        /// </summary>
        /// <param name="version">The version associated with the JSON string.</param>
        /// <param name="jsonToken">The <see cref="JToken"/> object containing the object's
        /// JSON representation.</param>
        public CompositeCurve(string version, JToken jsonToken)
        {
            this.Parse(version, jsonToken);
        }

        /// <summary>
        /// The wrapped instance of <see cref="Autodesk.GeometryUtilities.PrimitivesAPI.CompositeCurve"/>.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.CompositeCurve Data
        {
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.CompositeCurve)base.Data;
            set { base.Data = value; }
        }

        /// <inheritdoc />
        public override TypeId TypeId => DXTypes.Ids.CompositeCurve;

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
                    // The range sits inside the ParamRange type group under the key range; Item1
                    // is passed to ParamRange in the version position.
                    var p1 = co.LookupTypedProperty(DXTypes.Ids.ParamRange);
                    var paramRange = new ParamRange(p1.Item1, p1.Item2["range"]);
                    // Data must exist before the loop below, which appends to its Curves list.
                    this.Data = new() { Range = paramRange.Data };

                    // Sub-curves are read from the CurveArray property-name key with curves as the
                    // second argument, the same pair that ToChangeSetJSON writes through
                    // ToHFDMArray.
                    var carr = new CurveArray(jsonToken[CurveArray.PropertyName]!, "curves");
                    foreach (var c in carr)
                    {
                        this.Data.Curves.Add(c.Data);
                    }
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing composite curve JSON.", e);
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
                paramRange.ParseAPSJSON(jsonToken["range"]!);
                this.Data = new() { Range = paramRange.Data };

                // A missing or non-array curves value makes the cast fail and ends in
                // JSONParseException. An empty array gives a composite that has only its range.
                foreach (var item in (JArray)jsonToken["curves"]!)
                {
                    // The factory chooses the curve subclass from each item's type id, which is
                    // why ToAPSJSON writes every sub-curve with its type id included.
                    var curve = ObjectFactory.FromObjectTypeId<Curve>(item!);
                    this.Data.Curves.Add(curve.Data);
                }
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing CompositeCurve curve JSON.", e);
            }
        }

        /// <inheritdoc />
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            if (this.Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            ParamRange paramRange = new() { Data = this.Data.Range };

            CurveArray carr = new();
            foreach (var c in this.Data.Curves)
            {
                // The cast throws InvalidCastException if a sub-curve's IO wrapper is not a Curve.
                carr.Add((Curve)c.ToIOObject());
            }

            var co = new JObject
            {
                {
                    DXTypes.Ids.ParamRange.FullId, new JObject
                    {
                        {"range", paramRange.ToChangeSetJSON()}
                    }
                },
                {
                    CurveArray.PropertyName, carr.ToHFDMArray("curves")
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

            var curvesArray = new JArray();
            // Sub-curves are written in list order, so parsing restores the same order.
            this.Data.Curves.ForEach(crv =>
            {
                // Passing true includes each sub-curve's type id, which the factory call in
                // ParseAPSJSON needs in order to rebuild the right subclass.
                curvesArray.Add(crv.ToIOObject().ToAPSJSON(true));
            });

            var co = new JObject
            {
                {"range", paramRange.ToAPSJSON()},
                {"curves", curvesArray}
            };

            return co.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <inheritdoc />
        public override bool Equals(object? obj)
        {
            // A null or differently typed object is unequal; otherwise the result rests on the !=
            // comparison of the wrapped composite curves.
            if (obj is not CompositeCurve rhs)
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
            this.Data.Validate();
        }

    }
}
