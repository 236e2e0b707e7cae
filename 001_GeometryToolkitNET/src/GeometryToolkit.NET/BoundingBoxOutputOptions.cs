/*
 * Output settings that ask the toolkit for a bounding box, serialized as an id and the box type's
 * enum name; Validate accepts any state.
 */
using Autodesk.NativeInterop;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;
using static Autodesk.GeometryUtilities.PrimitivesAPI.BoundingBox3d;

namespace Autodesk.GeometryToolkit;

public class BoundingBoxOutputOptions : OutputOptions
{
  public BoundingBoxOutputOptions()
  {
    Type = Options.FormatType.BOUNDINGBOX;
  }

  public string BoundingBoxId { get; set;}
  public BoundingBoxType BoundingBoxType { get; set;}

  public override JObject ToJSON()
  {
    JObject _json = base.ToJSON();

    // Generate the identifier if it isn't already present.
    if (string.IsNullOrWhiteSpace(BoundingBoxId))
      BoundingBoxId = Guid.NewGuid().ToString();

    _json["boundingbox-id"] = BoundingBoxId;
    _json["boundingbox-type"] = BoundingBoxType.ToString();

    return _json;
  }

  public override void Validate()
  {
    return;
  }
}
