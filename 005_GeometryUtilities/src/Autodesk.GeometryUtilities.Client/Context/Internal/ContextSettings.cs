using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.Internal;

/// <summary>
/// The IContext settings of translations that Config.Context (the SDK Client's) and BaseContext (the exchange
/// client's) share; the exchange client's translations take theirs from its download and upload options
///
/// Not to be used by client
/// </summary>
internal abstract class ContextSettings
{
    #region Translation settings
    /// <summary> STEP application protocol of STEP output: "203", "214" or "242" </summary>
    public string STEPProtocol { get; set; } = "214";
    public double STEPTolerance { get; set; } = 0.001;
    public bool STEPFlattenAssembly { get; set; }
    /// <summary> Version of SMB output: "SAT7" or "ASM218" to "ASM230" </summary>
    public string ASMVersion { get; set; } = "ASM228";
    public bool AddColorToTritonMesh { get; set; } = true;
    public bool WantAssetIdAsLabel { get; set; }
    public bool? UseDefaultCategoryMappingTable { get; set; }
    public bool WantOpeningsInHierarchy { get; set; }
    public GeometryConversionEnum GeometryConversion { get; set; }
    public bool WantOverrideStyleWithMaterialStyle { get; set; } = true;
    public bool AllowMultiBodyStepToSMBTranslation { get; set; }
    public float[] SVFViewData { get; set; }
    public SchemaVersion Schema { get; set; }
    #endregion

    #region Translator process
    public string ProductName { get; set; }
    public string HostSessionId { get; set; }
    public bool EnableADP { get; set; } = true;
    /// <summary> Converts assets in buckets on several translators at once </summary>
    public bool RunInParallel { get; set; }
    #endregion
}
