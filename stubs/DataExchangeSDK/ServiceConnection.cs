// Part of the Data Exchange SDK stand-in: the REST calls to the local Data Exchange service (stubs/DataExchangeService,
// contract in CONTRACTS.md). The service is found by the environment variable DATAEXCHANGE_SERVICE_URL (default
// http://127.0.0.1:5080), read at every call.
using System.Net;
using System.Net.Http.Headers;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Models;
using Newtonsoft.Json.Linq;

namespace Autodesk.DataExchange
{
    internal class ServiceConnection
    {
        // Attribute names under which the SDK keeps what the service has no field for.
        internal const string FileName = "exchangeFileName", FileUrn = "exchangeFileUrn", ProjectUrn = "exchangeFileProjectUrn",
            FolderUrn = "exchangeFileFolderUrn", Description = "exchangeDescription", FolderPath = "exchangeFolderPath",
            HubId = "exchangeHubId", HubRegion = "exchangeHubRegion", ProjectName = "exchangeProjectName",
            ProjectType = "exchangeProjectType", CreatedBy = "exchangeCreatedBy";

        private static readonly string[] SystemAttributes =
            { FileName, FileUrn, ProjectUrn, FolderUrn, Description, FolderPath, HubId, HubRegion, ProjectName, ProjectType, CreatedBy };

        private static readonly HttpClient http = new HttpClient();
        private readonly Func<string> token;

        internal ServiceConnection(Func<string> token)
        {
            this.token = token;
        }

        internal static string BaseUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL");
                return (string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080" : url).TrimEnd('/');
            }
        }

        /// <summary>Sends a request; the answer's body as JSON (null when empty), or the error.</summary>
        internal async Task<Response<JToken>> SendAsync(HttpMethod method, string path, JToken body = null, CancellationToken cancellationToken = default)
        {
            var response = await SendRawAsync(method, path, body, cancellationToken);
            if (response.IsFailed)
            {
                return new Response<JToken>(response.Errors[0]);
            }
            using var answer = response.Value;
            string text = await answer.Content.ReadAsStringAsync(cancellationToken);
            return new Response<JToken>(string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text));
        }

        internal async Task<Response<HttpResponseMessage>> SendRawAsync(HttpMethod method, string path, JToken body, CancellationToken cancellationToken)
        {
            string url = BaseUrl + path;
            try
            {
                using var request = new HttpRequestMessage(method, url);
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token?.Invoke() ?? string.Empty);
                if (body != null)
                {
                    request.Content = new StringContent(body.ToString(), System.Text.Encoding.UTF8, "application/json");
                }
                var answer = await http.SendAsync(request, cancellationToken);
                if (answer.IsSuccessStatusCode)
                {
                    return new Response<HttpResponseMessage>(answer);
                }
                string message = $"{method} {url} answered {(int)answer.StatusCode} {answer.StatusCode}";
                answer.Dispose();
                return new Response<HttpResponseMessage>(new Error(message, new ApiException(message, (int)answer.StatusCode)));
            }
            catch (OperationCanceledException e)
            {
                return new Response<HttpResponseMessage>(new Error("The operation was cancelled.", e));
            }
            catch (HttpRequestException e)
            {
                return new Response<HttpResponseMessage>(new Error($"{method} {url} failed: {e.Message}", e));
            }
        }

        internal static bool IsNotFound(Response<JToken> response)
        {
            return response.Errors.FirstOrDefault()?.Exception is ApiException { StatusCode: (int)HttpStatusCode.NotFound };
        }

        /// <summary>The exchange JSON of the service (CONTRACTS.md) as the SDK describes it.</summary>
        internal static ExchangeDetails ToDetails(JToken exchange)
        {
            var attributes = (exchange["attributes"]?["data"] as JArray ?? new JArray()).OfType<JObject>()
                .GroupBy(a => (string)a["name"]).ToDictionary(g => g.Key, g => (string)g.Last()["value"]);
            string Attribute(string name) => attributes.TryGetValue(name, out var value) ? value : null;
            string id = (string)exchange["id"];
            string fileUrn = Attribute(FileUrn);
            return new ExchangeDetails
            {
                ExchangeID = id,
                CollectionID = (string)exchange["collection"]?["id"],
                DisplayName = (string)exchange["name"],
                Description = Attribute(Description),
                CreatedTime = (DateTime?)exchange["createdTime"] ?? default,
                LastModifiedTime = (DateTime?)exchange["lastModifiedTime"] ?? default,
                CreatedBy = Attribute(CreatedBy),
                LastModifiedBy = Attribute(CreatedBy),
                FileUrn = fileUrn,
                FileVersionUrn = $"{fileUrn ?? id}?version={(int?)exchange["version"] ?? 1}",
                FolderUrn = Attribute(FolderUrn),
                FolderPath = Attribute(FolderPath),
                ProjectUrn = Attribute(ProjectUrn),
                ProjectName = Attribute(ProjectName),
                ProjectType = Enum.TryParse(Attribute(ProjectType), out ProjectType type) ? type : default,
                HubId = Attribute(HubId),
                HubRegion = Attribute(HubRegion),
                Attributes = attributes.Where(a => !SystemAttributes.Contains(a.Key)).ToDictionary(a => a.Key, a => a.Value)
            };
        }
    }
}
