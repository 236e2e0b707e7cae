namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   Multi-source conversion options
/// </summary>
public class MULTISOURCEOptions
{
    /// <summary>
    /// Define the originatingSystem property for the output.
    /// </summary>
    public string? OriginatingSystem { get; set; }
}
