using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class DebugCheckSumOutputOptions : OutputOptions
{
  public DebugCheckSumOutputOptions()
  {
    Type = Options.FormatType.DEBUGCHECKSUM;
  }

  public string? DebugId { get; set; }

  /// <summary>
  /// The generated id is stored back in DebugId, so later serializations of the same instance send
  /// the same id.
  /// </summary>
  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    // Generate the identifier if it isn't already present.
    if (string.IsNullOrWhiteSpace(DebugId))
      DebugId = Guid.NewGuid().ToString();

    // Add identifier property to JSON.
    _json["debug-id"] = DebugId;

    return _json;
  }

  public override void Validate()
  {
    return;
  }
}
