/*
 * Distinguishes BRep bodies from mesh bodies; BREP is the default value.
 */
namespace Autodesk.GeometryUtilities.SDK
{
    public enum BodyType
    {
        BREP,
        MESH
    }
}
