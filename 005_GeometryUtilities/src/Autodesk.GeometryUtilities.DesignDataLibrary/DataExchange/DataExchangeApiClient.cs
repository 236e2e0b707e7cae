/*
 * Wraps the exchange REST endpoints: it reads one exchange's details by exchange ID or by exchange
 * file URN, and it starts, finishes and discards fulfillments on an exchange. Each method builds
 * its own HttpClient with an accept-anything header and a bearer header taken from AccessToken. It
 * forms the URL from LibConfig.ApiEndpoint, blocks on the response and parses it as a Newtonsoft
 * JObject. GetExchange chooses the lookup by the identifier's prefix and rewraps failures as
 * ForgeAPIException. The ID that StartFulfillment returns is the one FinishFulfillment or
 * DiscardFulfillment expect, and the Fulfillment class drives that order.
 */
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.SDK;
using System;
using System.Linq;
using Autodesk.GeometryUtilities.Internal;
using System.Net.Http;
using System.Net.Http.Headers;



namespace Autodesk.GeometryUtilities.Internal
{
    internal class DataExchangeApiClient
    {
        /// <summary>
        /// Bearer token read fresh on every request, so it must be set before the first call, and a
        /// new value applies to later calls.
        /// </summary>
        internal string AccessToken;
        internal string BasePath;

        internal DataExchangeApiClient() { }

        /// <summary>
        /// Gets exchange information for an ID.
        /// </summary>
        /// <param name="exchangeId">The ID of the exchange.</param>
        /// <returns>Details of the exchange.</returns>
        internal virtual ExchangeInfo GetExchangeById(string collectionId, string exchangeId)
        {
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.AccessToken);
                        // The IDs are inserted as given, without escaping, so they must already be
                        // valid URL path segments.
                        string url = $"{LibConfig.ApiEndpoint}/v1/collections/{collectionId}/exchanges/{exchangeId}";
                        HttpResponseMessage response = client.GetAsync(url).Result;
                        // A non-2xx status throws HttpRequestException here, which the catch below
                        // wraps with the exchange and collection IDs.
                        response.EnsureSuccessStatusCode();
                        
                        JObject jsonResponse = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                        string exchangeIdResult = jsonResponse["id"]?.ToString();
                        // Get collection id from response
                        string collectionIdResult = jsonResponse["collection"]?["id"]?.ToString();
                        // The exchange's file details are not top-level fields but name/value
                        // entries in attributes.data.
                        var attributesArray = jsonResponse["attributes"]?["data"] as JArray;

                        // Returns the value of the first attribute whose name matches exactly, or
                        // null when the name is absent; e.g. data [{name:'exchangeFileName',
                        // value:'part.stp'}] gives 'part.stp' for exchangeFileName and null for
                        // exchangeFileFolderUrn.
                        string GetAttr(string name) =>
                            attributesArray?.FirstOrDefault(a => a["name"]?.ToString() == name)?["value"]?.ToString();

                        // A missing attributes.data is an error, but an array that lacks some
                        // names only leaves those properties null.
                        if (attributesArray == null)
                        {
                            throw new Exception("No attributes found in exchange response.");
                        }

                        // Collection prefers the ID the service reports and falls back to the
                        // caller's collectionId when the response has no collection.id.
                        return new ExchangeInfo
                        {
                            Id = exchangeIdResult,
                            Name = GetAttr("exchangeFileName"),
                            Urn = GetAttr("exchangeFileUrn"),
                            Collection = collectionIdResult ?? collectionId,
                            Project = GetAttr("exchangeFileProjectUrn"),
                            Folder = GetAttr("exchangeFileFolderUrn")
                        };
                    }
                }
                catch(Exception ex) 
                {
                    // This also catches the exceptions thrown inside the try, so a
                    // missing-attributes error arrives as "Failed to get exchange 'e' in
                    // collection 'c': No attributes found in exchange response." with the original
                    // as its inner exception.
                    throw new Exception($"Failed to get exchange '{exchangeId}' in collection '{collectionId}': {ex.Message}",ex);
                }
            }
        }
        /// <summary>
        /// Gets exchange information for a URN.
        /// </summary>
        /// <param name="exchangeUrn">The URN of the exchange file.</param>
        /// <returns>Details of the exchange.</returns>
        internal virtual ExchangeInfo GetExchangeByUrn(string collectionId, string exchangeUrn)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                    client.DefaultRequestHeaders.Authorization =
                        new AuthenticationHeaderValue("Bearer", this.AccessToken);

                    // The whole filter is escaped as one query value; for URN 'urn:x' the text
                    // 'attribute.exchangeFileUrn==urn:x' becomes
                    // 'attribute.exchangeFileUrn%3D%3Durn%3Ax'.
                    string filterParam = Uri.EscapeDataString("attribute.exchangeFileUrn==" + exchangeUrn);
                    string url = $"{LibConfig.ApiEndpoint}/v1/collections/{collectionId}/exchanges?filters={filterParam}";
                    HttpResponseMessage response = client.GetAsync(url).Result;
                    response.EnsureSuccessStatusCode();

                    JObject jsonResponse = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    // Matches come back under results; a missing or empty array means no exchange
                    // in the collection has that file URN.
                    var exchanges = jsonResponse["results"] as JArray;

                    if (exchanges == null || exchanges.Count == 0)
                    {
                        throw new Exception("No exchanges found with URN '" + exchangeUrn + "'.");
                    }

                    // Get info from first exchange returned
                    var firstExchange = exchanges[0];
                    // When several exchanges match, only the first in the order the service
                    // returned is used.
                    string exchangeIdResult = firstExchange["id"]?.ToString();
                    // Get collection id from response
                    string collectionIdResult = firstExchange["collection"]?["id"]?.ToString();
                    var attributesArray = firstExchange["attributes"]?["data"] as JArray;

                    string GetAttr(string name) =>
                        attributesArray?.FirstOrDefault(a => a["name"]?.ToString() == name)?["value"]?.ToString();

                    if (attributesArray == null)
                    {
                        throw new Exception("No attributes found in exchange result.");
                    }

                    return new ExchangeInfo
                    {
                        Id = exchangeIdResult,
                        Name = GetAttr("exchangeFileName"),
                        Urn = GetAttr("exchangeFileUrn"),
                        Collection = collectionIdResult ?? collectionId,
                        Project = GetAttr("exchangeFileProjectUrn"),
                        Folder = GetAttr("exchangeFileFolderUrn")
                    };
                }
            }
            catch(Exception ex)
            {
                throw new Exception($"Failed to get exchange with URN '{exchangeUrn}' in collection '{collectionId}': {ex.Message}", ex);
            }
        }

        internal virtual ExchangeInfo GetExchange(string collectionId, string exchangeIdentifier)
        {
            try
            {
                // Identifiers whose first four characters are 'urn:' are treated as exchange file
                // URNs and looked up with the filter query; anything else, such as a plain
                // exchange ID, is fetched directly by path. The comparison is case-sensitive, so
                // 'URN:x' goes to the ID lookup.
                if (exchangeIdentifier.Substring(0, 4) == "urn:")
                {
                    GeomUtilsLogger.Log(LogLevel.Debug, string.Format(LogMessages.ClientGettingExchangeByURN, exchangeIdentifier));
                    return GetExchangeByUrn(collectionId, exchangeIdentifier);
                }
                else
                {
                    GeomUtilsLogger.Log(LogLevel.Debug, string.Format(LogMessages.ClientGettingExchangeByID, exchangeIdentifier));
                    return GetExchangeById(collectionId, exchangeIdentifier);
                }
            }
            catch (Exception ex)
            {
                // Both lookups already wrap their errors with context; this adds one more layer,
                // so callers see a ForgeAPIException whose inner exception carries the detailed
                // message.
                throw new ForgeAPIException(ErrorMessages.ClientExchangeDetailsRequestFailed, ex);
            }
        }
        internal virtual string StartFulfillment(string collectionId, string exchangeId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.AccessToken);
                    string url =  $"{LibConfig.ApiEndpoint}/v1/collections/{collectionId}/exchanges/{exchangeId}/fulfillments:start";
                    // The request is a POST with no body; only the URL identifies the exchange.
                    HttpResponseMessage response = client.PostAsync(url, null).Result;
                    response.EnsureSuccessStatusCode();
                    JObject jsonResponse = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    
                    // An empty JSON object '{}' counts as a failure, but a non-empty object
                    // without an id still succeeds and returns null.
                    if (jsonResponse == null || jsonResponse.Count == 0)
                    {
                        throw new Exception("Error starting fulfillment. Response object is empty or null.");
                    }
                    
                    return jsonResponse["id"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to start fulfillment for exchange '{exchangeId}' in collection '{collectionId}': {ex.Message}", ex);
            }
        }

        internal virtual string FinishFulfillment(string collectionId, string exchangeId, string fulfillmentId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.AccessToken);
                    string url = $"{LibConfig.ApiEndpoint}/v1/collections/{collectionId}/exchanges/{exchangeId}/fulfillments/{fulfillmentId}:finish";
                    // Finishing likewise posts no body, to the ':finish' action on the
                    // fulfillment's URL, so fulfillmentId is expected to be the one
                    // StartFulfillment returned for this same exchange.
                    HttpResponseMessage response = client.PostAsync(url, null).Result;
                    response.EnsureSuccessStatusCode();
                    JObject jsonResponse = JObject.Parse(response.Content.ReadAsStringAsync().Result);
                    if (jsonResponse == null || jsonResponse.Count == 0)
                    {
                        throw new Exception("Error finishing fulfillment. Response object is empty or null.");
                    }

                    return jsonResponse["id"]?.ToString();
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to finish fulfillment '{fulfillmentId}' for exchange '{exchangeId}' in collection '{collectionId}': {ex.Message}", ex);
            }
        }

        internal virtual void DiscardFulfillment(string collectionId, string exchangeId, string fulfillmentId)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", this.AccessToken);
                    string url = $"{LibConfig.ApiEndpoint}/v1/collections/{collectionId}/exchanges/{exchangeId}/fulfillments/{fulfillmentId}:discard";
                    // The response status is not checked and the empty catch swallows any error,
                    // so discarding never throws to its caller, such as Fulfillment.Dispose.
                    HttpResponseMessage response = client.DeleteAsync(url).Result;
                }
            }
            catch { }
        }
    }
}
