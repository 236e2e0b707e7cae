// Part of the Data Exchange SDK stand-in: the defaults that stand in for Autodesk's cloud and sign-in.
// - LocalHostingProvider: one local hub ("local-hub", region US) with one project ("b.local-project", "Local
//   Project") and one folder ("urn:adsk.wipprod:fs.folder:co.local-project-files", "Project Files"); a project's
//   exchanges are kept in the collection "co.<project id>" of the local Data Exchange service.
// - FileLogger: {ConnectorRootPath}/logs/DataExchangeSDK.log. JsonFileStorage: {ConnectorRootPath}/DataExchangeStorage.json.
// - LocalAuth: a token for the local user, who is signed in; no licence is checked.
// - EventsController: while exchanges are subscribed, asks the service for their versions every 5 s and raises
//   ExchangeModified once per version newer than the one subscribed (or last raised).
// - FeatureFlagController: a flag is on only when listed in the environment variable DATAEXCHANGE_FEATURE_FLAGS
//   (comma-separated).
using System.Text.RegularExpressions;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.DataExchange
{
    internal class LocalHostingProvider : IHostingProvider
    {
        internal const string HubId = "local-hub", ProjectId = "b.local-project", ProjectName = "Local Project",
            FolderId = "urn:adsk.wipprod:fs.folder:co.local-project-files", FolderName = "Project Files";

        private readonly ServiceConnection service;

        internal LocalHostingProvider(SDKOptions options)
        {
            service = new ServiceConnection(() => options.AuthProvider?.GetAuthToken());
        }

        internal static string CollectionOf(string projectId)
        {
            return "co." + Regex.Replace(projectId ?? string.Empty, "[^A-Za-z0-9._-]", "-");
        }

        internal static ProjectInformation FindProject(string projectId)
        {
            return projectId == ProjectId ? new ProjectInformation { ProjectName = ProjectName, ProjectType = Core.Enums.ProjectType.ACC } : null;
        }

        private static bool IsFolder(string projectId, string folderId) => projectId == ProjectId && folderId == FolderId;

        public Task<ProjectInformation> GetProjectInformationAsync(string hubId, string projectId)
        {
            return Task.FromResult(hubId == HubId ? FindProject(projectId) : null);
        }

        public Task<List<DeletedFolders>> CheckDeletedFoldersAsync(string projectUrn, List<string> folderUrns)
        {
            return Task.FromResult(folderUrns.Select(f => new DeletedFolders { FolderURN = f, Deleted = !IsFolder(projectUrn, f) }).ToList());
        }

        public Task GetProjectFoldersPermissionsAsync(List<FolderInfo> folders)
        {
            folders.ForEach(f => f.IsReadOnly = !IsFolder(f.ProjectId, f.FolderId));
            return Task.CompletedTask;
        }

        /// <summary>The exchange whose file is fileUrn, described as a file item of the project; 404 when there is none.</summary>
        public async Task<ExchangeMetadataDescriptor> GetExchangeMetadataDescriptorAsync(string projectUrn, string fileUrn)
        {
            var found = await FindAsync(projectUrn, fileUrn);
            if (found.IsFailed || found.Value == null)
            {
                var error = found.Errors.FirstOrDefault();
                return new ExchangeMetadataDescriptor
                {
                    IsSuccess = false,
                    StatusCode = (error?.Exception as Exceptions.ApiException)?.StatusCode ?? (error == null ? 404 : 500),
                    ResponseMessage = error?.Message ?? $"No exchange has the file {fileUrn}."
                };
            }

            var details = ServiceConnection.ToDetails(found.Value);
            var version = new MetadataVersion();
            version.Attributes.VersionNumber = (int?)found.Value["version"] ?? 1;
            return new ExchangeMetadataDescriptor
            {
                IsSuccess = true,
                StatusCode = 200,
                ResponseMessage = "OK",
                Metadata = new ExchangeMetadata
                {
                    Data = new MetadataItem
                    {
                        Attributes = new MetadataItemAttributes
                        {
                            PathInProject = details.FolderPath,
                            CreateUserName = details.CreatedBy,
                            LastModifiedUserName = details.LastModifiedBy
                        }
                    },
                    Included = new List<MetadataVersion> { version }
                }
            };
        }

        public async Task<bool> DeleteExchangeAsync(string projectUrn, string fileUrn)
        {
            var found = await FindAsync(projectUrn, fileUrn);
            if (found.IsFailed || found.Value == null)
            {
                return false;
            }
            var deleted = await service.SendAsync(HttpMethod.Delete, $"/v1/collections/{CollectionOf(projectUrn)}/exchanges/{found.Value["id"]}");
            return deleted.IsSuccess;
        }

        private async Task<Models.Response<JToken>> FindAsync(string projectUrn, string fileUrn)
        {
            string filter = Uri.EscapeDataString($"attribute.{ServiceConnection.FileUrn}=={fileUrn}");
            var list = await service.SendAsync(HttpMethod.Get, $"/v1/collections/{CollectionOf(projectUrn)}/exchanges?filters={filter}");
            if (ServiceConnection.IsNotFound(list))
            {
                return new Models.Response<JToken>((JToken)null);
            }
            return list.IsFailed ? list : new Models.Response<JToken>((list.Value?["results"] as JArray)?.FirstOrDefault());
        }
    }

    internal class FileLogger : ILogger
    {
        private readonly SDKOptions options;
        private bool debug;

        internal FileLogger(SDKOptions options)
        {
            this.options = options;
        }

        public void Debug(string message, string source = null)
        {
            if (debug)
            {
                Write("DEBUG", message, source);
            }
        }

        public void Information(string message, string source = null) => Write("INFO", message, source);
        public void Warning(string message, string source = null) => Write("WARN", message, source);
        public void Error(string message, string source = null) => Write("ERROR", message, source);
        public void Error(Exception exception) => Write("ERROR", exception?.ToString(), exception?.TargetSite?.Name);
        public void SetDebugLogLevel() => debug = true;

        private void Write(string level, string message, string source)
        {
            string folder = Path.Combine(options.ConnectorRootPath ?? Path.GetTempPath(), "logs");
            lock (this)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, "DataExchangeSDK.log"), $"{DateTime.Now:O} {level} [{source}] {message}{Environment.NewLine}");
            }
        }
    }

    internal class JsonFileStorage : IStorage
    {
        private readonly SDKOptions options;
        private JObject values;

        internal JsonFileStorage(SDKOptions options)
        {
            this.options = options;
        }

        private string FilePath => Path.Combine(options.ConnectorRootPath ?? Path.GetTempPath(), "DataExchangeStorage.json");

        public T Get<T>(string key, bool reload = false)
        {
            lock (this)
            {
                var token = Values(reload)[key];
                return token == null ? default : token.ToObject<T>();
            }
        }

        public void Add(string key, object value)
        {
            lock (this)
            {
                Values(false)[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            }
        }

        public void Remove(string key)
        {
            lock (this)
            {
                Values(false).Remove(key);
            }
        }

        public void Save()
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, Values(false).ToString(Formatting.Indented));
            }
        }

        private JObject Values(bool reload)
        {
            if (values == null || reload)
            {
                values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
            }
            return values;
        }
    }

    internal class EventsController : IEventsController
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(5);

        private readonly ServiceConnection service;
        private readonly Dictionary<string, int> versions = new Dictionary<string, int>();
        private Timer timer;
        private int checking;

        internal EventsController(ServiceConnection service)
        {
            this.service = service;
        }

        public event EventHandler<ExchangeUpdatedEventArgs> ExchangeModified;

        /// <summary>The exchanges whose changes the UI has asked to hear of.</summary>
        internal List<Core.Models.DataExchange> Subscribed { get; private set; } = new List<Core.Models.DataExchange>();

        /// <summary>Subscribes the exchanges (in place of the last ones): their versions are checked while any are subscribed.</summary>
        public Task SetSubscribeStatusForCachedExchanges(List<Core.Models.DataExchange> exchanges)
        {
            lock (versions)
            {
                Subscribed = exchanges.ToList();
                foreach (var exchange in Subscribed)
                {
                    versions[exchange.ExchangeID] = Math.Max(versions.GetValueOrDefault(exchange.ExchangeID), exchange.GetExchangeVersion());
                }

                if (Subscribed.Count == 0)
                {
                    timer?.Dispose();
                    timer = null;
                }
                else
                {
                    timer ??= new Timer(_ => _ = CheckAsync(), null, CheckPeriod, CheckPeriod);
                }
            }
            return Task.CompletedTask;
        }

        // Asks the service for the subscribed exchanges' versions; raises ExchangeModified once per newer version.
        private async Task CheckAsync()
        {
            if (Interlocked.Exchange(ref checking, 1) == 1)
            {
                return;
            }

            try
            {
                foreach (var exchange in Subscribed)
                {
                    var found = await service.SendAsync(HttpMethod.Get, $"/v1/collections/{exchange.CollectionID}/exchanges/{exchange.ExchangeID}");
                    int version = found.IsFailed ? 0 : (int?)found.Value?["version"] ?? 1;
                    lock (versions)
                    {
                        if (version <= versions[exchange.ExchangeID])
                        {
                            continue;
                        }
                        versions[exchange.ExchangeID] = version;
                    }
                    ExchangeModified?.Invoke(this, new ExchangeUpdatedEventArgs { ExchangeID = exchange.ExchangeID });
                }
            }
            finally
            {
                Interlocked.Exchange(ref checking, 0);
            }
        }
    }

    internal class FeatureFlagController : IFeatureFlagController
    {
        public bool GetFlagStatus(string flag, string region)
        {
            var flags = Environment.GetEnvironmentVariable("DATAEXCHANGE_FEATURE_FLAGS") ?? string.Empty;
            return flags.Split(',', StringSplitOptions.TrimEntries).Contains(flag, StringComparer.OrdinalIgnoreCase);
        }
    }
}

namespace Autodesk.DataExchange.Authentication
{
    public class AuthOptions
    {
        public ILogger Logger { get; set; }
    }

    /// <summary>The local user's sign-in: always signed in, the token names the user.</summary>
    internal class LocalAuth : IAuth
    {
        /// <summary>
        /// isForceRefresh is ignored, so a forced refresh returns the same fixed token as any other
        /// call, whereas the SDK's sign-in fetches a fresh token when asked to force a refresh.
        /// </summary>
        public string GetAuthToken(bool isForceRefresh = false) => "local-user-" + Environment.UserName;

        public Task<string> GetAuthTokenAsync() => Task.FromResult(GetAuthToken());

        public Task<UserAccount> GetUserAccountAsync()
        {
            return Task.FromResult(new UserAccount { FirstName = Environment.UserName, LastName = string.Empty, UserId = Environment.UserName });
        }
    }
}

namespace Autodesk.DataExchange.Core.Operations
{
    public static class TaskExtensions
    {
        /// <summary>Lets the task run on; a failure is logged, not thrown.</summary>
        public static void SafeFireAndForget(this Task task, ILogger logger, string source = null)
        {
            task.ContinueWith(t => logger?.Warning($"Background task failed: {t.Exception?.GetBaseException().Message}", source),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
