/*
 * A single TTMESH option that adds color by default.
 */
namespace Autodesk.GeometryUtilities.ConversionAPI
{
    public class TTMESHOptions
    {
        public bool AddColorToTritonMesh { get; set; } = true;
    }
}
