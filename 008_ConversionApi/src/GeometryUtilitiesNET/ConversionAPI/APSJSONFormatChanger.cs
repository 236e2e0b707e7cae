using Autodesk.GeometryUtilities.PrimitivesAPI.IO.JSON;
using System;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
  /// <summary>
  /// A utility class to facilitate temporarily changing the JSON serialization formatting for APS RAPI uses.
  /// </summary>
  internal class APSJSONFormatChanger : IDisposable
  {
    private ObjectFactory.JSONFormatSpecification _originalSpec;

    public APSJSONFormatChanger()
    {
      // Keeps the prior default so Dispose can restore it. The setting is static, so it applies to
      // the whole process until then.
      _originalSpec = ObjectFactory.DefaultJSONFormatSpec;
      ObjectFactory.DefaultJSONFormatSpec = ObjectFactory.JSONFormatSpecification.APSJSON;
    }

    public void Dispose()
    {
      ObjectFactory.DefaultJSONFormatSpec = _originalSpec;
    }
  }
}
