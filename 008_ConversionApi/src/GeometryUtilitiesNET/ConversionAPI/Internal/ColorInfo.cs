using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
  /// <summary>
  /// A simple class to track color information.
  /// </summary>
  internal class ColorInfo
  {
    /// <summary>
    /// Contains the color data type (default, RGB explicit, RGB by ID, color index).
    /// </summary>
    public ColorSourceType ColorType { get; set; }

    /// <summary>
    /// Contains the entity ID valid for color by ID source types.
    /// </summary>
    public string EntityId { get; set; }
    
    /// <summary>
    /// Contains the reder style ID valid for color by style ID source types.
    /// </summary>
    public string RenderStyleId { get; set; }

    /// <summary>
    /// Contains the color value, valid for diffuse source type.
    /// </summary>
    public Color DiffuseColor { get; set; }
    
    /// <summary>
    /// Contains the transparency value valid for explicit diffuse color source types.
    /// </summary>
    public float Transparency { get; set; }
  }
}
