using System;
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using JSON = Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// Class for storing and interpreting an object's unit JSON.
    /// </summary>
    public class UnitComponent : Base
    {
        #region ---------- Values -------------------------------
        /// <summary>
        /// Length units.
        /// </summary>
        public UnitSpec LengthUnit { get; } = new UnitSpec { Units = JSON.DXTypes.Ids.UnitCentimeters.FullId };
        /// <summary>
        /// Display length units.
        /// </summary>
        public UnitSpec DisplayLengthUnit { get; } = new UnitSpec { Units = JSON.DXTypes.Ids.UnitCentimeters.FullId };
        /// <summary>
        /// Display angle units.
        /// </summary>
        public UnitSpec DisplayAngleUnit { get; } = new UnitSpec { Units = JSON.DXTypes.Ids.UnitRadians.FullId };
        #endregion ---------- Values ----------------------------

        //---------- Constructors ------------------------
        #region ---------- Constructors -------------------------
        /// <summary>
        /// Constructor for the default (centimeters, radians, and centimeters).
        /// </summary>
        public UnitComponent() :
            base()
        {
        }
        /// <summary>
        /// Constructor for specifying the three units to set to ( defaults to centimeters, radians, and centimeters ).
        /// </summary>
        /// <param name="dispLengthUnits">The display length units.</param>
        /// <param name="dispAngleUnits">The display angle units.</param>
        /// <param name="lengthUnits">The length units.</param>
        public UnitComponent(string dispLengthUnits, string dispAngleUnits, string lengthUnits) :
            base()
        {
            // A null or blank argument keeps the default for that slot. Note the parameter order:
            // display length, then display angle, then length.
            if (!string.IsNullOrWhiteSpace(dispLengthUnits))
            {
                DisplayLengthUnit.Units = dispLengthUnits;
            }
            if (!string.IsNullOrWhiteSpace(dispAngleUnits))
            {
                DisplayAngleUnit.Units = dispAngleUnits;
            }
            if (!string.IsNullOrWhiteSpace(lengthUnits))
            {
                LengthUnit.Units = lengthUnits;
            }
        }
        /// <summary>
        /// Constructor to create from a json string.
        /// </summary>
        /// <param name="json">The json string to interpret.</param>
        public UnitComponent(string json)
        {
            Parse(json);
        }
        /// <summary>
        /// Constructor to create from a JSON string (built into a JToken) for the Component.
        /// </summary>
        /// <param name="version">The verion.</param>
        /// <param name="jsonToken">The JSON for the Component as a JToken.</param>
        public UnitComponent(string version, JToken jsonToken)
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
                return JSON.DXTypes.Ids.UnitComponent;
            }
        }
        /// <summary>
        /// The three specs are get-only and pre-filled, so parsing overwrites the Units of the
        /// existing instances instead of replacing them.
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            //Supports 1.0.0 and 2.0.0
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // A non-object token fails this cast and is reported as a JSONParseException
                    // for this component.
                    var jsonObj = (JObject)jsonToken;
                    // A missing key leaves that unit at its default. An empty object therefore
                    // parses to centimeters, centimeters and radians.
                    if (jsonObj.ContainsKey("lengthUnit"))
                        LengthUnit.ParseChangeSetJSON(version, jsonObj["lengthUnit"]);
                    if (jsonObj.ContainsKey("displayLengthUnit"))
                        DisplayLengthUnit.ParseChangeSetJSON(version, jsonObj["displayLengthUnit"]);
                    if (jsonObj.ContainsKey("displayAngleUnit"))
                        DisplayAngleUnit.ParseChangeSetJSON(version, jsonObj["displayAngleUnit"]);
                }
                catch (Exception ex)
                {
                    throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
                }
            }
            else
            {
                throw new JSONVersionException("Unknown version parsing \"" + GetType().Name + "\" JSON.");
            }
        }
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // All three keys are always written. An input that named only one unit comes back with
            // the defaults filled in for the other two.
            return new JObject
            {
                ["lengthUnit"] = LengthUnit.ToChangeSetJSON(),
                ["displayLengthUnit"] = DisplayLengthUnit.ToChangeSetJSON(),
                ["displayAngleUnit"] = DisplayAngleUnit.ToChangeSetJSON()
            }.ConditionallyType(TypeId, includeTypeId);
        }
        /// <summary>
        /// The APS form has no version check. Each key holds an object whose "unit" string gives
        /// the units directly, and missing keys keep their defaults.
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                var jsonObj = (JObject)jsonToken;
                if (jsonObj.ContainsKey("lengthUnit"))
                    LengthUnit.ParseAPSJSON(jsonObj["lengthUnit"]);
                if (jsonObj.ContainsKey("displayLengthUnit"))
                    DisplayLengthUnit.ParseAPSJSON(jsonObj["displayLengthUnit"]);
                if (jsonObj.ContainsKey("displayAngleUnit"))
                    DisplayAngleUnit.ParseAPSJSON(jsonObj["displayAngleUnit"]);
            }
            catch (Exception ex)
            {
                throw new JSONParseException("Error parsing \"" + GetType().Name + "\" JSON.", ex);
            }
        }
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            // The key names match those read by ParseAPSJSON, so output from here parses back to
            // the same three units.
            return new JObject
            {
                ["lengthUnit"] = LengthUnit.ToAPSJSON(),
                ["displayLengthUnit"] = DisplayLengthUnit.ToAPSJSON(),
                ["displayAngleUnit"] = DisplayAngleUnit.ToAPSJSON()
            }.ConditionallyType(TypeId, includeTypeId);
        }
        #endregion ---------- JSON Overloads ----------------------
    }
}
