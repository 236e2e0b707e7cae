/*
 * Reads and writes an ellipse in two JSON layouts. In the change-set layout, values sit inside
 * objects keyed by their type's full id (ParamRange, Point3d, Vector3d, Float64). In the APS
 * layout, values are plain named properties. Both parsers build the same PrimitivesAPI ellipse
 * from center, normal, major radius vector and radius ratio, then set its parameter range. Both
 * writers wrap those same fields in the matching component classes and delegate to their
 * serializers, so nested values keep the shape their parsers expect. The ellipse lives in the base
 * class's Data slot and is retyped by the Data property here.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Point3dValue = Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math.Point3d;
using VectorValue = Autodesk.GeometryUtilities.PrimitivesAPI.IO.Math.Vector3d;


namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// Defines a bounded geometric ellipse.
    /// </summary>
    public class Ellipse : Curve
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        public Ellipse() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        /// <param name="json"></param>
        public Ellipse(string json) => Parse(json);

        /// <summary>
        /// Initializes a new instance of the <see cref="Ellipse"/> class.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public Ellipse(string version, JToken jsonToken) => Parse(version, jsonToken);

        /// <summary>
        /// Gets or sets the ellipse data.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.Ellipse Data
        {
            // The explicit cast throws InvalidCastException whenever the base slot holds a
            // non-null object that is not a PrimitivesAPI ellipse; a null slot reads back as null.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.Ellipse)base.Data;
            set => base.Data = value;
        }

        /// <inheritdoc/>
        public override TypeId TypeId => DXTypes.Ids.Ellipse;

        /// <inheritdoc/>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 share one ellipse layout. The check sits outside the try
            // block, so an unknown version reaches the caller as JSONVersionException rather than
            // being wrapped.
            if (version != Versions.Version_1_0_0 && version != Versions.Version_2_0_0)
                throw new JSONVersionException($"Unknown version parsing \"{GetType().Name}\" JSON.");
            try
            {
                // A token that is not a JSON object fails this cast, and the error is wrapped into
                // JSONParseException below.
                JObject obj = (JObject)jsonToken;

                (string name, JToken prop) = obj.LookupTypedProperty(DXTypes.Ids.ParamRange);
                // The property name found by LookupTypedProperty is passed to the ParamRange
                // constructor as its version argument. The range itself sits under the "range" key
                // of that typed object.
                ParamRange range = new ParamRange(name, prop["range"]);

                (name, prop) = obj.LookupTypedProperty(DXTypes.Ids.Point3d);
                Point3dValue center = new Point3dValue(name, prop["center"]);

                (name, prop) = obj.LookupTypedProperty(DXTypes.Ids.Vector3d);
                // Normal and major radius both come from the one Vector3d-keyed object, so both
                // receive the same name as their version argument.
                VectorValue normal = new VectorValue(name, prop["normal"]);
                VectorValue majorRadius = new VectorValue(name, prop["majorRadius"]);

                // Unlike the other fields, the radius ratio is read with the exact Float64 full id
                // as key, not through LookupTypedProperty. A missing object or key makes this line
                // throw.
                double radiusRatio = (double)jsonToken[DXTypes.Ids.Float64.FullId]["radiusRatio"];

                // The range is assigned after construction through the initializer, because the
                // constructor takes only center, normal, major radius and ratio.
                Data = new Autodesk.GeometryUtilities.PrimitivesAPI.Ellipse(center.Data, normal.Data, majorRadius.Data, radiusRatio)
                {
                    Range = range.Data
                };
            }
            catch (Exception e)
            {
                // Any failure in the block, including exceptions from the nested component
                // parsers, is rethrown as JSONParseException with the original as inner exception.
                throw new JSONParseException($"Error parsing ellipse JSON.", e);
            }
        }

        /// <summary>
        /// The APS layout has no version argument and no type-id keys. Each field is a plain
        /// property parsed by the matching component's own ParseAPSJSON.
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                ParamRange range = new ParamRange();
                range.ParseAPSJSON(jsonToken["range"]);

                Point3dValue center = new Point3dValue();
                center.ParseAPSJSON(jsonToken["center"]);

                VectorValue normal = new VectorValue();
                normal.ParseAPSJSON(jsonToken["normal"]);

                VectorValue majorRadius = new VectorValue();
                majorRadius.ParseAPSJSON(jsonToken["majorRadius"]);

                // Here radiusRatio is a bare number, so {"radiusRatio": 0.5} gives 0.5.
                double radiusRatio = (double)jsonToken["radiusRatio"];

                Data = new Autodesk.GeometryUtilities.PrimitivesAPI.Ellipse(center.Data, normal.Data, majorRadius.Data, radiusRatio)
                {
                    Range = range.Data
                };
            }
            catch (Exception e)
            {
                throw new JSONParseException($"Error parsing ellipse JSON.", e);
            }
        }

        /// <inheritdoc/>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // Every value below is read from Data, so a null Data is reported as
            // JSONSerializeException instead of a NullReferenceException.
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            // Short-lived component wrappers let each nested value be written by its own
            // component's serializer.
            var rangeComponent = new ParamRange() { Data = Data.Range };
            var centerComponent = new Point3dValue() { Data = Data.Center };
            var normalComponent = new VectorValue() { Data = Data.Normal };
            var majorRadiusComponent = new VectorValue() { Data = Data.MajorRadius };
            var radiusRatioComponent = Data.RadiusRatio;

            // This mirrors ParseChangeSetJSON: normal and majorRadius share the Vector3d object,
            // and radiusRatio sits alone in the Float64 object.
            JObject ellipse = new JObject
            {
                [DXTypes.Ids.ParamRange.FullId] = new JObject() { ["range"] = rangeComponent.ToChangeSetJSON() },
                [DXTypes.Ids.Point3d.FullId] = new JObject() { ["center"] = centerComponent.ToChangeSetJSON() },
                [DXTypes.Ids.Vector3d.FullId] = new JObject()
                {
                    ["normal"] = normalComponent.ToChangeSetJSON(),
                    ["majorRadius"] = majorRadiusComponent.ToChangeSetJSON()
                },
                [DXTypes.Ids.Float64.FullId] = new JObject() { ["radiusRatio"] = radiusRatioComponent }
            };

            // The finished object is passed with TypeId and the includeTypeId flag to
            // ConditionallyType, as in the other writers.
            return ellipse.ConditionallyType(TypeId, includeTypeId);
        }

        /// <summary>
        /// Writes the flat keys that ParseAPSJSON reads, with each nested value in its component's
        /// APS form, so the output parses back through this class.
        /// </summary>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            var rangeComponent = new ParamRange() { Data = Data.Range };
            var centerComponent = new Point3dValue() { Data = Data.Center };
            var normalComponent = new VectorValue() { Data = Data.Normal };
            var majorRadiusComponent = new VectorValue() { Data = Data.MajorRadius };
            var radiusRatioComponent = Data.RadiusRatio;

            return new JObject
            {
                ["range"] = rangeComponent.ToAPSJSON(),
                ["center"] = centerComponent.ToAPSJSON(),
                ["normal"] = normalComponent.ToAPSJSON(),
                ["majorRadius"] = majorRadiusComponent.ToAPSJSON(),
                ["radiusRatio"] = radiusRatioComponent
            }.ConditionallyType(TypeId, includeTypeId);
        }


        #region Equality methods

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // The as-cast yields null both for null input and for any other type, so both cases
            // return false.
            Ellipse other = obj as Ellipse;
            if (other == null)
                return false;

            // Equality rests only on the == operator applied to the two data objects; no other
            // wrapper state is compared.
            return Data == other.Data;
        }

        #endregion

        /// <inheritdoc/>
        public override void Validate() => Data.Validate();
    }
}
