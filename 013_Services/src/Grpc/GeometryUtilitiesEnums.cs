/*
 * Defines the enumerations that the gRPC geometry service exchanges. Each OriginalName attribute
 * ties a C# member to its protobuf enum value name, so protobuf reflection and JSON formatting use
 * those names while the wire carries the integer. The switches in SerializationHandler act on
 * PrimitiveGeometryType and reject any member they do not list.
 */
using Google.Protobuf.Reflection;

namespace Autodesk.GeometryUtilitiesService.Grpc
{
    /// <summary>
    /// Zero is the protobuf default, so a status that was never set reads as Unknown rather than as
    /// a result.
    /// </summary>
    public enum ConversionStatus
    {
        [OriginalName("CONVERSION_STATUS_UNKNOWN")]
        Unknown = 0,
        [OriginalName("CONVERSION_STATUS_SUCCEEDED")]
        Succeeded = 1,
        [OriginalName("CONVERSION_STATUS_FAILED")]
        Failed = 2,
        [OriginalName("CONVERSION_STATUS_CANCELLED")]
        Cancelled = 3,
    }

    public enum DataFormat
    {
        [OriginalName("DATA_FORMAT_UNKNOWN")]
        Unknown = 0,
        [OriginalName("DATA_FORMAT_STEP")]
        Step = 1,
        [OriginalName("DATA_FORMAT_IFC")]
        Ifc = 2,
        [OriginalName("DATA_FORMAT_OBJ")]
        Obj = 3,
        [OriginalName("DATA_FORMAT_SVF")]
        Svf = 4,
        [OriginalName("DATA_FORMAT_SMB")]
        Smb = 5,
        [OriginalName("DATA_FORMAT_TTMESH")]
        Ttmesh = 6,
    }

    public enum GeometryType
    {
        [OriginalName("GEOMETRY_TYPE_UNKNOWN")]
        Unknown = 0,
        [OriginalName("GEOMETRY_TYPE_MESH")]
        Mesh = 1,
        [OriginalName("GEOMETRY_TYPE_BREP")]
        Brep = 2,
        [OriginalName("GEOMETRY_TYPE_WIRE")]
        Wire = 3,
    }

    public enum IFCGeometryConversion
    {
        [OriginalName("IFC_GEOMETRY_CONVERSION_NONE")]
        None = 0,
        [OriginalName("IFC_GEOMETRY_CONVERSION_ALL_TO_FACETED_BREP")]
        AllToFacetedBrep = 1,
    }

    /// <summary>
    /// The values are not contiguous. SerializationHandler handles 1, 4, 5 and 6, and throws
    /// ArgumentException for Unknown or any other number.
    /// </summary>
    public enum PrimitiveGeometryType
    {
        [OriginalName("PRIMITIVE_GEOMETRY_TYPE_UNKNOWN")]
        Unknown = 0,
        [OriginalName("PRIMITIVE_GEOMETRY_TYPE_DESIGN_POINT")]
        DesignPoint = 1,
        [OriginalName("PRIMITIVE_GEOMETRY_TYPE_DESIGN_BREP")]
        DesignBrep = 4,
        [OriginalName("PRIMITIVE_GEOMETRY_TYPE_DESIGN_MESH")]
        DesignMesh = 5,
        [OriginalName("PRIMITIVE_GEOMETRY_TYPE_GEOMETRY_CONTAINER")]
        GeometryContainer = 6,
    }

    /// <summary>
    /// Ap214 holds zero, so an unset protocol field reads as Ap214.
    /// </summary>
    public enum STEPProtocol
    {
        [OriginalName("STEP_PROTOCOL_AP214")]
        Ap214 = 0,
        [OriginalName("STEP_PROTOCOL_AP203")]
        Ap203 = 1,
        [OriginalName("STEP_PROTOCOL_AP242")]
        Ap242 = 2,
    }
}
