/*
 * SAT file input for the toolkit: source file paths, optional meshing settings and optional
 * per-source styling, serialized under "sources", "brep-to-mesh-options" and "source-infos".
 * Validate is stricter than the other input types, because it requires each source to be an
 * existing file that Utilities.ToDataFormat classifies as SAT.
 */
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class SATInputOptions : InputOptions
{
  public List<Source> Sources { get; set; } = new List<Source>();
  
  public SATInputOptions() : base()
  {
    Type = Options.FormatType.SAT;
  }

  public SATInputOptions(List<Source> sources) : base()
  {
    Type = Options.FormatType.SAT;
    Sources = sources;
  }

  public BRepToMeshOptions? BRepToMeshOptions { get; set; }
  public List<SourceInfo>? SourceInfos { get; set; }

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    if (Sources == null || Sources.Count == 0)
      throw new JSONSerializeException("Options must contain at least one source.");
    _json["sources"] = Utilities.ToJArray(Sources);

    if (BRepToMeshOptions != null)
      _json["brep-to-mesh-options"] = BRepToMeshOptions.ToJSON();

    // A null or empty list is left out; otherwise the array holds one entry per SourceInfo, in
    // list order.
    if (SourceInfos != null && SourceInfos.Count > 0)
    {
      _json["source-infos"] = new JArray(SourceInfos.Select(sourceInfo => sourceInfo.ToJSON()));
    }

    return _json;
  }

  public override void Validate()
  {
    if (Sources == null || Sources.Count == 0)
      throw new ValidationException("SATInputOptions: property \"Sources\" is required.");
    foreach (Source source in Sources)
    {
      if (!File.Exists(source.Name))
        throw new ValidationException($"SATInputOptions: cannot find file \"{source.Name}\"");
      if (Utilities.ToDataFormat(source.Name) != Options.FormatType.SAT)
        throw new ValidationException($"SATInputOptions: file \"{source.Name}\" does not appear to be an SAT file.");
    }

    // A null or empty SourceInfos skips this check; otherwise the counts must be equal, so two
    // sources with one SourceInfo fail.
    if (SourceInfos != null && SourceInfos.Count > 0 && SourceInfos.Count != Sources.Count)
    {
      throw new ValidationException($"SATInputOptions: SourceInfos count ({SourceInfos.Count}) must match Sources count ({Sources.Count}) when provided.");
    }
  }
}
