/*
 * Connects the host application to a separate connector UI process. The constructor takes the
 * transport server, request handler, process manager and main-thread invoker from the options.
 * InitializeAsync then starts the server, builds an ApplicationRegistry of services, registers
 * message handlers against that registry and initializes the process manager, and
 * LaunchConnectorUiAsync throws unless it has completed. Server and handler events are re-raised
 * to host subscribers on the main thread through the invoker, while host calls such as
 * SetWindowState or SendNotification are forwarded to the handler. The application mode is derived
 * from whether the exchange is a reader, a writer or both, and it is sent to the UI process at
 * start.
 */
using System.ComponentModel;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.EventArgs;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Handlers;
using Autodesk.DataExchange.Resources.Properties;
using Client = Autodesk.DataExchange.Client;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.ProgressManager.Interfaces;

namespace Autodesk.DataExchange.UI.Core;

/// <inheritdoc/>
internal class InteropBridge : IInteropBridge
{

    /// <inheritdoc/>
    public event EventHandler<MessageStateChangedEventArgs>? MessageStateChanged;

    /// <inheritdoc/>
    public event EventHandler<ServerStateChangedEventArgs>? ServerStateChanged;

    /// <inheritdoc/>
    public event EventHandler<ClientStateChangedEventArgs>? ClientStateChanged;

    /// <inheritdoc/>
    public event EventHandler<ExchangeOperationCompletedEventArgs>? ExchangeOperationCompleted;

    /// <summary>
    /// The constructor fills in a default CustomFormFactory and HostDataProvider on this object,
    /// and it is registered in the registry as InteropBridgeOptions.
    /// </summary>
    private readonly InteropBridgeOptionsInternal options;

    /// <summary>
    /// Null until BuildServiceProvider runs inside InitializeAsync. RegisterMessageHandlers throws
    /// while it is null, and GetApplicationRegistry returns null until then.
    /// </summary>
    private ApplicationRegistry? registry;

    private ITransportServer server;

    private IServiceRequestHandler handler;

    private IProcessManager processManager;

    private IMainThreadInvoker invoker;

    /// <summary>
    /// Only set when the options supply a poller; polling starts in LaunchConnectorUiAsync at
    /// UpdateCheckFrequency.
    /// </summary>
    private IExchangeUpdatesPoller? exchangeUpdatesPoller;

    /// <summary>
    /// Recomputed in BuildServiceProvider from the exchange's interfaces and sent, lower-cased, to
    /// the process manager; SetApplicationMode may change it later.
    /// </summary>
    private ApplicationMode applicationMode = ApplicationMode.ReadWrite;

    /// <summary>
    /// The mode derived at build time. SetApplicationMode is allowed only while this is ReadWrite.
    /// Before InitializeAsync it holds its ReadWrite default.
    /// </summary>
    private ApplicationMode initialApplicationMode = ApplicationMode.ReadWrite;

    internal InteropBridge(InteropBridgeOptionsInternal options)
    {
        // The options and the four collaborators are required, so a missing one fails at
        // construction rather than on first use.
        this.options = options ?? throw new ArgumentNullException(nameof(options));
        this.server = options.TransportServer ?? throw new ArgumentException(nameof(options.TransportServer));
        this.handler = options.ServiceRequestHandler ?? throw new ArgumentException(nameof(options.ServiceRequestHandler));
        this.processManager = options.ProcessManager ?? throw new ArgumentException(nameof(options.ProcessManager));
        this.invoker = options.Invoker ?? throw new ArgumentException(nameof(options.Invoker));

        // Missing factories are replaced on the shared options object, so BuildServiceProvider
        // registers a default instance instead of null.
        if (this.options.CustomFormFactory == null)
        {
            this.options.CustomFormFactory = new CustomForm.DefaultCustomFormFactory();
        }
        if (this.options.HostDataProvider == null)
        {
            this.options.HostDataProvider = new BaseHostDataProvider();
        }

        if (options.ExchangeUpdatesPoller != null)
        {
            exchangeUpdatesPoller = options.ExchangeUpdatesPoller;
            // Subscribed at construction, so poller results are handled once
            // LaunchConnectorUiAsync starts polling.
            exchangeUpdatesPoller.ExchangesModified += HandleExchangeModifiedViaPoller;
        }

        // Attach progress update listener to client
        if (this.options.Exchange is BaseExchangeModel baseExchangeModel &&
            baseExchangeModel.Client != null &&
            baseExchangeModel.Client.ProgressStepsManager != null)
        {
            // Only a BaseExchangeModel whose client has a ProgressStepsManager gets a listener;
            // the listener is given this bridge.
            var progressListener = new EventArgs.ProgressUpdateListener(this);
            baseExchangeModel.Client.ProgressStepsManager.RegisterProgressUpdateListener(progressListener);
        }
    }

    /// <inheritdoc/>
    public bool Initialized { get; private set; } = false;

    /// <inheritdoc/>
    public bool ClientConnected => server.Connected;

    /// <inheritdoc/>
    public IMainThreadInvoker Invoker => invoker;

    /// <inheritdoc/>
    public nint UiWindowHandle => processManager.UiWindowHandle;

    /// <inheritdoc/>
    public async Task InitializeAsync()
    {
        // A second call throws. Initialized is set only at the very end, so a call that throws
        // part-way leaves it false.
        if (Initialized)
        {
            throw new InvalidOperationException("InteropBridge already initialized");
        }

        LogConnectorDetails();

        // Connection handlers are attached before StartAsync, so they are in place for any client
        // that connects once the server runs.
        server.ClientConnected += HandleClientConnected;
        server.ClientDisconnected += HandleClientDisconnected;

        await server.StartAsync();

        // Raises the server-started event on the main thread, passing the connection string. This
        // call's task is not awaited, so initialization goes on without waiting for subscribers.
        invoker.InvokeAsync(() =>
        {
            string? message = server.ConnectionString;
            ServerStateChangedEventArgs args = new(true, message);
            ServerStateChanged?.Invoke(this, args);

            return Task.FromResult(true);
        });

        handler.MessageReceived += HandleMessageReceived;
        handler.MessageProcessed += HandleMessageProcessed;
        handler.ExchangeOperationCompleted += HandleExchangeOperationCompleted;

        // Order matters here: RegisterMessageHandlers throws if the registry has not been built.
        // BuildServiceProvider also sets applicationMode, which the process manager options below
        // read.
        BuildServiceProvider();

        RegisterMessageHandlers();

        // ApplicationMode is sent as lower-case text; for example, ReadOnly becomes "readonly".
        ProcessManagerOptions processManagerOptions = new()
        {
            ConnectorName = options.ConnectorName,
            ConnectorVersion = options.ConnectorVersion,
            HostApplicationName = options.HostApplicationName,
            HostApplicationVersion = options.HostApplicationVersion,
            FeedbackUrl = options.FeedbackUrl,
            ConnectionString = server.ConnectionString,
            ConnectorRootPath = options.ConnectorRootPath,
            ApplicationMode = applicationMode.ToString().ToLower(),
            Environment = options.Environment,
            HostWindowHandle = options.HostWindowHandle,
            FeatureCapabilities = options.FeatureCapabilities
        };

        // A failure is logged and rethrown, so Initialized stays false and LaunchConnectorUiAsync
        // keeps refusing to run.
        try
        {
            await processManager.InitializeAsync(processManagerOptions);
            options.Logger?.Information($"Config file path: {processManager.ConfigFilePath}", nameof(InitializeAsync));
        }
        catch (Exception e)
        {
            options.Logger?.Error("Failed to initialize process manager", nameof(InitializeAsync));
            options.Logger?.Error(e);
            throw;
        }

        // Subscribe to L3 events
        if (options.EventsController != null)
        {
            // Exchange modifications reported by the events controller are turned into UI update
            // marks by HandleExchangeModifiedViaL3.
            options.EventsController.ExchangeModified += HandleExchangeModifiedViaL3;
        }

        Initialized = true;
    }

    /// <inheritdoc/>
    public async Task LaunchConnectorUiAsync()
    {
        // The process manager is configured in InitializeAsync, so launching before that is
        // rejected.
        if (!Initialized)
        {
            options.Logger?.Error("InteropBridge not initialized", nameof(LaunchConnectorUiAsync));
            throw new InvalidOperationException("InteropBridge not initialized");
        }


        try
        {
            await processManager.LaunchAsync();
            // Polling starts only after LaunchAsync succeeds; if the launch throws, the poller is
            // never started.
            exchangeUpdatesPoller?.StartPolling(options.UpdateCheckFrequency);
            options.Logger?.Information($"Connector UI process ID: {processManager.ProcessId}", nameof(LaunchConnectorUiAsync));
        }
        catch (Exception e)
        {
            options.Logger?.Error("Failed to launch Connector UI process", nameof(LaunchConnectorUiAsync));
            options.Logger?.Error(e);
            throw;
        }
    }

    /// <inheritdoc/>
    public async Task DestroyAsync()
    {
        // The close request goes through the handler before the server is stopped.
        handler.SetWindowState(WindowState.Close);

        await server.StopAsync();
    }

    /// <inheritdoc/>
    public void SetWindowState(WindowState windowState)
    {
        handler.SetWindowState(windowState);
    }

    /// <inheritdoc/>
    public void RefreshExchangeList()
    {
        handler.RefreshExchangeList();
    }

    /// <inheritdoc/>
    public void SetDocumentName(string documentName)
    {
        handler.SetDocumentName(documentName);
    }

    /// <inheritdoc/>
    public void SetExchangeName(string exchangeName)
    {
        handler.SetExchangeName(exchangeName);
    }

    /// <inheritdoc/>
    public void SendNotification(string message, Severity severity, int timeoutMs = 5000, string link = null, string linkText = null)
    {
        handler.SendNotification(message, severity, timeoutMs, link, linkText);
    }

    /// <inheritdoc/>
    public void InvalidateCustomForm(string formId)
    {
        handler.InvalidateCustomForm(formId);
    }

    /// <inheritdoc/>
    public void UpdateProgressStep(string stepId, double percentage)
    {
        // The percentage is passed through unchanged; no range check happens here.
        handler.UpdateProgressStep(stepId, percentage);
    }

    /// <inheritdoc/>
    public void SetApplicationMode(ApplicationMode applicationMode)
    {
        // The guard reads the build-time mode, not the current one. As a result, a connector built
        // as ReadWrite can switch to ReadOnly and back again as often as needed.
        if (initialApplicationMode != ApplicationMode.ReadWrite)
        {
            throw new InvalidOperationException("SetApplicationMode can only be called when the connector is initialized in ReadWrite mode.");
        }

        // This updates the field only. The process manager options were already built during
        // InitializeAsync, so the handler call below is what carries the change to the UI.
        this.applicationMode = applicationMode;

        handler.SetApplicationMode(applicationMode);
    }

    /// <summary>
    /// Returns null until InitializeAsync has built the registry.
    /// </summary>
    internal IApplicationRegistry GetApplicationRegistry() => registry;

    private void HandleClientDisconnected(object? sender, ClientDisconnectedEventArgs e)
    {
        // Raised on the main thread; the invoker's task is discarded, so the server's event
        // returns without waiting for subscribers.
        _ = invoker.InvokeAsync(() =>
        {
            ClientStateChanged?.Invoke(this, new ClientStateChangedEventArgs(false));

            return Task.FromResult(true);
        });
    }

    private void HandleClientConnected(object? sender, ClientConnectedEventArgs e)
    {
        _ = invoker.InvokeAsync(() =>
        {
            ClientStateChanged?.Invoke(this, new ClientStateChangedEventArgs(true));

            return Task.FromResult(true);
        });
    }

    private void HandleMessageReceived(object? sender, MessageEventArgs e)
    {
        _ = invoker.InvokeAsync(() =>
        {
            // The message becomes text through ToString; a null argument or message yields null
            // text.
            MessageStateChangedEventArgs args = new(e?.Message?.ToString(), MessageState.Received);
            MessageStateChanged?.Invoke(this, args);

            return Task.FromResult(true);
        });
    }

    private void HandleMessageProcessed(object? sender, MessageEventArgs e)
    {
        _ = invoker.InvokeAsync(() =>
        {
            MessageStateChangedEventArgs args = new(e?.Message?.ToString(), MessageState.Processed);
            MessageStateChanged?.Invoke(this, args);

            return Task.FromResult(true);
        });
    }

    private void HandleExchangeOperationCompleted(object? sender, ExchangeOperationCompletedEventArgs e)
    {
        _ = invoker.InvokeAsync(() =>
        {
            // The handler's event argument is forwarded unchanged, with this bridge as sender.
            ExchangeOperationCompleted?.Invoke(this, e);

            return Task.FromResult(true);
        });
    }

    /// <summary>
    /// Handles L3 exchange update events and propagates them to the UI layer.
    /// </summary>
    private void HandleExchangeModifiedViaL3(object? sender, ExchangeUpdatedEventArgs eventData)
    {
        // Exceptions are logged as warnings and not rethrown, so they do not reach whatever raised
        // the event.
        try
        {
            // The single ID is wrapped in a list to match the MarkExchangesAsUpdated call that the
            // poller path also uses.
            var exchangeIds = new List<string> { eventData?.ExchangeID };
            handler.MarkExchangesAsUpdated(exchangeIds);
        }
        catch (Exception ex)
        {
            options.Logger?.Warning($"Failed to handle L3 exchange update: {ex}", nameof(HandleExchangeModifiedViaL3));
        }
    }

    /// <summary>
    /// Handles background polling results
    /// </summary>
    private void HandleExchangeModifiedViaPoller(object? sender, ExchangesModifiedEventArgs eventData)
    {
        try
        {
            // Pass the updated exchange list to the service request handler
            handler.MarkExchangesAsUpdated(eventData.ExchangeIds);

            string message;
            // Example: the names A, B and C give a count of 3, so the multiple-exchanges text is
            // formatted with "A" and 2. A count of zero or one uses the single text, with null as
            // the name when the list is empty.
            int exchangeStatusCount = eventData.ExchangeNames.Count();
            string primaryExchangeName = eventData.ExchangeNames.FirstOrDefault();

            if (exchangeStatusCount < 2)
            {
                message = string.Format(Resources.Properties.Resources.SingleExchangeUpdatedInBackground, primaryExchangeName);
            }
            else
            {
                message = string.Format(Resources.Properties.Resources.MultipleExchangesUpdatedInBackground, primaryExchangeName, exchangeStatusCount - 1);
            }

            // Sent with Severity.Info and the default 5000 ms timeout.
            SendNotification(message, Severity.Info);
        }
        catch (Exception ex)
        {
            options.Logger?.Warning($"Failed to handle poller exchange update: {ex}", nameof(HandleExchangeModifiedViaPoller));
        }
    }

    /// <summary>
    /// The core and custom form handlers are registered every time. Exchange handlers depend on
    /// what BuildServiceProvider registered: reading handlers need an IExchangeReader and writing
    /// handlers need an IExchangeWriter.
    /// </summary>
    private void RegisterMessageHandlers()
    {
        if (registry == null)
        {
            throw new InvalidOperationException("ServiceProvider is not built");
        }

        handler.RegisterMessageHandler(new GetAccessTokenHandler(registry));
        handler.RegisterMessageHandler(new GetExchangeNameHandler(registry));
        handler.RegisterMessageHandler(new ShowLogFileHandler(registry));
        handler.RegisterMessageHandler(new GetExchangeLinkHandler(registry));
        handler.RegisterMessageHandler(new ViewExchangeOnWebHandler(registry));
        handler.RegisterMessageHandler(new GetExchangeThumbnailUrlHandler(registry));
        handler.RegisterMessageHandler(new CancelOperationHandler(registry));
        handler.RegisterMessageHandler(new SetUiWindowHandleHandler(registry));
        handler.RegisterMessageHandler(new GetExchangesHandler(registry));
        handler.RegisterMessageHandler(new GetProgressStepsHandler(registry));
        handler.RegisterMessageHandler(new GetExchangeCategoriesHandler(registry));
        // Besides the registry, this handler receives the connector name and version directly from
        // the options.
        handler.RegisterMessageHandler(new CheckConnectorUpdatesHandler(registry, options.ConnectorName, options.ConnectorVersion));

        // Without an IExchange service, neither the load nor the create, update or delete handlers
        // are registered.
        var exchange = registry.GetService<IExchange>();
        if (exchange != null)
        {
            if (registry.HasService<IExchangeReader>())
            {
                handler.RegisterMessageHandler(new LoadExchangeHandler(registry));
                handler.RegisterMessageHandler(new UnloadExchangesHandler(registry));
                handler.RegisterMessageHandler(new GetLatestExchangeHandler(registry));
                handler.RegisterMessageHandler(new SelectElementsHandler(registry));
                handler.RegisterMessageHandler(new SetExchangeVisibilityHandler(registry));
            }

            if (registry.HasService<IExchangeWriter>())
            {
                handler.RegisterMessageHandler(new CreateExchangeHandler(registry));
                handler.RegisterMessageHandler(new UpdateExchangeHandler(registry));
                handler.RegisterMessageHandler(new DeleteExchangesHandler(registry));
            }
        }

        handler.RegisterMessageHandler(new ExchangeOperationCompletedHandler(registry));

        // Register CustomForm message handlers
        handler.RegisterMessageHandler(new GetCustomFormHandler(registry));
        handler.RegisterMessageHandler(new InvalidateFormHandler(registry));
        handler.RegisterMessageHandler(new ValidateInputHandler(registry));
        handler.RegisterMessageHandler(new DestroyCustomFormHandler(registry));
        handler.RegisterMessageHandler(new GetCustomInputContentHandler(registry));
        handler.RegisterMessageHandler(new HandleFormSubmissionHandler(registry));
    }

    /// <summary>
    /// Runs once; an existing registry is left untouched. It registers this bridge, the options and
    /// each collaborator as singletons, then derives the mode from the exchange.
    /// </summary>
    private void BuildServiceProvider()
    {
        if (registry == null)
        {
            registry = new ApplicationRegistry();

            registry.AddSingleton<IInteropBridge>(this);
            registry.AddSingleton<InteropBridgeOptions>(options);
            registry.AddSingleton<IAuth>(options.Auth);
            registry.AddSingleton<ITransportServer>(server);
            registry.AddSingleton<IServiceRequestHandler>(handler);
            registry.AddSingleton<IProcessManager>(processManager);
            registry.AddSingleton<IHostingProvider>(options.HostingProvider);
            registry.AddSingleton<ILogger>(options.Logger);
            registry.AddSingleton<CustomForm.Interfaces.ICustomFormFactory>(options.CustomFormFactory);
            registry.AddSingleton<IHostDataProvider>(options.HostDataProvider);
            registry.AddSingleton<IHttpClientWrapper>(new HttpClientWrapper());
            registry.AddSingleton<Insights.SessionManager.ISessionManager>(options.SessionManager);
            registry.AddSingleton<IProgressStepsManager>(options.ProgressStepsManager);

            if (options.EventsController != null)
            {
                registry.AddSingleton(options.EventsController);
            }

            IExchange? exchange = options.Exchange;
            IExchangeReader? exchangeReader = exchange as IExchangeReader;
            IExchangeWriter? exchangeWriter = exchange as IExchangeWriter;

            registry.AddSingleton<IExchange>(options.Exchange);

            // The checks run in order: a reader alone gives ReadOnly, a writer alone gives
            // WriteOnly, and both give ReadWrite. With neither, the field keeps its previous
            // value, which is ReadWrite by default.
            if (exchangeReader != null)
            {
                applicationMode = ApplicationMode.ReadOnly;
                registry.AddSingleton<IExchangeReader>(exchangeReader);
            }
            if (exchangeWriter != null)
            {
                applicationMode = ApplicationMode.WriteOnly;
                registry.AddSingleton<IExchangeWriter>(exchangeWriter);
            }
            if (exchangeReader != null && exchangeWriter != null)
            {
                applicationMode = ApplicationMode.ReadWrite;
            }

            // Captured once here for the guard in SetApplicationMode.
            initialApplicationMode = applicationMode;

            // Called after every AddSingleton above, before RegisterMessageHandlers creates
            // handlers that take this registry.
            registry.BuildServiceProvider();
        }
    }

    private void LogConnectorDetails()
    {
        // The connector name and version are written between two separator lines when
        // initialization begins.
        options.Logger?.Information("********************************************************************************", nameof(LogConnectorDetails));
        options.Logger?.Information($"Connector Name: {options.ConnectorName}, Connector Version: {options.ConnectorVersion}", nameof(LogConnectorDetails));
        options.Logger?.Information("********************************************************************************", nameof(LogConnectorDetails));
    }

}
