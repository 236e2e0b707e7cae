/*
 * Per-source styling sent inside SAT input options: a list of styles and optional sub-entity
 * styles.
 */
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class SourceInfo
{
  public SourceInfo()
  {
    Styles = new List<StyleInfo>();
    SubEntStyles = null;
  }
  public List<StyleInfo> Styles { get; set; }
  public SubEntityStyles? SubEntStyles { get; set; }

  public JObject ToJSON()
  {
    JObject _json = new JObject();
    // Empty parts are left out, so a freshly constructed SourceInfo serializes to an empty object.
    if (Styles != null && Styles.Count > 0)
    {
      _json["styles"] = new JArray(Styles.Select(style => style.ToJSON()));
    }

    if (SubEntStyles != null)
    {
      _json["sub-entity-styles"] = SubEntStyles.ToJSON();
    }

    return _json;
  }
}
