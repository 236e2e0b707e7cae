namespace Autodesk.GeometryUtilities.Config;

/// <summary>
/// Where the Data Exchange REST API is.
///
/// Not to be used by client
/// </summary>
internal static class LibConfig
{
    /// <summary>
    /// The cloud address of the Data Exchange API, unless env DATAEXCHANGE_SERVICE_URL names another service
    /// (such as a local one, "http://127.0.0.1:5080").
    /// </summary>
    public static string ApiEndpoint =>
        (Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL") ?? "https://developer.api.autodesk.com/exchange").TrimEnd('/');

    /// <summary>
    /// The full URL of an exchange.
    /// </summary>
    public static string ExchangeEndpoint(string collectionId, string exchangeId)
    {
        return $"{ApiEndpoint}/v1/collections/{collectionId}/exchanges/{exchangeId}";
    }
}
