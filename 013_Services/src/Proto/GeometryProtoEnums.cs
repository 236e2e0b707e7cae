/*
 * Declares protobuf-backed enumerations for mesh winding and for the kind of source geometry,
 * visible only inside this assembly. OriginalName keeps each member linked to its protobuf value
 * name.
 */
using Google.Protobuf.Reflection;

namespace Autodesk.DataExchange.Geometry.Proto
{
    /// <summary>
    /// CounterClockwise is zero, so a mesh with no orientation set reads as counter-clockwise.
    /// </summary>
    internal enum MeshOrientation
    {
        [OriginalName("MeshOrientation_CounterClockwise")]
        CounterClockwise = 0,
        [OriginalName("MeshOrientation_Clockwise")]
        Clockwise = 1,
    }

    /// <summary>
    /// Unknown is zero, the value an unset field reads as.
    /// </summary>
    internal enum SourceGeometryTypeEnum
    {
        [OriginalName("kSourceGeometryType_Unknown")]
        KSourceGeometryTypeUnknown = 0,
        [OriginalName("kSourceGeometryType_BrepMixed")]
        KSourceGeometryTypeBrepMixed = 1,
        [OriginalName("kSourceGeometryType_BrepSolid")]
        KSourceGeometryTypeBrepSolid = 2,
        [OriginalName("kSourceGeometryType_BrepSheet")]
        KSourceGeometryTypeBrepSheet = 3,
        [OriginalName("kSourceGeometryType_Surface")]
        KSourceGeometryTypeSurface = 4,
        [OriginalName("kSourceGeometryType_BrepWire")]
        KSourceGeometryTypeBrepWire = 5,
        [OriginalName("kSourceGeometryType_Curve")]
        KSourceGeometryTypeCurve = 6,
    }
}
