using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Autodesk.GeometryUtilities.ConversionAPI;
using System;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
/// <summary>
/// This class is intended to simplify access to environment (development, stage or production) - dependent state.
/// </summary>
internal static class DX
{
  static DX()
  {
    var env = System.Environment.GetEnvironmentVariable("GeometryUtilitiesEnvironment");

    switch (env)
    {
      case "dev":
        {
          Env = Environment.Development;
          Url = $"https://developer-stg.api.autodesk.com/exchange-dev";
          break;
        }
      case "stg":
        {
          Env = Environment.Stage;
          Url = $"https://developer-stg.api.autodesk.com/exchange";
          break;
        }
      // An unset variable (null) or any unrecognised value falls through to production.
      case "prod":
      default:
        {
          Env = Environment.Production;
          Url = $"https://developer.api.autodesk.com/exchange";
          break;
        }
    }
  }

  public enum Environment
  {
    Development,
    Stage,
    Production
  }

  public static Environment Env { get; }

  public static string Url { get; }

  /// <summary>
  /// The exchange URL effectively specifies environment stage (stg, dev, prod, etc.).
  /// </summary>
  /// <param name="collectionId"></param>
  /// <param name="exchangeId"></param>
  /// <returns></returns>
  public static string ExchangeUrl(string collectionId, string exchangeId)
  {
    // The IDs are joined unescaped, so callers must pass values that are valid in a URL path.
    return Url + "/v1/collections/" + collectionId + "/exchanges/" + exchangeId;
  }
}
}
