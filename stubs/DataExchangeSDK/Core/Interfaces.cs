// Stand-in for the interfaces of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Core.Interface), written from
// what 003, 011 and 004 call on them.
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Models;

namespace Autodesk.DataExchange.Core.Interface
{
    public interface ILogger
    {
        void Debug(string message, string source = null);
        void Information(string message, string source = null);
        void Warning(string message, string source = null);
        void Error(string message, string source = null);
        void Error(Exception exception);
        void SetDebugLogLevel();
    }

    public interface IStorage
    {
        /// <summary>Value stored under the key, or default; reload reads the file again first.</summary>
        T Get<T>(string key, bool reload = false);
        void Add(string key, object value);
        void Remove(string key);
        void Save();
    }

    public interface IAuth
    {
        string GetAuthToken(bool isForceRefresh = false);
        Task<string> GetAuthTokenAsync();
        Task<UserAccount> GetUserAccountAsync();
    }

    public interface IHostingProvider
    {
        Task<ProjectInformation> GetProjectInformationAsync(string hubId, string projectId);
        Task<ExchangeMetadataDescriptor> GetExchangeMetadataDescriptorAsync(string projectUrn, string fileUrn);
        Task<List<DeletedFolders>> CheckDeletedFoldersAsync(string projectUrn, List<string> folderUrns);
        Task<bool> DeleteExchangeAsync(string projectUrn, string fileUrn);
        Task GetProjectFoldersPermissionsAsync(List<FolderInfo> folders);
    }

    public interface IEventsController
    {
        event EventHandler<ExchangeUpdatedEventArgs> ExchangeModified;
        Task SetSubscribeStatusForCachedExchanges(List<Models.DataExchange> exchanges);
    }

    public interface IFeatureFlagController
    {
        bool GetFlagStatus(string flag, string region);
    }

    public interface IDataExchange
    {
        bool IsUpdateAvailable { get; set; }
    }

    public interface IExchangeItem
    {
        string ExchangeID { get; set; }
    }

    public interface IError
    {
        string Message { get; }
        Exception Exception { get; }
    }

    /// <summary>What the UI asks of a connector's exchange model.</summary>
    public interface IExchange
    {
        Task<List<Models.DataExchange>> GetExchangesAsync(ExchangeSearchFilter exchangeSearchFilter);
        List<Models.DataExchange> GetCachedExchanges();
        Task<bool> SelectElementsAsync(List<string> exchangeIds);
        Task<bool> SetExchangeVisibilityAsync(List<string> exchangeIds, bool visible);
    }

    public interface IExchangeReader
    {
        Task<Models.DataExchange> GetExchangeAsync(DataExchangeIdentifier exchangeIdentifier);
        Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges);
        Task<bool> ValidateGetLatestExchangeAsync();
        Task<bool> ValidateGetLatestExchangeDetailsAsync();
        Task<List<Models.DataExchange>> GetLatestUpdatesForExchangesAsync(List<Models.DataExchange> dataExchanges);
        Task OnGetLatestExchangeDataAction(ExchangeItem exchangeItem, CancellationToken cancellationToken = default);
        Task<List<Models.DataExchange>> GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<Models.DataExchange> dataExchanges);

        event Func<GetLatestExchangeDetailsEventArgs, Task> GetLatestExchangeDetails;
        event EventHandler<AfterGetLatestExchangeDetailsEventArgs> AfterGetLatestExchangeDetails;
        event EventHandler BeforeGetLatestExchangeDetails;
    }

    public interface IExchangeWriter
    {
        Task<Models.DataExchange> CreateExchangeAsync(ExchangeInput exchange, CancellationToken cancellationToken = default);
        Task<bool> DeleteExchangeAsync(ExchangeItem exchangeItem);
        Task UpdateExchangeAsync(ExchangeItem exchangeItem, CancellationToken cancellationToken = default);
        Task<IEnumerable<string>> ValidateCanCreateExchangeAsync();
        Task<IEnumerable<string>> ValidateCanUpdateExchangeAsync(Dictionary<string, object> parameters);

        event EventHandler<BeforeCreateExchangeEventArgs> BeforeCreateExchange;
        event EventHandler<AfterCreateExchangeEventArgs> AfterCreateExchange;
        event EventHandler ViewableGenerationCompleted;
        event EventHandler ViewableGenerationStarted;
    }
}
