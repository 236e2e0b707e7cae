/*
 * Serves as the abstract base for geometry whose content lives in a binary reference component
 * rather than in JSON fields. In the change-set layout a geometry with a reference is written as
 * one property keyed by the reference component's full type id, and one without is written as an
 * empty "geometry" object. Parsing reads that reference back into Data.ReferenceComp field by
 * field. Only versions 1.0.0 and 2.0.0 are accepted, and the APS layout is refused in both
 * directions. Data must already hold a DX.BinaryGeometry before parsing, which BRep arranges by
 * assigning a fresh value first.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.DX;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
using Newtonsoft.Json.Linq;
using System;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// A container class that holds a DX.BinaryGeometry.
    /// </summary>
    public abstract class BinaryGeometry : IO.Geometry.Geometry
    {
        public BinaryGeometry()
        { }

        public BinaryGeometry(string json)
        {
            Parse(json);
        }

        public BinaryGeometry(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }

        /// <summary>
        /// Access the underlying binary geometry component data that holds all the ids for the components.
        /// </summary>
        public new DX.BinaryGeometry Data
        {
            get
            {
                // The as cast gives null, not an exception, when the base holds a value that is
                // not a DX.BinaryGeometry.
                return base.Data as DX.BinaryGeometry;
            }
            set
            {
                base.Data = value;
            }
        }

        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Any other version, null included, goes to the JSONVersionException branch below.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    var jobject = (JObject)jsonToken;
                    // When the key is absent nothing is read and Data keeps the reference it
                    // already held, which is how the empty "geometry" form written by
                    // ToChangeSetJSON comes back in.
                    if (jobject.ContainsKeyOfType(DXTypes.Ids.BinaryReferenceComponent)) // either an empty token, or a reference component
                    {
                        var referenceTuple = jobject.LookupTypedProperty(DXTypes.Ids.BinaryReferenceComponent);
                        // A null Data throws here and, like the cast of a token that is not a JSON
                        // object, surfaces as the JSONParseException below.
                        var reference = new Components.BinaryReferenceComponent { Data = Data.ReferenceComp };
                        reference.ParseChangeSetJSON(referenceTuple.Item1, referenceTuple.Item2);
                        // The parse hands back a new reference; the geometry's own one is get-only, so copy it in.
                        Data.ReferenceComp.Id = reference.Data.Id;
                        Data.ReferenceComp.Revision = reference.Data.Revision;
                        Data.ReferenceComp.Start = reference.Data.Start;
                        Data.ReferenceComp.End = reference.Data.End;
                    }
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing binary JSON.", ex);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            JObject jsonToken;
            // An empty reference is written as {"geometry": {}}, so the output never carries a
            // reference component key with nothing behind it.
            if (Data.ReferenceComp.IsEmpty)
            {
                jsonToken = new JObject { ["geometry"] = new JObject() };
            }
            else
            {
                var referenceComponent = new Components.BinaryReferenceComponent { Data = Data.ReferenceComp };
                jsonToken = new JObject { [DXTypes.Ids.BinaryReferenceComponent.FullId] = referenceComponent.ToChangeSetJSON() };
            }
            return jsonToken.ConditionallyType(this.TypeId, includeTypeId);
        }

        #region Object members

        public override bool Equals(object obj)
        {
            var other = obj as BinaryGeometry;
            if (other == null)
            {
                return false;
            }
            else
            {
                // Any BinaryGeometry subclass is accepted as other, so the result rests only on
                // comparing the two Data values with ==.
                return this.Data == other.Data;
            }
        }

        public override void Validate()
        {
            Data.Validate();
        }

        #endregion

        #region Unsupported methods

        /// <summary>
        /// Binary geometry has no APS JSON form; parsing and writing it both throw
        /// NotSupportedException.
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            throw new NotSupportedException("Binary geometry does not support this JSON format.");
        }

        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            throw new NotSupportedException("Binary geometry does not support this JSON format.");
        }
        #endregion
    }
}
