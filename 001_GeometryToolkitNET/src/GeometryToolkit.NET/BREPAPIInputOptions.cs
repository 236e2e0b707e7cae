/*
 * Describes BREP input for the toolkit as named sources plus optional meshing settings, serialized
 * under "sources" and "brep-to-mesh-options". ToJSON and Validate both reject a null or empty
 * source list, each with its own exception type. Only Validate checks that each source name is
 * non-blank, and neither checks that a named source exists.
 */
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class BREPAPIInputOptions : InputOptions
{
  public List<Source> Sources { get; set; } = new List<Source>();

  public BREPAPIInputOptions() : base()
  {
    Type = Options.FormatType.BREP;
  }

  public BREPAPIInputOptions(List<Source> sources) : base()
  {
    Type = Options.FormatType.BREP;
    Sources = sources;
  }

  public BRepToMeshOptions? BRepToMeshOptions { get; set; }

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    if (BRepToMeshOptions != null)
      _json["brep-to-mesh-options"] = BRepToMeshOptions.ToJSON();

    if (Sources == null || Sources.Count == 0)
      throw new JSONSerializeException("Options must contain at least one source.");

    _json["sources"] = Utilities.ToJArray(Sources);
    return _json;
  }

  public override void Validate()
  {
    if (Sources == null || Sources.Count == 0)
      throw new ValidationException("BREPAPIInputOptions: property \"Sources\" is required.");
    foreach (Source source in Sources)
    {
      if (string.IsNullOrWhiteSpace(source.Name))
      {
        throw new ValidationException("BREPAPIInputOptions: memory-mapped source name cannot be null or empty.");
      }
    }
  }
  
}
