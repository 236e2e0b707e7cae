// Stand-in for the client of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Client, .Interface.IClient,
// SDKOptions): a small working replacement that keeps exchanges on the local Data Exchange service. Only the members
// that 003, 011 and 004 call are here. It is a plain stand-in for sign-in: the token it sends is the one its IAuth
// hands out, and nothing here checks a licence.
using Autodesk.DataExchange.ADPAnalytics;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.DataModels;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using Autodesk.DataExchange.ProgressManager;
using Autodesk.DataExchange.ProgressManager.Interfaces;
using Newtonsoft.Json.Linq;

namespace Autodesk.DataExchange.Interface
{
    public interface IClient
    {
        IProgressStepsManager ProgressStepsManager { get; }
        event EventHandler ViewableGenerationStarted;
        event EventHandler ViewableGenerationCompleted;
        /// <summary>Cancels the operations that are running (their calls end with OperationCanceledException).</summary>
        void CancelOperation();
        Task<Response<ExchangeDetails>> CreateExchangeAsync(ExchangeCreateRequestACC request, CancellationToken cancellationToken = default);
        Task<Response<ExchangeDetails>> GetExchangeDetailsAsync(DataExchangeIdentifier identifier);
        /// <summary>The version URN of the exchange's latest version (it ends in "=&lt;version&gt;").</summary>
        Task<Response<string>> GetLatestExchangeVersionAsync(DataExchangeIdentifier identifier);
        Task<Response<ElementDataModel>> GetElementDataModelAsync(DataExchangeIdentifier identifier, CancellationToken cancellationToken = default);
    }
}

namespace Autodesk.DataExchange
{
    public class SDKOptions
    {
        public ILogger Logger { get; set; }
        public IStorage Storage { get; set; }
        public IHostingProvider HostingProvider { get; set; }
        public IAuth AuthProvider { get; set; }
        public IAdpAnalytics AdpAnalytics { get; set; }
        public object ContractProvider { get; set; }
        /// <summary>The connector's folder: the log, the storage file and the thumbnails go under it.</summary>
        public string ConnectorRootPath { get; set; }
        public string ConnectorName { get; set; }
        public string ConnectorVersion { get; set; }
        public string HostApplicationName { get; set; }
        public string HostApplicationVersion { get; set; }
        public double UpdateCheckFrequency { get; set; }
    }

    /// <summary>
    /// Options with working defaults: a log file and a JSON storage file under ConnectorRootPath, the local hub as
    /// hosting provider, the local user's sign-in and an update check every minute (the environment variable
    /// DATAEXCHANGE_UPDATE_CHECK_FREQUENCY gives other minutes; 0 = off).
    /// </summary>
    public class SDKOptionsDefaultSetup : SDKOptions
    {
        public SDKOptionsDefaultSetup()
        {
            Logger = new FileLogger(this);
            Storage = new JsonFileStorage(this);
            HostingProvider = new LocalHostingProvider(this);
            AuthProvider = new Authentication.LocalAuth();
            UpdateCheckFrequency = double.TryParse(Environment.GetEnvironmentVariable("DATAEXCHANGE_UPDATE_CHECK_FREQUENCY"),
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double minutes) ? minutes : 1;
        }
    }

    public class Client : IClient
    {
        private readonly ServiceConnection service;
        private CancellationTokenSource operationCancellation = new CancellationTokenSource();

        public Client(SDKOptions sdkOptions)
        {
            SDKOptions = sdkOptions ?? throw new ArgumentNullException(nameof(sdkOptions));
            service = new ServiceConnection(() => SDKOptions.AuthProvider?.GetAuthToken());
            EventsController = new EventsController(service);
            SessionManager.GetInstance().Analytics = sdkOptions.AdpAnalytics;
        }

        public SDKOptions SDKOptions { get; }

        /// <summary>Attributes the connector adds to every exchange it creates.</summary>
        public Func<Dictionary<string, string>> PlatformAttributes { get; set; }

        public IEventsController EventsController { get; }
        public IFeatureFlagController FeatureFlagController { get; } = new FeatureFlagController();
        public IProgressStepsManager ProgressStepsManager { get; } = new ProgressStepsManager();

        /// <summary>Cancelled by <see cref="CancelOperation"/>; an operation that should stop with it links to it.</summary>
        public CancellationToken OperationCancellationToken => operationCancellation.Token;

        public event EventHandler ViewableGenerationStarted;
        public event EventHandler ViewableGenerationCompleted;

        public void CancelOperation()
        {
            var cancelled = Interlocked.Exchange(ref operationCancellation, new CancellationTokenSource());
            cancelled.Cancel();
        }

        public async Task<Response<ExchangeDetails>> CreateExchangeAsync(ExchangeCreateRequestACC request, CancellationToken cancellationToken = default)
        {
            string exchangeId = Guid.NewGuid().ToString();
            string createdBy = null;
            try
            {
                var user = await (SDKOptions.AuthProvider?.GetUserAccountAsync() ?? Task.FromResult<UserAccount>(null));
                createdBy = $"{user?.FirstName} {user?.LastName}".Trim();
            }
            catch (Exception e)
            {
                SDKOptions.Logger?.Warning($"No user account: {e.Message}", nameof(CreateExchangeAsync));
            }

            var attributes = new Dictionary<string, string>(request.Attributes ?? new Dictionary<string, string>())
            {
                [ServiceConnection.FileName] = request.FileName,
                [ServiceConnection.FileUrn] = "urn:adsk.wipprod:dm.lineage:" + exchangeId,
                [ServiceConnection.ProjectUrn] = request.ProjectId,
                [ServiceConnection.FolderUrn] = request.ACCFolderURN,
                [ServiceConnection.Description] = request.Description,
                [ServiceConnection.FolderPath] = request.FolderPath,
                [ServiceConnection.HubId] = request.HubId,
                [ServiceConnection.HubRegion] = request.Region,
                [ServiceConnection.ProjectType] = request.ProjectType.ToString(),
                [ServiceConnection.CreatedBy] = createdBy
            };
            var projectName = LocalHostingProvider.FindProject(request.ProjectId)?.ProjectName;
            attributes[ServiceConnection.ProjectName] = projectName;

            var body = new JObject
            {
                ["id"] = exchangeId,
                ["name"] = request.FileName,
                ["attributes"] = new JObject
                {
                    ["data"] = new JArray(attributes.Where(a => a.Value != null).Select(a => new JObject { ["name"] = a.Key, ["value"] = a.Value }))
                }
            };
            string collection = LocalHostingProvider.CollectionOf(request.ProjectId);
            // In this stub the new exchange is posted to a collection on the local Data Exchange
            // service that is chosen from the project id. Autodesk's Client instead creates
            // exchanges through Autodesk's cloud services.
            var response = await CallAsync(HttpMethod.Post, $"/v1/collections/{collection}/exchanges", body, cancellationToken);
            return response.IsFailed ? new Response<ExchangeDetails>(response.Errors[0]) : new Response<ExchangeDetails>(ServiceConnection.ToDetails(response.Value));
        }

        public Task<Response<ExchangeDetails>> GetExchangeDetailsAsync(DataExchangeIdentifier identifier)
        {
            return GetExchangeDetailsAsync(identifier.CollectionId, identifier.ExchangeId);
        }

        public async Task<Response<ExchangeDetails>> GetExchangeDetailsAsync(string collectionId, string exchangeId)
        {
            var response = await CallAsync(HttpMethod.Get, $"/v1/collections/{collectionId}/exchanges/{exchangeId}");
            return response.IsFailed ? new Response<ExchangeDetails>(response.Errors[0]) : new Response<ExchangeDetails>(ServiceConnection.ToDetails(response.Value));
        }

        public async Task<Response<string>> GetLatestExchangeVersionAsync(DataExchangeIdentifier identifier)
        {
            var details = await GetExchangeDetailsAsync(identifier);
            return details.IsFailed ? new Response<string>(details.Errors[0]) : new Response<string>(details.Value.FileVersionUrn);
        }

        /// <summary>The categories of the exchange's elements.</summary>
        public async Task<Response<List<string>>> GetExchangeCategoriesAsync(DataExchangeIdentifier identifier)
        {
            var model = await GetElementDataModelAsync(identifier);
            return model.IsFailed
                ? new Response<List<string>>(model.Errors[0])
                : new Response<List<string>>(model.Value.Elements.Select(e => e.Category).Where(c => c != null).Distinct().ToList());
        }

        public async Task<Response<ElementDataModel>> GetElementDataModelAsync(DataExchangeIdentifier identifier, CancellationToken cancellationToken = default)
        {
            var response = await CallAsync(HttpMethod.Get, $"/v1/collections/{identifier.CollectionId}/exchanges/{identifier.ExchangeId}/elements", null, cancellationToken);
            if (response.IsFailed)
            {
                return new Response<ElementDataModel>(response.Errors[0]);
            }
            return new Response<ElementDataModel>(ElementDataModel.Create(this, new ExchangeData(identifier, response.Value as JObject)));
        }

        /// <summary>The collection that holds the exchanges of a project.</summary>
        public Task<Response<string>> GetCollectionIdAsync(string projectUrn, string region)
        {
            return Task.FromResult(new Response<string>(LocalHostingProvider.CollectionOf(projectUrn)));
        }

        /// <summary>Downloads the exchange's geometry file (once per exchange and version) to the temp folder.</summary>
        internal async Task<FileGeometry> DownloadGeometryFileAsync(DataExchangeIdentifier identifier, CancellationToken cancellationToken)
        {
            var response = await service.SendRawAsync(HttpMethod.Get, $"/v1/collections/{identifier.CollectionId}/exchanges/{identifier.ExchangeId}/file",
                null, Link(cancellationToken));
            if (response.IsFailed)
            {
                throw response.Errors[0].Exception ?? new InvalidOperationException(response.Errors[0].Message);
            }
            using var answer = response.Value;
            string name = answer.Headers.TryGetValues("X-File-Name", out var names) ? names.First() : identifier.ExchangeId;
            string folder = Path.Combine(Path.GetTempPath(), "DataExchangeSDK", identifier.ExchangeId);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Path.GetFileName(name));
            await File.WriteAllBytesAsync(path, await answer.Content.ReadAsByteArrayAsync(cancellationToken), cancellationToken);
            var format = Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".obj" => GeometryFormat.Obj,
                ".glb" => GeometryFormat.Glb,
                ".sat" or ".smb" or ".stp" or ".step" => GeometryFormat.Brep,
                _ => GeometryFormat.Mesh
            };
            return new FileGeometry { Format = format, FilePath = path };
        }

        private async Task<Response<JToken>> CallAsync(HttpMethod method, string path, JToken body = null, CancellationToken cancellationToken = default)
        {
            var response = await service.SendAsync(method, path, body, Link(cancellationToken));
            if (response.IsFailed)
            {
                SDKOptions.Logger?.Warning(response.Errors[0].Message, nameof(Client));
            }
            return response;
        }

        private CancellationToken Link(CancellationToken cancellationToken)
        {
            return cancellationToken.CanBeCanceled
                ? CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, OperationCancellationToken).Token
                : OperationCancellationToken;
        }
    }
}
