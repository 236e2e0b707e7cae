/*
 * Declares a mesh geometry type that adds nothing to BinaryGeometry.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    public class Mesh : BinaryGeometry
    {
        public Mesh()
        {
        }
    }
}
