/*
 * SAT output settings: a required file path and a text flag; ToJSON and Validate both reject a
 * blank path.
 */
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class SATOutputOptions : OutputOptions
{
  public SATOutputOptions() : base()
  {
    Type = Options.FormatType.SAT;
  }

  public string? FilePath { get; set; }
  public bool IsText { get; set; }

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    if (string.IsNullOrWhiteSpace(FilePath))
      throw new JSONSerializeException("File path is required in SAT output options.");
    _json["file-path"] = FilePath;

    // Only true is written; false leaves "is-text" out of the JSON.
    if (IsText)
      _json["is-text"] = IsText;

    return _json;
  }

  public override void Validate()
  {
    if (string.IsNullOrWhiteSpace(FilePath))
      throw new ValidationException("SATOutputOptions: property \"FilePath\" is required.");
  }
}
