/*
 * Chooses whether geometry stays as is or becomes all meshes or faceted BReps.
 */
namespace Autodesk.GeometryUtilities.SDK
{
    public enum GeometryConversionEnum
    {
        NoConversion = 0x0,
        AllToMesh = 0x1,
        AllToFacetedBRep = 0x2
    }
}
