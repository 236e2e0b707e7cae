using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
/// The geometry target spec specifies in-memory geometry data as the conversion target.
/// </summary>
public class GeometryTargetSpec : TargetSpec
{
    internal GeometryTargetSpec(ConversionSpec conversion, FullContext context) : base(conversion, context.OutputDirectory)
    {
    }
    /// <summary>
    /// Only code inside this assembly can assign this, so callers read it; it stays null until that
    /// happens.
    /// </summary>
    public Geometry? GeometryData { get; internal set; }

}
