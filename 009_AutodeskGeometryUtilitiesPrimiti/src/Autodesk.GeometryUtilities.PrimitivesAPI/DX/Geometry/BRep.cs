/*
 * Declares a binary geometry kind whose Path file must exist for Validate to pass.
 */
namespace Autodesk.GeometryUtilities.PrimitivesAPI.DX
{
    /// <summary>
    /// Adds no members, so two BReps compare equal when their Paths match.
    /// </summary>
    public class BRep : BinaryGeometry
    {
    }
}
