/*
 * Extension methods that turn styling types into JObjects with hyphenated keys. They nest:
 * SourceInfo serializes each StyleInfo, which serializes its Color, and SubEntityStyles serializes
 * each StyleIdSet.
 */
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public static class JSONExtensions
{
  public static JObject ToJSON(this Color color)
  {
    return new JObject{{"red", color.Red},
                       {"green", color.Green},
                       {"blue", color.Blue},
                       {"alpha", color.Alpha}};
  }
  
  public static JObject ToJSON(this StyleIdSet styleIdSet)
  {
    JObject _json = new JObject();
    _json.Add("style-ids", new JArray(styleIdSet.StyleIds.ToArray()));
    return _json;
  }

  public static JObject ToJSON(this SubEntityStyles subEntStyles)
  {
    JObject _json = new JObject();
    // Each map key becomes a property name holding that entry's id list, and the whole map is then
    // wrapped under "sub-entity-styles-map".
    foreach (var subEntStyleSetPair in subEntStyles.SubEntityStylesMap)
    {
      _json[subEntStyleSetPair.Key] = subEntStyleSetPair.Value.ToJSON();
    }

    return new JObject{{"sub-entity-styles-map", _json}};
  }
  
  public static JObject ToJSON(this StyleInfo styleInfo)
  {
    JObject _json = new JObject{{"render-style-id", styleInfo.RenderStyleId},
                                {"used-for", styleInfo.UsedFor.ToString()}};

    if (styleInfo.DiffuseColor != null)
      _json["diffuse-color"] = styleInfo.DiffuseColor.ToJSON();

    return _json;
  }
}
