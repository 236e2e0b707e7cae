using System;
using System.Linq;
using JSON = Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using static Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON.DXTypes;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// Class for storing and interpreting a single unit specification.
    /// </summary>
    public class UnitSpec : Base
    {
        #region ---------- Values -------------------------------
        /// <summary>
        /// The units.
        /// </summary>
        public string Units { get; set; } = string.Empty;
        #endregion ---------- Values ----------------------------

        #region ---------- Constructors -------------------------
        public UnitSpec() : base()
        {
        }
        /// <summary>
        /// Constructor to create from a json string.
        /// </summary>
        /// <param name="json">The json string to interpret.</param>
        public UnitSpec(string json)
        {
            Parse(json);
        }
        /// <summary>
        /// Constructor to create from a JSON string (built into a JToken) for the Component.
        /// </summary>
        /// <param name="version">The verion.</param>
        /// <param name="jsonToken">The JSON for the Component as a JToken.</param>
        public UnitSpec(string version, JToken jsonToken)
        {
            Parse(version, jsonToken);
        }
        #endregion ---------- Constructors ----------------------

        //---------- JSON Overloads ----------------------
        #region ---------- JSON Overloads -------------------------
        public override JSON.TypeId TypeId
        {
            get
            {
                // Before a parse there are no units yet: the spec then reads as part of its unit component.
                return string.IsNullOrWhiteSpace(Units) ? JSON.DXTypes.Ids.UnitComponent : new JSON.TypeId(Units);
            }
        }
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            //Supports 1.0.0 and 2.0.0
            if (version == JSON.Versions.Version_1_0_0 || version == JSON.Versions.Version_2_0_0)
            {
                try
                {
                    var jsonObj = (JObject)jsonToken;
                    // Units is taken from the name of the first property, and its value is never
                    // read. An empty object makes First() throw, and a non-object token fails the
                    // cast. Both end up as a JSONParseException.
                    Units = jsonObj.Properties().First().Name;
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
                }
            }
            else
            {
                // Only the 1.0.0 and 2.0.0 change-set layouts are known. Any other version string
                // is rejected before the token is touched.
                throw new JSONVersionException("Unknown version parsing \"" + GetType().Name + "\" JSON.");
            }
        }
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // This writes the shape that ParseChangeSetJSON reads back: the units as the single
            // key, holding an empty "unit" object.
            return new JObject
            {
                [Units] = new JObject
                {
                    ["unit"] = new JObject
                    {

                    }
                },
            };
        }
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                // A missing "unit" key casts to null rather than throwing. A null or blank Units
                // then makes TypeId fall back to the unit component id.
                Units = (string)jsonToken["unit"];
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
            }
        }
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            return new JObject
            {
                ["unit"] = Units
            };
        }
        #endregion ---------- JSON Overloads ----------------------
    }
}
