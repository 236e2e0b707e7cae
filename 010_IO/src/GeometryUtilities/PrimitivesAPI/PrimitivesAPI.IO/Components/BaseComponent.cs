using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// The Base.Component  component wrapper
    /// </summary>
    public class BaseComponent : Base
    {
        /// <summary>
        /// The Base Component Source ID Property
        /// </summary>
        public string SourceId { get; set; } = String.Empty;

        /// <summary>
        /// The Base Component Name Property.
        /// </summary>
        public string Name { get; set; } = String.Empty;

        /// <summary>
        /// The Base Component Revision Property.
        /// </summary>
        public string Revision { get; set; } = String.Empty;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BaseComponent() : base() { }

        /// <summary>
        /// Constructor from JSON string.
        /// </summary>
        /// <param name="json"></param>
        public BaseComponent(string json) : base() { Parse(json); }

        /// <summary>
        /// Constructor from Parsed Json Token.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public BaseComponent(string version, JToken jsonToken) : base() { Parse(version, jsonToken); }

        /// <summary>
        /// The Base.Component has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.BaseComponent;

        /// <summary>
        /// Parse the properties from JSON
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            // Versions 1.0.0 and 2.0.0 share one layout. Any other version throws
            // JSONVersionException, not JSONParseException.
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // In the change-set layout the strings sit one level deeper, under the String
                    // type's full id. A missing leaf key gives null, not String.Empty. A missing
                    // parent fails when indexed and is reported as JSONParseException.
                    SourceId = (string)jsonToken["objectInfo"][DXTypes.Ids.String.FullId]["sourceId"];
                    Name = (string)jsonToken["objectInfo"][DXTypes.Ids.String.FullId]["name"];
                    Revision = (string)jsonToken["objectInfo"][DXTypes.Ids.String.FullId]["revision"];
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
        /// Convert the properties to JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            var baseObj = new JObject
            {
                ["objectInfo"] = new JObject
                {
                    [DXTypes.Ids.String.FullId] = new JObject
                    {
                        ["sourceId"] = SourceId,
                        ["name"] = Name,
                        ["revision"] = Revision
                    }
                }
            };
            return baseObj.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Parse the properties from APS JSON
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                // The APS layout is flat: the strings sit directly under "objectInfo" with no
                // type-id level. No version is checked here.
                SourceId = (string)jsonToken["objectInfo"]["sourceId"];
                Name = (string)jsonToken["objectInfo"]["name"];
                Revision = (string)jsonToken["objectInfo"]["revision"];
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing \"" + this.GetType().Name + "\" JSON.", e);
            }
        }

        /// <summary>
        /// Convert the properties to APS JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            // The layout must mirror ParseAPSJSON so that a written object reads back with the
            // same three properties.
            var baseObj = new JObject
            {
                ["objectInfo"] = new JObject
                {
                    ["sourceId"] = SourceId,
                    ["name"] = Name,
                    ["revision"] = Revision
                }
            };
            return baseObj.ConditionallyType(this.TypeId, includeTypeId);
        }
    }
}
