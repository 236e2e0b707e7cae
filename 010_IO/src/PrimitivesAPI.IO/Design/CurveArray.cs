/*
 * Internal collection of Curve geometries built on GeometryArray; the token constructor passes the
 * token and property name to the base, and PropertyName returns the Curve array type id.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.Geometry;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    internal class CurveArray : GeometryArray<Geometry.Curve>
    {
        public CurveArray() { }

        public CurveArray(Newtonsoft.Json.Linq.JToken jsonToken, string propName) : base(jsonToken, propName) { }

        static public string PropertyName
        {
            get { return DXTypes.Ids.Curve.FullArrayId; }
        }
    }
}
