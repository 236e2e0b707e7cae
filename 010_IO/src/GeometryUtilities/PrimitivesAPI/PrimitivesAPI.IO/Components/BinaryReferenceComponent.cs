using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// The Binary Reference component wrapper
    /// </summary>
    public class BinaryReferenceComponent : Base
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public BinaryReferenceComponent() : base() { }

        /// <summary>
        /// Constructor from JSON string.
        /// </summary>
        /// <param name="json"></param>
        public BinaryReferenceComponent(string json) : this() { Parse(json); }

        /// <summary>
        /// Constructor from Parsed Json Token.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public BinaryReferenceComponent(string version, JToken jsonToken) : this() { Parse(version, jsonToken); }

        /// <summary>
        /// The object data as a <see cref="DX.BinaryReferenceComponent"/> object.
        /// </summary>
        public new DX.BinaryReferenceComponent Data
        {
            // The getter casts, so it throws InvalidCastException if base.Data was set to some
            // other PrimitivesAPI.Base subtype.
            get => (DX.BinaryReferenceComponent)base.Data;
            set => base.Data = value;
        }

        /// <summary>
        /// The Base.Component has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.BinaryReferenceComponent;

        /// <summary>
        /// Bind to the Data member and convert from JSON
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // Id and revision sit under the String type id, and offsets under the Uint32
                    // type id. Offsets are still read as int, so a value above int.MaxValue fails
                    // the cast and is reported as a parse error.
                    var id = (string)jsonToken["binary_reference"][DXTypes.Ids.String.FullId]["id"];
                    var rev = (string)jsonToken["binary_reference"][DXTypes.Ids.String.FullId]["revision"];
                    var end = (int)jsonToken["binary_reference"][DXTypes.Ids.Uint32.FullId]["end"];
                    var start = (int)jsonToken["binary_reference"][DXTypes.Ids.Uint32.FullId]["start"];
                    // Data is replaced only after all four fields have been read, so a failed
                    // parse leaves the previous Data untouched.
                    Data = new DX.BinaryReferenceComponent() { Id = id, Revision = rev, Start = start, End = end };
                }
                catch (Exception e)
                {
                    throw new JSONParseException("Error parsing \"" + this.GetType().Name + "\" JSON.", e);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + this.GetType().Name + "\" JSON.");
            }
        }

        /// <summary>
        /// Bind to the Data member and convert to JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // There is no default for a missing Data; serializing without one always throws.
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var barStream = new JObject
            {
                ["binary_reference"] = new JObject
                {
                    [DXTypes.Ids.String.FullId] = new JObject
                    {
                        ["id"] = Data.Id ?? string.Empty,
                        ["revision"] = Data.Revision ?? string.Empty
                    },
                    [DXTypes.Ids.Uint32.FullId] = new JObject
                    {
                        ["end"] = Data.End,
                        ["start"] = Data.Start,
                    }
                }
            };
            return barStream.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Bind to the Data member and convert from APS JSON
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                // The APS layout is flat, with no type-id levels and no version check. A missing
                // start or end cannot convert to int and surfaces as JSONParseException. A missing
                // id or revision becomes null.
                var reference = jsonToken["binary_reference"];
                Data = new DX.BinaryReferenceComponent()
                {
                    Id = (string)reference["id"],
                    Revision = (string)reference["revision"],
                    Start = (int)reference["start"],
                    End = (int)reference["end"]
                };
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing \"" + this.GetType().Name + "\" JSON.", e);
            }
        }

        /// <summary>
        /// Bind to the Data member and convert to APS JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            // This applies the same rule as the change-set writer: Data is required, and null
            // strings become "".
            if (Data == null)
            {
                throw new JSONSerializeException("Null data object on serialization.");
            }

            var barStream = new JObject
            {
                ["binary_reference"] = new JObject
                {
                    ["id"] = Data.Id ?? string.Empty,
                    ["revision"] = Data.Revision ?? string.Empty,
                    ["end"] = Data.End,
                    ["start"] = Data.Start
                }
            };
            return barStream.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Compare this instance to another for data equality.
        /// </summary>
        /// <param name="obj"></param>
        public override bool Equals(object obj)
        {
            if (!(obj is BinaryReferenceComponent comp))
            {
                return false;
            }
            // This uses the == operator on Data, not Equals.
            return Data == comp.Data;
        }
    }
}
