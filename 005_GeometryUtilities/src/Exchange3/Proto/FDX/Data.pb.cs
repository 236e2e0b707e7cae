#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace FDX.Proto {

  #region Enums
  /// <summary>
  /// An enum specifying the mesh orientation
  /// </summary>
  public enum MeshOrientation {
    /// <summary>
    /// CounterClockwise is the zero value, so a message without this field decodes as
    /// CounterClockwise. OriginalName keeps the name from the proto definition.
    /// </summary>
    [pbr::OriginalName("MeshOrientation_CounterClockwise")] CounterClockwise = 0,
    /// <summary>
    /// These numbers go on the wire; changing them misreads data already serialized.
    /// </summary>
    [pbr::OriginalName("MeshOrientation_Clockwise")] Clockwise = 1,
  }

  /// <summary>
  /// An enum defining geometry type of supported file types
  /// </summary>
  public enum SourceGeometryTypeEnum {
    /// <summary>
    /// Unknown geometry type
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_Unknown")] KSourceGeometryTypeUnknown = 0,
    /// <summary>
    /// BRep mixed (solid &amp; surface)
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_BrepMixed")] KSourceGeometryTypeBrepMixed = 1,
    /// <summary>
    /// BRep solids only
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_BrepSolid")] KSourceGeometryTypeBrepSolid = 2,
    /// <summary>
    /// Brep Sheets only
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_BrepSheet")] KSourceGeometryTypeBrepSheet = 3,
    /// <summary>
    /// Surfaces only
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_Surface")] KSourceGeometryTypeSurface = 4,
    /// <summary>
    /// BRep Wires only
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_BrepWire")] KSourceGeometryTypeBrepWire = 5,
    /// <summary>
    /// Curves only
    /// </summary>
    [pbr::OriginalName("kSourceGeometryType_Curve")] KSourceGeometryTypeCurve = 6,
  }

  #endregion

}

#endregion Designer generated code
