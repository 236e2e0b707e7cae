using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// Base wrapper for components
    /// </summary>
    public abstract class Base
    {
        /// <summary>
        /// Static definition of the TypeId.
        /// </summary>
        public abstract TypeId TypeId { get; }

        /// <summary>
        /// The data property for this component, of type <see cref="PrimitivesAPI.Base"/>
        /// </summary>
        public PrimitivesAPI.Base Data { get; set; } = null;

        #region Parsers

        /// <summary>
        /// Parse HFDM JSON from an already parsed JToken.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        /// <exception cref="Exceptions.JSONParseException"></exception>
        /// <exception cref="Exceptions.JSONVersionException"></exception>
        public virtual void Parse(string version, JToken jsonToken)
        {
            // A JToken carries no format, so the default format specification decides which parser
            // runs.
            Parse(version, jsonToken, ObjectFactory.DefaultJSONFormatSpec);
        }

        /// <summary>
        /// Parse JSON from an already parsed JToken into the Specified format.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        /// <param name="formatSpec"></param>
        /// <exception cref="Exceptions.JSONParseException"></exception>
        /// <exception cref="Exceptions.JSONVersionException"></exception>
        public virtual void Parse(string version, JToken jsonToken, ObjectFactory.JSONFormatSpecification formatSpec)
        {
            // Only APSJSON picks the APS parser. ChangeSet, and any enum value not listed, goes to
            // the change-set parser, which is the only one that gets the version.
            switch (formatSpec)
            {
                case ObjectFactory.JSONFormatSpecification.APSJSON:
                {
                    ParseAPSJSON(jsonToken);
                    break;
                }
                case ObjectFactory.JSONFormatSpecification.ChangeSet:
                default:
                {
                    ParseChangeSetJSON(version, jsonToken);
                    break;
                }
            }
        }

        /// <summary>
        /// Parse from a JSON string.
        /// </summary>
        /// <param name="json"></param>
        public virtual void Parse(string json)
        {
            JObject jsonToken;
            try
            {
                jsonToken = JObject.Parse(json);
            }
            catch (Exception e)
            {
                // Any failure from JObject.Parse is rethrown as JSONParseException, with the
                // original as the inner exception. This includes malformed text and a top-level
                // value that is not an object.
                throw new JSONParseException("Error parsing JSON string for \"" + this.GetType().Name + "\"", e);
            }

            // The text carries no version, so this type's own TypeId.Version is assumed. The
            // format comes from the default specification, through the overridable two-argument
            // overload.
            Parse(TypeId.Version, jsonToken);
        }

        /// <summary>
        /// Subclasses check the version here and throw JSONVersionException for one they don't
        /// know. They wrap read failures in JSONParseException.
        /// </summary>
        internal abstract void ParseChangeSetJSON(string version, JToken jsonToken);

        /// <summary>
        /// The APS layout has no version argument, so implementations accept any version.
        /// </summary>
        internal abstract void ParseAPSJSON(JToken jsonToken);

        #endregion

        #region Serializers

        /// <summary>
        /// Create a JSON ready for serialization to the Wire format.
        /// </summary>
        /// <param name="includeTypeId"></param>
        /// <returns></returns>
        public virtual JObject ToJSON(bool includeTypeId = false)
        {
            return ToJSON(ObjectFactory.DefaultJSONFormatSpec, includeTypeId);
        }

        /// <summary>
        /// Create a JSON ready for serialization using the specified version number..
        /// </summary>
        /// <param name="version"></param>
        /// <param name="includeTypeId"></param>
        /// <returns></returns>
        public JObject ToJSON(ObjectFactory.JSONFormatSpecification version, bool includeTypeId = false)
        {
            // Values not listed fall back to change-set output, the same way Parse falls back to
            // the change-set parser.
            switch (version)
            {
                case ObjectFactory.JSONFormatSpecification.ChangeSet:
                {
                    return ToChangeSetJSON(includeTypeId);
                }
                case ObjectFactory.JSONFormatSpecification.APSJSON:
                {
                    return ToAPSJSON(includeTypeId);
                }
            }
            return ToChangeSetJSON(includeTypeId);
        }

        internal abstract JObject ToChangeSetJSON(bool includeTypeId = false);

        internal abstract JObject ToAPSJSON(bool includeTypeId = false);

        #endregion

        #region Comparison

        /// <summary>
        /// Serialize this object to a JSON string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Override serialize to the JSON string.
        /// </summary>
        /// <param name="includeTypeId"> </param>
        /// <returns></returns>
        public string ToString(bool includeTypeId)
        {
            // The output is indented, and the type id is left out unless asked for.
            return JsonConvert.SerializeObject(ToJSON(includeTypeId), Formatting.Indented);
        }

        #endregion
    }
}
