/*
 * Drives a Revit document's side of data exchanges: it validates, exports (creates or updates),
 * imports (loads), deletes, unloads, hides and selects exchanges. Every path goes through the
 * shared Globals.Exchanges list of ExchangeStoreItem, which is written back with
 * revitAPI.UpdateLocalStorage. An update runs in order: ValidateCanUpdateExchangeAsync, then
 * UpdateExchangeAsync, which runs UpdateRevitDataAsync on RevitTask, then UpdateExchangeVersion.
 * UpdateRevitDataAsync applies temporary view filters chosen from the stored or UI filter mode,
 * exports through document.Export, records the element map, and undoes the view changes in its
 * finally block. A load runs HandleGetLatestExchangeDetails, optionally DownloadExchangeFiles,
 * then GetRevitDataUpdates to import, update or load as a family, then PlaceExchangeInDocument.
 * Loads share the static Utilities.ExchangePlacementDetails, which is cleared when each load ends.
 */
using Autodesk.DataExchange;
using Autodesk.DataExchange.UI.TestHarness;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.DataModels;
using Autodesk.DataExchange.Insights;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using Autodesk.DataExchange.ProgressManager.Enums;
using Autodesk.DataExchange.Resources.Properties;
using BaseRevitConnector.Services;
using BaseRevitConnector.TestHarness;
using Newtonsoft.Json;
using RevitConnector;
using RevitConnector.Enum;
using RevitConnector.Helpers;
using RevitConnector.Models;
using RevitConnector.RevitAPI;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Models;
using RevitConnector.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ExchangeDetails = Autodesk.DataExchange.Models.ExchangeDetails;
using DataExchange = Autodesk.DataExchange.Core.Models.DataExchange;
using SdkBase = BaseRevitConnector.SDKBase;
using ILogger = Autodesk.DataExchange.Core.Interface.ILogger;
using Utilities = RevitConnector.Helpers.Utilities;
 
namespace RevitConnector
{
    /// <summary>
    /// Connector Revit Model
    /// </summary>
    /// <seealso cref="BaseReadWriteExchangeModel" />
    internal class ConnectorRevitModel : BaseReadWriteExchangeModel
    {
        /// <summary>
        /// The revit api
        /// </summary>
        private readonly IRevitAPI revitAPI;

        /// <summary>
        /// Used only on the load path: GetRevitDataUpdates asks it to build a family from
        /// downloaded geometry, load and place that family, and later reload it when an exchange
        /// placed as a family is updated.
        /// </summary>
        private readonly ExchangeFamilyManager _familyManager;
        
        /// <summary>
        /// When true, export and import pass verbose FDX log paths under PluginEntry.FDXLogPath, in
        /// a subfolder named by the exchange id. Only the first constructor reads this setting, so
        /// it stays false with the second constructor.
        /// </summary>
        private bool _enableFDXLogs = false;
        
        /// <summary>
        /// Captured from the current Revit selection in ValidateCanCreateExchangeAsync. It is read
        /// by the selection filter paths during the first export, grown with super-component
        /// elements by ProcessFirstUpdateSelectionFilter, and cleared in the cleanup at the end of
        /// UpdateRevitDataAsync. It stays null until create validation has run.
        /// </summary>
        private ICollection<IRevitElementId>? _selectedElementIds;
    
        /// <summary>
        /// Source of the advanced create options (view id, filter type, categories, element
        /// counts). Many methods read these options afresh on each call, so they reflect the UI
        /// state at that moment rather than a saved copy.
        /// </summary>
        private IConnectorUiManager? _uiManager;
    
        /// <summary>
        /// Appended to the "AutoSaveDocuments" storage key and passed to the save dialog. It
        /// remains empty when the first constructor finds no logged-in user, and the second
        /// constructor never sets it; in those cases every user shares the bare key.
        /// </summary>
        private string _loggedInUserId = string.Empty;
        
        /// <summary>
        /// Gets the connector API.
        /// </summary>
        /// <value>
        /// The connector API.
        /// </value>
        private IConnectorAPI? ConnectorAPI => ((ConnectorDefaults)_sDKOptions)?.ConnectorAPI;

        /// <summary>
        /// Instantiates a new instance of connector model
        /// </summary>
        /// <param name="revitAPI">The revit api.</param>
        /// <param name="client">The client.</param>
        public ConnectorRevitModel(IRevitAPI revitAPI, IClient client, IConnectorUiManager uiManager, IRevitTask revitTask, IDialogService dialogService = null) : base(client)
        {
            _loggedInUserId = string.Empty;
            // SDKBase wraps this model. GetValidExchanges relies on it to check cached exchanges
            // against the service.
            SDKBase = new SdkBase(this);
            // Logger and Storage come from the base class's _sDKOptions. The null-conditional
            // access leaves them null when no options are present, which is why almost every log
            // call below uses Logger?.
            Logger = _sDKOptions?.Logger;
            Storage = _sDKOptions?.Storage;
            RevitTask = revitTask;
            ProgressReporter = ((ConnectorDefaults)_sDKOptions).ProgressReporter;
            // A dialog service passed in by the caller takes precedence; otherwise a WPF service
            // is built over Storage. ShowSaveDocumentDialog goes through this service unless
            // suppress-UI arguments are set.
            DialogService = dialogService ?? new WpfDialogService(Storage);

            Logger?.Debug("Creating Revit Client Handler", ".ctor");

            // Set PlatformAttributes to the method GetPlatformAttributes
            (client as Client).PlatformAttributes = GetPlatformAttributes;

            this.revitAPI = revitAPI;

            // The create and get-latest handlers are attached only when this condition holds. If
            // it fails, the base class raises those events with no handler from this class, the
            // CreateExchange metric is not started, and _loggedInUserId stays empty.
            if (this.revitAPI.IsLoggedIn() || !this.revitAPI.IsLoginExpired())
            {
                Logger?.Debug("Logged in User found.", ".ctor");
                // The Before handler starts the "TotalTime:CreateExchange" metric.
                // UpdateExchangeAsync stops it, so the timing covers creation through the first
                // export.
                BeforeCreateExchange += HandleBeforeCreateExchange;
                // The After handler records every newly created exchange in Globals.Exchanges.
                // Without that entry, UpdateRevitDataAsync finds no stored exchange for the first
                // export.
                AfterCreateExchange += HandleAfterCreateExchange;
                // The get-latest handler is the entry point of the whole load pipeline: download,
                // import, placement and version refresh.
                GetLatestExchangeDetails += HandleGetLatestExchangeDetails;
                // Captured once here; later logins are not reflected in the auto-save key.
                _loggedInUserId = this.revitAPI.GetUserId();
            }

            Logger?.Debug("Exiting Constructor.", ".ctor");
            _uiManager = uiManager;
            // The family manager takes the installation path and logger from the static
            // PluginEntry, so this constructor needs the plugin to be initialised first.
            _familyManager = new ExchangeFamilyManager(revitAPI, uiManager, PluginEntry._installationPath, PluginEntry.Logger);
            _enableFDXLogs = ((ConnectorDefaults)_sDKOptions).EnableFDXLogging;
            // The monitor tracks which exchanges have model changes since their last export.
            // ValidateCanUpdateExchangeAsync queries it, and the export and delete paths clear its
            // flags.
            ExchangeUpdateMonitor = PluginEntry._thisApp.ExchangeUpdateMonitor;
        }

        /// <summary>
        /// Every collaborator is injected, including the monitor, installation path and logger.
        /// This constructor does not subscribe to the create or get-latest events, does not set
        /// PlatformAttributes on the client, and leaves FDX logging off and the user id empty.
        /// </summary>
        public ConnectorRevitModel(IClient client, IRevitAPI revitAPI, IExchangeUpdateMonitor exchangeUpdateMonitor, IConnectorUiManager uiManager, IRevitTask revitTask, string installationPath = null, ILogger logger = null) : base(client)
        {
            SDKBase = new SdkBase(this);
            // An injected logger wins over the SDK options logger. The family manager below
            // receives the raw argument, so it can get null even when Logger fell back to the
            // options logger.
            Logger = logger ?? _sDKOptions?.Logger;
            Storage = _sDKOptions?.Storage;
            // The safe cast leaves ProgressReporter null when the options are not
            // ConnectorDefaults. UpdateRevitDataAsync and GetRevitDataUpdates call it without a
            // null check.
            ProgressReporter = (_sDKOptions as ConnectorDefaults)?.ProgressReporter;
            DialogService = new WpfDialogService(Storage);
            RevitTask = revitTask;
            _uiManager = uiManager;
            this.revitAPI = revitAPI;
            _familyManager = new ExchangeFamilyManager(revitAPI, uiManager, installationPath, logger);
            ExchangeUpdateMonitor = exchangeUpdateMonitor;
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>
        /// The document.
        /// </value>
        public IRevitDocument Document => revitAPI.ActiveDocument;

        /// <summary>
        /// Set by either constructor and read throughout the export, delete and unload paths to
        /// clear or query modified flags and to pause document-change tracking.
        /// </summary>
        private IExchangeUpdateMonitor ExchangeUpdateMonitor { get; }
        
        /// <summary>
        /// Gets or sets the progress reporter.
        /// </summary>
        /// <value>
        /// The progress reporter.
        /// </value>
        internal IProgressReporter ProgressReporter { get; set; }

        /// <summary>
        /// Used only through GetValidExchangesAsync in GetValidExchanges, where it validates cached
        /// exchanges against the service.
        /// </summary>
        public BaseRevitConnector.ISDKBase SDKBase { get; set; }
        public ILogger Logger { get; internal set; }
        public IStorage Storage { get; internal set; }
        public IRevitTask RevitTask { get; internal set; }
        /// <summary>
        /// Internal setters let code in the same assembly swap these collaborators after
        /// construction.
        /// </summary>
        public IDialogService DialogService { get; internal set; }

        public bool IsLoggedIn()
        {
            return revitAPI.IsLoggedIn();
        }

        private void HandleBeforeCreateExchange(object sender, BeforeCreateExchangeEventArgs e)
        {
            // Paired with the StopTracking call for the same key in UpdateExchangeAsync. Only the
            // handler wired in the first constructor starts it.
            Metrics.StartTracking("TotalTime:CreateExchange");
        }

        /// <summary>
        /// Handles the create exchange event
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="AfterCreateExchangeEventArgs"/> instance containing the event data.</param>
        public void HandleAfterCreateExchange(object sender, AfterCreateExchangeEventArgs e)
        {
            // Copies the SDK's new DataExchange field by field into a local ExchangeStoreItem.
            // View id, filters, categories and commit state are not copied here;
            // UpdateRevitDataAsync fills them in during the first export.
            var dataExchange = e.DataExchange;
            var storeItem = new ExchangeStoreItem
            {             
                CollectionID = dataExchange.CollectionID,
                ExchangeID = dataExchange.ExchangeID,
                FileUrn = dataExchange.FileURN,
                FileVersionUrn = dataExchange.FileVersionId,
                LastModified = dataExchange.Updated,
                ProjectUrn = dataExchange.ProjectURN,
                ProjectType = dataExchange.ProjectType,
                FolderUrn = dataExchange.FolderURN,
                UserId = revitAPI.GetUserId(),
                Name = dataExchange.ExchangeTitle,
                Region = dataExchange.HubRegion,
                HubId = dataExchange.HubId,
                CreateTime = dataExchange.CreateTime,
                ExchangeDescription = dataExchange.ExchangeDescription,
                CreatedBy = dataExchange.CreatedBy,
                UpdatedBy = dataExchange.UpdatedBy,
                FolderPath = dataExchange.FolderPath,
                SchemaNamespace = dataExchange.SchemaNamespace,
                ExchangeThumbnail = dataExchange.ExchangeThumbnail,
                ProjectName = dataExchange.ProjectName,
                IsExchangeVisible = dataExchange.IsExchangeVisible
            };
            // The entry is only in memory at this point. It is written to document storage when
            // UpdateExchangeVersion calls UpdateLocalStorage after the first export.
            Globals.Exchanges.Add(storeItem);
            Logger?.Debug("Raised local storage event.", nameof(HandleAfterCreateExchange));
        }

        /// <summary>
        /// Removes the exchange's element map, its store entry and its modified flag, then persists
        /// storage. It returns whether the store entry was removed and leaves the exchange's
        /// elements in the model.
        /// </summary>
        public override async Task<bool> DeleteExchangeAsync(ExchangeItem exchangeItem)
        {
            Logger?.Debug("Starting Exchange Deletion.", nameof(DeleteExchangeAsync));
            
            // A read-only file both shows an error notification for five seconds and throws, so
            // callers must expect an exception rather than false.
            if (Document.IsReadOnlyFile)
            {
                _uiManager?.SendNotification(Properties.Resources.ReadOnlyFileOperation, NotificationType.Error, 5000);
                throw new InvalidOperationException(Properties.Resources.ReadOnlyFileOperation);
            }

            //Check if exchange exists
            var exchangeStoreItem = Globals.Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeItem.ExchangeID);

            // An exchange missing from the local store returns false before anything is changed,
            // not even the element map.
            if (exchangeStoreItem == null)
            {
                return false;
            }
            
            // The element map is removed before the store entry so the map is keyed by an exchange
            // id that is still known. The collection expression passes a one-element array.
            await revitAPI.RemoveExchangeElementMap([exchangeItem.ExchangeID] );
            
            Logger?.Debug("Found Exchange in local store. Proceeding to remove",
                nameof(DeleteExchangeAsync));

            // The entry was found just above, so Remove normally returns true; the result is still
            // what the method returns.
            var isExchangeRemoved = Globals.Exchanges.Remove(exchangeStoreItem);
            // Clearing the modified flag stops the monitor from reporting a deleted exchange as
            // ready for update.
            ExchangeUpdateMonitor.RemoveExchangeAsModified(exchangeItem.ExchangeID);

            // Storage is persisted on the Revit task and awaited. Failures there are logged and
            // swallowed, so the return value reflects only the in-memory removal.
            await RevitTask.RunAsync(async () =>
            {
                try
                {
                    await revitAPI.UpdateLocalStorage(true).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger?.Error(e.ToString(), nameof(DeleteExchangeAsync));
                }
            });

            Logger?.Debug("Raised local storage event.", nameof(DeleteExchangeAsync));
            return isExchangeRemoved;
        }

        /// <summary>
        /// Gets the exchange by its identifier.
        /// </summary>
        /// <param name="exchangeId">The exchange identifier.</param>
        internal async Task<Autodesk.DataExchange.Core.Models.DataExchange> GetExchangeByID(string exchangeId)
        {
            Logger?.Debug("Starting Exchange Retrieval by Id.", nameof(GetExchangeByID));
            // The store entry supplies the collection, exchange and hub ids needed to query the
            // service, and later the region and hub for the result.
            var exchangeStoreItem = Globals.Exchanges.Where(x => x.ExchangeID == exchangeId).FirstOrDefault();
            if (exchangeStoreItem == null)
            {
                Logger?.Error("No Exchange found.", nameof(GetExchangeByID));
                return null;
            }

            // CollectionId, ExchangeId and HubId together identify the exchange for
            // GetExchangeDetailsAsync.
            var dataExchangeIdentifier = new DataExchangeIdentifier
            {
                CollectionId = exchangeStoreItem.CollectionID,
                ExchangeId = exchangeStoreItem.ExchangeID,
                HubId = exchangeStoreItem.HubId
            };

            Autodesk.DataExchange.Models.ExchangeDetails exchange = null;
            Logger?.Debug("Fetching exchange details.", nameof(GetExchangeByID));
            try
            {
                // A thrown service error is logged and treated like an empty result, so callers
                // see null in both cases.
                exchange = (await Client.GetExchangeDetailsAsync(dataExchangeIdentifier)).ValueOrDefault;
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }

            if (exchange == null)
            {
                return null;
            }

            Logger?.Debug("Exchange details fetched successfully.", nameof(GetExchangeByID));
            // The result mixes server details (ids, title, times, URNs) with the region and hub id
            // from the local store. The description is blanked and IsValid is forced true.
            var dataExchange = new DataExchange
            {
                ExchangeID = exchange.ExchangeID,
                CollectionID = exchange.CollectionID,
                ExchangeTitle = exchange.DisplayName,
                ExchangeDescription = "",
                CreateTime = exchange.CreatedTime,
                FileVersionId = exchange.FileVersionUrn,
                Updated = exchange.LastModifiedTime,
                FileURN = exchange.FileUrn,
                FolderURN = exchange.FolderUrn,
                ProjectURN = exchange.ProjectUrn,
                ProjectType = exchange.ProjectType,
                HubRegion = exchangeStoreItem.Region,
                HubId = exchangeStoreItem.HubId,
                IsValid = true
            };
            // Side effect: the store entry's file version and modified time are refreshed from the
            // server. UpdateExchangeVersion relies on this before persisting storage.
            exchangeStoreItem.FileVersionUrn = exchange.FileVersionUrn;
            exchangeStoreItem.LastModified = exchange.LastModifiedTime;

            return dataExchange;
        }

        /// <summary>
        /// Get Cached Exchanges
        /// </summary>
        public override List<DataExchange> GetCachedExchanges()
        {
            // ToList takes a snapshot so that changes to Globals.Exchanges during enumeration do
            // not interfere. An empty store yields an empty list. Each store item maps to a new
            // DataExchange, including the read flag and external GUID.
            return Globals.Exchanges.ToList()?.Select((storeItem) =>
            {
                return new DataExchange()
                {
                    CollectionID = storeItem.CollectionID,
                    ExchangeID = storeItem.ExchangeID,
                    FileURN = storeItem.FileUrn,
                    FileVersionId = storeItem.FileVersionUrn,
                    Updated = storeItem.LastModified,
                    ProjectURN = storeItem.ProjectUrn,
                    ProjectType = storeItem.ProjectType,
                    FolderURN = storeItem.FolderUrn,
                    IsExchangeFromRead = storeItem.IsExchangeFromRead,
                    ExternalGuid = storeItem.ExternalGuid,
                    ExchangeTitle = storeItem.Name,
                    HubRegion = storeItem.Region,
                    HubId = storeItem.HubId,
                    CreateTime = storeItem.CreateTime,
                    ExchangeDescription = storeItem.ExchangeDescription,
                    CreatedBy = storeItem.CreatedBy,
                    UpdatedBy = storeItem.UpdatedBy,
                    FolderPath = storeItem.FolderPath,
                    SchemaNamespace = storeItem.SchemaNamespace,
                    ExchangeThumbnail = storeItem.ExchangeThumbnail,
                    ProjectName = storeItem.ProjectName,
                    IsExchangeVisible = storeItem.IsExchangeVisible
                };
            })?.ToList();
        }

        /// <summary>
        /// Get Exchanges
        /// </summary>
        public override async Task<List<DataExchange>> GetExchangesAsync(
            ExchangeSearchFilter exchangeSearchFilter)
        {
            // Validates the cached exchanges, then handles any that are neither valid nor
            // problematic as deleted on the server, asking the user whether to keep their
            // elements.
            List<DataExchange>? dataExchanges = GetCachedExchanges();

            // The first list holds exchanges the service confirmed. The second holds exchanges
            // whose own validation threw; these are treated as ignored rather than deleted.
            var (validExchanges, ignoreDataExchanges) = await GetValidExchanges(exchangeSearchFilter, dataExchanges);

            // The prompt path runs only when fewer exchanges came back valid than are cached. For
            // example, with 5 cached, 3 valid and 1 problematic, GetInvalidExchanges returns the
            // single remaining exchange.
            if (dataExchanges.Count > validExchanges.Count)
            {
                List<ExchangeItem> invalidExchangeItems =
                    GetInvalidExchanges(dataExchanges, validExchanges, ignoreDataExchanges);

                // When every missing exchange was problematic, nothing is offered for deletion and
                // no dialog appears.
                if (invalidExchangeItems.Count == 0)
                {
                    return validExchanges;
                }

                // Yes keeps the model elements: only the store entries and element maps are
                // dropped. No unloads the exchanges through the document.
                bool keepElements = GetUserPreferenceForDeletedExchanges(invalidExchangeItems);

                try
                {
                    if (keepElements)
                    {
                        await UnloadExchangesFromElementAsync(invalidExchangeItems);
                    }
                    else
                    {
                        await revitAPI.ActiveDocument.UnloadExchangesAsync(invalidExchangeItems);
                    }
                }
                catch (Exception e)
                {
                    // Unload failures are logged; the valid list is still returned so the UI can
                    // show it.
                    Logger?.Error(e);
                }
            }

            return validExchanges;
        }
        
        /// <summary>
        /// Builds the exchange deleted message.
        /// </summary>
        /// <param name="invalidExchangeItems">The invalid exchange items.</param>
        /// <returns>The formatted message string.</returns>
        internal string BuildExchangeDeletedMessage(List<ExchangeItem> invalidExchangeItems)
        {
            // Assembles the dialog text: a header, one bullet per exchange name, the keep-data
            // question, and two note bullets.
            var messageBuilder = new StringBuilder();
            messageBuilder.AppendLine(Properties.Resources.TheFollowingExchangesHaveBeenDeletedFromForma);
            messageBuilder.AppendLine();

            foreach (ExchangeItem exchangeItem in invalidExchangeItems)
            {
                // Each invalid exchange is listed by display name, indented with a bullet.
                messageBuilder.AppendLine($"  • {exchangeItem.Name}");
            }

            messageBuilder.AppendLine();
            messageBuilder.AppendLine(Properties.Resources.WouldYouLikeToKeepTheAssociatedDataInYourModel);
            messageBuilder.AppendLine();
            messageBuilder.AppendLine(Properties.Resources.Note);
            messageBuilder.AppendLine("  • " + Properties.Resources.ClearLoadedExchangeData);
            messageBuilder.AppendLine("  • " + Properties.Resources.ConnectorRemovedSourcePreserved);

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Gets the user preference for deleted exchanges.
        /// </summary>
        /// <param name="invalidExchangeItems">The invalid exchange items.</param>
        /// <returns>True if user wants to keep the elements, false otherwise</returns>
        private bool GetUserPreferenceForDeletedExchanges(List<ExchangeItem> invalidExchangeItems)
        {
            // Test harness support: Check if preference is pre-configured
            var exchangeDeletedUIArgs = ConnectorAPI?.GetSuppressUIArgs<ExchangeDeletedDialogUIArgs>();

            // Suppress-UI arguments, when configured, answer the question directly so no modal
            // dialog blocks an automated run.
            if (exchangeDeletedUIArgs != null)
            {
                return exchangeDeletedUIArgs.KeepAssociatedElements;
            }

            // Normal operation: Show message dialog
            string message = BuildExchangeDeletedMessage(invalidExchangeItems);
            // A modal Yes/No box on the calling thread. It blocks until the user answers.
            var dialogResult = MessageBox.Show(
                message,
                Properties.Resources.ExchangeDeletedInForma,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            // Only an explicit Yes keeps the elements; any other result unloads them.
            return dialogResult == MessageBoxResult.Yes;
        }

        /// <summary>
        /// To get valid exchanges
        /// </summary>
        internal async Task<(List<DataExchange>, List<DataExchange>)> GetValidExchanges(
            ExchangeSearchFilter exchangeSearchFilter, List<DataExchange> dataExchanges)
        {
            var problematicExchanges = new List<DataExchange>();
            var validExchanges = new List<DataExchange>();
            // Tracks whether the one-shot batch validation failed, which switches to per-exchange
            // validation.
            bool retry = false;
            try
            {
                // First attempt: validate all cached exchanges in one call. If it throws, the
                // assignment never happens and validExchanges stays the empty list created above.
                validExchanges = await SDKBase.GetValidExchangesAsync(exchangeSearchFilter, dataExchanges);
            }
            catch (Exception ex)
            {
                // A failed batch is logged and triggers the per-exchange retry below.
                retry = true;
                Logger?.Error(ex);
            }

            // Each exchange is validated alone, so a single bad exchange cannot hide the others.
            // For example, with 4 exchanges where the batch throws and exchange 2 also throws
            // alone, the other three can come back valid and exchange 2 lands in
            // problematicExchanges.
            if (retry)
            {
                //If the above logic fails then we need to validate individually to get a list of problematic exchanges
                foreach (DataExchange exchange in dataExchanges)
                {
                    try
                    {
                        var exchanges = await SDKBase.GetValidExchangesAsync(exchangeSearchFilter,
                            new List<DataExchange>() { exchange });
                        validExchanges.AddRange(exchanges);
                    }
                    catch (Exception e)
                    {
                        // A problematic exchange is later treated as ignored by
                        // GetInvalidExchanges, so its user is not prompted to delete it.
                        problematicExchanges.Add(exchange);
                        Logger?.Error(e);
                    }
                }
            }

            return (validExchanges, problematicExchanges);
        }

        /// <summary>
        /// Gets the exchanges that are neither valid nor ignored.
        /// </summary>
        /// <param name="dataExchanges">All cached exchanges.</param>
        /// <param name="validExchanges">The valid exchanges.</param>
        /// <param name="ignoreDataExchanges">The exchanges to ignore.</param>
        internal List<ExchangeItem> GetInvalidExchanges(List<DataExchange> dataExchanges,
            List<DataExchange> validExchanges, List<DataExchange> ignoreDataExchanges)
        {
            // Compares by ExchangeID only. For example, cached {A, B, C}, valid {A} and ignored
            // {C} yield one invalid item for B.
            var invalidExchangeItems = new List<ExchangeItem>();

            foreach (var dataExchange in dataExchanges)
            {
                // Skip if this exchange is in the ignore list (don't prompt for unsupported exchanges)
                bool isIgnored = ignoreDataExchanges.Exists(ex => ex.ExchangeID == dataExchange.ExchangeID);
                
                // Skip if this exchange is already in the valid list
                bool isValid = validExchanges.Exists(ex => ex.ExchangeID == dataExchange.ExchangeID);
                
                // Only mark as invalid if it's NOT ignored AND NOT valid
                if (!isIgnored && !isValid)
                {
                    // Only id, name and read flag are copied, which is what the unload and dialog
                    // paths read.
                    invalidExchangeItems.Add(new ExchangeItem
                    {
                        ExchangeID = dataExchange.ExchangeID,
                        Name = dataExchange.ExchangeTitle,
                        IsExchangeFromRead = dataExchange.IsExchangeFromRead,
                    });
                }
            }

            return invalidExchangeItems;
        }

        /// <summary>
        /// Validate Create Exchange Async
        /// </summary>
        public override Task<IEnumerable<string>> ValidateCanCreateExchangeAsync()
        {
            // Returns a list of user-facing messages; an empty list lets creation proceed.
            // Read-only, family, empty-view and save-cancelled cases return at once. Missing 3D
            // view, empty selection and missing view id accumulate.
            var validationResult = new List<string>();

            if (Document.IsReadOnlyFile)
            {
                validationResult.Add(RevitConnector.Properties.Resources.ReadOnlyFileOperation);
                return Task.FromResult<IEnumerable<string>>(validationResult);
            }

            // Check if the active document is a family document
            if (revitAPI.Application.ActiveUIDocument.Document.IsFamilyDocument)
            {
                validationResult.Add("The Create Exchange operation is not supported for Family Documents.");
                return Task.FromResult<IEnumerable<string>>(validationResult);
            }

            // The selection must be captured here, before ClearDocumentSelection below, because
            // the selection filter paths during the first export read it.
            _selectedElementIds = revitAPI.Application.ActiveUIDocument.Selection.GetElementIds();
            // The advanced options decide the gate, not the Revit selection: the element count
            // shown in the form is what is checked.
            var options = _uiManager.GetAdvancedCreateOptions();

            // Gate on the element count of the advanced options, not the selection.
            if (!Document.IsFamilyDocument && options.ElementCount == 0 && options.LinkedDocumentCount == 0)
            {
                // Blocks only when the form shows 0 elements and 0 linked documents. A view with 0
                // elements but 1 linked document passes.
                validationResult.Add(
                    "Cannot create exchange — the selected view is empty.");
                return Task.FromResult<IEnumerable<string>>(validationResult);
            }

            // Check if we have a 3D view available - needed for default visibility restoration
            if (revitAPI.Application.ActiveUIDocument.Document.GetDefault3DView() == null)
            {
                // The 3D view is needed later to restore visibility and to host temporary element
                // filters for non-3D views. Its absence is reported but does not stop the
                // remaining checks.
                validationResult.Add("Exchange cannot be created because no 3D view is available. Add a 3D view and try again.");
            }

            if (options.SelectedFilter == FilterType.Selection && _selectedElementIds.Count == 0)
            {
                // Applies only to the Selection filter. For example, choosing Selection with
                // nothing selected in Revit adds this message even when the form shows elements.
                validationResult.Add("Please select element(s) before using 'Selection' option.");
            }

            // Clearing the selection after it has been captured leaves the Revit UI without a
            // highlighted selection during the export.
            revitAPI.ClearDocumentSelection();

            if (string.IsNullOrEmpty(options.SelectedViewId))
            {
                // A missing view id is reported; without one the first export falls back to the
                // active graphical view.
                validationResult.Add(Resources.Select3DView);
            }

            var document = Document;
            // && binds tighter than ||, so this reads as (modified and not modifiable) or no file
            // path. For example, a never-saved document with an empty PathName always goes through
            // the auto-save prompt.
            if (document.IsModified && !document.IsModifiable || string.IsNullOrEmpty(document.PathName))
            {
                // False means the user declined to save or dismissed Save As. That aborts
                // validation with a single message.
                if (!AutoSaveDocument(document))
                {
                    validationResult.Add(RevitConnector.Properties.Resources.OperationCanceled_FileNotSaved);
                    return Task.FromResult<IEnumerable<string>>(validationResult);
                }
            }

            // A modified document that can still be changed, or a busy Revit, means an edit is in
            // progress; the export would conflict with it.
            if ((document.IsModified && document.IsModifiable) || revitAPI.IsRevitBusy())
            {
                // A command is already running. Add it to the validation result
                validationResult.Add(Resources.DocumentInEditMode);
            }

            return Task.FromResult<IEnumerable<string>>(validationResult);
        }
    
        /// <summary>
        /// Automatically saves the specified Revit document if needed.
        /// </summary>
        private bool AutoSaveDocument(IRevitDocument document)
        {
            // Hides the connector UI while save dialogs may appear and restores it in finally on
            // every path, including exceptions.
            try
            {
                _uiManager?.HideConnectorUi();
                // Check for existing auto-save preference first (works in both normal mode and test harness)
                var isAutoSaved = Storage.Get<AutoSave>("AutoSaveDocuments" + _loggedInUserId, true);
                
                // The preference is stored under "AutoSaveDocuments" plus the user id. When it
                // says always save, the document is saved without asking.
                if (isAutoSaved != null && isAutoSaved.IsAutoSave)
                {
                    // User has previously chosen to always save automatically
                    SaveDocument(document);
                }
                else
                {
                    // Show dialog for user to choose
                    // ShowSaveDocumentDialog handles test harness args internally
                    bool? save = ShowSaveDocumentDialog();
                    // A null answer (no dialog service or a closed dialog) counts as declining,
                    // and the method returns false.
                    if (save ?? false)
                    {
                        SaveDocument(document);
                    }
                    else
                    {
                        return false;
                    }
                }

                // SaveDocument swallows its own errors, so the file path is checked after saving.
                // An empty path means Save As was dismissed, and the connector must not proceed.
                if (string.IsNullOrWhiteSpace(document.PathName))
                {
                    // User dismissed Save As without picking a filename: don't open the connector.
                    return false;
                }
            }
            catch (Exception e)
            {
                // An exception is logged and the method still reaches return true, so validation
                // continues as if the save succeeded.
                Logger?.Error(e);
            }
            finally
            {
                _uiManager?.RestoreConnectorUi();
            }

            return true;
        }

        /// <summary>
        /// Validate Update Exchange Async
        /// </summary>
        public override Task<IEnumerable<string>> ValidateCanUpdateExchangeAsync(
            Dictionary<string, object> parameters)
        {
            // Same message-list contract as create validation. It adds checks that the stored
            // exchange's view still exists and that the monitor has seen changes since the last
            // export.
            var validationResult = new List<string>() { };
            ExchangeStoreItem? storedExchange = null;
            if (Document.IsReadOnlyFile)
            {
                validationResult.Add(RevitConnector.Properties.Resources.ReadOnlyFileOperation);
                return Task.FromResult<IEnumerable<string>>(validationResult);
            }

            // Clears the Revit selection before any check, so a selection left from earlier does
            // not affect the update.
            revitAPI.ClearDocumentSelection();
            
            // The exchange id arrives in the parameters dictionary under the Resources.ExchangeId
            // key. Without it, storedExchange stays null and the view-based checks are skipped.
            if (parameters.ContainsKey(Resources.ExchangeId))
            {
                var exchangeId = parameters[Resources.ExchangeId] as string;
                ExchangeUpdateMonitor.IsExchangeReadyForUpdate(exchangeId);
                storedExchange = Globals.Exchanges.Where(x => x.ExchangeID == exchangeId).FirstOrDefault();
            }

            var document = Document;

            // Check if the view is deleted from the model then update wont work.
            if (storedExchange != null && storedExchange.ViewId != -1)
            {
                // A ViewId of -1 means no view has been recorded yet. Otherwise the stored view
                // must still resolve in the document, or the update is refused at once.
                var viewElement = document.GetElement(storedExchange.ViewId);
                if (viewElement == null)
                {
                    validationResult.Add("This Data Exchange won't update as the relevant view is deleted from the Revit file");
                    return Task.FromResult<IEnumerable<string>>(validationResult);
                }
            }
            
            // Check if we have a 3D view available - needed for default visibility restoration
            if (revitAPI.Application.ActiveUIDocument.Document.GetDefault3DView() == null)
            {
                // The same 3D view requirement as create, but here it stops validation at once.
                validationResult.Add("Exchange cannot be created/updated because no 3D view is available. Add a 3D view and try again.");
                return Task.FromResult<IEnumerable<string>>(validationResult);
            }

            // Same auto-save gate as create validation: (modified and not modifiable) or unsaved.
            if (document.IsModified && !document.IsModifiable || string.IsNullOrEmpty(document.PathName))
            {
                if (!AutoSaveDocument(document))
                {
                    validationResult.Add(RevitConnector.Properties.Resources.OperationCanceled_FileNotSaved);
                    return Task.FromResult<IEnumerable<string>>(validationResult);
                }
            }

            // Adds the edit-mode message but keeps going, so the ready-for-update check below sees
            // a non-empty list.
            if ((document.IsModified && document.IsModifiable) || revitAPI.IsRevitBusy())
            {
                // A command is already running. Add it to the validation result
                validationResult.Add(Resources.DocumentInEditMode);
            }

            if (storedExchange != null && storedExchange.ViewId != -1 && !document.IsFamilyDocument)
            {
                // Check whether there isn't any changes in View Document
                if (!ExchangeUpdateMonitor.IsExchangeReadyForUpdate(storedExchange.ExchangeID) && validationResult.Count == 0)
                {
                    // The "not modified" message is added only when no other message exists. For
                    // example, an unchanged view in a busy Revit reports only the edit-mode
                    // message.
                    validationResult.Add(Resources.ViewNotModifiedMessage);
                }
            }
            else
            {
                // This information is logged whenever the branch above is not taken: no stored
                // exchange, a ViewId of -1, or a family document.
                Logger?.Information("Exchange information not found in the local store.", nameof(ValidateCanUpdateExchangeAsync));
            }

            return Task.FromResult<IEnumerable<string>>(validationResult);
        }

        /// <summary>
        /// Save the document
        /// </summary>
        private void SaveDocument(IRevitDocument document)
        {
            try
            {
                // A document that has never been saved goes through Save As; otherwise it is saved
                // in place. Errors are logged only, so callers check PathName afterwards.
                if (!document.IsDocumentSaved())
                {
                    document.DocumentSaveAs();
                }
                else
                {
                    document.Save();
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }
        }

        private bool? ShowSaveDocumentDialog()
        {
            // Suppress-UI arguments answer the save question in automated runs without showing a
            // dialog.
            var saveUIArgs = ConnectorAPI?.GetSuppressUIArgs<SaveRevitDocumentDialogUIArgs>();
            if (saveUIArgs != null)
            {
                return saveUIArgs.SaveAs;
            }

            // Returns null when no dialog service exists. Callers treat null as declining to save.
            return DialogService?.ShowSaveDocumentDialog(_loggedInUserId, _uiManager?.GetUiWindowHandle());
        }

        /// <summary>
        /// Updates the exchange.
        /// </summary>
        public override async Task UpdateExchangeAsync(ExchangeItem exchangeItem,
            CancellationToken cancellationToken = default)
        {
            // The metric is stopped below whether the export succeeds or fails.
            Metrics.StartTracking("TotalTime:UpdateExchangeAsync");
            Logger?.Debug("Initiate Update Exchange", nameof(UpdateExchangeAsync));
            // Brings the Revit main window to the foreground and sends it a keyboard event before
            // any export work starts.
            revitAPI.SetForegroundWindow(revitAPI.Application.MainWindowHandle);
            revitAPI.SendKeyboardEvent(27, 0, 1, 0);
            // Cancellation is checked before work is queued on the Revit task, so a cancelled
            // request changes nothing.
            cancellationToken.ThrowIfCancellationRequested();
            
            // The Revit-side work returns its exception instead of throwing it. That lets both
            // metrics be stopped before the exception is rethrown below.
            var exception = await RevitTask.RunAsync(async () =>
            {
                try
                {
                    await UpdateRevitDataAsync(exchangeItem, cancellationToken);
                }
                catch (Exception e)
                {
                    Logger?.Error(e);
                    return e;
                }

                return null;
            }).ConfigureAwait(false);

            if (exception == null)
            {
                try
                {
                    // The version refresh runs only after a successful export. An exception thrown
                    // here propagates after logging, but UpdateExchangeVersion catches its own
                    // errors.
                    await UpdateExchangeVersion(exchangeItem).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger?.Error(e);
                    throw e;
                }
            }

            Metrics.StopTracking("TotalTime:UpdateExchangeAsync");
            // Stops the create metric started by HandleBeforeCreateExchange, so a first export
            // ends the create timing too.
            Metrics.StopTracking("TotalTime:CreateExchange");
            if (exception != null)
            {
                // Rethrown only after the metrics are stopped.
                throw exception;
            }
        }

        /// <summary>
        /// Applies temporary view filters, exports the model (full or incremental), records the
        /// element map, and commits everything in one transaction group. The finally block undoes
        /// the temporary view changes whatever the outcome.
        /// </summary>
        private async Task UpdateRevitDataAsync(ExchangeItem exchangeItem, CancellationToken cancellationToken)
        {
            Logger?.Debug("Received Revit Context request for Update", nameof(UpdateRevitDataAsync));
            // Tracks whether this run was the first full export. It is passed to analytics, which
            // then uses the create form's element count.
            var isFirstTimeExchangeCreated = false;
            var isExchangeCreated = false;
            
            // Ensure consistent ExchangeID is used for map creation/update
            var storedExchange = Globals.Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeItem.ExchangeID);
            var fDXExportOptions = revitAPI.Factory.CreateFDXExportOptions();
            // The region saved in the store takes precedence over the region on the incoming
            // exchange item.
            fDXExportOptions.Region = storedExchange?.Region ?? exchangeItem.HubRegion;
            var document = Document;
            IRevitView? selectedView = null;

            // Progress steps are marked complete as the export stages finish. A null manager skips
            // all marking.
            var progressMgr = Client.ProgressStepsManager;
            
            // Get all views from the document
            var allViews = revitAPI.Factory.CreateElementCollector(document)
                .OfClass<IRevitView>()
                .Cast<IRevitView>()
                .Where(view => !view.IsTemplate)
                .OrderBy(x => x.Name)
                .ToList();

            // Filled from the chosen or default 3D view before export. It becomes the exchange
            // element map if the export succeeds.
            var allElementsInView = new List<IRevitElementId>();
            // Starts empty so the finally block can safely inspect it even when no filter was
            // applied.
            var viewStateSnapshot = ViewStateSnapshot.Empty();
            // The group brings every transaction below into one undoable unit. The catch blocks
            // roll it back if it is still open.
            var revitTransactionGroup = revitAPI.Factory.CreateTransactionGroup(document, "Create exchange");
            // Stays null except on a first export, where it holds the form's element count for
            // analytics.
            long? createFormElementCountAtExportStart = null;
            
            try
            {
                revitTransactionGroup.Start();
                // Paired with DisableToggleProgressEvent in the finally block.
                ProgressReporter.EnabledToggleProgressEvent(cancellationToken, nameof(UpdateRevitDataAsync));
               
                if (_enableFDXLogs)
                {
                    var guid = Guid.NewGuid().ToString();
                    // The export log goes to FDXLogPath, then a folder named by the exchange id,
                    // then a new GUID with a .json extension.
                    string logDirectory =
                        Directory.CreateDirectory(Path.Combine(PluginEntry.FDXLogPath, storedExchange.ExchangeID))
                            .FullName;
                    fDXExportOptions.LogVerbosity = RevitFDXLogVerbosity.All;
                    fDXExportOptions.LogOutputPath = logDirectory + "\\" + guid + ".json";
                    Logger?.Debug($"Logging export logs for {storedExchange.FileUrn} to {storedExchange.ExchangeID}\\{guid}.json",
                        nameof(UpdateRevitDataAsync));
                }

                // Declare viewId with default value
                long viewId = 0;
                
                cancellationToken.ThrowIfCancellationRequested();
                // Options are read while the form still holds the user's choices for this run.
                var options = _uiManager.GetAdvancedCreateOptions();
                
                // The Revit Link choice can only change while the exchange has no commits.
                if (storedExchange?.HasCommits == false && options.IsRvtLinked)
                {
                    // The link-exclusion choice can change only while the exchange has no commits.
                    // The == false comparison is false when storedExchange is null, so nothing is
                    // written then.
                    storedExchange.ExcludeRvtLink = options.ExcludeRvtLink;
                }

                // Process based on whether this is an existing exchange or first time
                if (storedExchange?.ViewId != -1)
                {
                    // Existing exchange - restore previous filtering settings
                    viewId = ProcessExistingExchangeView(storedExchange, allViews, fDXExportOptions, ref viewStateSnapshot);
                    // Existing-exchange branch: a stored view id is reused with its stored filter
                    // mode. If the view no longer exists among the non-template views,
                    // selectedView stays null and the finally block skips the view cleanup.
                    selectedView = allViews.FirstOrDefault(view => view.Id.Value == viewId);
                }
                else
                {
                    // First time update or no existing view ID - get the exchange view from the connector UI
                    viewId = ProcessFirstUpdateExchange(storedExchange, allViews, fDXExportOptions, ref viewStateSnapshot, out selectedView);
                    // First-time branch: ProcessFirstUpdateExchange records the chosen view id in
                    // the store item, so later updates take the existing-exchange branch above.
                    isExchangeCreated = true;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // The URL is built from the stored collection id and file URN; see
                // ConstructExchangeApiUrl.
                string exchangeApiUrl = ConstructExchangeApiUrl(storedExchange.CollectionID, storedExchange.FileUrn);

                // Get elements from the default 3D view
                if (storedExchange.Default3DViewId != -1)
                {
                    // Non-3D filter paths record a default 3D view holding the isolating element
                    // filter. When one is recorded, the export and the element map both use that
                    // 3D view.
                    allElementsInView = GetAllElementsFromView(revitAPI.Factory.CreateElementId(storedExchange.Default3DViewId));
                    fDXExportOptions.ViewId = revitAPI.Factory.CreateElementId(storedExchange.Default3DViewId);
                }
                else
                {                    
                    // Without a recorded 3D view, the export uses the selected or fallback view
                    // directly.
                    allElementsInView = GetAllElementsFromView(revitAPI.Factory.CreateElementId(viewId));
                    fDXExportOptions.ViewId = revitAPI.Factory.CreateElementId(viewId);
                }
                
                // No commits yet means this is the first full export of the exchange.
                if (!storedExchange.HasCommits)
                {
                    // Capture the create form's current element count for the analytics fallback.
                    try
                    {
                        // The form count is read defensively; a failure only logs, and analytics
                        // then falls back to other counts.
                        createFormElementCountAtExportStart = _uiManager?.GetAdvancedCreateOptions()?.ElementCount;
                    }
                    catch (Exception ex)
                    {
                        Logger?.Debug("Could not capture create form element count for ADP at export start: " + ex.Message,
                            nameof(UpdateRevitDataAsync));
                    }

                    var exportOptions = _uiManager.GetAdvancedCreateOptions();
                    // The room choice is stored on the exchange here and reused unchanged by every
                    // later incremental export.
                    fDXExportOptions.ExportRooms = storedExchange.ExportRooms = exportOptions.ExportRooms;
                    isFirstTimeExchangeCreated = true;
                    // Ignoring reference loops lets Newtonsoft serialize the export options even
                    // when they refer back to themselves. The JSON is used only in messages.
                    var settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                    };
                    var serializedObject = JsonConvert.SerializeObject(fDXExportOptions, Formatting.Indented,
                        settings);
                    cancellationToken.ThrowIfCancellationRequested();
                    // Export returns false on failure. The result is checked only after the
                    // progress steps are marked, so they are marked complete either way.
                    var exportOutcome = document.Export(exchangeApiUrl, fDXExportOptions);

                    progressMgr?.GetProgressStep(ProgressStepId.TranslateModel)?.MarkAsComplete();
                    progressMgr?.GetProgressStep(ProgressStepId.UploadModelData)?.MarkAsComplete();
                    cancellationToken.ThrowIfCancellationRequested();
                    // Cancellation is checked between export and the failure check, so a cancelled
                    // run throws OperationCanceledException rather than the export error.
                    if (!exportOutcome)
                    {
                        throw new Exception($"Error exporting data. ExchangeUrn: {exchangeApiUrl}, " +
                                            $"ExportOptions: {serializedObject}");
                    }

                    Logger?.Debug($"Exchange Creation successful. Details: Document Title: {document.Title}, URN: {exchangeApiUrl}, " +
                                        $"ExportOptions: {serializedObject} ",
                        nameof(UpdateRevitDataAsync));

                    // Marked here so that the map failure path and the catch blocks below know
                    // whether the exchange already has server data.
                    storedExchange.HasCommits = true;
                    isExchangeCreated = true;
                }
                else
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    isFirstTimeExchangeCreated = false; // Subsequent updates are incremental
                    fDXExportOptions.ExportRooms = storedExchange.ExportRooms;
                    // Incremental export sends only changes and reuses the stored room setting
                    // instead of the current form value.
                    fDXExportOptions.IsIncrementalExport = true; // Only set this when NOT first time
                    var exportOutcome = document.Export(exchangeApiUrl, fDXExportOptions);

                    progressMgr?.GetProgressStep(ProgressStepId.TranslateModel)?.MarkAsComplete();
                    progressMgr?.GetProgressStep(ProgressStepId.UploadModelData)?.MarkAsComplete();
                    if (!exportOutcome)
                    {
                        // Serialization happens only on failure, to keep the successful
                        // incremental path free of that cost.
                        var settings = new JsonSerializerSettings
                        {
                            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
                        };
                        var serializedObject =
                            JsonConvert.SerializeObject(fDXExportOptions, Formatting.Indented, settings);
                        throw new Exception($"Error exporting incremental data. Document Title: {document.Title}, " +
                                            $"ExchangeUrn: {exchangeApiUrl}, ExportOptions: {serializedObject}");
                    }

                    isExchangeCreated = true;
                }

                // Clears the modified flag once the export succeeded, so the next validation waits
                // for new model changes.
                ExchangeUpdateMonitor.RemoveExchangeAsModified(exchangeItem.ExchangeID);
                Logger?.Debug(
                    "Completed Updating Exchange. Raising Local Store event",
                    nameof(UpdateRevitDataAsync));
                //Update Map
                if (isExchangeCreated)
                {
                    try
                    {
                        try
                        {
                            // Document-change tracking is turned off around the map write and
                            // turned back on in the inner finally, even when the write fails.
                            ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                            using (var updateMapTransaction =
                                   revitAPI.Factory.CreateTransaction(document, "Updating Exchange Element Map"))
                            {
                                updateMapTransaction.Start();
                                // The map stores plain element id values collected from the view
                                // before the export.
                                var elementIds = allElementsInView.Select(n => n.Value).ToList();
                                ExchangeElementMap.UpdateExchangeElementMap(document, exchangeItem.ExchangeID, elementIds);
                                // If the map transaction does not commit, the commit flag is
                                // cleared and a Revit cancel exception is thrown. The outer catch
                                // blocks then roll back the group.
                                if (updateMapTransaction.Commit() != RevitTransactionStatus.Committed)
                                {
                                    if (storedExchange.HasCommits)
                                    {
                                        // If the update fails then the exchange will not have any commits as it will be rolled back.
                                        storedExchange.HasCommits = false;
                                    }

                                    throw new Autodesk.Revit.Exceptions.OperationCanceledException("The operation was canceled.");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Logger?.Error(e);
                            throw;
                        }
                        finally
                        {
                            ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger?.Error(e);
                        throw;
                    }
                }

                // Analytics run before the group commit and swallow their own errors, so they
                // cannot stop the commit.
                SendCreateConnectorAdpAnalytics(exchangeItem?.ExchangeID, isFirstTimeExchangeCreated, createFormElementCountAtExportStart);
                // Committing the group makes the filter and map changes one undo step in Revit.
                revitTransactionGroup.Commit();
            }
            catch (OperationCanceledException e)
            {
                // Rolls back only a group that started and has not yet ended.
                if(revitTransactionGroup.HasStarted() && !revitTransactionGroup.HasEnded())
                {
                    revitTransactionGroup.RollBack();
                }
                // An exchange that never received data is dropped from the local store so that no
                // empty entry remains.
                if(!storedExchange.HasCommits)
                {
                    Globals.RemoveExchange(exchangeItem.ExchangeID);
                }
                Logger?.Error(e);
                throw e;
            }
            catch (Exception e)
            {
                if(revitTransactionGroup.HasStarted() && !revitTransactionGroup.HasEnded())
                {
                    revitTransactionGroup.RollBack();
                }
                if(!storedExchange.HasCommits)
                {
                    Globals.RemoveExchange(exchangeItem.ExchangeID);
                }
                Logger?.Error(e);
                // Other failures are wrapped in a generic exception whose inner exception is the
                // cause.
                throw new Exception("Error occurred during exchange update", e);
            }
            finally
            {
                // Move due to deadlock concern with SetForegroundWindow 
                try
                {
                    // Cleanup runs on the Revit task and is awaited, after the catch blocks have
                    // already run.
                    await RevitTask.RunAsync(() =>
                    {
                        // Clean up temporary view configuration changes
                        ProgressReporter.DisableToggleProgressEvent();
                        
                        // Cleanup needs the view that was filtered. When selectedView is null,
                        // only the progress toggle and the stored selection are reset.
                        if (selectedView != null)
                        {
                            ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                            // All view restorations share one transaction. Each step catches its
                            // own errors so that one failure does not skip the others.
                            using (var transaction = revitAPI.Factory.CreateTransaction(document, "Disable Temporary View Mode"))
                            {
                                transaction.Start();
                            
                                // 1. Delete temporary view filter if created
                                if (viewStateSnapshot.TemporaryFilterId != null && !viewStateSnapshot.TemporaryFilterId.Equals(revitAPI.Factory.InvalidElementId))
                                {
                                    try
                                    {
                                        // Deletes the temporary element or parameter filter
                                        // created by the filter paths. An invalid element id marks
                                        // that no filter was made.
                                        document.Delete(viewStateSnapshot.TemporaryFilterId);
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger?.Error($"Failed to delete temporary view filter: {ex.Message}", nameof(UpdateRevitDataAsync));
                                    }
                                }
                            
                                // 2. Disable temporary hide/isolate mode
                                try
                                {
                                    // Ends the temporary hide/isolate mode on the selected view,
                                    // which undoes HideCategoryTemporary and
                                    // IsolateElementsTemporary.
                                    selectedView.DisableTemporaryViewMode(RevitTemporaryViewMode.TemporaryHideIsolate);
                                }
                                catch (Exception ex)
                                {
                                    Logger?.Error($"Failed to disable temporary view mode: {ex.Message}", nameof(UpdateRevitDataAsync));
                                }
                            
                                // 3. Restore original category visibility in 3D view
                                if (storedExchange.Default3DViewId != -1 && (viewStateSnapshot.HiddenCategoryIds?.Count > 0 || viewStateSnapshot.DisabledFilterIds?.Count > 0))
                                {
                                    // The categories and filters were changed on the recorded
                                    // default 3D view, not the selected view, so that view is
                                    // looked up again here.
                                    var original3DView = document.GetElement(storedExchange.Default3DViewId) as IRevitView3D;
                                    if (original3DView != null)
                                    {
                                        if (viewStateSnapshot.HiddenCategoryIds?.Count > 0)
                                        {
                                            try
                                            {
                                                // Makes visible again the categories that
                                                // MakeSureCategoryIsVisibleInTheView reported as
                                                // hidden before.
                                                original3DView.ResetCategoryVisibilityInView(viewStateSnapshot.HiddenCategoryIds);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger?.Error($"Failed to reset category visibility: {ex.Message}", nameof(UpdateRevitDataAsync));
                                            }
                                        }
                                    
                                        // Re-enable any filters that were disabled
                                        if (viewStateSnapshot.DisabledFilterIds?.Count > 0)
                                        {
                                            try
                                            {
                                                // Turns back on the view filters that DisableFilters
                                                // switched off before the element filter was
                                                // applied.
                                                original3DView.EnableFilters(viewStateSnapshot.DisabledFilterIds);
                                            }
                                            catch (Exception ex)
                                            {
                                                Logger?.Error($"Failed to re-enable filters: {ex.Message}", nameof(UpdateRevitDataAsync));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Logger?.Warning($"Failed to retrieve 3D view with ID {storedExchange.Default3DViewId} during rollback", nameof(UpdateRevitDataAsync));
                                    }
                                }
                            
                                // Restore original visibility filter states
                                if (viewStateSnapshot.OriginalFilterStates.Count > 0)
                                {
                                    // Filter states are restored on the stored exchange view, only
                                    // when the snapshot recorded any.
                                    try
                                    {
                                        var originalNonViewElement = document.GetElement(storedExchange.ViewId) as IRevitView;
                                        if (originalNonViewElement != null)
                                        {
                                            originalNonViewElement.RestoreOriginalFilters(viewStateSnapshot.OriginalFilterStates);
                                        }
                                        else
                                        {
                                            Logger?.Warning($"Failed to retrieve view with ID {storedExchange.ViewId} for visibility filter restoration", nameof(UpdateRevitDataAsync));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger?.Error($"Failed to restore visibility filter states: {ex.Message}", nameof(UpdateRevitDataAsync));
                                    }
                                }
                            
                                transaction.Commit();
                            }
                            // Change tracking is restored after the cleanup transaction closes, so
                            // cleanup edits are not treated as model changes.
                            ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                        }
                        
                        // Clear the selected elements stored for selection filter
                        _selectedElementIds?.Clear();
                    }).ConfigureAwait(false);

                    // The finalize step is marked only when the cleanup did not throw. A cleanup
                    // failure is logged and never replaces the export's own exception.
                    progressMgr?.GetProgressStep(ProgressStepId.FinalizeExchange)?.MarkAsComplete();
                }
                catch (Exception finallyEx)
                {
                    // Log and swallow finalization errors to ensure the original exception (if any)
                    // is preserved and not overwritten by an exception thrown from this block.
                    Logger.Error(finallyEx);
                }
            }
        }

        /// <summary>
        /// Gets all element IDs from the specified view.
        /// </summary>
        /// <param name="viewId">The view ID to get elements from.</param>
        /// <returns>List of element IDs in the view.</returns>
        private List<IRevitElementId> GetAllElementsFromView(IRevitElementId viewId)
        {
            try
            {
                var document = Document;
                // The collector is scoped to the view, then narrowed to displayable elements. Any
                // failure is logged and yields an empty list, which gives an empty element map.
                return revitAPI.Factory.CreateElementCollector(document, viewId)
                    .Cast<IRevitElement>()
                    .ToList()
                    .FilterDisplayableElements()
                    .Select(n => n.Id)
                    .ToList();
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            return new List<IRevitElementId>();
        }

        /// <summary>
        /// Processes an existing exchange view with restored filtering settings.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="allViews">All available views in the document.</param>
        /// <param name="fDXExportOptions">FDX export options to configure.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        /// <returns>The selected view ID.</returns>
        private long ProcessExistingExchangeView(
            ExchangeStoreItem storedExchange,
            List<IRevitView> allViews,
            IRevitFDXExportOptions fDXExportOptions,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            // The stored id is returned on every path, even when the view cannot be found or a
            // filter step fails.
            long viewId = storedExchange.ViewId;
            
            // Find the view from the view ID stored
            var selectedView = allViews.FirstOrDefault(view => view.Id.Value == viewId);
            // A view not among the non-template views is only warned about. The snapshot stays
            // empty and the export still uses the stored id.
            if (selectedView == null)
            {
                Logger?.Warning($"View with ID {viewId} not found in available 3D views", nameof(ProcessExistingExchangeView));
                return viewId;
            }

            // Check if filters are enabled for the view and Apply filters based on stored type
            bool viewIs3D = selectedView is IRevitView3D;
            try
            {     
                // Link exclusion runs first. ProcessRevitLinkExclusion starts a fresh snapshot,
                // which the filter steps below may replace with their own.
                if (storedExchange.ExcludeRvtLink)
                {
                    ProcessRevitLinkExclusion(storedExchange, selectedView, ref viewStateSnapshot);
                }

                // Filter modes are tried in fixed precedence: stored categories, then visibility
                // filter ids, then selected element ids, then the no-filter case. Exactly one mode
                // applies per run.
                if (storedExchange.Categories?.Count > 0)
                {
                    // Process category filtering
                    bool includeLinkedCategories = !storedExchange.ExcludeRvtLink;
                    
                    if (viewIs3D)
                    {
                        // For 3D views, export directly without temporary 3D view processing
                        ProcessCategoryFiltering(storedExchange, selectedView, fDXExportOptions, includeLinkedCategories, ref viewStateSnapshot);
                    }
                    else
                    {
                        // For non-3D views, continue with existing visibility isolation logic
                        using (IRevitTransaction visibilitySettingsTransaction =
                               revitAPI.Factory.CreateTransaction(Document, "Category Filter Non 3D View"))
                        {
                            visibilitySettingsTransaction.Start();
                            // In a non-3D view, an element filter is built on the recorded 3D view
                            // so that only the chosen categories are visible.
                            ProcessCategoryFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                            visibilitySettingsTransaction.Commit();
                        }
                    }
                }
                else if (storedExchange.FilterIds.Count > 0)
                {
                    if (viewIs3D)
                    {
                        using (IRevitTransaction visibilitySettingsTransaction =
                               revitAPI.Factory.CreateTransaction(Document, "Visibility Filter 3D View"))
                        {
                            visibilitySettingsTransaction.Start();
                            // In a 3D view, the view itself is isolated to elements matching the
                            // stored visibility filters. Links are excluded when the exchange
                            // excludes them.
                            ApplyVisibilityFilterPositiveIsolation(selectedView, storedExchange.FilterIds, storedExchange.ExcludeRvtLink, ref viewStateSnapshot);
                            visibilitySettingsTransaction.Commit();
                        }
                    }
                    else
                    {
                        using (IRevitTransaction visibilitySettingsTransaction =
                               revitAPI.Factory.CreateTransaction(Document, "Visibility Filter Non 3D View"))
                        {
                            visibilitySettingsTransaction.Start();
                            // In a non-3D view, matching elements are isolated in the recorded 3D
                            // view instead.
                            ProcessVisibilityFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                            visibilitySettingsTransaction.Commit();
                        }
                    }
                }
                else if (storedExchange.SelectedElementIdList?.Count > 0)
                {
                    if (viewIs3D)
                    {
                        // For 3D views, export directly without temporary 3D view processing
                        ProcessElementSelection(storedExchange, selectedView);
                    }
                    else
                    {
                        using (IRevitTransaction visibilitySettingsTransaction =
                               revitAPI.Factory.CreateTransaction(Document, "Selection Filter Non 3D View"))
                        {
                            visibilitySettingsTransaction.Start();
                            // In a non-3D view, the stored elements are isolated through an
                            // element filter on the recorded 3D view.
                            ProcessSelectionFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                            visibilitySettingsTransaction.Commit();
                        }
                    }
                }
                else if (!storedExchange.ExcludeRvtLink && storedExchange.Default3DViewId != -1)
                {
                    // With no filter stored, the 3D view is isolated to the selected view's
                    // elements. This happens only when links are included and a default 3D view
                    // was recorded earlier.
                    using (IRevitTransaction transaction =
                           revitAPI.Factory.CreateTransaction(Document, "Selection None Filter Non 3D View"))
                    {
                        transaction.Start();
                        ProcessSelectionNoneFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);

                        transaction.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and the export goes ahead with whatever view state was applied
                // before the failure.
                Logger?.Error("Error processing existing exchange view: " + e.Message, nameof(ProcessExistingExchangeView));
            }

            return viewId;
        }

        /// <summary>
        /// Processes the first update of an exchange with user-selected options.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="allViews">All available views in the document.</param>
        /// <param name="fDXExportOptions">FDX export options to configure.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        /// <param name="selectedView">The selected view (output parameter).</param>
        /// <returns>The view ID to use for export.</returns>
        private long ProcessFirstUpdateExchange(
            ExchangeStoreItem storedExchange, 
            List<IRevitView> allViews,
            IRevitFDXExportOptions fDXExportOptions,
            ref ViewStateSnapshot viewStateSnapshot,
            out IRevitView? selectedView)
        {
            selectedView = null;
            var options = _uiManager.GetAdvancedCreateOptions();
            var selectedViewId = options.SelectedViewId;
            // The filter type is saved on the store item for deletion handling and analytics;
            // later updates use the stored ids, not this type.
            var selectedFilter = options.SelectedFilter;
            
            // Store the selected filter for deletion handling
            storedExchange.SelectedFilter = selectedFilter;
            
            try
            {
                long viewId;
                // When links are excluded, link exclusion runs first and may be followed by the
                // chosen filter mode.
                if (options.ExcludeRvtLink)
                {
                    viewId = ProcessFirstUpdateRevitLinkExclusion(storedExchange, selectedViewId, allViews, ref viewStateSnapshot, out selectedView);
                    if (selectedFilter != FilterType.None && selectedView != null)
                    {
                        var linkExclusionFilterId = viewStateSnapshot.TemporaryFilterId;
                        // Runs the chosen filter after link exclusion. This replaces the snapshot,
                        // so the link-exclusion filter id is kept aside to be dealt with below.
                        viewId = ProcessFirstUpdateWithFilters(storedExchange, selectedViewId, selectedFilter, allViews, fDXExportOptions, ref viewStateSnapshot, out selectedView);
                        // The earlier link filter is deleted when it is valid and differs from the
                        // filter now in the snapshot. Only one temporary filter then remains for
                        // the cleanup to delete.
                        if (linkExclusionFilterId != null && !linkExclusionFilterId.Equals(revitAPI.Factory.InvalidElementId) && !linkExclusionFilterId.Equals(viewStateSnapshot.TemporaryFilterId))
                        {
                            try
                            {
                                // Document-change tracking is paused around the deletion and
                                // restored in finally.
                                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                                using (IRevitTransaction deleteFilterTransaction = revitAPI.Factory.CreateTransaction(Document, "Delete Revit Link Filter"))
                                {
                                    deleteFilterTransaction.Start();
                                    Document.Delete(linkExclusionFilterId);
                                    deleteFilterTransaction.Commit();
                                }
                                // Removes the deleted filter from the list to re-enable, so the
                                // cleanup does not touch a filter that no longer exists.
                                viewStateSnapshot.DisabledFilterIds?.Remove(linkExclusionFilterId);
                            }
                            catch (Exception ex)
                            {
                                Logger?.Error($"Failed to delete temporary view filter: {ex.Message}", nameof(ProcessFirstUpdateExchange));
                            }
                            finally
                            {
                                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(selectedViewId))
                {
                    // Without link exclusion, a chosen view goes straight to the filter
                    // processing.
                    viewId = ProcessFirstUpdateWithFilters(storedExchange, selectedViewId, selectedFilter, allViews, fDXExportOptions, ref viewStateSnapshot, out selectedView);
                }
                else
                {
                    // With no view chosen, the active graphical view is exported unfiltered.
                    viewId = revitAPI.Application.ActiveUIDocument.ActiveGraphicalView.Id.Value;
                }

                // Saving the view id makes later updates take the existing-exchange path in
                // UpdateRevitDataAsync.
                storedExchange.ViewId = viewId;
                return viewId;
            }
            catch (Exception e)
            {
                Logger?.Error("Error processing first update exchange: " + e.Message, nameof(ProcessFirstUpdateExchange));
                // On error the active graphical view is stored and returned, so the export still
                // has a target.
                long fallbackViewId = revitAPI.Application.ActiveUIDocument.ActiveGraphicalView.Id.Value;
                storedExchange.ViewId = fallbackViewId;
                return fallbackViewId;
            }
        }

        /// <summary>
        /// Processes Revit Link exclusion by applying visibility settings.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedView">The selected view.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessRevitLinkExclusion(ExchangeStoreItem storedExchange, IRevitView selectedView, ref ViewStateSnapshot viewStateSnapshot)
        {
            // Resets the snapshot on entry, so any state recorded before this call is discarded.
            viewStateSnapshot = ViewStateSnapshot.Empty();
            
            using (IRevitTransaction viewVisibilityTransaction = revitAPI.Factory.CreateTransaction(Document, "Hide Revit Links"))
            {
                viewVisibilityTransaction.Start();
                
                // Handle RVT Link visibility based on view type
                if (selectedView is IRevitView3D)
                {
                    // For 3D views, use direct Revit Link hiding
                    selectedView.HideCategoryTemporary(revitAPI.Factory.CreateElementId(RevitBuiltInCategory.OST_RvtLinks));
                }
                else
                {
                    // For non-3D views, use temporary 3D view to exclude Revit Links
                    IRevitView3D default3DView = null;
                    // The first time, the document's default 3D view is used. Later runs reuse the
                    // recorded 3D view and fall back to the default one when it has been deleted.
                    if (storedExchange.Default3DViewId == -1)
                    {
                        // First time - get default 3D view
                        default3DView = selectedView.Document.GetDefault3DView();
                    }
                    else
                    {
                        default3DView = selectedView.Document.Get3DView(storedExchange.Default3DViewId);
                        if (default3DView == null)
                        {
                            PluginEntry.Logger?.Warning($"Stored default 3D view with ID {storedExchange.Default3DViewId} not found", nameof(ProcessRevitLinkExclusion));
                            default3DView = selectedView.Document.GetDefault3DView();
                        }
                    }
                    // Records the 3D view used, so later exports read elements from it. Validation
                    // makes sure a default 3D view exists before this runs.
                    storedExchange.Default3DViewId = default3DView.Id.Value;

                    // Get elements from selected view (backup) - without RVT links
                    var revitElementIds = selectedView.GetElementsFromView(true, out var nonDisplayableElements);

                    // Apply element filter to selected view
                    var elementFilter = default3DView.ApplyElementFilter(revitElementIds);

                    // The element filter isolates the selected view's non-link elements in the 3D
                    // view. Its id is recorded so that the cleanup deletes it.
                    viewStateSnapshot = new ViewStateSnapshot
                    {
                        TemporaryFilterId = elementFilter,
                        HiddenCategoryIds = new List<IRevitElementId>(),
                        DisabledFilterIds = new List<IRevitElementId>(),
                        OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
                    };
                }

                viewVisibilityTransaction.Commit();
            }
        }

        /// <summary>
        /// Processes category filtering for exchange export.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedView">The selected view.</param>
        /// <param name="fDXExportOptions">FDX export options to configure.</param>
        /// <param name="includeLinkedCategories">Whether to include linked categories.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessCategoryFiltering(
            ExchangeStoreItem storedExchange, 
            IRevitView selectedView,
            IRevitFDXExportOptions fDXExportOptions, 
            bool includeLinkedCategories,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            // Use stored category IDs directly
            List<IRevitElementId> existingCategoryIds = ParseStoredCategoryIds(storedExchange.Categories);

            try
            {
                // Set category filter for FDX export without temporary 3D view processing
                fDXExportOptions.CategoryFilter = revitAPI.Factory.CreateElementMulticategoryFilter(existingCategoryIds);
            }
            catch (Exception e)
            {
                Logger?.Error("Error applying category filtering: " + e.Message, nameof(ProcessCategoryFiltering));
            }
            finally
            {
                // Turns document-change tracking on in finally, whether or not the filter was
                // created.
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        /// Processes element selection for exchange export.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedView">The selected view.</param>
        private void ProcessElementSelection(ExchangeStoreItem storedExchange, IRevitView selectedView)
        {
            // Use stored element IDs directly
            var selectedElementIds = storedExchange.SelectedElementIdList.Select(n => revitAPI.Factory.CreateElementId(n)).ToList();
            try
            {
                // Tracking is paused while the temporary isolation is applied, and restored in
                // finally.
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                using (IRevitTransaction visibilityTransaction = revitAPI.Factory.CreateTransaction(Document, "Isolate Selected Elements"))
                {
                    visibilityTransaction.Start();
                    // Isolate only the selected elements
                    selectedView.IsolateElementsTemporary(selectedElementIds);
                    visibilityTransaction.Commit();
                }
            }
            catch (Exception e)
            {
                Logger?.Error("Error applying element selection: " + e.Message, nameof(ProcessElementSelection));
            }
            finally
            {
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        /// Processes Revit Link exclusion for first-time exchange updates.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedViewId">The selected view ID.</param>
        /// <param name="allViews">All available views in the document.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        /// <param name="selectedView">The selected view (output parameter).</param>
        /// <returns>The view ID to use for export.</returns>
        private long ProcessFirstUpdateRevitLinkExclusion(
            ExchangeStoreItem storedExchange, 
            string selectedViewId,
            List<IRevitView> allViews,
            ref ViewStateSnapshot viewStateSnapshot,
            out IRevitView? selectedView)
        {
            // The UI passes the view id as a string, so views are matched by Id.ToString().
            selectedView = allViews.FirstOrDefault(view => view.Id.ToString() == selectedViewId);
            
            if (selectedView != null)
            {
                // The stored exchange receives its default 3D view id inside this call when the
                // view is not 3D.
                ProcessRevitLinkExclusion(storedExchange, selectedView, ref viewStateSnapshot);
                return selectedView.Id.Value;
            }
            
            Logger?.Warning($"Selected view {selectedViewId} not found for Revit link exclusion", nameof(ProcessFirstUpdateRevitLinkExclusion));
            // An unknown view id falls back to the active graphical view and applies no link
            // exclusion.
            return revitAPI.Application.ActiveUIDocument.ActiveGraphicalView.Id.Value;
        }

        /// <summary>
        /// Processes first update exchange with user-selected filters.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedViewId">The selected view ID.</param>
        /// <param name="selectedFilter">The selected filter type.</param>
        /// <param name="allViews">All available views in the document.</param>
        /// <param name="fDXExportOptions">FDX export options to configure.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        /// <param name="selectedView">The selected view (output parameter).</param>
        /// <returns>The view ID to use for export.</returns>
        private long ProcessFirstUpdateWithFilters(
            ExchangeStoreItem storedExchange, 
            string selectedViewId,
            FilterType selectedFilter,
            List<IRevitView> allViews,
            IRevitFDXExportOptions fDXExportOptions,
            ref ViewStateSnapshot viewStateSnapshot,
            out IRevitView? selectedView)
        {
            // Same string-based match as the link-exclusion step.
            selectedView = allViews.FirstOrDefault(view => view.Id.ToString() == selectedViewId);
            if (selectedView == null)
            {
                Logger?.Warning($"Selected view {selectedViewId} not found", nameof(ProcessFirstUpdateWithFilters));
                // A missing view yields the active graphical view and leaves selectedView null, so
                // the cleanup does nothing for it.
                return revitAPI.Application.ActiveUIDocument.ActiveGraphicalView.Id.Value;
            }

            // Check if selected view is a 3D view
            bool viewIs3D = selectedView is IRevitView3D;
            
            // Apply filter mode to selected view
            try
            {
                // One transaction covers every filter mode. Tracking is paused for its duration
                // and restored in finally.
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                using (IRevitTransaction transaction = revitAPI.Factory.CreateTransaction(Document, "Apply View Filters"))
                {
                    transaction.Start();
                    if (selectedFilter == FilterType.Category)
                    {
                        // Linked categories are offered only when links are not excluded.
                        bool includeLinkedCategories = !storedExchange.ExcludeRvtLink;
                        
                        if (viewIs3D)
                        {
                            // For 3D views, export directly without temporary 3D view processing
                            ProcessFirstUpdateCategoryFilter(storedExchange, selectedView, fDXExportOptions, includeLinkedCategories, ref viewStateSnapshot);
                        }
                        else
                        {
                            // For non-3D views, continue with existing logic
                            ProcessCategoryFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                        }
                    }
                    else if (selectedFilter == FilterType.Selection)
                    {
                        if (viewIs3D)
                        {
                            // For 3D views, export directly without temporary 3D view processing
                            ProcessFirstUpdateSelectionFilter(storedExchange, selectedView);
                        }
                        else
                        {
                            // For non-3D views, continue with existing logic
                            ProcessSelectionFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                        }
                    }
                    else if (selectedFilter == FilterType.RevitVisibilityFilter)
                    {
                        var options = _uiManager.GetAdvancedCreateOptions();
                        // Visibility filter ids are copied from the form into the store item, so
                        // later updates reuse them.
                        storedExchange.FilterIds = options.SelectedVisibilityFilter.ToList();
                        
                        if (viewIs3D)
                        {
                            // For 3D views, export directly without temporary 3D view processing
                            ApplyVisibilityFilterPositiveIsolation(selectedView, storedExchange.FilterIds, storedExchange.ExcludeRvtLink, ref viewStateSnapshot);
                        }
                        else
                        {
                            // For non-3D views, continue with existing logic
                            ProcessVisibilityFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                        }
                    }
                    else if (selectedFilter == FilterType.None)
                    {
                        // In a 3D view the None mode changes nothing. In a non-3D view the 3D view
                        // is isolated to the selected view's elements.
                        if (!viewIs3D)
                        {
                            ProcessSelectionNoneFilterNon3DView(selectedView, storedExchange, ref viewStateSnapshot);
                        }
                    }
                    transaction.Commit();
                }

                return selectedView.Id.Value;
            }
            catch (Exception e)
            {
                Logger?.Error("Error applying filters for first update: " + e.Message, nameof(ProcessFirstUpdateWithFilters));
                // Even on failure the selected view id is returned, so the export still targets
                // the chosen view.
                return selectedView.Id.Value;
            }
            finally
            {
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        /// Processes category filter for first update exchange.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedView">The selected view.</param>
        /// <param name="fDXExportOptions">FDX export options to configure.</param>
        /// <param name="includeLinkedCategories">Whether to include linked categories.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessFirstUpdateCategoryFilter(
            ExchangeStoreItem storedExchange, 
            IRevitView selectedView,
            IRevitFDXExportOptions fDXExportOptions,
            bool includeLinkedCategories,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            var options = _uiManager.GetAdvancedCreateOptions();
            var selectedCategoryIds = options.SelectedCategoryIds;
            // An empty category choice, or no view, returns early. That leaves no CategoryFilter
            // and an empty stored category list.
            if (!selectedCategoryIds.Any() || selectedView == null)
            {
                return;
            }

            // Get categories from selected view
            var categories = selectedView.GetCategoriesInView(includeLinkedCategories);

            // Get Filtered Categories
            List<IRevitElementId> filteredCategoryIds = categories
                .Where(n => selectedCategoryIds.Contains(n.Id.ToString()))
                .Select(c => c.Id).ToList();

            // Apply category filter to export options
            fDXExportOptions.CategoryFilter = revitAPI.Factory.CreateElementMulticategoryFilter(filteredCategoryIds);

            // Store all selected category IDs for database storage
            storedExchange.Categories =
                filteredCategoryIds.Select(n => n.Value).ToList();
        }

        /// <summary>
        /// Processes category filter for return visit (non-3D view).
        /// </summary>
        /// <param name="revitView">The selected view.</param>
        /// <param name="storeItem">The stored exchange item.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessCategoryFilterNon3DView(
            IRevitView revitView, 
            ExchangeStoreItem storeItem,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            var options = _uiManager.GetAdvancedCreateOptions();
            IEnumerable<string> selectedCategoryIds = null;
            // An empty stored list means a first export, so the form's choice is used. Otherwise
            // the stored ids are formatted back to strings for the lookup.
            if (storeItem.Categories.Count == 0)
            {
                selectedCategoryIds = options.SelectedCategoryIds;
            }
            else
            {
                selectedCategoryIds = storeItem.Categories.Select(n => n.ToString());
            }

            var categories = revitView
                .GetSelectedCategoriesFromView(selectedCategoryIds, false);

            // No matching categories means no filter and no snapshot change, so the export sees
            // the unfiltered 3D view.
            if (!categories.Any())
            {
                PluginEntry.Logger?.Warning("No valid categories found for filtering in non-3D view", nameof(ProcessCategoryFilterNon3DView));
                return;
            }

            // Get Elements from Here
            var elementIdsInView = revitView.GetElementsFromViewByCategories(
                categories,
                true,
                out var nonDisplayableElements
            );

            // Picks the 3D view the same way as the other non-3D paths: default the first time,
            // stored afterwards, and the default again when the stored one has been deleted.
            IRevitView3D? _temporary3DView = null;
            if (storeItem.Default3DViewId == -1)
            {
                // First time - use the default 3D view
                _temporary3DView = revitView.Document.GetDefault3DView();
            }
            else
            {
                _temporary3DView = revitView.Document.Get3DView(storeItem.Default3DViewId);
                if (_temporary3DView == null)
                {
                    PluginEntry.Logger?.Warning($"Stored default 3D view with ID {storeItem.Default3DViewId} not found", nameof(ProcessCategoryFilterNon3DView));
                    _temporary3DView = revitView.Document.GetDefault3DView();
                    // Update the stored ID since the view changed
                    storeItem.Default3DViewId = _temporary3DView.Id.Value;
                }
            }

            // Make sure categories are visible in the view
            var HiddenCategoryIds = _temporary3DView.MakeSureCategoryIsVisibleInTheView(nonDisplayableElements);
            // Categories are made visible and view filters disabled before the element filter is
            // applied. Both lists go into the snapshot so the cleanup can reverse them.
            var disabledFilterIds = _temporary3DView.DisableFilters();

            // Store selected categories, to retrieve while updating an exchange
            storeItem.Categories = categories.Select(n => n.Id.Value).ToList();

            // Store default3DViewId, while updating need to check if default3DViewId is equal to -1.
            storeItem.Default3DViewId = _temporary3DView.Id.Value;

            // The element filter shows only the collected elements in the 3D view; it is deleted
            // by the cleanup.
            IRevitElementId elementFilter =
                _temporary3DView.ApplyElementFilter(elementIdsInView);

            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = elementFilter,
                HiddenCategoryIds = HiddenCategoryIds,
                DisabledFilterIds = disabledFilterIds,
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// Processes selection filter for no-filter scenario.
        /// </summary>
        /// <param name="revitView">The selected view.</param>
        /// <param name="storeItem">The stored exchange item.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessSelectionNoneFilterNon3DView(
            IRevitView revitView, 
            ExchangeStoreItem storeItem,
            ref ViewStateSnapshot viewStateSnapshot)
        {

            // Isolates in the 3D view every element of a non-3D view, so that an unfiltered non-3D
            // view can still be exported through 3D geometry.
            IRevitView3D? _temporary3DView = null;
            
            if (storeItem.Default3DViewId == -1)
            {
                // First time - use the default 3D view
                _temporary3DView = revitView.Document.GetDefault3DView();
                // The default 3D view id is recorded immediately on the first run.
                storeItem.Default3DViewId = _temporary3DView.Id.Value;
            }
            else
            {
                _temporary3DView = revitView.Document.Get3DView(storeItem.Default3DViewId);
                if (_temporary3DView == null)
                {
                    PluginEntry.Logger?.Warning($"Stored default 3D view with ID {storeItem.Default3DViewId} not found", nameof(ProcessSelectionNoneFilterNon3DView));
                    _temporary3DView = revitView.Document.GetDefault3DView();
                    // Update the stored ID since the view changed
                    storeItem.Default3DViewId = _temporary3DView.Id.Value;
                }
            }

            if (_temporary3DView == null)
            {
                return;
            }

            var elementIdsInView = revitView.GetElementsFromView(true, out var nonDisplayableElements);

            // An empty view leaves the snapshot unchanged and applies no filter.
            if (elementIdsInView.Count == 0)
            {
                return;
            }

            // Make sure categories are visible in the view
            var HiddenCategoryIds = _temporary3DView.MakeSureCategoryIsVisibleInTheView(nonDisplayableElements);
            // Same visibility preparation as the category path: reveal the needed categories, then
            // disable the view filters.
            var disabledFilterIds = _temporary3DView.DisableFilters();

            // Apply category filter
            IRevitElementId elementFilter =
                _temporary3DView.ApplyElementFilter(elementIdsInView);

            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = elementFilter,
                HiddenCategoryIds = HiddenCategoryIds,
                DisabledFilterIds = disabledFilterIds,
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// Processes selection filter for return visit (non-3D view).
        /// </summary>
        /// <param name="revitView">The selected view.</param>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessSelectionFilterNon3DView(
            IRevitView revitView, 
            ExchangeStoreItem storedExchange,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            List<IRevitElementId> selectedElementIds = new List<IRevitElementId>();
            // An empty stored list means a first export, so the selection captured during
            // validation is used. Otherwise the stored element values are rebuilt as element ids.
            if (storedExchange.SelectedElementIdList?.Count == 0)
            {
                selectedElementIds = _selectedElementIds.ToList();
            }
            else
            {
                selectedElementIds = storedExchange.SelectedElementIdList
                    .Select(n => (IRevitElementId)new RevitElementId(n)).ToList();
            }

            // With nothing to isolate, the method returns without touching the 3D view or the
            // snapshot.
            if (!selectedElementIds.Any())
            {
                PluginEntry.Logger?.Warning("No elements selected for filtering in non-3D view", nameof(ProcessSelectionFilterNon3DView));
                return;
            }

            IRevitView3D _temporary3DView = null;
            
            if (storedExchange.Default3DViewId == -1)
            {
                // First time - use the default 3D view
                _temporary3DView = revitView.Document.GetDefault3DView();
                storedExchange.Default3DViewId = _temporary3DView.Id.Value;
            }
            else
            {
                _temporary3DView = revitView.Document.Get3DView(storedExchange.Default3DViewId);
                if (_temporary3DView == null)
                {
                    PluginEntry.Logger?.Warning($"Stored default 3D view with ID {storedExchange.Default3DViewId} not found", nameof(ProcessSelectionFilterNon3DView));
                    _temporary3DView = revitView.Document.GetDefault3DView();
                    // Update the stored ID since the view changed
                    storedExchange.Default3DViewId = _temporary3DView.Id.Value;
                }
            }

            if (_temporary3DView == null)
            {
                return;
            }

            // The categories of the selected elements are found, so that each one can be made
            // visible in the 3D view before isolation.
            var selectedCategories = _temporary3DView.Document.GetElementsCategories(selectedElementIds);

            // Make sure categories are visible in the view
            var HiddenCategoryIds = _temporary3DView.MakeSureCategoryIsVisibleInTheView(selectedCategories);
            var disabledFilterIds = _temporary3DView.DisableFilters();

            // store selected elementId returning visit.
            storedExchange.SelectedElementIdList = selectedElementIds
                .Select(ele => ele.Value).ToList();

            // Apply category filter
            IRevitElementId elementFilter =
                _temporary3DView.ApplyElementFilter(selectedElementIds);

            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = elementFilter,
                HiddenCategoryIds = HiddenCategoryIds,
                DisabledFilterIds = disabledFilterIds,
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// Applies visibility filter for 3D views using positive isolation: only elements matching the selected
        /// filters are shown, with the whole 3D view isolated around them.
        /// </summary>
        /// <param name="revitView">The 3D view document.</param>
        /// <param name="filterIds">Visibility filter IDs to match elements against.</param>
        /// <param name="excludeLinkedElements">Whether to exclude elements from linked documents.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ApplyVisibilityFilterPositiveIsolation(
            IRevitView revitView,
            IList<long> filterIds,
            bool excludeLinkedElements,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            // Without filter ids nothing is isolated and the snapshot is left as it was.
            if (filterIds == null || filterIds.Count == 0)
            {
                PluginEntry.Logger?.Warning("No visibility filters specified for 3D view processing", nameof(ApplyVisibilityFilterPositiveIsolation));
                return;
            }

            // Finds elements matching the given visibility filters, along with the categories they
            // belong to. Linked elements are left out when excludeLinkedElements is true.
            var matchingElementIds = revitView.GetElementsMatchingVisibilityFilters(filterIds, excludeLinkedElements, out var matchingCategories);
            // Zero matches still goes on to apply an element filter over an empty set.
            if (matchingElementIds.Count == 0)
            {
                PluginEntry.Logger?.Warning("No elements matched the selected visibility filters on the 3D view; isolating to empty set", nameof(ApplyVisibilityFilterPositiveIsolation));
            }

            var HiddenCategoryIds = revitView.MakeSureCategoryIsVisibleInTheView(matchingCategories);
            // Existing view filters are disabled after the categories are revealed. Both lists go
            // into the snapshot for the cleanup.
            var disabledFilterIds = revitView.DisableFilters();

            var elementFilter = revitView.ApplyElementFilter(matchingElementIds);

            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = elementFilter,
                HiddenCategoryIds = HiddenCategoryIds,
                DisabledFilterIds = disabledFilterIds,
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// Processes visibility filter for return visit (non-3D view).
        /// </summary>
        /// <param name="revitView">The selected view.</param>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ProcessVisibilityFilterNon3DView(IRevitView revitView, ExchangeStoreItem storedExchange,
            ref ViewStateSnapshot viewStateSnapshot)
        {
            List<IRevitElementId> elementIdsInView;
            List<IRevitElementId> nonDisplayableElements;
            // No stored filter ids means every element of the view is used. Otherwise only
            // elements matching the stored visibility filters are used, always excluding linked
            // elements.
            if (!storedExchange.FilterIds.Any())
            {
                elementIdsInView = revitView.GetElementsFromView(true, out nonDisplayableElements);
            }
            else
            {
                elementIdsInView = revitView.GetElementsMatchingVisibilityFilters(storedExchange.FilterIds, true, out nonDisplayableElements);
                if (elementIdsInView.Count == 0)
                {
                    PluginEntry.Logger?.Warning("No elements matched the selected visibility filters on the non-3D view; isolating to empty set", nameof(ProcessVisibilityFilterNon3DView));
                }
            }

            IRevitView3D? default3DView = null;
            
            if (storedExchange.Default3DViewId == -1)
            {
                // First time - use the default 3D view
                default3DView = revitView.Document.GetDefault3DView();
                storedExchange.Default3DViewId = default3DView.Id.Value;
            }
            else
            {
                default3DView = revitView.Document.Get3DView(storedExchange.Default3DViewId);
                if (default3DView == null)
                {
                    PluginEntry.Logger?.Warning($"Stored default 3D view with ID {storedExchange.Default3DViewId} not found", nameof(ProcessVisibilityFilterNon3DView));
                    default3DView = revitView.Document.GetDefault3DView();
                    // Update the stored ID since the view changed
                    storedExchange.Default3DViewId = default3DView.Id.Value;
                }
            }
            
            // A document with no 3D view at all stops here with the snapshot unchanged.
            if (default3DView == null)
            {
                PluginEntry.Logger?.Warning("No default 3D view available for visibility filter processing", nameof(ProcessVisibilityFilterNon3DView));
                return;
            }

            var HiddenCategoryIds = default3DView.MakeSureCategoryIsVisibleInTheView(nonDisplayableElements);
            var disabledFilterIds = default3DView.DisableFilters();

            // Apply element filter to selected view
            var elementFilter = default3DView.ApplyElementFilter(elementIdsInView);

            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = elementFilter,
                HiddenCategoryIds = HiddenCategoryIds,
                DisabledFilterIds = disabledFilterIds,
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// Processes element selection for first update exchange.
        /// </summary>
        /// <param name="storedExchange">The stored exchange item.</param>
        /// <param name="selectedView">The selected view.</param>
        private void ProcessFirstUpdateSelectionFilter(ExchangeStoreItem storedExchange, IRevitView selectedView)
        {
            // Adds super-component-linked elements of the active graphical view to the captured
            // selection, skipping ids already present. For example, a selection of {100, 200} with
            // linked {200, 300} becomes {100, 200, 300}. The result is stored and then isolated.
            try
            {
                // Add elements linked to supercomponents
                foreach (var linkedElement in _selectedElementIds.GetElementsLinkedToSuperComponent(Document,
                revitAPI.Application.ActiveUIDocument.ActiveGraphicalView.Id))
                {
                    // Check if an element with the same value as linkedElement already exists in _selectedElementIds
                    bool alreadyExists = _selectedElementIds.Any(element => element.Value.Equals(linkedElement.Value));

                    // If no such element exists, add linkedElement to _selectedElementIds
                    if (!alreadyExists)
                    {
                        // This changes the shared selection field, which the cleanup clears after
                        // the export.
                        _selectedElementIds.Add(linkedElement);
                    }
                }
                // store selected elementId, so that while return visit can carry forward same.
                storedExchange.SelectedElementIdList = _selectedElementIds
                    .Select(ele => ele.Value).ToList();
                // Isolate only the selected elements
                selectedView.IsolateElementsTemporary(_selectedElementIds);
            }
            catch (Exception e)
            {
                // A failure is logged. The store item may then have no selected element ids, and
                // the view no isolation.
                Logger?.Error("Error processing selection filter: " + e.Message, nameof(ProcessFirstUpdateSelectionFilter));
            }
        }


        /// <summary>
        /// Parses stored category IDs and converts them to IRevitElementId objects.
        /// </summary>
        /// <param name="categories">The stored category IDs.</param>
        /// <returns>List of valid IRevitElementId objects.</returns>
        private List<IRevitElementId> ParseStoredCategoryIds(List<long> categories)
        {
            // Each stored long is formatted and parsed back, so every entry passes and order is
            // kept. For example, [12, 34] yields two element ids with values 12 and 34.
            List<long> existingCategoryIds = new List<long>();

            foreach (var category in categories)
            {
                if (Int64.TryParse(category.ToString(), out long id))
                {
                    existingCategoryIds.Add(id);
                }
            }

            return existingCategoryIds.Select(n => revitAPI.Factory.CreateElementId(n)).ToList();
        }

        /// <summary>
        /// Applies category isolation to the selected view.
        /// </summary>
        /// <param name="selectedView">The view to isolate categories in.</param>
        /// <param name="categoryIds">Category IDs to isolate.</param>
        /// <param name="includeLinkedCategories">Whether to include linked categories.</param>
        /// <param name="viewStateSnapshot">View state snapshot for tracking.</param>
        private void ApplyCategoryIsolation(IRevitView selectedView, List<IRevitElementId> categoryIds, 
            bool includeLinkedCategories, ref ViewStateSnapshot viewStateSnapshot)
        {
            // Hides every category not chosen by means of a parameter filter named with a random
            // string. The filter's id is recorded in the snapshot so that it can be deleted
            // afterwards.
            ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
            List<IRevitElementId> nonSelectedCategories = revitAPI.GetNonSelectedCategoriesId(Document,
                selectedView, categoryIds, includeLinkedCategories);
            string ruleName = GenerateRandomString();
            IRevitParameterFilterElement parameterFilterElement =
                RevitParameterFilterElement.Create(Document, ruleName, nonSelectedCategories);
            // Hiding the filter in the view hides the elements of the non-chosen categories.
            selectedView.SetFilterVisibility(parameterFilterElement.Id, false);
            viewStateSnapshot = new ViewStateSnapshot
            {
                TemporaryFilterId = parameterFilterElement.Id,
                HiddenCategoryIds = new List<IRevitElementId>(),
                DisabledFilterIds = new List<IRevitElementId>(),
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };
        }

        /// <summary>
        /// The client calls this through the PlatformAttributes delegate set in the first
        /// constructor. It describes the chosen link exclusion and filter mode as key/value pairs.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetPlatformAttributes()
        {
            var attributes = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                var advancedGeometryOptionUiArgs = _uiManager.GetAdvancedCreateOptions();
                // The link attribute is added only when the model has links and they are excluded.
                if (advancedGeometryOptionUiArgs.IsRvtLinked && advancedGeometryOptionUiArgs.ExcludeRvtLink)
                {
                    attributes.Add("Category", "Exclude Revit Link Elements");
                }

                if (advancedGeometryOptionUiArgs.SelectedFilter == FilterType.Category)
                {
                    var viewId = advancedGeometryOptionUiArgs.SelectedViewId;
                    // Linked categories count only when links are included and the chosen view is
                    // 3D.
                    var includeLinkedCategories = !advancedGeometryOptionUiArgs.ExcludeRvtLink &&
                                                  revitAPI.GetViewFromId(Document, viewId) is IRevitView3D;

                    var categories = revitAPI.GetCategoriesInView(Document, viewId, includeLinkedCategories);
                    var selectedCategoryIds = advancedGeometryOptionUiArgs.SelectedCategoryIds;

                    // One "Category <name>" entry is added per chosen category. A repeated name
                    // makes Add throw, which the catch below logs, and the attributes gathered so
                    // far are returned.
                    categories.Where(n =>
                        selectedCategoryIds.Contains(n.Id.ToString())).ToList().ForEach(n =>
                        attributes.Add("Category " + n.Name, n.Name));
                    
                }
                else if (advancedGeometryOptionUiArgs.SelectedFilter == FilterType.Selection)
                {
                    // Selection and visibility-filter modes share the same key; only one of the
                    // branches runs.
                    attributes.Add("Category Selection", "Selection");
                }
                else if (advancedGeometryOptionUiArgs.SelectedFilter == FilterType.RevitVisibilityFilter)
                {
                    attributes.Add("Category Selection", "Visibility Filter");
                }
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }
            return attributes;
        }

        /// <summary>
        /// Sends connector-side ADP analytics for an exchange load.
        /// Records the element count plus import mode, exchange group and placement options.
        /// </summary>
        /// <param name="exchangeId">Exchange identifier.</param>
        /// <param name="loadedElementCount">
        /// Number of elements created in the model during this load. When null, the
        /// method falls back to counting the exchange elements in the document.
        /// </param>
        private void SendLoadConnectorAdpAnalytics(string exchangeId, long? loadedElementCount = null)
        {
            // Skips silently without an exchange id or a session manager.
            if (string.IsNullOrEmpty(exchangeId))
            {
                return;
            }
            var sessionManager = Autodesk.DataExchange.Insights.SessionManager.SessionManager.GetInstance();
            if (sessionManager == null)
            {
                return;
            }

            try
            {
                // Prefer the element count we actually got back from the load pipeline.
                long? effectiveTotal = loadedElementCount;
                // A count passed by the caller wins. Otherwise the exchange's elements in the
                // document are counted.
                if (!effectiveTotal.HasValue && Document != null)
                {
                    try
                    {
                        effectiveTotal = Document.GetExchangeElements(new[] { exchangeId }).LongCount();
                    }
                    catch (Exception elementCountEx)
                    {
                        Logger?.Debug("Could not get loaded exchange element count for ADP analytics: " + elementCountEx.Message, nameof(SendLoadConnectorAdpAnalytics));
                    }
                }

                // Same key as create: on load, value = elements loaded from exchange.
                if (effectiveTotal.HasValue)
                {
                    // TotalElements is also used by create analytics; here it holds the elements
                    // loaded.
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.TotalElements, effectiveTotal.Value.ToString());
                }
                else
                {
                    Logger?.Debug("Skipping Rvt.Attr.DXSDK.Connector.TotalElements for load: no caller-supplied count and Document was unavailable. Exchange=" + exchangeId, nameof(SendLoadConnectorAdpAnalytics));
                }

                // Load-time vocabulary: import mode + exchange group + placement options.
                var exchangePlacementDetails = Utilities.ExchangePlacementDetails
                    ?? Globals.Exchanges?.FirstOrDefault(x => x.ExchangeID == exchangeId)?.ExchangeImportDetails;
                // Placement details come from the shared static when it is set, otherwise from the
                // store item. After GetRevitDataUpdates clears the static,
                // HandleGetLatestExchangeDetails's call reads the store item.
                if (exchangePlacementDetails != null)
                {
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ImportLevel, exchangePlacementDetails.ImportLevel.ToString());
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ExchangeGroup, exchangePlacementDetails.ExchangeGroup.ToString());
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ExchangePlacementOptions, exchangePlacementDetails.ExchangePlacementOptions.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger?.Debug("Could not send load connector ADP analytics: " + ex.Message, nameof(SendLoadConnectorAdpAnalytics));
                var errMessage = "Failed to send Connector ADP Analytics";
                try
                {
                    // Attempts to record the failure as an attribute; a second failure is only
                    // logged.
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.AdpAnalyticsError, errMessage);
                }
                catch (Exception nestedEx)
                {
                    Logger?.Debug("Could not record ADP analytics error attribute: " + nestedEx.Message, nameof(SendLoadConnectorAdpAnalytics));
                }
            }
        }

        /// <summary>
        /// Sends connector-side ADP analytics for a create or update exchange workflow.
        /// Adds filter, document-type, and element-count attributes.
        /// </summary>
        /// <param name="exchangeId">Exchange identifier.</param>
        /// <param name="isCreate">True for create phase, false for update.</param>
        private void SendCreateConnectorAdpAnalytics(string exchangeId, bool isCreate, long? createFormElementCountAtExportStart = null)
        {
            // Same guards as load analytics: no exchange id or no session manager means nothing is
            // sent.
            if (string.IsNullOrEmpty(exchangeId))
            {
                return;
            }

            var sessionManager = Autodesk.DataExchange.Insights.SessionManager.SessionManager.GetInstance();
            if (sessionManager == null)
            {
                return;
            }

            try
            {
                var storedExchange = Globals.Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeId);
                // Selected filter type
                if (storedExchange != null)
                {
                    // The filter type saved by ProcessFirstUpdateExchange is reported as text.
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.SelectedFilter, storedExchange.SelectedFilter.ToString());
                }

                // Document type: file extension of the loaded document (e.g. ".rvt", ".rfa").
                if (Document != null)
                {
                    var documentPath = Document.PathName;
                    if (!string.IsNullOrEmpty(documentPath))
                    {
                        // The document type is the lower-cased extension of the path, for example
                        // "Model.RVT" gives ".rvt".
                        var documentType = Path.GetExtension(documentPath)?.ToLowerInvariant();
                        if (!string.IsNullOrEmpty(documentType))
                        {
                            sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.DocumentType, documentType);
                        }
                    }
                }

                // Total elements in exchange
                if (storedExchange != null)
                {
                    // The count starts from the stored selection. On create it is replaced by the
                    // form count when that is above zero, and it falls back to counting document
                    // elements when still zero. For example, a create with 3 selected and a form
                    // count of 120 reports 120.
                    long elementCount = storedExchange.SelectedElementIdList?.Count ?? 0;
                    if (isCreate && createFormElementCountAtExportStart.HasValue && createFormElementCountAtExportStart.Value > 0)
                    {
                        elementCount = createFormElementCountAtExportStart.Value;
                    }
                    if (elementCount == 0 && Document != null)
                    {
                        try
                        {
                            elementCount = Document.GetExchangeElements(new[] { exchangeId }).LongCount();
                        }
                        catch (Exception elementCountEx)
                        {
                            Logger?.Debug("Could not get exchange element count for ADP analytics: " + elementCountEx.Message, nameof(SendCreateConnectorAdpAnalytics));
                        }
                    }
                    // Reported for every stored exchange, even when the count stays zero.
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.TotalElements, elementCount.ToString());

                    // View type (3D / Plan / Section / Elevation / Drafting)
                    if (storedExchange.ViewId != -1 && Document != null)
                    {
                        try
                        {
                            // The view is looked up by its stored id as a string; its type is
                            // reported only when found.
                            var exportedView = revitAPI.GetViewFromId(Document, storedExchange.ViewId.ToString());
                            if (exportedView != null)
                            {
                                sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ViewType, exportedView.ViewType.ToString());
                            }
                        }
                        catch (Exception viewTypeEx)
                        {
                            Logger?.Debug("Could not determine view type for ADP analytics: " + viewTypeEx.Message, nameof(SendCreateConnectorAdpAnalytics));
                        }
                    }

                    // Revit Link inclusion flag (Exclude = true means links NOT exported)
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ExcludeRvtLink, storedExchange.ExcludeRvtLink.ToString());

                    // Rooms export flag
                    sessionManager.AddExchangeWorkflowAttribute(exchangeId, AdpAnalyticsKeys.ExportRooms, storedExchange.ExportRooms.ToString());
                }
            }
            catch (Exception analyticsEx)
            {
                Logger?.Debug("Could not send create connector ADP analytics: " + analyticsEx.Message, nameof(SendCreateConnectorAdpAnalytics));
            }
        }

        /// <summary>
        /// Handle Get Latest Exchange
        /// </summary>
        private async Task HandleGetLatestExchangeDetails(GetLatestExchangeDetailsEventArgs args)
        {
            // Matched by the StopTracking call below, on success and on failure.
            Metrics.StartTracking("TotalTime:GetExchange");
            Logger?.Debug("Initiate Get latest Exchange", nameof(HandleGetLatestExchangeDetails));

            // Variable to store geometry file paths
            Dictionary<string, List<string>> exchangeFiles = null;
            
            // Geometry files are only needed when the active document is a family, or the exchange comes in as one
            var placement = Globals.GetExchangeStoreItem(args.ExchangeItem.ExchangeID)?.ExchangeImportDetails ?? Utilities.ExchangePlacementDetails;
            // Geometry files are downloaded only for a family document or a load-as-family
            // placement. Placement prefers the store item's saved details over the shared static.
            // In all other cases exchangeFiles stays null.
            if (Document.IsFamilyDocument || placement?.ExchangePlacementOptions == ExchangePlacementOptions.LoadAsFamily)
            {
                // Download additional geometry information
                exchangeFiles = await DownloadExchangeFiles(args.ExchangeItem.ExchangeID, args.ExchangeItem.ContainerID, args.ExchangeItem.HubId, args.CancellationToken);
            }

            // Perform heavy work in view thread
            Exception? exception = await RevitTask.RunAsync(async () =>
            {
                try
                {
                    // Import runs on the Revit task. Its exception is returned rather than thrown,
                    // so the metric is stopped before it is rethrown.
                    await GetRevitDataUpdates(args.ExchangeItem, exchangeFiles, args.CancellationToken);
                }
                catch (Exception e)
                {
                    Logger?.Error(e);
                    return e;
                }

                return null;
            }).ConfigureAwait(false);

            if (exception == null)
            {
                try
                {
                    // This call passes no count, so analytics counts the document's exchange
                    // elements. GetRevitDataUpdates has already sent the count from the import.
                    SendLoadConnectorAdpAnalytics(args.ExchangeItem?.ExchangeID);
                    await UpdateExchangeVersion(args.ExchangeItem).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger?.Error(e);
                    throw e;
                }
            }

            Metrics.StopTracking("TotalTime:GetExchange");
            // Rethrown after the metric is stopped.
            if (exception != null)
            {
                throw exception;
            }
        }
        
        private async Task<Dictionary<string, List<string>>> DownloadExchangeFiles(string exchangeId, string collectionId, string hubId, CancellationToken cancellationToken)
        {
            // Maps each element id to the file paths of its downloaded geometry. Elements without
            // usable files get an empty list.
            Dictionary<string, List<string>> exchangeFileMap = new Dictionary<string, List<string>>();

            DataExchangeIdentifier dataExchangeIdentifier = new DataExchangeIdentifier
            {
                ExchangeId = exchangeId,
                CollectionId = collectionId,
                HubId = hubId
            };
            // BRep geometry is requested as SAT and mesh geometry as OBJ.
            GeometryOutputOptions geometryOutputOptions = new GeometryOutputOptions()
            {
                BrepOutputFormat = BrepOutputFormat.Sat,
                MeshOutputFormat = MeshOutputFormat.Obj,
            };
            // Result.Value is used directly to reach the element model.
            var elementDataModel = (await Client.GetElementDataModelAsync(dataExchangeIdentifier, cancellationToken).ConfigureAwait(false)).Value;
            // The geometry request is started here and awaited in the loop header below.
            var geometries = elementDataModel.GetElementGeometriesAsync(elementDataModel.Elements, cancellationToken, geometryOutputOptions).ConfigureAwait(false);

            foreach (var elementGeometries in await geometries)
            {
                var elementGeometryList = new List<string>();

                foreach (var elementGeometry in elementGeometries.Value)
                {
                    if (elementGeometry is FileGeometry geometry)
                    {
                        // Only GLB and OBJ file geometry is kept. Any other format is logged and
                        // skipped, and non-file geometry is ignored.
                        if (geometry.Format == GeometryFormat.Glb || geometry.Format == GeometryFormat.Obj)
                        {
                            elementGeometryList.Add(geometry.FilePath);
                        }
                        else
                        {
                            PluginEntry.Logger?.Warning($"Unsupported geometry format: {geometry.Format} for file {geometry.FilePath}", nameof(DownloadExchangeFiles));
                        }
                    }
                }

                exchangeFileMap.Add(elementGeometries.Key.Id, elementGeometryList);
            }

            return exchangeFileMap;
        }

        /// <summary>
        /// Get Revit Updates
        /// </summary>
        private Task GetRevitDataUpdates(ExchangeItem exchangeItem, Dictionary<string, List<string>> exchangeFiles, CancellationToken cancellationToken)
        {
            // Runs synchronously on the Revit task and returns a completed task. It imports a new
            // exchange, updates one already loaded (detected by a non-empty ExternalGuid), or
            // builds a family, all in one transaction group.
            var document = Document;
            IList<IRevitElementId> ids = null;
            IRevitTransactionGroup transactionGroup =
                revitAPI.Factory.CreateTransactionGroup(document, "Loading Exchange");
            var progressMgr = Client.ProgressStepsManager;
            // Set once the exchange is known to be loaded already. On failure, a loaded exchange
            // keeps its store entry and a new one is removed.
            var skipImport = false;
            ExchangeStoreItem existingStoreItem = null;
            try
            {
                progressMgr?.GetProgressStep(ProgressStepId.FetchExchange)?.MarkAsComplete();
                transactionGroup.Start();
                cancellationToken.ThrowIfCancellationRequested();
                ProgressReporter.EnabledToggleProgressEvent(cancellationToken, nameof(GetRevitDataUpdates));
                // The URL is built from the item's container id, which plays the role of the
                // collection id.
                string exchangeApiUrl = ConstructExchangeApiUrl(exchangeItem.ContainerID, exchangeItem.FileURN);
            
                IRevitFDXImportOptions fDXImportOptions = document.CreateFDXImportOptions();
                //Setting the Region
                var regionExchangeItem = Globals.GetExchangeStoreItem(exchangeItem.ExchangeID);
                // Region comes from the store when the exchange is known, otherwise from the
                // incoming item.
                fDXImportOptions.Region = regionExchangeItem?.Region ?? exchangeItem.HubRegion;

                if (_enableFDXLogs)
                {
                    var guid = Guid.NewGuid().ToString();
                    string? logDirectory = 
                        Directory.CreateDirectory(Path.Combine(PluginEntry.FDXLogPath, exchangeItem.ExchangeID, guid)).FullName;
                    fDXImportOptions.SetLogOutputDirectory(logDirectory);
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                
                Action RenameExchangeFamilyType = null;
                
                // if the doc is a project (not a family) and the exchange is new, load as a family instance
                if (!document.IsFamilyDocument && (string.IsNullOrEmpty(exchangeItem.ExternalGuid.ToString()) || exchangeItem.ExternalGuid.Equals(Guid.Empty)) && (Utilities.ExchangePlacementDetails?.ExchangePlacementOptions == Enum.ExchangePlacementOptions.LoadAsFamily))
                {
                    // Load-as-family needs a project with a file path. Save As may be offered, and
                    // an empty path afterwards cancels the load through
                    // OperationCanceledException.
                    if (!document.IsDocumentSaved() || string.IsNullOrWhiteSpace(document.PathName))
                    {
                        bool? save = ShowSaveDocumentDialog();
                        if (save ?? false)
                        {
                            SaveDocument(document);
                        }

                        // User dismissed Save As without picking a filename: abort before we commit a family to a temp dir.
                        if (string.IsNullOrWhiteSpace(document.PathName))
                        {
                            throw new OperationCanceledException("Project document must be saved before loading exchange as family. Operation aborted.");
                        }
                    }
                    
                    // Builds the family from exchange data and the downloaded geometry files. It
                    // returns the template path and an insertion point for placement.
                    var (templatePath, templateXYZ) = _familyManager.CreateFamilyFromExchange(document, exchangeItem, exchangeFiles, cancellationToken);
                    
                    progressMgr?.GetProgressStep(ProgressStepId.DownloadExchangeData)?.MarkAsComplete();
                    cancellationToken.ThrowIfCancellationRequested();
                    
                    // Load the family into the project
                    (ids, RenameExchangeFamilyType) = _familyManager.LoadAndPlaceFamilyInProject(document, exchangeItem, templatePath, templateXYZ);
                    
                    // Creates the store entry holding the current placement details, so a later
                    // load finds the family and reloads it.
                    UpdateGlobalExchanges(exchangeItem);
                }
                else
                {                
                    // All imported elements, the map and the placement share this transaction; it
                    // must commit before the group does.
                    using (IRevitTransaction revitTransaction =
                           revitAPI.Factory.CreateTransaction(document, "FDX Exchange Import"))
                    {
                        var failureHandlingOptions = revitTransaction.GetFailureHandlingOptions();
                        // The failures preprocessor returns an action that renames a family type.
                        // It is invoked only after the group commits.
                        RenameExchangeFamilyType = failureHandlingOptions.SetFailuresPreprocessor(_uiManager);
                        revitTransaction.SetFailureHandlingOptions(failureHandlingOptions);
                        revitTransaction.Start();
                        // An empty external GUID means this document has never loaded the
                        // exchange.
                        if (string.IsNullOrEmpty(exchangeItem.ExternalGuid.ToString()) || exchangeItem.ExternalGuid.Equals(Guid.Empty))
                        {
                            // Set level settings for Family.
                            if (revitAPI.CanSetOneElementPerTopLevelChild(PluginEntry.RevitVersion))
                            {
                                // One element per top-level child is requested only on Revit
                                // versions that support it.
                                fDXImportOptions.CreationMode =
                                    RevitElementCreationModeForImport.OneElementPerTopLevelChild;
                            }

                            fDXImportOptions.CreateLevels = Utilities.ExchangePlacementDetails?.ImportLevel ?? false;
                            fDXImportOptions.ExchangeId = exchangeItem.ExchangeID;
                            // A fresh GUID tags this load's external data. It is saved on the item
                            // and store below, so the next load takes the update branch.
                            fDXImportOptions.ExternalDataGUID = Guid.NewGuid();
                            cancellationToken.ThrowIfCancellationRequested();
                            
                            if (document.IsFamilyDocument)
                            {
                                // A family document imports from the downloaded geometry files and
                                // records the element-to-exchange map itself.
                                var (importedElementIds, lastTransform) =  document.ImportInFamily(exchangeFiles, false);
                                ids = importedElementIds.Select(n => n.Item1).ToList();
                                document.SaveFamilyElementExchangeMap(exchangeItem.ExchangeID, importedElementIds);
                            }
                            else
                            {
                                ids = document.Import(exchangeApiUrl, fDXImportOptions);
                            }
                            
                            progressMgr?.GetProgressStep(ProgressStepId.DownloadExchangeData)?.MarkAsComplete();
                            cancellationToken.ThrowIfCancellationRequested();

                            // No elements is treated as unsupported data. The catch below logs it
                            // as information and rethrows it unchanged.
                            if (ids == null || ids.Count == 0)
                            {
                                throw new NotSupportedException("No elements were found in the exchange. The exchange may be corrupted. Please recreate the exchange and try again.");
                            }

                            exchangeItem.ExternalGuid = fDXImportOptions.ExternalDataGUID;
                            UpdateGlobalExchanges(exchangeItem);
                        }
                        else
                        {
                            skipImport = true;
                            existingStoreItem = Globals.GetExchangeStoreItem(exchangeItem.ExchangeID);
                            // Placement details saved at the first load are restored, so
                            // re-placement uses the same options and stored origins.
                            Utilities.ExchangePlacementDetails = existingStoreItem.ExchangeImportDetails;

                            var familyNameBeforeUpdate = document.GetExchangeFamilyName(exchangeItem.ExchangeID);
                            if (!document.IsFamilyDocument && familyNameBeforeUpdate != null)
                            {
                                // An exchange already placed as a family in a project is updated
                                // by reloading that family.
                                ids = _familyManager.ReloadUpdatedFamily(document, exchangeItem, exchangeFiles, familyNameBeforeUpdate, cancellationToken);
                            }
                            else
                            {
                                // Set level settings for Project - it can be changed when user switch between
                                // FDX stored version and Schema version 
                                if (revitAPI.CanSetOneElementPerTopLevelChild(PluginEntry.RevitVersion))
                                {
                                    fDXImportOptions.CreationMode =
                                        RevitElementCreationModeForImport.OneElementPerTopLevelChild;
                                }

                                fDXImportOptions.CreateLevels = existingStoreItem.ExchangeImportDetails?.ImportLevel ?? false;
                                fDXImportOptions.ExchangeId = exchangeItem.ExchangeID;
                                // if update only need to pass same ExternalDataGUID
                                fDXImportOptions.ExternalDataGUID = exchangeItem.ExternalGuid;
                                cancellationToken.ThrowIfCancellationRequested();
                                if (document.IsFamilyDocument)
                                {
                                    var importedElementIds =  document.UpdateInFamily(exchangeItem.ExchangeID, exchangeFiles);
                                    ids = importedElementIds.Select(n => n.Item1).ToList();
                                    document.SaveFamilyElementExchangeMap(exchangeItem.ExchangeID, importedElementIds);
                                }
                                else
                                {
                                    ids = document.Update(exchangeApiUrl, fDXImportOptions);
                                }
                            }

                            progressMgr?.GetProgressStep(ProgressStepId.DownloadExchangeData)?.MarkAsComplete();
                            cancellationToken.ThrowIfCancellationRequested();
                            // The store item is read again after the update; after the group
                            // commit it decides whether the elements should be hidden again.
                            existingStoreItem = Globals.GetExchangeStoreItem(exchangeItem.ExchangeID);
                        }

                        // A null result from any branch is treated as an import failure.
                        if (ids == null)
                        {
                            throw new Exception("Error importing data");
                        }

                        var Ids = ids.Select(n => n.Value).ToList();
                        // The map is rewritten with the elements returned by this load.
                        ExchangeElementMap.UpdateExchangeElementMap(document, exchangeItem.ExchangeID, Ids);

                        List<IRevitElementId> revitElementIds = ids.ToList();

                        // Placement runs inside the import transaction, before it commits.
                        PlaceExchangeInDocument(document, exchangeItem, revitElementIds);
                        cancellationToken.ThrowIfCancellationRequested();

                        if (revitTransaction.Commit() != RevitTransactionStatus.Committed)
                        {
                            throw new OperationCanceledException("Revit Transaction is Cancelled.");
                        }
                        // Zoom runs only after a successful commit.
                        ZoomToElements(revitElementIds);
                    }
                }


                Logger?.Debug("Completed importing Exchange. Raising Local Store event",
                    nameof(GetRevitDataUpdates));
                cancellationToken.ThrowIfCancellationRequested();
                // Committing the group merges import, map and placement into one undo step.
                transactionGroup.Commit();
                
                // only for append scenario visibility is handled inside Import API, so apply for rest of case both for append and unSmart exchanges
                if (existingStoreItem != null && !existingStoreItem.IsExchangeVisible)
                {
                    // An exchange the user had hidden is hidden again after its update. This
                    // passes true, the same value SetExchangeVisibilityAsync passes for visible
                    // false.
                    document.ToggleVisibilityExchangeElements(ids, true);
                }

                // The rename action from the failures preprocessor or family manager runs after
                // everything is committed.
                RenameExchangeFamilyType?.Invoke();
                
                // Analytics receive the number of element ids returned by this load.
                SendLoadConnectorAdpAnalytics(exchangeItem?.ExchangeID, ids?.Count);
            }
            catch (OperationCanceledException oce)
            {
                if(transactionGroup.HasStarted() && !transactionGroup.HasEnded())
                {
                    transactionGroup.RollBack();
                }
                // Only a new load is removed from the store; an exchange already loaded keeps its
                // entry.
                if (!skipImport)
                {
                    Globals.RemoveExchange(exchangeItem.ExchangeID);
                }

                Logger?.Error(oce);
                throw oce;
            }
            catch (Exception e)
            {
                if(transactionGroup.HasStarted() && !transactionGroup.HasEnded())
                {
                    transactionGroup.RollBack();
                }

                if (!skipImport)
                {
                    Globals.RemoveExchange(exchangeItem.ExchangeID);
                }

                // Unsupported exchanges are rethrown as they are, so the caller sees their message
                // directly.
                if (e is NotSupportedException)
                {
                    Logger?.Information($"Exchange import failed: {e.Message}", nameof(GetRevitDataUpdates));
                    throw;
                }

                Logger?.Error("Error occurred while importing the exchange. Details - " + e, nameof(GetRevitDataUpdates));
                throw new Exception("Error occurred during exchange import", e);
            }
            finally
            {
                progressMgr?.GetProgressStep(ProgressStepId.LoadExchange)?.MarkAsComplete();
               // The finally block also clears the shared static placement details, so every load
               // starts without values left from an earlier one.
               ProgressReporter.DisableToggleProgressEvent();
                // Cleanup
                Utilities.ExchangePlacementDetails = null;
            }
            return Task.CompletedTask;
        }
        
        private async Task UpdateExchangeVersion(ExchangeItem exchangeItem)
        {
            try
            {
                // GetExchangeByID also refreshes the store entry's version and modified time from
                // the server.
                var exchange = await GetExchangeByID(exchangeItem.ExchangeID).ConfigureAwait(false);
                if (exchange != null)
                {
                    exchangeItem.FileVersion = exchange.FileVersionId;
                    exchangeItem.LastModified = exchange.Updated;
                }

                var item = Globals.GetExchangeStoreItem(exchangeItem.ExchangeID);
                if (item.FileVersionUrn != exchangeItem.FileVersionURN)
                {
                    item.FileVersionUrn = exchangeItem.FileVersionURN;
                }

                if (item.LastModified != exchangeItem.LastModified)
                {
                    item.LastModified = exchangeItem.LastModified;
                }

                // Storage is persisted on the Revit task. Any failure, including the rethrow
                // below, ends in the outer catch and is only logged, so callers never see errors
                // from this method.
                var exception = await RevitTask.RunAsync(async () =>
                {
                    try
                    {
                        await revitAPI.UpdateLocalStorage(true).ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Logger?.Error(e);
                        return e;
                    }

                    return null;
                }).ConfigureAwait(false);

                if (exception != null)
                {
                    throw exception;
                }
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }
        }

        /// <summary>
        /// Places the exchange in the specified document.
        /// </summary>
        private void PlaceExchangeInDocument(IRevitDocument document, ExchangeItem exchangeItem,
            IList<IRevitElementId> elements)
        {
            // Collects the distinct groups that contain imported elements. For example, 4 elements
            // of which 3 sit in group G give allElements of 5 ids, the 4 elements plus G.
            var existingGroups = elements.Select(nn => document.GetElement(nn)).Where(n =>
                    n != null && !n.GroupId.Value.Equals(revitAPI.Factory.InvalidElementId.Value))
                .Select(nn => nn.GroupId).Distinct().ToList();

            List<IRevitElementId> allElements =
                elements.Concat(existingGroups).ToList();

            // Handle retain position
            if (Utilities.ExchangePlacementDetails != null)
            {
                // Placement runs only when placement details exist; errors are logged and leave
                // the elements where the import put them.
                try
                {
                    BaseRevitConnector.RetainGroupPosition retainGroupPosition = new BaseRevitConnector.RetainGroupPosition(document, allElements, Logger);
                    // Stored origins mean the exchange was placed before, so its existing origin
                    // is located first.
                    if (Utilities.ExchangePlacementDetails.ElementOrigins != null)
                    {
                        retainGroupPosition.FindExchangeExistingOrigin();
                    }

                    // Grouping and the pick-point, move-origin and survey-point options need a
                    // regenerated model before positions are read.
                    if (Utilities.ExchangePlacementDetails.ExchangeGroup || Utilities.ExchangePlacementDetails.ExchangePlacementOptions == ExchangePlacementOptions.PlaceExchangeOriginPickPoint || Utilities.ExchangePlacementDetails.ExchangePlacementOptions == ExchangePlacementOptions.MoveExchangeOrigin || Utilities.ExchangePlacementDetails.ExchangePlacementOptions == ExchangePlacementOptions.SurveyPointToExchangeOrigin)
                    {
                        // Required but costly call
                        document.Regenerate();
                    }

                    if (elements.Count > 0)
                    {
                        // Origins are captured before any movement, so they describe the positions
                        // as imported.
                        var storedElementOrigins =
                            retainGroupPosition.GetElementOrigins(document, elements);

                        using (var placementTransactionGroup =
                               revitAPI.Factory.CreateSubTransaction(document))
                        {
                            // Handle all single elements
                            if (Utilities.ExchangePlacementDetails.ElementOrigins == null)
                            {
                                // With no stored origins, this is the first placement. A failed
                                // placement rolls back, and the serialized details are logged.
                                placementTransactionGroup.Start();
                                if (Utilities.ExchangePlacement(document, [.. allElements],
                                        _uiManager))
                                {
                                    placementTransactionGroup.Commit();
                                }
                                else
                                {
                                    // A custom converter serializes the XYZ values inside the
                                    // details.
                                    var serializedPlacementDetails =
                                        JsonConvert.SerializeObject(Utilities.ExchangePlacementDetails,
                                            new XYZProxyJsonConverter());
                                    Logger?.Debug(
                                        $"ExchangePlacementDetails : {serializedPlacementDetails}",
                                        nameof(PlaceExchangeInDocument));
                                    placementTransactionGroup.RollBack();
                                }
                            }
                            else if (Utilities.ExchangePlacementDetails.ExchangePlacementOptions == ExchangePlacementOptions.SurveyPointToExchangeOrigin)
                            {
                                // On reload, the survey-point option is placed again rather than
                                // retained.
                                placementTransactionGroup.Start();
                                if (Utilities.ExchangePlacement(document,[.. allElements], _uiManager))
                                {
                                    placementTransactionGroup.Commit();
                                }
                                else
                                {
                                    Logger?.Debug(
                                        $"ExchangePlacement failed during reload for SurveyPointToExchangeOrigin.",
                                        nameof(PlaceExchangeInDocument));
                                    placementTransactionGroup.RollBack();
                                }

                            }
                            else
                            {
                                // Other reloads move the elements back to where they were last
                                // time, but only when an existing origin was found.
                                if (retainGroupPosition.ExchangeOrigin != null)
                                {
                                    placementTransactionGroup.Start();
                                    // Retain elements to their exchange initial position
                                    retainGroupPosition.RetainExchangeToPreviousLocation(document, [.. allElements]);

                                    placementTransactionGroup.Commit();
                                }
                            }
                        }

                        if (Utilities.ExchangePlacementDetails.ExchangeGroup)
                        {
                            using (var updateGroupTransactionGroup =
                                   revitAPI.Factory.CreateSubTransaction(document))
                            {
                                updateGroupTransactionGroup.Start();
                                // Groups are built from the imported elements only, not from the
                                // group ids found above.
                                Utilities.CreateExchangeGroup(document, [.. elements],
                                    exchangeItem);
                                updateGroupTransactionGroup.Commit();
                            }
                        }

                        if (Utilities.ExchangePlacementDetails.ElementOrigins == null)
                        {
                            // The first placement records origins and the reference transform on
                            // the placement details. The store item made by UpdateGlobalExchanges
                            // holds this same object, so the next load finds them.
                            Utilities.ExchangePlacementDetails.ElementOrigins = storedElementOrigins;
                            Utilities.ExchangePlacementDetails.ReferenceTransformOrigin =
                                retainGroupPosition.GetReferenceTransformOrigin(document, elements);
                        }

                    }
                }
                catch (Exception e)
                {
                    Logger?.Error(e);
                }
            }
        }

        /// <summary>
        /// Updates global exchanges.
        /// </summary>
        /// <param name="exchangeItem">The exchange item.</param>
        private void UpdateGlobalExchanges(ExchangeItem exchangeItem)
        {
            // Builds a store entry from the incoming item, attaching the current shared placement
            // details and parsing the creation time.
            ExchangeStoreItem storeItem = new ExchangeStoreItem
            {
                CollectionID = exchangeItem.ContainerID,
                ExchangeID = exchangeItem.ExchangeID,
                FileUrn = exchangeItem.FileURN,
                FileVersionUrn = exchangeItem.FileVersionURN,
                LastModified = exchangeItem.LastModified,
                ProjectUrn = exchangeItem.ProjectURN,
                ProjectType = exchangeItem.ProjectType,
                FolderUrn = exchangeItem.FolderURN,
                UserId = revitAPI.GetUserId(),
                IsExchangeFromRead = exchangeItem.IsExchangeFromRead,
                ExternalGuid = exchangeItem.ExternalGuid,
                ExchangeImportDetails = Utilities.ExchangePlacementDetails,
                Name = exchangeItem.Name,
                FolderTitle = exchangeItem.FolderTitle,
                Region = exchangeItem.HubRegion,
                HubId = exchangeItem.HubId,
                CreateTime = ConvertToDateTime(exchangeItem.CreatedDateTime),
                ExchangeDescription = exchangeItem.Description,
                CreatedBy = exchangeItem.CreatedBy,
                UpdatedBy = exchangeItem.LastModifiedBy,
                SchemaNamespace = exchangeItem.SchemaNamespace,
                ExchangeThumbnail = exchangeItem.ExchangeThumnail,
                ProjectName = exchangeItem.ProjectName,
                IsExchangeVisible = exchangeItem.IsExchangeVisible
            };
            // Appended in memory; UpdateExchangeVersion later persists it.
            Globals.Exchanges.Add(storeItem);
        }

        public static DateTime ConvertToDateTime(string dateTimeString)
        {
            // Empty input returns the local current time instead of throwing.
            if (string.IsNullOrWhiteSpace(dateTimeString))
            {
                Console.WriteLine("Input string is null or empty.");
                return DateTime.Now;
            }

            // A string carrying a +02:00 offset comes back two hours earlier as a UTC value. The
            // fallbacks below return local time instead.
            try
            {
                // Parse the date-time string with RoundtripKind to preserve the UTC offset
                DateTimeOffset dateTimeOffset = DateTimeOffset.Parse(dateTimeString, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind);

                // Convert to UTC DateTime to eliminate timezone shift
                return dateTimeOffset.UtcDateTime;
            }
            catch (FormatException formatEx)
            {
                // Format errors and any other parse errors are written to the console and give the
                // local current time.
                Console.WriteLine("Invalid date-time format: " + formatEx.Message);
                return DateTime.Now;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unexpected error while parsing DateTime: " + ex.Message);
                return DateTime.Now;
            }
        }

        /// <summary>
        /// Name of default 3D view.
        /// </summary>
        public string DefaultThreeDView()
        {
            try
            {
                // Gives the name of the form's selected view when that view is 3D. Any other view,
                // no view or an error gives an empty string.
                var options = _uiManager.GetAdvancedCreateOptions();
                IRevitView3D? selectedView3D = revitAPI.GetView3DFromId(Document, options.SelectedViewId);
                return selectedView3D != null ? selectedView3D.Name : string.Empty;
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            return string.Empty;
        }

        private Task<IEnumerable<string>> UnloadExchangesFromElementAsync(List<ExchangeItem> exchanges)
        {
            // The keep-elements unload: it drops store entries, element maps and modified flags
            // but leaves the model elements.
            Logger?.Debug("Starting Exchange Unloading.", nameof(UnloadExchangesFromElementAsync));

            var document = Document;
            // A read-only file shows an error notification and returns an empty result.
            if (document.IsReadOnlyFile)
            {
                _uiManager?.SendNotification(Properties.Resources.ReadOnlyFileOperation, NotificationType.Error, 5000);
                return Task.FromResult(Enumerable.Empty<string>());
            }

            var unloadedExchanges = new List<string>();

            //Check if exchange exists
            try
            {
                var exchangeIds = new List<string>();
                foreach (ExchangeItem exchangeItem in exchanges)
                {
                    // Exchanges not in the store are skipped and are left out of the result.
                    var exchangeStoreItem = Globals.Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeItem.ExchangeID);

                    if (exchangeStoreItem != null)
                    {
                        Logger?.Debug("Found Exchange in local store. Proceeding to remove",
                            nameof(UnloadExchangesFromElementAsync));

                        //Remove Exchange
                        Globals.Exchanges.Remove(exchangeStoreItem);

                        unloadedExchanges.Add(exchangeStoreItem.ExchangeID);
                        exchangeIds.Add(exchangeItem.ExchangeID);

                        ExchangeUpdateMonitor.RemoveExchangeAsModified(exchangeItem.ExchangeID);
                    }
                }

                // Map removal and storage persistence are queued on the Revit task and not
                // awaited, so this method returns before they finish.
                RevitTask.RunAsync(async () =>
                {
                    try
                    {
                        await revitAPI.RemoveExchangeElementMap(exchangeIds.ToArray());
                        await revitAPI.UpdateLocalStorage(true);
                    }
                    catch (Exception e)
                    {
                        Logger?.Error(e);
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            Logger?.Debug("Raised local storage event.", nameof(UnloadExchangesFromElementAsync));

            // Returns the ids removed from the store.
            return Task.Run(() => unloadedExchanges.Select(n => n));
        }

        public override async Task<bool> SelectElementsAsync(List<string> exchangeIds)
        {
            // A selection failure only shows a warning; the method returns true in every case.
            var selectResult = await Document.SelectExchangeElements(exchangeIds);
            if (!selectResult)
            {
                _uiManager?.SendNotification(Properties.Resources.ElementNotSupportedNotificationMessage, NotificationType.Warning, 5000);
            }
            return true;
        }

        public override async Task<bool> SetExchangeVisibilityAsync(List<string> exchangeIds, bool visible)
        {
            try
            {
                var document = Document;
                // Family documents refuse hide and unhide with a warning, and the method returns
                // false.
                if (document.IsFamilyDocument)
                {
                    _uiManager?.SendNotification("Hide/Unhide is not supported for family documents.", NotificationType.Warning, 5000);
                    return false;
                }
                if (exchangeIds == null)
                {
                    return false;
                }

                bool result = false;
                await RevitTask.RunAsync(() =>
                {
                    // The toggle runs on the Revit task and is awaited. It passes the negation of
                    // visible.
                    result = document.ToggleVisibilityExchangeElements(exchangeIds, !visible);
                }).ConfigureAwait(false);
                if (!result)
                {
                    _uiManager?.SendNotification(Properties.Resources.ElementNotSupportedNotificationMessage, NotificationType.Warning, 5000);
                }
                // Store flags are updated for every known id, even when the toggle reported
                // failure.
                foreach (var exchangeId in exchangeIds)
                {
                    //Check if exchange exists
                    var exchangeStoreItem =
                        Globals.Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeId);
                    if (exchangeStoreItem != null)
                    {
                        exchangeStoreItem.IsExchangeVisible = visible;
                    }
                }

                // Persisting storage is queued and not awaited.
                RevitTask.RunAsync(async () =>
                {
                    await revitAPI.UpdateLocalStorage(true);
                }).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            // Returns true after an exception as well, because exceptions are only logged.
            return true;
        }

        public override async Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges)
        {
            var document = Document;
            if (document.IsReadOnlyFile)
            {
                _uiManager?.SendNotification(Properties.Resources.ReadOnlyFileOperation, NotificationType.Error, 5000);
                return Enumerable.Empty<string>();
            }
            else
            {
                // When the file can be written, unloading is delegated to the active document and
                // returns the ids it reports.
                return await revitAPI.ActiveDocument.UnloadExchangesAsync(exchanges);
            }
        }

        public override Task<bool> ValidateGetLatestExchangeAsync()
        {
            try
            {
                // A read-only file notifies and blocks the load.
                if (Document.IsReadOnlyFile)
                {
                    _uiManager?.SendNotification(Properties.Resources.ReadOnlyFileOperation, NotificationType.Error, 5000);
                    return Task.FromResult(false);
                }

                revitAPI.ClearDocumentSelection();
                // A modified, modifiable document or a busy Revit blocks the load with a
                // validation notification. An exception during these checks is logged and the load
                // is allowed.
                if ((Document.IsModified && Document.IsModifiable) || revitAPI.IsRevitBusy())
                {
                    _uiManager?.SendNotification(Resources.DocumentInEditMode, NotificationType.Validation, 5000);
                    return Task.FromResult(false);
                }
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            return Task.FromResult(true);
        }

        public override Task<bool> ValidateGetLatestExchangeDetailsAsync()
        {
            try
            {
                if (Document.IsReadOnlyFile)
                {
                    _uiManager?.SendNotification(Properties.Resources.ReadOnlyFileOperation, NotificationType.Error, 5000);
                    return Task.FromResult(false);
                }

                revitAPI.ClearDocumentSelection();
                // Same checks as ValidateGetLatestExchangeAsync, but with the load-specific
                // edit-mode message.
                if ((Document.IsModified && Document.IsModifiable) || revitAPI.IsRevitBusy())
                {
                    _uiManager?.SendNotification(Resources.DocumentEditModeLoadExchange, NotificationType.Validation, 5000);
                    return Task.FromResult(false);
                }
            }
            catch (Exception e)
            {
                Logger?.Error(e);
            }

            return Task.FromResult(true);
        }

        /// <summary>
        /// Zooms to the specified elements in the active view.
        /// </summary>
        /// <param name="ids">Collection of element IDs to zoom to</param>
        private void ZoomToElements(ICollection<IRevitElementId> ids)
        {
            // An empty id list only logs an error and does not zoom.
            if (ids.Count <= 0)
            {
                Logger.Error("Please select at least one element to zoom to.", nameof(ZoomToElements));
                return;
            }

            try
            {
                // Zoom failures are logged; the import has already committed by then.
                revitAPI.Application.ActiveUIDocument.ShowElements(ids);
            }
            catch (Exception ex)
            {
                Logger.Error($"Unexpected error during zoom operation: {ex.Message}",
                    nameof(ZoomToElements));
            }
        }

        /// <summary>
        /// Constructs the exchange API URL based on stored exchange details
        /// </summary>
        /// <param name="collectionId">Collection ID</param>
        /// <param name="fileUrn">File URN</param>
        /// <returns>Constructed exchange API URL</returns>
        private string ConstructExchangeApiUrl(string collectionId, string fileUrn)
        {
            var baseUrl = Utilities.ExchangeAPIBaseURL;

            // With collection "c1" and file URN "f1" this gives the base URL followed by
            // /v1/collections/c1/exchanges?filters=attribute.exchangeFileUrn==f1. An empty
            // collection id drops the collections segment.
            if (!string.IsNullOrEmpty(collectionId))
            {
                return $"{baseUrl}/v1/collections/{collectionId}/exchanges?filters=attribute.exchangeFileUrn=={fileUrn}";
            }
            else
            {
                return $"{baseUrl}/v1/exchanges?filters=attribute.exchangeFileUrn=={fileUrn}";
            }
        }

        /// <summary>
        /// To get random string
        /// </summary>
        private string GenerateRandomString()
        {
            // 16 GUID bytes encode to 24 Base64 characters ending in "=="; removing '=' leaves 22,
            // and removing any '+' can shorten it further, while '/' may remain.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).Replace("=", string.Empty).Replace("+", string.Empty);
        }

        /// <summary>
        /// Snapshot of view state for temporary filtering during FDX export.
        /// Tracks what was changed so it can be restored afterward.
        /// </summary>
        private sealed class ViewStateSnapshot
        {
            /// <summary>
            /// The temporary filter element ID created for element/category isolation.
            /// This will be deleted after export. Null if no temporary filter was created.
            /// </summary>
            public IRevitElementId? TemporaryFilterId { get; set; }

            /// <summary>
            /// Category IDs that were temporarily hidden in the view.
            /// These will be restored to visible after export.
            /// </summary>
            public List<IRevitElementId> HiddenCategoryIds { get; set; }

            /// <summary>
            /// View filter IDs that were temporarily disabled.
            /// These will be re-enabled after export.
            /// </summary>
            public List<IRevitElementId> DisabledFilterIds { get; set; }

            /// <summary>
            /// Original visibility states of filters before temporary modification.
            /// Used to restore each filter to its exact original state.
            /// Key = filter ID, Value = original visibility state.
            /// </summary>
            public Dictionary<IRevitElementId, bool> OriginalFilterStates { get; set; }

            /// <summary>
            /// Creates an empty snapshot with all collections initialized.
            /// </summary>
            public static ViewStateSnapshot Empty() => new ViewStateSnapshot
            {
                HiddenCategoryIds = new List<IRevitElementId>(),
                DisabledFilterIds = new List<IRevitElementId>(),
                OriginalFilterStates = new Dictionary<IRevitElementId, bool>()
            };

            /// <summary>
            /// Determines if any view state modifications were made that need restoration.
            /// </summary>
            /// <returns>True if temporary filters, hidden categories, disabled filters, or filter state changes exist.</returns>
            public bool RequiresRestoration()
            {
                // True when any change is recorded; null collections count as empty. For example,
                // Empty() returns false, while a snapshot holding only a temporary filter id
                // returns true.
                return TemporaryFilterId != null 
                    || (HiddenCategoryIds?.Count ?? 0) > 0 
                    || (DisabledFilterIds?.Count ?? 0) > 0
                    || (OriginalFilterStates?.Count ?? 0) > 0;
            }
        }
    }
}
