/*
 * Internal set of source file kinds, ending with an UNKNOWN member.
 */
namespace Autodesk.GeometryUtilities.Internal
{
    internal enum SourceType
    {
        FDX,
        OBJ,
        SMB,
        STEP,
        TTMESH,
        IFC,
        UNKNOWN
    };
}
