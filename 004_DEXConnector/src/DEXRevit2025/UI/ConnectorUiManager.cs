/*
 * Drives the Data Exchange UI inside Revit through an IInteropBridge and keeps it in step with
 * Revit's active document. Initialize stores the application objects and must run first, because
 * ShowConnectorUi dereferences them. ShowConnectorUi builds the bridge only once, wiring a form
 * data source, a host data provider and client-state handling, and each call then launches the UI
 * asynchronously. The document-change, reload and view-activation handlers relink exchanges to
 * elements inside a transaction and push the current document to the bridge, data provider and
 * data source. GetAdvancedCreateOptions reads the create form's current choices back out.
 */
using System;
using System.Linq;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using BaseRevitConnector.Common;
using RevitConnector.CustomForm;
using RevitConnector.Helpers;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.Common;
using RevitConnector.Models;

namespace RevitConnector.UI
{
    internal class ConnectorUiManager : IConnectorUiManager
    {
        /// <summary>
        /// HandleThumbnailGenerated warns only at or above this count: a view with 9,999 elements
        /// stays silent, while one with 10,000 gets the warning.
        /// </summary>
        private const int elementCountThreshold = 10000;

        private ILogger _logger;
        private IInteropBridge _application;
        private ICustomFormFactory _customFormFactory;
        private RevitDataProvider _revitDataProvider;

        private IRevitApplication _uiApp;
        private IRevitControlledApplication _uiControlledApp;
        private BaseExchangeModel _baseExchangeModel;
        private CustomFormDataSource _dataSource;
        private IRevitAPI _revitAPI;
        /// <summary>
        /// Null when there is no application or no active UI document.
        /// </summary>
        private IRevitDocument CurrentActiveDocument => _uiApp?.ActiveUIDocument?.Document;

        public void Initialize(UiManagerOptions options)
        {
            _uiApp = options.UiApp;
            _uiControlledApp = options.UiControlledApp;
            _revitAPI = options.RevitAPI;
        }

        /// <summary>
        /// The bridge's async teardown is started but not awaited; clearing the field makes the
        /// next ShowConnectorUi build a fresh bridge.
        /// </summary>
        public void Destroy()
        {
            _application?.DestroyAsync();
            _application = null;
        }

        public void ShowConnectorUi(ShowUiOptions options)
        {
            // Setup runs only while no bridge exists, so the logger and exchange model come from
            // the first call's options; later calls just relaunch the existing UI.
            if (_application == null)
            {
                _logger = options.Logger;
                _baseExchangeModel = options.RevitExchangeModel;
                var activeDoc = _uiApp.ActiveUIDocument?.Document;

                // The data source and the data provider both start on the active document;
                // UpdateDocumentName later moves both to whichever document becomes current.
                _dataSource = new CustomFormDataSource(_uiApp, options.RevitAPI, _logger)
                {
                    CurrentDocument = activeDoc
                };

                // Once a thumbnail is generated, large views trigger a warning notification
                // through HandleThumbnailGenerated.
                _dataSource.OnThumbnailGenerated += HandleThumbnailGenerated;

                _customFormFactory = new CustomFormFactory(_dataSource);
                _revitDataProvider = new RevitDataProvider(activeDoc);

                // Bridge options start from the exchange model's client, then receive the form
                // factory, exchange, host data provider, main-thread invoker and Revit's main
                // window handle.
                var interopBridgeOptions = InteropBridgeOptions.FromClient(_baseExchangeModel.Client);
                interopBridgeOptions.CustomFormFactory = _customFormFactory;
                interopBridgeOptions.Exchange = options.RevitExchangeModel;
                interopBridgeOptions.HostDataProvider = _revitDataProvider;
                interopBridgeOptions.Invoker = new MainThreadInvoker();
                interopBridgeOptions.HostWindowHandle = _uiApp.MainWindowHandle;
                // Task cancellation and hiding or unhiding of exchanges are switched on for the
                // UI.
                var capabilities = new FeatureCapabilities();
                capabilities.EnableTaskCancellation = true;
                capabilities.EnableHideUnhideExchange = true;
                interopBridgeOptions.FeatureCapabilities = capabilities;

                _application = InteropBridgeFactory.Create(interopBridgeOptions);

                // On each connect the UI receives the active document's title and a mode. A family
                // named "Chair" shows as "Chair [Beta]" in Family mode. A project keeps its title
                // in Project mode. No document yields an empty title in Project mode.
                _application.ClientStateChanged += (s, e) =>
                {
                    _logger?.Information($"UI client state changed: {e.IsConnected}", nameof(ShowConnectorUi));

                    if (e.IsConnected)
                    {
                        var document = _uiApp?.ActiveUIDocument?.Document;

                        var title = document?.Title ?? string.Empty;
                        // Add [Beta] to the document title if this is a family document
                        if (document != null && document.IsFamilyDocument)
                        {
                            title += " [Beta]";
                        }

                        _application.SetDocumentName(title);

                        if (document != null && document.IsFamilyDocument)
                        {
                            _application?.SetApplicationMode(ApplicationMode.Family);
                        }
                        else
                        {
                            _application?.SetApplicationMode(ApplicationMode.Project);
                        }
                    }
                };

                // The SSO observer is set up once, together with the bridge.
                _revitAPI.InitateRevitSSONETObserver();
            }
            // Fire-and-forget: this returns before the UI has finished initializing or launching.
            InitializeAndLaunchAsync();
        }

        public void RestoreConnectorUi()
        {
            // Relies on ShowConnectorUi having already built the bridge; nothing here creates it.
            InitializeAndLaunchAsync();
        }

        public void HideConnectorUi()
        {
            // Has no effect if the bridge has not been built yet.
            _application?.SetWindowState(WindowState.Hidden);
        }

        public void SendNotification(string message, NotificationType notificationType, int timeoutMs = 5000)
        {
            // Any notification type outside the three cases falls back to Info severity; nothing
            // is sent while no bridge exists.
            Severity severity = Severity.Info;
            switch (notificationType)
            {
                case NotificationType.Error:
                    {
                        severity = Severity.Error;
                        break;
                    }
                case NotificationType.Warning:
                    {
                        severity = Severity.Warning;
                        break;
                    }
                case NotificationType.Info:
                    {
                        severity = Severity.Info;
                        break;
                    }
            }

            _application?.SendNotification(message, severity, timeoutMs);
        }

        public void UpdateDocumentTitle(IRevitDocument idocument, bool forceRefresh)
        {
            try
            {
                // Invalid documents are ignored, and any failure is logged instead of thrown.
                if (idocument.IsValidObject())
                {
                    UpdateDocumentName(idocument, forceRefresh);
                }
            }
            catch(Exception exception)
            {
                _logger?.Error(exception);
            }
        }

        public void HandleDocumentChanged(IRevitDocument idocument)
        {
            try
            {
                // The update monitor's document-changed event stays off for the whole handler,
                // including the linking transaction. The finally block turns it back on even after
                // an exception.
                _revitAPI.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);

                // Nothing is read until the bridge has finished initializing.
                if (_application != null && _application.Initialized)
                {
                    // Replaces the shared Globals.Exchanges list with the exchanges stored in this
                    // document before their elements are linked.
                    Globals.Exchanges = ExchangeManager.ReadExchangeList(idocument);

                    // EventExchangeElementsLink opens a transaction which requires changes to be committed but...
                    // Transactions cannot be committed to a read-only document, so the method must be run with the required permissions to write to the document.
                    using (var transaction = _revitAPI?.Factory.CreateTransaction(idocument, "Linking Exchange and Element"))
                    {
                        transaction.Start();
                        ExchangeManager.ReadExchangesElements(idocument);
                        transaction.Commit();
                    }
                    SetRevitModelDocument(idocument);
                    // Passing true also refreshes the exchange list shown in the UI.
                    UpdateDocumentName(idocument, true);
                }
            }
            catch (Exception exception)
            {
                _logger?.Error(exception);
            }
            finally
            {
                _revitAPI.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        public void HandleDocumentClosing(object sender, IDocumentClosingEventArgs ie)
        {
            try
            {
                // The closing document is dropped from the open list first, so the check below
                // sees only documents that remain open; when none remain, the UI is minimized
                // rather than hidden.
                Utilities.RemoveOpenDocument(ie.RevitDocument);

                if (!Utilities.AreAnyOpenDocumentsAvailable() && _application != null && _application.Initialized)
                {
                    _application.SetWindowState(WindowState.Minimized);
                }
            }
            catch (Exception exception)
            {
                _logger?.Error(exception);
            }
        }

        public void HandleDocumentCreated(object sender, IDocumentCreatedEventArgs e)
        {
        }

        public void HandleDocumentOpened(object sender, IDocumentOpenedEventArgs e)
        {
        }

        public void HandleDocumentSaving(object sender, IDocumentSavingEventArgs e)
        {
        }

        public void HandleDocumentSavingAs(object sender, IDocumentSavingAsEventArgs e)
        {
        }

        public void HandleViewActivated(object sender, IViewActivatedEventArgs e)
        {
            IRevitDocument idocument = e.RevitDocument;
            // Ignored until the UI bridge and exchange model exist.
            if (_application == null || _baseExchangeModel == null || idocument == null)
                return;

            // Acts only on a real switch between two views; the first activation, with no previous
            // view, and reactivation of the same view id do nothing.
            if (e.RevitPreviousActiveView != null && e.RevitCurrentActiveView.Id.Value != e.RevitPreviousActiveView.Id.Value)
            {
                try
                {
                    _revitAPI.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                    // EventExchangeElementsLink opens a transaction which requires changes to be committed but...
                    // Transactions cannot be committed to a read-only document, so the method must be run with the required permissions to write to the document.
                    using (var transaction = _revitAPI.Factory.CreateTransaction(idocument, "Linking Exchange and Element"))
                    {
                        transaction.Start();
                        ExchangeManager.ReadExchangesElements(idocument);
                        transaction.Commit();
                    }
                    bool refreshNavigation = false; // not required since displayunit and point will be same across all document.
                    SetRevitModelDocument(idocument);
                    // Unlike HandleDocumentChanged, this does not refresh the exchange list.
                    UpdateDocumentName(idocument, refreshNavigation);
                    
                    // Flag the AdvancedCreateOptions form to sync to the new active view rather than leaving it at
                    // the design's last-persisted selection. The form consumes this flag on its next render.
                    System.Threading.Interlocked.Exchange(ref CreateExchangeForm.PendingActiveViewSync, 1);
                    
                    // Invalidate the cached Advanced Create form so it is fetched again for the new view.
                    _application.InvalidateCustomForm(Autodesk.DataExchange.UI.CustomForm.Enums.CustomFormId.AdvancedCreateOptions);
                    
                    // The exchange name is fetched asynchronously and pushed to the bridge from
                    // the continuation, which can run after this handler has returned.
                    _revitDataProvider.GetExchangeNameAsync().ContinueWith(task =>
                    {
                        if (task.IsCompleted)
                        {
                            _application.SetExchangeName(task.Result);
                        }
                    });
                }
                catch (Exception exception)
                {
                    _logger?.Error(exception);
                }
                finally
                {
                    _revitAPI.ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
                }
            }
        }

        public IntPtr GetUiWindowHandle()
        {
            // Returns IntPtr.Zero when no bridge exists.
            return _application?.UiWindowHandle ?? IntPtr.Zero;
        }

        public AdvancedCreateOptions GetAdvancedCreateOptions()
        {
            // If the form was never created, or is not a CreateExchangeForm, every option below
            // takes its default: filter None, flags false, counts 0 and empty ids.
            var customForm = _customFormFactory?.GetExistingForm(Autodesk.DataExchange.UI.CustomForm.Enums.CustomFormId.AdvancedCreateOptions) as CreateExchangeForm;
            var selectedFilter = FilterType.None;
            // Maps the form's filter name to FilterType; "Category" becomes FilterType.Category,
            // and any other or missing name stays None.
            switch (customForm?.GetSelectedFilter())
            {
                case "Selection":
                    selectedFilter = FilterType.Selection;
                    break;
                case "Category":
                    selectedFilter = FilterType.Category;
                    break;
                case "RevitVisibilityFilter":
                    selectedFilter = FilterType.RevitVisibilityFilter;
                    break;
            }

            var options = new AdvancedCreateOptions
            {
                SelectedFilter = selectedFilter,
                ExportRooms = customForm?.ExportRooms ?? false,
                SelectedViewId = customForm?.GetSelectedViewId() ?? string.Empty,
                SelectedCategoryIds = customForm?.GetSelectedCategoryIds() ?? Enumerable.Empty<string>(),
                SelectedVisibilityFilter = customForm?.GetSelectedVisibilityFilterIds() ?? Enumerable.Empty<long>(),
                ExcludeRvtLink = customForm?.GetIsExcludeRevitLinks() ?? false,
                IsRvtLinked = customForm?.IsLinkedDocumentLoaded ?? false,
                ElementCount = customForm?.ElementCount ?? 0,
                LinkedDocumentCount = customForm?.LinkedDocumentCount ?? 0
            };
            return options;
        }

        public IInteropBridge InteropBridge => _application;

        public ConnectorRevitModel ConnectorRevitModel => _baseExchangeModel as ConnectorRevitModel;

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller, so each one is caught
        /// and logged here. InitializeAsync runs only the first time, while the launch and the
        /// Normal window state are applied on every call.
        /// </summary>
        private async void InitializeAndLaunchAsync()
        {
            try
            {
                _revitAPI.SetRevitSSONETObserverApplicationManagerRunning();

                if (!_application.Initialized)
                {
                    await _application.InitializeAsync();
                }
                await _application.LaunchConnectorUiAsync();

                _application.SetWindowState(WindowState.Normal);
            }
            catch (Exception ex)
            {
                _logger?.Error(ex);
            }
        }

        private void SetRevitModelDocument(IRevitDocument document)
        {
        }

        /// <summary>
        /// Setting the title and the optional list refresh need both a bridge and a document. The
        /// data provider and data source are pointed at the given document in any case, even when
        /// it is null.
        /// </summary>
        private void UpdateDocumentName(IRevitDocument document, bool forceRefresh)
        {
            if (_application != null && document != null)
            {
                var name = document.Title;
                // Add [Beta] to the document title if this is a family document
                if (document.IsFamilyDocument)
                {
                    name += " [Beta]";
                }

                _application.SetDocumentName(name);

                if (forceRefresh)
                {
                    _application.RefreshExchangeList();                    
                }
            }

            if (_revitDataProvider != null)
            {
                _revitDataProvider.CurrentDocument = document;
            }

            if (_dataSource != null)
            {
                _dataSource.CurrentDocument = document;
            }
        }

        /// <summary>
        /// Failures while counting or notifying are logged, not thrown.
        /// </summary>
        private void HandleThumbnailGenerated(IRevitView revitView)
        {
            try
            {
                // Get the number of elements in the view
                var numberOfElements = revitView.GetNumberOfElements();

                if (numberOfElements < elementCountThreshold)
                    return;

                // Show a notification to the user when the number of elements exceeds the threshold
                var message = $"This exchange contains {numberOfElements} elements and may take a few minutes to create. " +
                $"Please keep Revit open during the process. Consider using subsets of data for quicker exchange creation.";

                SendNotification(message, NotificationType.Warning);
            }
            catch (Exception exception)
            {
                _logger?.Error(exception);
            }
        }

        public void HandleDocumentReloadedLatest(object sender, IDocumentReloadedLatestEventArgs e)
        {
            // A reload from latest is handled exactly like a document change: exchanges are
            // re-read and relinked, and the list is refreshed.
            HandleDocumentChanged(e.RevitDocument);
        }
    }
}
