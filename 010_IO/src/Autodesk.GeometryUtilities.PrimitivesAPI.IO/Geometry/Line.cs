/*
 * Reads and writes a bounded line, given by a position, a direction and a parameter range, in the
 * same two JSON layouts the other curve classes use. In the change-set layout, each value sits
 * under its type's full id. In the APS layout, values are plain properties named range, position
 * and direction. Parsing builds a PrimitivesAPI line and then sets its range. Writing wraps each
 * field in its component class and lets that component produce the nested JSON.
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
    /// Defines a bounded geometric line.
    /// </summary>
    public class Line : Curve
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        public Line() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="json"></param>
        public Line(string json) => Parse(json);

        /// <summary>
        /// Initializes a new instance of the <see cref="Line"/> class.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public Line(string version, JToken jsonToken) => Parse(version, jsonToken);

        /// <summary>
        /// Gets or sets the line data.
        /// </summary>
        public new Autodesk.GeometryUtilities.PrimitivesAPI.Line Data
        {
            // The explicit cast throws InvalidCastException if the base slot holds a non-null
            // object of another geometry type.
            get => (Autodesk.GeometryUtilities.PrimitivesAPI.Line)base.Data;
            set => base.Data = value;
        }

        /// <inheritdoc/>
        public override TypeId TypeId => DXTypes.Ids.Line;

        /// <inheritdoc/>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Both supported versions share one line layout. The check is outside the try block,
            // so an unknown version surfaces as JSONVersionException, unwrapped.
            if (version != Versions.Version_1_0_0 && version != Versions.Version_2_0_0)
                throw new JSONVersionException($"Unknown version parsing \"{GetType().Name}\" JSON.");
            try
            {
                // A non-object token fails this cast and ends up wrapped as JSONParseException.
                JObject obj = (JObject)jsonToken;

                (string name, JToken prop) = obj.LookupTypedProperty(DXTypes.Ids.ParamRange);
                // The name returned by LookupTypedProperty is passed on as the component's version
                // argument.
                ParamRange range = new ParamRange(name, prop["range"]);

                (name, prop) = obj.LookupTypedProperty(DXTypes.Ids.Point3d);
                // The start point is stored under "position" inside the Point3d-keyed object.
                Point3dValue point = new Point3dValue(name, prop["position"]);

                (name, prop) = obj.LookupTypedProperty(DXTypes.Ids.Vector3d);
                // The direction is the only entry read from the Vector3d-keyed object.
                VectorValue direction = new VectorValue(name, prop["direction"]);

                // The constructor takes only position and direction, so the range is set
                // afterwards through the initializer.
                Data = new Autodesk.GeometryUtilities.PrimitivesAPI.Line(point.Data, direction.Data)
                {
                    Range = range.Data
                };

            }
            catch (Exception e)
            {
                // Every failure in the block, including nested component errors, is rethrown as
                // JSONParseException carrying the original exception.
                throw new JSONParseException($"Error parsing point JSON.", e);
            }
        }

        /// <summary>
        /// The APS form has flat keys range, position and direction, each parsed by its component's
        /// ParseAPSJSON, with no version check.
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                ParamRange range = new ParamRange();
                range.ParseAPSJSON(jsonToken["range"]);

                Point3dValue point = new Point3dValue();
                point.ParseAPSJSON(jsonToken["position"]);

                VectorValue direction = new VectorValue();
                direction.ParseAPSJSON(jsonToken["direction"]);

                Data = new Autodesk.GeometryUtilities.PrimitivesAPI.Line(point.Data, direction.Data)
                {
                    Range = range.Data
                };

            }
            catch (Exception e)
            {
                throw new JSONParseException($"Error parsing point JSON.", e);
            }
        }

        /// <inheritdoc/>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // All values below come from Data, so a null Data is reported as
            // JSONSerializeException.
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            // Temporary component wrappers reuse each component's change-set writer for the nested
            // values.
            var rangeComponent = new ParamRange() { Data = Data.Range };
            var pointComponent = new Point3dValue() { Data = Data.Position };
            var vectorComponent = new VectorValue() { Data = Data.Direction };

            // This is the same key layout that ParseChangeSetJSON looks up, so the output can be
            // read back.
            var line = new JObject
            {
                [DXTypes.Ids.ParamRange.FullId] = new JObject() { ["range"] = rangeComponent.ToChangeSetJSON() },
                [DXTypes.Ids.Point3d.FullId] = new JObject() { ["position"] = pointComponent.ToChangeSetJSON() },
                [DXTypes.Ids.Vector3d.FullId] = new JObject()
                {
                    ["direction"] = vectorComponent.ToChangeSetJSON()
                }
            };

            // TypeId and the includeTypeId flag are handed to ConditionallyType together with the
            // finished object.
            return line.ConditionallyType(TypeId, includeTypeId);
        }

        /// <summary>
        /// Writes exactly the flat keys that ParseAPSJSON expects, each in its component's APS
        /// form.
        /// </summary>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Data == null)
                throw new JSONSerializeException($"Null data object on serialization.");

            var rangeComponent = new ParamRange() { Data = Data.Range };
            var pointComponent = new Point3dValue() { Data = Data.Position };
            var vectorComponent = new VectorValue() { Data = Data.Direction };

            return new JObject
            {
                ["range"] = rangeComponent.ToAPSJSON(),
                ["position"] = pointComponent.ToAPSJSON(),
                ["direction"] = vectorComponent.ToAPSJSON()
            }.ConditionallyType(TypeId, includeTypeId);
        }


        #region Equality methods

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            // The as-cast returns null for null input and for other types, giving false.
            Line other = obj as Line;
            if (other == null)
                return false;

            // Only the data objects are compared, through their == operator.
            return Data == other.Data;
        }

        #endregion

        /// <inheritdoc/>
        public override void Validate() => Data.Validate();
    }
}
