/*
 * Carries the two checksum strings to compare, the named sources and four flags that choose which
 * checks run, and serializes them for the toolkit's checksum-debug mode. DebugCheckSumHelper
 * builds one with a single generated source name. ToJSON and Validate enforce the same required
 * fields but throw different exception types, and only Validate also rejects blank source names.
 */
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class DebugCheckSumInputOptions : InputOptions
{
  public List<Source> Sources { get; set; } = new List<Source>();
  
  public DebugCheckSumInputOptions() : base()
  {
    Type = Options.FormatType.DEBUGCHECKSUM;
  }

  public DebugCheckSumInputOptions(List<Source> sources) : base()
  {
    Type = Options.FormatType.DEBUGCHECKSUM;
    Sources = sources;
  }
  
  public string? CheckSumBase { get; set; }
  public string? CheckSumCurrent { get; set; }

  /// <summary>
  /// The parameterisation comparison is off by default, while the mass-property, shape and
  /// tolerance-modification checks are on.
  /// </summary>
  public bool ParameterisationCheck { get; set; } = false;
  public bool MassPropsCheck { get; set; } = true;

  public bool ShapeCheck { get; set; } = true;
  public bool TolModCheck { get; set; } = true;
  
  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();
    // Checks run in the order sources, base, current, so when several fields are missing the
    // message names the first one. The four flags below are always written, even at their
    // defaults.
    if (Sources == null || Sources.Count == 0)
      throw new JSONSerializeException("Options must contain at least one source string.");
    _json["sources"] = Utilities.ToJArray(Sources);
    if (string.IsNullOrWhiteSpace(CheckSumBase))
      throw new JSONSerializeException("Options must contain CheckSumBase string.");
    _json["checksum-base"] = CheckSumBase;
    if (string.IsNullOrWhiteSpace(CheckSumCurrent))
      throw new JSONSerializeException("Options must contain CheckSumCurrent string.");
    _json["checksum-current"] = CheckSumCurrent;
    _json["check-mass-prop"] = MassPropsCheck;
    _json["check-parameterisation"] = ParameterisationCheck;
    _json["check-shape"] = ShapeCheck;
    _json["check-tol-mod"] = TolModCheck;
    return _json;
  }

  public override void Validate()
  {
    if (Sources == null || Sources.Count == 0)
      throw new ValidationException("DebugCheckSumInputOptions: property \"Sources\" is required.");
    foreach (Source source in Sources)
    {
      if (string.IsNullOrWhiteSpace(source.Name))
      {
        throw new ValidationException("DebugCheckSumInputOptions: Input strings for compare cannot be null or empty.");
      }
    }

    if (string.IsNullOrWhiteSpace(CheckSumBase))
      throw new ValidationException("DebugCheckSumInputOptions: property \"CheckSumBase\" is required.");
    if (string.IsNullOrWhiteSpace(CheckSumCurrent))
      throw new ValidationException("DebugCheckSumInputOptions: property \"CheckSumCurrent\" is required.");
  }
}
