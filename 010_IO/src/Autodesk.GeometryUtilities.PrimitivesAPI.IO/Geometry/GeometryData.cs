using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry
{
    /// <summary>
    /// Defines a geometry subcomponent in which the geometry has not
    /// been specified. This occurs when serializing ahead of time for
    /// entity construction. The <see cref="GeometryTypeId"/> property
    /// is used to generate subcomponent JSON with empty content.
    /// </summary>
    public class GeometryData : Geometry
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryData"/> class.
        /// </summary>
        public GeometryData() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryData"/> class.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public GeometryData(string version, JToken jsonToken) => Parse(version, jsonToken);

        /// <summary>
        /// Initializes a new instance of the <see cref="GeometryData"/> class.
        /// </summary>
        /// <param name="json"></param>
        public GeometryData(string json) => Parse(json);

        /// <summary>
        /// Gets or sets the <see cref="TypeId"/>.
        /// </summary>
        /// <remarks>
        /// This property must be set to indicate the geometry type for the
        /// geometry subcomponent. This is used for serialization.
        /// </remarks>
        /// <code>
        ///     GeometryData geometry = new GeometryData();
        ///     geometry.GeometryTypeId = DXTypes.Ids.Line;
        /// </code>
        public TypeId GeometryTypeId { get; set; }

        /// <inheritdoc/>
        public override TypeId TypeId => DXTypes.Ids.GeometryData;

        /// <summary>
        /// Only the geometry type id is recovered here; no geometry values are read.
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            if (version != Versions.Version_1_0_0 && version != Versions.Version_2_0_0)
                throw new JSONVersionException($"Unknown version parsing \"{GetType().Name}\" JSON.");
            try
            {
                // A missing "geometry" key, or a value that is not an object, gives null here and
                // is reported as a parse error.
                var geom = jsonToken["geometry"] as JObject;
                if (geom == null)
                    throw new JSONParseException($"Error parsing geometry type from \"{GetType().Name}\".");

                // make sure that it's the right size for this pattern
                if (geom.Properties().Count() != 2)
                    throw new JSONParseException($"Error parsing geometry type from \"{GetType().Name}\".");

                // find the value that is not jalranixPlatformChangeset
                JProperty first = geom.Properties().ElementAt(0);
                JProperty second = geom.Properties().ElementAt(1);
                // The entry whose name is not the changeset key gives the type id. With names
                // (changeset, B), B is used. If neither name is the changeset key, the first name
                // is used.
                GeometryTypeId = DXTypes.Ids.AdskPlatformChangeset == first.Name ? new TypeId(second.Name) : new TypeId(first.Name);
            }
            catch (Exception e)
            {
                throw new JSONParseException($"Error parsing \"{GetType().Name}\" JSON.", e);
            }
        }

        /// <inheritdoc/>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // GeometryTypeId has no default, so it must be set before serializing.
            if (this.GeometryTypeId is null)
                throw new JSONSerializeException($"No geometry type id specified for the component.");

            // Because this is a geometry pseudo-instance, we generate it according
            // to its TypeId. This generates an empty structure that will be used to
            // build the entity composite.
            var geometry = new JObject
            {
                ["geometry"] = new JObject
                {
                    [DXTypes.Ids.AdskPlatformChangeset.FullId] = new JObject() { ["binaryFormat"] = new JObject() },
                    [GeometryTypeId.FullId] = new JObject() { ["geometryTypeId"] = new JObject() },
                }
            };

            // The output holds exactly two entries under "geometry": an empty binaryFormat under
            // the changeset key and an empty entry under the type id. That is the two-property
            // shape ParseChangeSetJSON requires.
            return geometry.ConditionallyType(TypeId, includeTypeId);
        }

        #region Equality methods

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            GeometryData other = obj as GeometryData;
            if (other == null)
                return false;

            // Only the geometry type ids are compared, because this placeholder carries no
            // geometry values.
            return this.GeometryTypeId == other.GeometryTypeId;
        }

        #endregion

        /// <summary>
        /// This placeholder has no APS form, so both APS directions throw NotSupportedException.
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken) => throw new NotSupportedException();

        internal override JObject ToAPSJSON(bool includeTypeId = false) => throw new NotSupportedException();
    }
}
