/*
 * Mesh output settings: a required output folder, a mesh id and two optional flags, serialized for
 * the toolkit; Validate requires only the folder.
 */
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class MESHAPIOutputOptions : OutputOptions
{
  public MESHAPIOutputOptions() : base()
  {
    Type = Options.FormatType.MESH;
  }

  public bool? KeepFaceSegments { get; set; }
  public bool? WantColorsForPolygons { get; set; }

  public string? OutputFolder { get; set; }

  /// <summary>
  /// Each instance starts with its own GUID, and the setter swaps null or whitespace for a fresh
  /// one, so MeshId is never blank.
  /// </summary>
  private string _mesh_id = Guid.NewGuid().ToString();
  public string MeshId
  {
    get => _mesh_id;
    set
    {
      // Generate the identifier if it isn't already set.
      _mesh_id = string.IsNullOrWhiteSpace(value) ? Guid.NewGuid().ToString() : value;
    }
  }

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    if (string.IsNullOrWhiteSpace(OutputFolder))
      throw new JSONSerializeException("Output folder is required in output options.");
    // The folder is written as given, with no check that it exists.
    _json["output-folder"] = OutputFolder;

    // Add identifier property to JSON.
    if (string.IsNullOrWhiteSpace(MeshId))
      throw new JSONSerializeException("ID is required in output options.");
    _json["mesh-id"] = MeshId;

    // A null flag leaves its key out, while an explicit true or false is written either way.
    if (KeepFaceSegments != null)
      _json["keep-face-segments"] = KeepFaceSegments;
    if (WantColorsForPolygons != null)
      _json["want-colors-for-polygon"] = WantColorsForPolygons;

    return _json;
  }

  public override void Validate()
  {
    if (string.IsNullOrWhiteSpace(OutputFolder))
      throw new ValidationException("MESHAPIOutputOptions: property \"OutputFolder\" is required.");
  }
}
