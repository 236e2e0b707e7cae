using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Components
{
    /// <summary>
    /// The Geometry.Geometry component wrapper
    /// </summary>
    public class GeometryComponent : Base
    {
        /// <summary>
        /// The Geometry.Geometry Property
        /// </summary>
        public Geometry.Geometry Geometry { get; set; } = null;

        /// <summary>
        /// The Geometry.Geometry has the static Type ID.
        /// </summary>
        public override TypeId TypeId => DXTypes.Ids.GeometryComponent;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public GeometryComponent() { }

        /// <summary>
        /// Constructor with own Geometry.Geometry
        /// </summary>
        /// <param name="geometry"></param>
        public GeometryComponent(Geometry.Geometry geometry) { this.Geometry = geometry; }

        /// <summary>
        /// Constructor from JSON string.
        /// </summary>
        /// <param name="json"></param>
        public GeometryComponent(string json) { Parse(json); }

        /// <summary>
        /// Constructor from Parsed Json Token.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="jsonToken"></param>
        public GeometryComponent(string version, JToken jsonToken) { Parse(version, jsonToken); }

        /// <summary>
        /// Parse the Geometry from JSON
        /// </summary>
        internal override void ParseChangeSetJSON(string version, JToken jsonToken)
        {
            if (version == Versions.Version_1_0_0 || version == Versions.Version_2_0_0)
            {
                try
                {
                    // Choosing and reading the concrete geometry type is left to
                    // ObjectFactory.ParseGeometry. Any failure is wrapped as a parse error for
                    // this component.
                    Geometry = ObjectFactory.ParseGeometry(jsonToken["geometry"]);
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
        /// Convert the Geometry to JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToChangeSetJSON(bool includeTypeId = false)
        {
            // A component with no geometry cannot be written in either format.
            if (Geometry == null)
            {
                throw new JSONSerializeException("No geometry primitive specified for the component.");
            }

            // The geometry is keyed by its own concrete TypeId.FullId, so each geometry type gets
            // a distinct key.
            var geoObject = new JObject
            {
                ["geometry"] = new JObject
                {
                    [Geometry.TypeId.FullId] = Geometry.ToChangeSetJSON()
                }
            };
            return geoObject.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Parse the Geometry from APS JSON
        /// </summary>
        internal override void ParseAPSJSON(JToken jsonToken)
        {
            try
            {
                // Here the concrete type is chosen from the token itself. ToAPSJSON writes that
                // type id by passing true to the nested geometry.
                Geometry = ObjectFactory.FromObjectTypeId<Geometry.Geometry>(jsonToken["geometry"]);
            }
            catch (Exception e)
            {
                throw new JSONParseException("Error parsing \"" + this.GetType().Name + "\" JSON.", e);
            }
        }

        /// <summary>
        /// Convert the Geometry to APS JSON
        /// </summary>
        /// <returns></returns>
        internal override JObject ToAPSJSON(bool includeTypeId = false)
        {
            if (Geometry == null)
            {
                throw new JSONSerializeException("No geometry primitive specified for the component.");
            }

            var geoObject = new JObject
            {
                ["geometry"] = Geometry.ToAPSJSON(true)
            };
            return geoObject.ConditionallyType(this.TypeId, includeTypeId);
        }

        /// <summary>
        /// Compare this instance to another for data equality.
        /// </summary>
        /// <param name="obj"></param>
        public override bool Equals(object obj)
        {
            if (!(obj is GeometryComponent comp))
            {
                return false;
            }
            // This instance's Geometry must be non-null, or a NullReferenceException is thrown.
            // The other component's Geometry may be null, which gives false.
            return this.Geometry.Equals(comp.Geometry);
        }
    }
}
