namespace Autodesk.GeometryUtilities.BRepAPI;

/// <summary>
/// Represents the additional configuration options for BRep saving.
/// </summary>
public class BRepSaveOptions
{
    /// <summary>
    /// Gets or sets the output directory where the legacy ASCII file will be saved.
    /// </summary>
    public string OutputDirectory { get; set; } = Directory.GetCurrentDirectory();

    /// <summary>
    /// Gets or sets the save format.
    /// Default is <see cref="BRepSaveFormat.SMB"/>.
    /// </summary>
    public BRepSaveFormat Format { get; set; } = BRepSaveFormat.SMB;
}
