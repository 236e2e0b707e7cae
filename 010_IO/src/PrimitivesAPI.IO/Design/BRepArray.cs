/*
 * Collection of BRep geometries built on GeometryArray; the token constructor hands the token and
 * property name to the base, and PropertyName gives the BRep array type id.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.PrimitivesAPI.IO.Design
{
    public class BRepArray : GeometryArray<BRep>
    {
        public BRepArray() { }

        public BRepArray(JToken jsonToken, string propName) : base(jsonToken, propName) { }

        static public string PropertyName
        {
            get { return DXTypes.Ids.BRep.FullArrayId; }
        }
    }
}
