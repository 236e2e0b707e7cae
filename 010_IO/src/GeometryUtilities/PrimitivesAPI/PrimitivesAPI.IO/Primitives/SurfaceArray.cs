using System;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    /// <summary>
    /// Array container of IO Surfaces.
    /// </summary>
    class SurfaceArray : GeometryArray<Geometry.Surface>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SurfaceArray() : base() { }

        /// <summary>
        /// Parse to this container from the JSON token for a Geometry or Surface array.
        /// </summary>
        /// <param name="jsonToken"></param>
        /// <param name="propName"></param>
        public SurfaceArray(JToken jsonToken, string propName) : base(jsonToken, propName) { }

        /// <summary>
        /// Static accessor for the Geometry Container Property name
        /// </summary>
        public static string PropertyName => DXTypes.Ids.Surface.FullArrayId;
    }
}
