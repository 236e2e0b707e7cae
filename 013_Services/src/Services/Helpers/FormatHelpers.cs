/*
 * Translates the service's wire enums, format names and file extensions into the conversion
 * library's enums, and picks the intermediate and final formats of a conversion. Each mapping is a
 * switch with a fallback, so an unmatched value becomes a default instead of throwing: STEP for
 * formats, AP214 for protocols, NoConversion for IFC, Unknown for statuses and extensions.
 * InferSourceFormat, GetInternalTargetFormat and GetOutputTargetFormat chain, so "part.step" gives
 * STEP, then SMB, then STEP again.
 */
using Autodesk.GeometryUtilitiesService.Grpc;
using Autodesk.GeometryUtilities.ConversionAPI;
using GUSvc = Autodesk.GeometryUtilitiesService.Grpc;
using GUConversionAPI = Autodesk.GeometryUtilities.ConversionAPI;

namespace Autodesk.GeometryUtilitiesService.Services.Helpers;

public static class FormatHelpers
{
    /// <summary>
    /// Any value not listed falls back to STEP, so an unrecognised request format is converted as
    /// STEP.
    /// </summary>
    public static GUConversionAPI.DataFormat ConvertDataFormat(GUSvc.DataFormat format) => format switch
    {
        GUSvc.DataFormat.Step => GUConversionAPI.DataFormat.STEP,
        GUSvc.DataFormat.Ifc => GUConversionAPI.DataFormat.IFC,
        GUSvc.DataFormat.Obj => GUConversionAPI.DataFormat.OBJ,
        GUSvc.DataFormat.Svf => GUConversionAPI.DataFormat.SVF,
        GUSvc.DataFormat.Smb => GUConversionAPI.DataFormat.SMB,
        GUSvc.DataFormat.Ttmesh => GUConversionAPI.DataFormat.TTMESH,
        _ => GUConversionAPI.DataFormat.STEP
    };

    // The gRPC enums count from 0; the ConversionAPI's protocol values are the AP numbers.
    public static STEPOptions.ProtocolEnum ConvertStepProtocol(GUSvc.STEPProtocol protocol) => protocol switch
    {
        GUSvc.STEPProtocol.Ap203 => STEPOptions.ProtocolEnum.AP203,
        GUSvc.STEPProtocol.Ap242 => STEPOptions.ProtocolEnum.AP242,
        _ => STEPOptions.ProtocolEnum.AP214
    };

    /// <summary>
    /// Only AllToFacetedBrep turns geometry conversion on; every other value gives NoConversion.
    /// </summary>
    public static IFCOptions.GeometryConversionEnum ConvertIfcGeometryConversion(GUSvc.IFCGeometryConversion conversion) => conversion switch
    {
        GUSvc.IFCGeometryConversion.AllToFacetedBrep => IFCOptions.GeometryConversionEnum.AllToFacetedBRep,
        _ => IFCOptions.GeometryConversionEnum.NoConversion
    };

    /// <summary>
    /// Matching ignores case, so "Obj" gives OBJ; a null string throws on ToUpperInvariant, and
    /// names outside the list, such as "STP", fall back to STEP.
    /// </summary>
    public static GUConversionAPI.DataFormat ConvertDataFormatFromString(string format) => format.ToUpperInvariant() switch
    {
        "STEP" => GUConversionAPI.DataFormat.STEP,
        "IFC" => GUConversionAPI.DataFormat.IFC,
        "OBJ" => GUConversionAPI.DataFormat.OBJ,
        "SVF" => GUConversionAPI.DataFormat.SVF,
        "SMB" => GUConversionAPI.DataFormat.SMB,
        "TTMESH" => GUConversionAPI.DataFormat.TTMESH,
        _ => GUConversionAPI.DataFormat.STEP
    };

    public static GUSvc.ConversionStatus ConvertStatus(GUConversionAPI.ConversionStatus status) => status switch
    {
        GUConversionAPI.ConversionStatus.Succeeded => GUSvc.ConversionStatus.Succeeded,
        GUConversionAPI.ConversionStatus.Failed => GUSvc.ConversionStatus.Failed,
        _ => GUSvc.ConversionStatus.Unknown
    };

    /// <summary>
    /// Only the last extension counts and case is ignored: "Model.STP" gives STEP, while "a.obj.gz"
    /// and a name with no extension give Unknown.
    /// </summary>
    public static GUConversionAPI.DataFormat InferSourceFormat(string filePath)
    {
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        return extension switch
        {
            ".obj" => GUConversionAPI.DataFormat.OBJ,
            ".stp" or ".step" => GUConversionAPI.DataFormat.STEP,
            ".ifc" => GUConversionAPI.DataFormat.IFC,
            ".meshbin" => GUConversionAPI.DataFormat.Mesh,
            ".ttmesh" => GUConversionAPI.DataFormat.TTMESH,
            ".smb" => GUConversionAPI.DataFormat.SMB,
            ".svf" => GUConversionAPI.DataFormat.SVF,
            _ => GUConversionAPI.DataFormat.Unknown
        };
    }

    /// <summary>
    /// OBJ, Mesh and TTMESH sources go to TTMESH and IFC or STEP go to SMB; anything else, Unknown
    /// included, also goes to TTMESH.
    /// </summary>
    public static GUConversionAPI.DataFormat GetInternalTargetFormat(GUConversionAPI.DataFormat sourceFormat) => sourceFormat switch
    {
        GUConversionAPI.DataFormat.OBJ => GUConversionAPI.DataFormat.TTMESH,
        GUConversionAPI.DataFormat.IFC or GUConversionAPI.DataFormat.STEP => GUConversionAPI.DataFormat.SMB,
        GUConversionAPI.DataFormat.Mesh or GUConversionAPI.DataFormat.TTMESH => GUConversionAPI.DataFormat.TTMESH,
        _ => GUConversionAPI.DataFormat.TTMESH
    };

    /// <summary>
    /// Takes the internal format: SMB becomes STEP and every other value becomes OBJ, so IFC input
    /// ends up as STEP, not IFC.
    /// </summary>
    public static GUConversionAPI.DataFormat GetOutputTargetFormat(GUConversionAPI.DataFormat sourceFormat) => sourceFormat switch
    {
        GUConversionAPI.DataFormat.SMB => GUConversionAPI.DataFormat.STEP,
        GUConversionAPI.DataFormat.TTMESH => GUConversionAPI.DataFormat.OBJ,
        _ => GUConversionAPI.DataFormat.OBJ
    };
}
