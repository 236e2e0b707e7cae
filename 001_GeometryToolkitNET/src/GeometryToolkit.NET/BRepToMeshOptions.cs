/*
 * Holds four tessellation settings whose constructor values act as "not set" markers, and ToJSON
 * sends only the ones changed from those markers.
 */
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryToolkit;

public class BRepToMeshOptions
{
  public BRepToMeshOptions()
  {
    SurfaceTolerance = -1.0f;
    NormalTolerance = 15.0f;
    MaxEdgeLength = 0.0f;
    GridAspectRatio = -1.0f;
  }

  public double SurfaceTolerance { get; set; }
  public double NormalTolerance { get; set; }
  public double MaxEdgeLength { get; set; }
  public double GridAspectRatio { get; set; }

  public JObject ToJSON()
  {
    JObject _json = new JObject();

    // Each float default converts exactly to double, so the comparison is exact: for example,
    // NormalTolerance 15 is left out while 20 is written.
    if (SurfaceTolerance != -1.0f)
      _json["surface-tolerance"] = SurfaceTolerance;

    if (NormalTolerance != 15.0f)
      _json["normal-tolerance"] = NormalTolerance;

    if (MaxEdgeLength != 0.0f)
      _json["max-edge-length"] = MaxEdgeLength;

    if (GridAspectRatio != -1.0f)
      _json["grid-aspect-ratio"] = GridAspectRatio;

    return _json;
  }
}
