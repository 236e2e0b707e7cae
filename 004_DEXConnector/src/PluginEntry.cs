/*
 * Connects the add-in to Revit's lifecycle. At startup it reads the add-in's config file to set up
 * folders and the log path, and it can start a test-harness listener. It registers a view updater
 * that fires on view renames, additions and deletions, binds the cloud data exchange command and
 * subscribes to document events. The connector UI is not built at startup: the first command
 * execution builds it through ShowForm, which creates the SDK client, feature flags, the Revit API
 * wrapper and the UI manager. Later executions restore that UI. Static fields connect the event
 * handlers to the UI manager and carry the shared logger and storage. Failures during startup and
 * command execution are reported to ADP analytics, classified by their innermost exception, and
 * shutdown tears down the interop bridge before the UI manager.
 */
namespace RevitConnector
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading.Tasks;
    using Autodesk.ADPDesktopSDK.Facets;
    using Autodesk.DataExchange;
    using Autodesk.DataExchange.ADPAnalytics;
    using Autodesk.DataExchange.BaseModels;
    using Autodesk.DataExchange.Core.Interface;
    using Autodesk.DataExchange.Core.Models;
    using Autodesk.DataExchange.Insights;
    using Autodesk.DataExchange.UI.Core;
    using Autodesk.DataExchange.UI.TestHarness;
    using Autodesk.Revit;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Events;
    using BaseRevitConnector;
    using BaseRevitConnector.Services;
    using BaseRevitConnector.TestHarness;
    using DataExchangeRevitConnector.TestHarness;
    using Helpers;
    using Report;
    using RevitConnector.RevitAPI.Interfaces;
    using RevitConnector.RevitAPI.Models;
    using RevitConnector.UI;
    using RevitConnector.Updaters;
    using TestHarness.SignalR.Client;
    using TestHarness.SignalR.ClientInitializer;
    using Utilities = Helpers.Utilities;

    /// <summary>
    /// Revit external application class responsible managing startup shutdown
    /// </summary>
    public partial class PluginEntry : IExternalApplication
    {
        /// <summary>
        /// Stays null until ShowForm assigns the SDK client's logger, which is why most calls in
        /// this class use the null-conditional form.
        /// </summary>
        public static ILogger Logger;
        /// <summary>Contains information about the version of revit</summary>
        public static Version RevitVersion = new Version("0.0.0.0");
        /// <summary>
        /// Assigned in ShowForm only after the UI manager has been initialized with the same
        /// instance.
        /// </summary>
        internal static IRevitAPI RevitAPI;

        /// <summary>
        /// Taken from the SDK client options in ShowForm; it is null before the first successful
        /// command execution.
        /// </summary>
        public static IStorage Storage;
        /// <summary>
        /// Null until the first ShowForm, reset to null when ShowForm's setup throws so the next
        /// click retries, and cleared at shutdown; the event handlers use ?. so they do nothing
        /// while it is null.
        /// </summary>
        private IConnectorUiManager _uiManager;
        /// <summary>
        /// The document for which HandleDocumentChanged was last raised; UiApp_ViewActivated
        /// compares each newly activated document against it.
        /// </summary>
        private Document _currentDocument;
        // Base path
        private string _applicationBasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $"Revit-Connector");
        /// <summary>
        /// Set in OnStartup so the static ExecuteImpl can reach the instance method ShowForm and
        /// the instance ADP reporter.
        /// </summary>
        public static PluginEntry _thisApp = null;
        /// <summary>
        /// When true, the next DocumentSaving or DocumentSavingAs event skips the title refresh,
        /// and the flag is then cleared, so one marked save suppresses exactly one refresh.
        /// </summary>
        internal static bool _savedByAddin = false;
        /// <summary>
        /// Created in ShowForm and handed to the UI through ShowUiOptions.
        /// </summary>
        internal static BaseExchangeModel _connectorRevitModel;
        /// <summary>
        /// Folder that holds the executing assembly, derived from its CodeBase URI at startup.
        /// </summary>
        internal static string _installationPath;
        /// <summary>
        /// The ConnectorVersion config value, copied by SetBaseLogPath; it is shown in the UI and
        /// passed to the report initialisation in ConfigureSignal.
        /// </summary>
        internal static string _installedVersion;
        private string _productName;
        internal static RibbonPanel _ribbonPanel = null;
        /// <summary>
        /// Created in OnStartup; OnDocumentOpened switches its change event off while exchanges are
        /// linked to elements and back on afterwards.
        /// </summary>
        internal IExchangeUpdateMonitor ExchangeUpdateMonitor { get; set; }
        /// <summary>
        /// Full path of the logs\FDXLogs folder that SetBaseLogPath creates under the connector
        /// data folder.
        /// </summary>
        internal static string FDXLogPath;
        internal static bool IsSuppressWarning = false;
        /// <summary>
        /// Set to true by OnDocumentClosed.
        /// </summary>
        internal static bool IsDocumentClosed = false;
        /// <summary>
        /// Stored at startup; GetRevitApplicationVersion falls back to it when no Application
        /// object with a build string is passed.
        /// </summary>
        internal static UIControlledApplication UIControlledApplication;
        /// <summary>
        /// This listener, the external event and its handler are created only when
        /// EnableTestHarness is true in the config at startup.
        /// </summary>
        private ExternalEventListener listener;
        private ExternalEvent externalEvent;
        private ExternalEventAddinHandler handler;
        /// <summary>
        /// Config value ApplicationName, or "Revit" when it is empty; it names the data folder and
        /// the SignalR client, for example "Revit-Connector".
        /// </summary>
        internal static string ApplicationName;
        /// <summary>
        /// Set by InitializationSDKDefaults; ReportStartupFailureToAdp falls back to the untagged
        /// name when startup failed before this was assigned.
        /// </summary>
        private static string _connectorDisplayName;
        /// <summary>
        /// Written by bool.TryParse both in OnStartup and in ConfigureSignal; a missing or
        /// unparsable setting leaves it false.
        /// </summary>
        internal static bool EnableTestHarness;
        internal static bool IsLoadExchangeUsingTestHarness;


        /// <summary> 
        /// Callback for application initialization. 
        /// </summary> 
        public Result OnStartup(UIControlledApplication application)
        {
            // Any exception from the steps below is reported to ADP, shown in a dialog and logged,
            // and the method then returns Failed.
            try
            {
                ShowConnector.RegisterUI(application);
                // CodeBase is a file URI, so it is converted to a local path before taking the
                // directory.
                _installationPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
                UIControlledApplication = application;
                // With suppressValidation set, an SDK failure returns null instead of throwing, so
                // startup does not depend on the SDK client, and the client returned here is
                // discarded.
                bool suppressValidation = true; // Skip validation during startup
                // No analytics delegate or host details are passed, so no ADP sink is attached;
                // the call still sets _connectorDisplayName for later failure reports.
                InitializationSDKDefaults(null, null, null, out _, suppressValidation);
                this.ExchangeUpdateMonitor = new ExchangeUpdateMonitor(application);
                // Must run before any ShowForm, because _applicationBasePath set here becomes
                // ConnectorRootPath of the SDK defaults built there.
                SetBaseLogPath();
                // A missing key gives a null value, TryParse then fails, and the whole
                // test-harness block is skipped.
                if (bool.TryParse(GetAppConfiguration().AppSettings.Settings["EnableTestHarness"]?.Value, out EnableTestHarness) && EnableTestHarness)
                {
                    handler = new ExternalEventAddinHandler();
                    // The external event is created here, during startup, and raised later through
                    // TriggerExternalEvent.
                    externalEvent = ExternalEvent.Create(handler);
                    listener = new ExternalEventListener();
                    listener.StartListening();
                }
                // The updater must be registered before the AddTrigger calls below, which refer to
                // it by its updater id.
                viewUpdater = new ViewUpdater(application.ActiveAddInId);
                UpdaterRegistry.RegisterUpdater(viewUpdater);
                _thisApp = this;

                // Binds the built-in cloud data exchange command to this add-in's Executed and
                // CanExecute handlers.
                RegisterUI(application);
                RegisteEventHandlers(application);

                // Initialised at startup so that RevitTask.RunAsync, used by DocumentSaveHandler,
                // can later run code back in Revit's API context.
                Revit.Async.RevitTask.Initialize(application);
                // All three triggers share this filter, so the updater only reacts to View
                // elements: name parameter changes, additions and deletions.
                var filter = new ElementClassFilter(typeof(Autodesk.Revit.DB.View));

                // Make that ExchangeViewUpdater will handle any change of parameter
                UpdaterRegistry.AddTrigger(viewUpdater.GetUpdaterId(),
                    filter, Element.GetChangeTypeParameter(new ElementId((long)BuiltInParameter.VIEW_NAME)));
                // Add element creation handling
                UpdaterRegistry.AddTrigger(viewUpdater.GetUpdaterId(),
                   filter, Element.GetChangeTypeElementAddition());
                // Add element deleting handling
                UpdaterRegistry.AddTrigger(viewUpdater.GetUpdaterId(),
                filter, Element.GetChangeTypeElementDeletion());
                // Captured now and used in ShowForm as the product name shown by the connector UI.
                _productName = application.ControlledApplication.VersionName;
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Report startup failure to ADP
                ReportStartupFailureToAdp(
                    application.ControlledApplication.SendAdpData,
                    application.ControlledApplication?.VersionName,
                    application.ControlledApplication?.VersionBuild,
                    application.ControlledApplication?.VersionNumber,
                    ex,
                    "Plugin failed during OnStartup");
                
                // The failure is reported to ADP before the dialog is shown and the error is
                // logged.
                PluginLoadIssueTaskDialog();
                Logger?.Error(ex);
            }

            // Only reached through the catch block; a successful startup returns Succeeded inside
            // the try.
            return Result.Failed;
        }

        /// <summary>
        ///  Registering the Revit UI for the AddIn
        /// </summary>
        /// <param name="application"></param>
        internal static void RegisterUI(UIControlledApplication application)
        {
            // The lookup returns null when this Revit build has no command with that id, and then
            // no binding is made.
            RevitCommandId cdeCommandId = RevitCommandId.LookupCommandId("ID_CLOUD_DATA_EXCHANGE");
            if (cdeCommandId != null)
            {
                // The binding makes the built-in command run Executed, and CanExecute decides
                // whether the command is enabled.
                AddInCommandBinding invokeBinding = application.CreateAddInCommandBinding(cdeCommandId);
                invokeBinding.Executed += new EventHandler<ExecutedEventArgs>(Executed);
                invokeBinding.CanExecute += new EventHandler<CanExecuteEventArgs>(CanExecute);
            }
            else
            {
            // Without the command id the add-in adds no binding and only writes this message to
            // the console.
            Console.WriteLine("Unsupported Revit version. Please download Revit 2024 or later.");
            }
        }

        /// <summary>
        /// Callback for the Execute event of the AddInCommandBinding
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">EventArgs</param>
        internal static void Executed(object sender, ExecutedEventArgs e)
        {
            // Builds a UIApplication from the active document's Application so ExecuteImpl can be
            // shared with callers that already hold one.
            ExecuteImpl(new UIApplication(e.ActiveDocument.Application), e.ActiveDocument);
        }

        /// <summary>
        /// Returns true once the UI is shown or restored, and false when the user declines login or
        /// any step throws, in which case the failure is also reported to ADP.
        /// </summary>
        internal static bool ExecuteImpl(UIApplication uiApplication, Document activeDocument)
        {
            // A login that is missing or expired triggers the interactive login first, and a
            // failed or cancelled login ends the command without showing the UI.
            try
            {
                // Check if logged into the ADS.
                if (!AdWebServicesBase.GetInstance().IsLoggedIn() ||
                    AdWebServicesBase.GetInstance().IsLoginExpired())
                {
                    // Login to BIM360.
                    if (AdWebServicesBaseUI.GetInstance().Login() == false)
                    {
                        return false;
                    }
                }

                // Register event
                uiApplication.DialogBoxShowing += OnDialogBoxShowing;

                #region "Utility Function"
                // Read all data exchange when application is started. 
                Globals.Exchanges = ExchangeManager.ReadExchangeList(activeDocument);
                #endregion
                // The exchange list is read from the active document before ShowForm, so the UI
                // built or restored there sees the current exchanges.
                _thisApp.ShowForm(uiApplication);

                return true;
            }
            catch (Exception ex)
            {
                // Report startup failure to ADP
                _thisApp?.ReportStartupFailureToAdp(
                    uiApplication.Application.SendAdpData,
                    uiApplication?.Application.VersionName,
                    uiApplication?.Application.VersionBuild,
                    uiApplication?.Application.VersionNumber,
                    ex,
                    "Plugin failed during ExecuteImpl");
                
                // Mirrors the startup failure path: report to ADP first, then the dialog, then the
                // log.
                PluginLoadIssueTaskDialog();
                Logger?.Error(ex);
                return false;
            }
        }

        /// <summary> 
        /// Event handler for the DialogBoxShowing event.  This is to be used in place of the DialogBoxShowing event. 
        /// Pass in a local event handler 
        /// </summary> 
        /// <param name="sender">Object</param> 
        /// <param name="e">DialogBoxShowingEventArgs</param> 
        private static void OnDialogBoxShowing(object sender, Autodesk.Revit.UI.Events.DialogBoxShowingEventArgs e)
        {
            // We only need to supply a response for task dialogs.  Otherwise, just let the 
            // dialog appear as usual. 
            if (e.GetType() == typeof(Autodesk.Revit.UI.Events.TaskDialogShowingEventArgs))
            {
                // Fetch the event arguments to get at the actual task dialog being shown. 
                TaskDialogShowingEventArgs tdArgs = (TaskDialogShowingEventArgs)e;
                // The print or export temporary view mode prompt is answered automatically with
                // the second command link, so it does not block the user.
                if (tdArgs.DialogId == "TaskDialog_Really_Print_Or_Export_Temp_View_Modes")
                {
                    tdArgs.OverrideResult((int)TaskDialogResult.CommandLink2);
                }
                // The unresolved references prompt is answered the same way, with the second
                // command link.
                if (tdArgs != null && tdArgs.DialogId == "TaskDialog_Unresolved_References")
                {
                    tdArgs.OverrideResult((int)TaskDialogResult.CommandLink2);
                }
            }
        }

        /// <summary>
        /// Callback for the CanExecute event of the AddInCommandBinding
        /// </summary>
        /// <param name="sender">object</param>
        /// <param name="e">CaneExecuteEventArgs</param>
        internal static void CanExecute(object sender, CanExecuteEventArgs e)
        {
            // Visible only in opened project document (not in family editor)
            e.CanExecute = e.ActiveDocument?.IsFamilyDocument == false;
        }

        /// <summary>
        /// Raises the external event.
        /// </summary>
        public void TriggerExternalEvent()
        {
            // The external event exists only when the test harness was enabled at startup.
            externalEvent.Raise();
        }

        /// <summary>
        /// Each document event is forwarded to the UI manager through ?., so events raised before
        /// the first ShowForm are only partly handled: open documents are still recorded and
        /// exchanges are still linked.
        /// </summary>
        private void RegisteEventHandlers(UIControlledApplication uiApplication)
        {
            // Registering event if Document is changed.. 
            uiApplication.ViewActivated += new EventHandler<ViewActivatedEventArgs>(UiApp_ViewActivated);
            uiApplication.ControlledApplication.DocumentOpened += OnDocumentOpened;
            uiApplication.ControlledApplication.DocumentCreated += OnDocumentCreated;
            uiApplication.ControlledApplication.DocumentClosing += OnDocumentClosing;
            uiApplication.ControlledApplication.DocumentClosed += OnDocumentClosed;
            uiApplication.ControlledApplication.DocumentSaving += OnDocumentSaving;
            uiApplication.ControlledApplication.DocumentSavingAs += OnDocumentSavingAs;
            uiApplication.ControlledApplication.DocumentReloadedLatest
                += ControlledApplication_DocumentReloadedLatest;
        }

        private void ControlledApplication_DocumentReloadedLatest(object sender, DocumentReloadedLatestEventArgs e)
        {
            // Wraps Revit's event args in the connector's own type before passing them to the UI
            // manager.
            _uiManager?.HandleDocumentReloadedLatest(sender, new RevitDocumentReloadedLatestEventArgs(e));
        }

        private void OnDocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            // Save As passes forceRefresh as true, while a plain save uses the default of false.
            DocumentSaveHandler(e.Document, true);
        }

        private void OnDocumentSaving(object sender, DocumentSavingEventArgs e)
        {
            DocumentSaveHandler(e.Document);
        }

        /// <summary>
        /// Unless the add-in itself marked this save, it queues a title update for the UI on the
        /// thread pool, which then marshals the update into Revit's API context. The flag is
        /// cleared on every call.
        /// </summary>
        private void DocumentSaveHandler(Document doc, bool forceRefresh = false)
        {
            if (!_savedByAddin)
            {
                // Fire-and-forget: the save event returns at once, and any exception inside is
                // logged instead of reaching Revit.
                _ = Task.Run(async () =>
                 {
                     try
                     {
                         // RevitTask.RunAsync runs the delegate in Revit's API context, which is
                         // where UpdateDocumentTitle builds a RevitDocument from the saved
                         // document.
                         await Revit.Async.RevitTask.RunAsync(() =>
                         {
                             _uiManager?.UpdateDocumentTitle(new RevitDocument(doc), forceRefresh);
                         });
                     }
                     catch (Exception ex)
                     {
                         Logger?.Error(ex);
                     }
                 });
            }
            // Cleared unconditionally, so only the single save marked by the add-in is skipped.
            _savedByAddin = false;
        }

        private void OnDocumentClosing(object sender, Autodesk.Revit.DB.Events.DocumentClosingEventArgs e)
        {
            // Forwarded before the close completes, while the document is still available to the
            // UI manager.
            _uiManager?.HandleDocumentClosing(sender, new RevitDocumentClosingEventArgs(e));
        }

        private void OnDocumentClosed(object sender, Autodesk.Revit.DB.Events.DocumentClosedEventArgs e)
        {
            // DocumentClosed carries no usable document, so only this flag is set.
            IsDocumentClosed = true;
        }

        private void OnDocumentCreated(object sender, Autodesk.Revit.DB.Events.DocumentCreatedEventArgs e)
        {
            try
            {
                // The document is recorded as open before the UI manager is notified, and this
                // happens even when no UI exists yet.
                Utilities.AddOpenDocument(new RevitDocument((e as RevitAPIPostDocEventArgs).Document));

                _uiManager?.HandleDocumentCreated(sender, new RevitDocumentCreatedEventArgs(e));
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }
        }

        private void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            try
            {
                // Turns off the update monitor's document-change event so that linking exchanges
                // to elements below is not treated as a user edit.
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(false);
                Utilities.AddOpenDocument(new RevitDocument((e as RevitAPIPostDocEventArgs).Document));
                // Linking runs inside its own transaction; if ReadExchangesElements throws, the
                // using block disposes the transaction without committing it, and Revit rolls it
                // back.
                using (var transaction = new Transaction((e as RevitAPIPostDocEventArgs).Document, "Linking Exchange and Element"))
                {
                    transaction.Start();
                    ExchangeManager.ReadExchangesElements((e as RevitAPIPostDocEventArgs).Document);
                    transaction.Commit();
                }

                // The UI manager is only notified after the linking transaction has been
                // committed.
                _uiManager?.HandleDocumentOpened(sender, new RevitDocumentOpenedEventArgs(e));
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }
            finally
            {
                // Runs in finally so the monitor is re-enabled even when opening or linking
                // failed.
                ExchangeUpdateMonitor.SetRevitDocumentChangedEvent(true);
            }
        }

        /// <summary>
        /// Runs only when EnableTestHarness is true in the config. It connects a SignalR
        /// test-harness client named after ApplicationName, registers the create, update and load
        /// handlers, and starts the connection. Being async void, it is not awaited by ShowForm, so
        /// every exception is caught and logged here.
        /// </summary>
        private async void ConfigureSignal(UIApplication application, ConnectorAPI connectorAPI, Client client)
        {
            try
            {
            // Logger is used without ?. here because ShowForm assigns it before calling this
            // method.
            Logger.Information($"ConfigureSignal entered", "ConfigureSignal");
            System.Configuration.Configuration config = GetAppConfiguration();
            // The config is re-read here rather than relying on the startup value of
            // EnableTestHarness.
            bool signalRResult = Boolean.TryParse(config?.AppSettings?.Settings["EnableTestHarness"]?.Value, out EnableTestHarness);
            Logger.Information($"EnableTestHarness {EnableTestHarness}", "ConfigureSignal");
            if (signalRResult && EnableTestHarness)
            {
                Logger.Information($"ConfigureSignal started", "ConfigureSignal");
                Autodesk.DataExchange.Insights.Metrics.EnableMetrics(true);
                // With ApplicationName "Revit" the client name becomes "Revit-Connector".
                var applicationName = $"{ApplicationName}-Connector";
                var testHarnessServerURL = config?.AppSettings?.Settings["TestHarnessServerURL"]?.Value;
                Logger.Information("ClientInitializer.Initialize started", "ConfigureSignal");
                // The client is registered with the machine's IPv4 address and host name as
                // metadata.
                SignalRConnectionManager _signalRClient = ClientInitializer.Initialize(testHarnessServerURL, applicationName, typeof(PluginEntry).Assembly, new Dictionary<string, string>() { { "IpAddress", GetLocalIPAddress() }, { "HostName", Dns.GetHostName() } });
                _signalRClient.ConnectorName = applicationName;
                Logger.Information("ClientInitializer.Initialize ended", "ConfigureSignal");
                var sourceImplementation = new SourceImplementation(application, connectorAPI, _signalRClient, client);
                var targetImplementation = new TargetImplementation(application, connectorAPI, _signalRClient, client);

                // Each handler is keyed by an implementation name and an operation name; create
                // and update go to the source side, and load goes to the target side.
                _signalRClient.RegisterHandler<CreateDataExchangeRequest, CreateDataExchangeResponse>("SourceImplementation", "CreateDataExchange", sourceImplementation.CreateDataExchange);
                _signalRClient.RegisterHandler<UpdateExchangeRequest, UpdateExchangeResponse>("SourceImplementation", "UpdateExchange", sourceImplementation.UpdateExchange);
                _signalRClient.RegisterHandler<LoadDataExchangeRequest, LoadDataExchangeResponse>("TargetImplementation", "LoadDataExchange", targetImplementation.LoadDataExchange);

                // Suppresses the exchange-deleted dialog and answers it with
                // KeepAssociatedElements, so harness runs do not wait for user input.
                connectorAPI.AddSuppressUIArgs(new ExchangeDeletedDialogUIArgs { KeepAssociatedElements = true });

                // The extent report is initialised only after the SignalR connection has started.
                await _signalRClient.StartAsync();
                Report.ExtentReport.ReportInitialize(_installedVersion);
                Logger.Information($"ConfigureSignal ended", "ConfigureSignal");
            }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
            }

        }
        /// <summary>
        /// Returns the first IPv4 address of the host. First throws when there is none, and that is
        /// caught and answered with the loopback address 127.0.0.1.
        /// </summary>
        private string GetLocalIPAddress()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                return host.AddressList.First(x => x.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
            catch (Exception ex)
            {
                Logger?.Error("Error while fetching local IP address : " + ex.Message, "GetLocalIPAddress");
                return "127.0.0.1";
            }
        }

        /// <summary>
        /// Created in OnStartup; ShowForm later gives it the UI's interop bridge.
        /// </summary>
        private ViewUpdater viewUpdater;

        /// <summary>
        /// On every view activation it updates ribbon visibility, forwards the event, raises a
        /// document change when the active document differs, and sets the UI's application mode to
        /// family or project.
        /// </summary>
        private void UiApp_ViewActivated(object sender, ViewActivatedEventArgs args)
        {
            Document document = args.Document;
            if (document == null)
            {
                // View activations without a document are ignored entirely.
                return;
            }
            // The panel is shown only for family documents and only when the family-support
            // feature flag is on; before ShowForm loads the flags, the flag holds whatever value
            // it had initially.
            _ribbonPanel.Visible = FeatureFlags.EnableFamilyDocumentSupport && document.IsFamilyDocument;
            _uiManager?.HandleViewActivated(sender, new RevitViewActivatedEventArgs(args));
            // A change is raised when there is no stored document, when the stored one is no
            // longer valid (for example after it was closed), or when IsDocumentChanged reports a
            // difference.
            if (this._currentDocument == null || !_currentDocument.IsValidObject || IsDocumentChanged(this._currentDocument, document))
            {
                this._currentDocument = document;
                // The stored document is updated before notifying, so activating another view of
                // the same document does not raise this again.
                _uiManager?.HandleDocumentChanged(new RevitDocument(document));
            }
            // Family documents put the UI into Family mode, and everything else puts it into
            // Project mode.
            if (document.IsFamilyDocument)
            {
                _uiManager?.InteropBridge?.SetApplicationMode(ApplicationMode.Family);
            }
            else
            {
                _uiManager?.InteropBridge?.SetApplicationMode(ApplicationMode.Project);
            }
        }

        /// <summary>
        /// Two documents count as different if their project information UniqueId, path or title
        /// differ, and null on both sides counts as equal. For example, two unsaved documents both
        /// have an empty path but differ by title, while a document activated again matches on all
        /// three.
        /// </summary>
        public bool IsDocumentChanged(Document doc1, Document doc2)
        {
            return ((doc1?.ProjectInformation?.UniqueId != doc2?.ProjectInformation?.UniqueId)
                || (doc1?.PathName != doc2?.PathName)
                || (doc1?.Title != doc2?.Title));
        }

        /// <summary> 
        /// Callback for application shutdown. 
        /// </summary> 
        public async Task<Result> OnShutdownAsync(UIControlledApplication application)
        {
            // Errors are logged and Succeeded is still returned, so shutdown never reports failure
            // to Revit.
            try
            {
                // The interop bridge is destroyed in its own try, so a failure there is logged and
                // Destroy on the UI manager still runs.
                if (_uiManager != null && _uiManager.InteropBridge != null)
                {
                    try
                    {
                        await _uiManager.InteropBridge.DestroyAsync();
                    }
                    catch (Exception ex)
                    {
                        Logger?.Error($"Error destroying InteropBridge: {ex}", "OnShutdownAsync");
                    }
                }
                _uiManager?.Destroy();
                // Clearing the field makes later document events skip the UI manager through their
                // ?. checks.
                _uiManager = null;

                listener = null;

                // Writes out any extent reports collected during the test-harness session.
                ExtentReport.FlushReports();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Logger?.Error(ex);
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Onshutdown method call OnShutdownAsync
        /// </summary>
        /// <param name="application"></param>
        /// <returns>The result of OnShutdownAsync</returns>
        public Result OnShutdown(UIControlledApplication application)
        {
            // IExternalApplication.OnShutdown is synchronous, so this blocks until the async
            // teardown finishes.
            return OnShutdownAsync(application).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Looks for "&lt;assembly path&gt;.config" first, for example Connector.dll.config, and
        /// otherwise for the name without its extension, Connector.config. Each call opens the file
        /// again, so callers always see the current settings.
        /// </summary>
        private System.Configuration.Configuration GetAppConfiguration()
        {
            string uriPath = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
            string configFile = string.Format("{0}.config", uriPath);
            if (!File.Exists(configFile))
            {
                FileInfo fi = new FileInfo(uriPath);
                uriPath = Path.Combine(fi.DirectoryName, Path.GetFileNameWithoutExtension(fi.Name));
                configFile = string.Format("{0}.config", uriPath);
            }
            System.Configuration.ExeConfigurationFileMap map = new System.Configuration.ExeConfigurationFileMap();
            map.ExeConfigFilename = configFile;
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, System.Configuration.ConfigurationUserLevel.None);
            return config;
        }
        /// <summary>
        /// Builds the connector data folder from the config values and creates it, then creates
        /// logs\FDXLogs below it. For example, an empty ApplicationDataPath, ApplicationName
        /// "Revit" and ConnectorVersion "1.2" give %AppData%\Revit-Connector\1.2, with logs in
        /// %AppData%\Revit-Connector\1.2\logs\FDXLogs.
        /// </summary>
        private void SetBaseLogPath()
        {
            System.Configuration.Configuration config = GetAppConfiguration();
            var _ApplicationDataPath = config?.AppSettings?.Settings["ApplicationDataPath"]?.Value;
            // An empty or missing setting falls back to the user's roaming AppData folder.
            if (string.IsNullOrEmpty(_ApplicationDataPath))
            {
                _ApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            var _ConnectorVersion = config?.AppSettings?.Settings["ConnectorVersion"]?.Value;
            _installedVersion = _ConnectorVersion;
            ApplicationName = config?.AppSettings?.Settings["ApplicationName"]?.Value;
            if (string.IsNullOrEmpty(ApplicationName))
            {
                ApplicationName = "Revit";
            }

            // Without a ConnectorVersion the folder has no version level, for example
            // %AppData%\Revit-Connector.
            DirectoryInfo dirAppPath = new DirectoryInfo(System.IO.Path.Combine(_ApplicationDataPath, $"{ApplicationName}-Connector"));

            if (!string.IsNullOrEmpty(_ConnectorVersion))
            {
                dirAppPath = new DirectoryInfo(System.IO.Path.Combine(_ApplicationDataPath, $"{ApplicationName}-Connector", _ConnectorVersion));
            }
            if (!dirAppPath.Exists)
            {
                // DirectoryInfo.Create also creates any missing parent folders.
                dirAppPath.Create();
            }
            DirectoryInfo subFDXLogSubFolderPath = new DirectoryInfo(Path.Combine(dirAppPath.FullName, "logs", "FDXLogs"));
            if (!subFDXLogSubFolderPath.Exists)
            {
                subFDXLogSubFolderPath.Create();
            }
            FDXLogPath = subFDXLogSubFolderPath.FullName;
            // Replaces the default AppData\Revit-Connector path set at construction; ShowForm
            // later passes this path to the SDK as ConnectorRootPath.
            _applicationBasePath = dirAppPath.FullName;
        }

        /// <summary>
        /// Fetches remote feature-flags using client.FeatureFlagController and assigns them to FeatureFlags.
        /// </summary>
        /// <param name="client">SDK client via InitializationSDKDefaults()</param>
        private void InitializeFeatureFlags(Client client)
        {
            // Both flags are queried for the "US" region; if either query throws, the flags keep
            // whatever values they held before and the error is only logged.
            try
            {
                FeatureFlags.EnableVisibilityFilter = client.FeatureFlagController.GetFlagStatus("enable-revit-connector-visibility-filter", "US");
                FeatureFlags.EnableFamilyDocumentSupport = client.FeatureFlagController.GetFlagStatus("enable-revit-connector-family-exchange-support", "US");
                Logger?.Information($"Feature flag 'EnableVisibilityFilter' set to {FeatureFlags.EnableVisibilityFilter}.", "InitializeFeatureFlags");
            }
            catch (Exception ex)
            {
                Logger?.Error("Failed to initialize feature flags: " + ex.Message, "InitializeFeatureFlags");
            }
        }

        /// <summary>
        /// The first call builds the SDK client, feature flags, Revit API wrapper, exchange model
        /// and connector UI, and then starts the test-harness connection. Later calls only restore
        /// the existing UI, and they throw if it never got an exchange model.
        /// </summary>
        public void ShowForm(UIApplication uiapp)
        {
            // Read on every call but only used during the first build, where DEBUG in any letter
            // case switches the SDK logger to debug level.
            string logLevel = GetAppConfiguration().AppSettings.Settings["LogLevel"]?.Value;
            if (_uiManager == null)
            {
                _uiManager = new ConnectorUiManager();
                try
                {
                // new Version throws when the build string is not in version form; like any
                // failure in this block, that resets _uiManager and the exception is rethrown to
                // ExecuteImpl.
                RevitVersion = new Version(uiapp.Application.VersionBuild);
                // Unlike the startup call, this passes the analytics delegate and host details and
                // keeps validation on, so an SDK failure throws instead of returning null.
                var client = InitializationSDKDefaults(uiapp.Application.SendAdpData, uiapp.Application.VersionName, uiapp.Application.VersionBuild, out var connectorDefaults);
                InitializeFeatureFlags(client);
                if (logLevel?.ToUpper() == "DEBUG")
                {
                    client.SDKOptions.Logger?.SetDebugLogLevel();
                }
                // The wrapper is built with the bridge the UI manager currently exposes; its
                // InteropBridge is assigned again after ShowConnectorUi.
                IRevitAPI revitAPI = new global::RevitConnector.RevitAPI.RevitAPI(uiapp,_uiManager.InteropBridge,this.ExchangeUpdateMonitor, client.SDKOptions.Logger);
                RevitApplication revitApplication = new RevitAPI.Models.RevitApplication(uiapp);
                RevitControlledApplication revitControlledApplication = new RevitAPI.Models.RevitControlledApplication(UIControlledApplication);
                UiManagerOptions InitUIOptions = new UiManagerOptions(revitApplication, revitControlledApplication, revitAPI);
                _uiManager.Initialize(InitUIOptions);
                RevitAPI = revitAPI;
                // From here on, the static Logger and Storage belong to this client, so the ?.
                // logging calls elsewhere start writing.
                Logger = client.SDKOptions.Logger;
                Storage = client.SDKOptions.Storage;
                (connectorDefaults.AuthProvider as Auth)._logger = Logger;
                Logger?.Information("Build Configuration: Release", "ShowForm");
                var revitTaskWrapper = new RevitTaskWrapper(uiapp);
                // The progress reporter is set on the defaults after the client has been created
                // from them.
                connectorDefaults.ProgressReporter = new RevitProgressReporter(client, uiapp.Application);
                _connectorRevitModel = new ConnectorRevitModel(revitAPI, client, _uiManager, revitTaskWrapper, dialogService: null);
                // The config is opened again for the UI, so it reads the file as it is now.
                _uiManager.ShowConnectorUi(new ShowUiOptions
                {
                    ProductName = _productName + BuildConfiguration.GetDisplayTag(),
                    InstalledVersion = _installedVersion,
                    ConnectorRootPath = connectorDefaults.ConnectorRootPath,
                    Auth = connectorDefaults.AuthProvider,
                    Logger = connectorDefaults.Logger,
                    Storage = connectorDefaults.Storage,
                    HostingProvider = connectorDefaults.HostingProvider,
                    Config = GetAppConfiguration(),
                    RevitExchangeModel = _connectorRevitModel,
                    RevitAPI = revitAPI
                });
                // The updater and the Revit API wrapper both get the bridge the UI manager holds
                // after the UI has been shown.
                viewUpdater.InteropBridge = _uiManager.InteropBridge;
                ((global::RevitConnector.RevitAPI.RevitAPI)revitAPI).InteropBridge = _uiManager.InteropBridge;
                // The connector API wraps that bridge, is stored on the defaults and is handed to
                // ConfigureSignal, which runs without being awaited.
                var connectorAPI = new ConnectorAPI(_uiManager.InteropBridge);
                connectorDefaults.ConnectorAPI = connectorAPI;
                ConfigureSignal(uiapp, connectorAPI, client);
                Logger?.Information("DEBUG is NOT active", "ShowForm");
                }
                catch
                {
                    // Clearing the manager makes the next command execution start the whole build
                    // again instead of restoring a half-built UI.
                    _uiManager = null;
                    throw;
                }
            }
            else
            {
                // A manager that exists but has no exchange model cannot be restored, so that case
                // is raised as an error to ExecuteImpl.
                if (_uiManager.ConnectorRevitModel != null)
                {
                    _uiManager.RestoreConnectorUi();
                }
                else
                {
                    throw new InvalidOperationException("UI Manager is not initialized properly. Please check the initialization logic.");
                }
            }
        }


        public static void Main(string[] args)
        {

        }

        /// <summary>
        /// Initializes the SDK defaults and creates the SDK client.
        /// </summary>
        /// <param name="sendAdpData">Delegate used to send analytics data; analytics are skipped when null.</param>
        /// <param name="versionName">Host application name.</param>
        /// <param name="versionBuild">Host application build.</param>
        /// <param name="sdkOptions">The created connector defaults.</param>
        /// <param name="suppressValidation">When true, skips validation that throws on missing SDK options. Use during early startup before ready.</param>
        /// <returns></returns>
        private Client InitializationSDKDefaults(Action<AddInId, Core> sendAdpData, string versionName, string versionBuild, out ConnectorDefaults sdkOptions, bool suppressValidation = false)
        {
            // Assigned first, so that when the try fails with suppressValidation set, the caller
            // gets null for both the defaults and the client.
            sdkOptions = null;

            try
            {
                System.Configuration.Configuration config = GetAppConfiguration();
                string plugInVersion = config?.AppSettings?.Settings["ConnectorVersion"]?.Value;
                Helpers.Auth authProvider = new Helpers.Auth(new Autodesk.DataExchange.Authentication.AuthOptions());
                var connectorName = "Autodesk Data Exchange Connector for Revit";
                var hostApplicationName = "Revit";
                var hostApplicationVersion = string.Empty;

                // A missing versionName keeps "Revit", and a missing versionBuild keeps an empty
                // host version.
                if (!string.IsNullOrEmpty(versionName))
                {
                    hostApplicationName = versionName;
                }
                if (!string.IsNullOrEmpty(versionBuild))
                {
                    hostApplicationVersion = versionBuild;
                }

                // A missing ConnectorVersion setting makes this the build suffix alone, because
                // concatenating a null string adds nothing.
                var connectorVersion = plugInVersion + BuildConfiguration.GetVersionSuffix();
                // Stored in a static field so that ADP failure reports sent later use the same
                // tagged name.
                _connectorDisplayName = connectorName + BuildConfiguration.GetDisplayTag();
                var hostApplicationNameWithTag = hostApplicationName + BuildConfiguration.GetDisplayTag();

                sdkOptions = new ConnectorDefaults
                {
                    ConnectorName = _connectorDisplayName,
                    ConnectorVersion = connectorVersion,
                    ConnectorRootPath = _applicationBasePath,
                    HostApplicationName = hostApplicationNameWithTag,
                    HostApplicationVersion = hostApplicationVersion,
                    AuthProvider = authProvider
                };

                // Analytics are attached only when a delegate is supplied; the startup call passes
                // null.
                if (sendAdpData != null)
                {
                    sdkOptions.AdpAnalytics = new RevitConnectorADP(sendAdpData);
                }

                Client client = new Client(sdkOptions);

                return client;
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
                Console.WriteLine(ex);
                // During early startup the error is only logged and written to the console, and
                // null is returned; otherwise it is wrapped and thrown.
                if (!suppressValidation)
                {
                    throw new InvalidOperationException("Failed to initialize SDK defaults.", ex);
                }
                // When suppressValidation is true, just return null (used for early startup)
            }
            return null;
        }

        /// <summary>
        /// Gets the Revit application version safely, with fallback to available information.
        /// </summary>
        /// <param name="application">The Revit application instance</param>
        /// <returns>Revit application version string</returns>
        private string GetRevitApplicationVersion(Autodesk.Revit.ApplicationServices.Application application)
        {
            if (application != null && !string.IsNullOrEmpty(application.VersionBuild))
            {
                return application.VersionBuild;
            }

            // Fallback to static version parsing
            if (UIControlledApplication != null && UIControlledApplication.ControlledApplication != null)
            {
                var controlledApp = UIControlledApplication.ControlledApplication;
                var versionInfo = controlledApp.VersionBuild;
                if (!string.IsNullOrEmpty(versionInfo))
                {
                    return versionInfo;
                }
            }

            if (RevitVersion != null && RevitVersion.Major > 0)
            {
                return RevitVersion.ToString();
            }

            return "0.0.0.0";
        }
        /// <summary>
        /// Best-effort reporting of startup failure to ADP. Must never throw.
        /// </summary>
        internal void ReportStartupFailureToAdp(
            Action<Autodesk.Revit.DB.AddInId, Core> sendAdpData,
            string versionName,
            string versionBuild,
            string versionNumber,
            Exception exception,
            string additionalContext)
        {
            // Without an ADP delegate nothing can be sent, so only a warning is logged.
            if (sendAdpData == null)
            {
                Logger?.Warning("Cannot report startup failure to ADP: sendAdpData delegate is null.", "ReportStartupFailureToAdp");
                return;
            }

            try
            {
                // A missing setting becomes "unknown" followed by the build's version suffix.
                string plugInVersion = GetAppConfiguration()?.AppSettings?.Settings["ConnectorVersion"]?.Value ?? "unknown";
                string connectorVersion = plugInVersion + BuildConfiguration.GetVersionSuffix();

                string hostAppName = "Revit";
                string hostAppVersion = string.Empty;
                string hostAppId;

                if (!string.IsNullOrEmpty(versionName))
                {
                    hostAppName = versionName;
                }
                hostAppVersion = versionBuild ?? string.Empty;
                string versionNum = versionNumber ?? string.Empty;
                // The id is "Revit" plus the version number, for example a versionNumber of "25"
                // gives "Revit25", and a null one gives just "Revit".
                hostAppId = "Revit" + versionNum;

                string sdkVersion;
                try
                {
                    // Kept in its own try so that a failure to read the SDK assembly version
                    // cannot stop the report.
                    sdkVersion = typeof(Client).Assembly.GetName().Version?.ToString() ?? "unknown";
                }
                catch
                {
                    sdkVersion = "unknown";
                }

                string dotNetVersion = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;
                // Classification is based on the innermost exception, not on the wrapper that was
                // caught.
                StartupFailureType failureType = ClassifyFailureType(exception);

                var adp = new RevitConnectorADP(sendAdpData);
                var connectorContext = new ConnectorContext
                {
                    ConnectorName = _connectorDisplayName ?? "Autodesk Data Exchange Connector for Revit",
                    ConnectorVersion = connectorVersion,
                    HostAppName = hostAppName,
                    HostAppVersion = hostAppVersion,
                    HostAppId = hostAppId,
                    SdkVersion = sdkVersion,
                    DotNetVersion = dotNetVersion
                };

                // No failure message is passed; the exception and the context string describe the
                // failure.
                adp.ReportStartupFailure(connectorContext, failureType, exception, failureMessage: null, additionalContext: additionalContext);
            }
            catch (Exception adpEx)
            {
                // Any error while building or sending the report is only logged, so it never masks
                // the startup failure that is being reported.
                Logger?.Error($"Failed to send startup failure ADP event: {adpEx.Message}", "ReportStartupFailureToAdp");
            }
        }

        /// <summary>
        /// Classifies an exception into a StartupFailureType for ADP reporting.
        /// </summary>
        private static StartupFailureType ClassifyFailureType(Exception ex)
        {
            // A null exception is classified as Unknown; every non-null exception falls through to
            // a specific type or to Other.
            if (ex == null)
            {
                return StartupFailureType.Unknown;
            }

            // Get innermost exception for classification
            Exception inner = ex;
            // For an AggregateException, the first inner exception after flattening is used, or
            // the aggregate itself if it has none.
            if (inner is AggregateException aggEx)
            {
                inner = aggEx.Flatten().InnerExceptions.FirstOrDefault() ?? ex;
            }
            // The method then walks to the end of the InnerException chain. For example, the
            // InvalidOperationException thrown by InitializationSDKDefaults around a
            // ConfigurationErrorsException is classified as Configuration.
            while (inner.InnerException != null)
            {
                inner = inner.InnerException;
            }

            // The checks run in this order and the first match wins.
            if (inner is UnauthorizedAccessException || inner is System.Security.SecurityException)
            {
                return StartupFailureType.Permission;
            }
            // Missing or unloadable assemblies, native DLLs and types all count as dependency
            // failures.
            if (inner is FileNotFoundException || inner is FileLoadException || inner is DllNotFoundException || inner is TypeLoadException)
            {
                return StartupFailureType.Dependency;
            }
            if (inner is System.Configuration.ConfigurationErrorsException)
            {
                return StartupFailureType.Configuration;
            }
            if (inner is TimeoutException)
            {
                return StartupFailureType.Timeout;
            }
            // Both the older WebException and HttpRequestException count as network failures.
            if (inner is System.Net.WebException || inner is System.Net.Http.HttpRequestException)
            {
                return StartupFailureType.Network;
            }

            // Any innermost type not matched above is classified as Other.
            return StartupFailureType.Other;
        }
    }
}
