/*
 * Mesh input for the toolkit: a list of named sources serialized under "sources". ToJSON throws
 * JSONSerializeException and Validate throws ValidationException when the list is null or empty.
 * Only Validate checks that each name is non-blank, and neither checks that a name refers to
 * anything that exists.
 */
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class MESHAPIInputOptions : InputOptions
{
  public List<Source> Sources { get; set; } = new List<Source>();

  public MESHAPIInputOptions() : base()
  {
    Type = Options.FormatType.MESH;
  }

  public MESHAPIInputOptions(List<Source> sources) : base()
  {
    Type = Options.FormatType.MESH;
    Sources = sources;
  }

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();
    if (Sources == null || Sources.Count == 0)
      throw new JSONSerializeException("Options must contain at least one source.");
    _json["sources"] = Utilities.ToJArray(Sources);
    return _json;
  }

  public override void Validate()
  {
    if (Sources == null || Sources.Count == 0)
      throw new ValidationException("MESHAPIInputOptions: property \"Sources\" is required.");
    foreach (Source source in Sources)
    {
      if (string.IsNullOrWhiteSpace(source.Name))
      {
        throw new ValidationException("MESHAPIInputOptions: memory-mapped source name cannot be null or empty.");
      }
    }
  }
}
