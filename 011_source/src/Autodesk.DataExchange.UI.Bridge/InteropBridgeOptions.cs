/*
 * Holds the settings a host passes to InteropBridgeFactory.Create, plus an internal subclass that
 * adds the bridge's collaborators. The legacy boolean properties write to private nullable fields,
 * but their getters read FeatureCapabilities. ApplyLegacyFeatureCapabilities later copies those
 * fields into FeatureCapabilities. FromClient fills the options from an SDK client. FromOptions
 * copies public options into the internal type, which the factory then completes with the
 * transport, handler and process manager.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Client = Autodesk.DataExchange.Client;

namespace Autodesk.DataExchange.UI.Core;

public class InteropBridgeOptions
{
    public IAuth? Auth { get; set; }

    public ILogger? Logger { get; set; }

    public IHostingProvider? HostingProvider { get; set; }

    public IEventsController? EventsController { get; set; }

    public IFeatureFlagController? FeatureFlagController { get; set; }

    public IExchange? Exchange { get; set; }

    public IMainThreadInvoker? Invoker { get; set; }

    public ICustomFormFactory? CustomFormFactory { get; set; }

    public IHostDataProvider? HostDataProvider { get; set; }

    internal ADPAnalytics.IAdpAnalytics? AdpAnalytics { get; set; }

    internal ProgressManager.Interfaces.IProgressStepsManager? ProgressStepsManager { get; set; }

    // Public properties

    public string HostApplicationName { get; set; } = string.Empty;

    public string HostApplicationVersion { get; set; } = string.Empty;

    public string ConnectorName { get; set; } = string.Empty;

    public string ConnectorVersion { get; set; } = string.Empty;

    public string ConnectorRootPath { get; set; } = string.Empty;

    public string Environment { get; set; } = string.Empty;

    public string FeedbackUrl { get; set; } = string.Empty;

    /// <summary>
    /// Passed to StartPolling when the UI launches; it stays 0 unless it is set or copied from the
    /// client.
    /// </summary>
    public double UpdateCheckFrequency { get; set; }

    // Feature Capabilities - new preferred way to configure features
    public FeatureCapabilities? FeatureCapabilities { get; set; } = new FeatureCapabilities();

    // Backing fields for legacy properties to detect if they were set
    private bool? legacyEnableTaskCancellation;
    /// <summary>
    /// Both backing fields stay null until their legacy setter runs, which is how an explicit
    /// assignment is told apart from the default.
    /// </summary>
    private bool? legacyEnableHideUnhideExchange;

    [Obsolete("Use FeatureCapabilities.EnableTaskCancellation instead.")]
    public bool EnableTaskCancellation
    {
        // The getter and setter use different storage. After EnableTaskCancellation = true, the
        // getter still returns FeatureCapabilities' value until ApplyLegacyFeatureCapabilities
        // copies the flag over.
        get => FeatureCapabilities?.EnableTaskCancellation ?? false;
        set => legacyEnableTaskCancellation = value;
    }

    [Obsolete("Use FeatureCapabilities.EnableHideUnhideExchange instead.")]
    public bool EnableHideUnhideExchange
    {
        get => FeatureCapabilities?.EnableHideUnhideExchange ?? false;
        set => legacyEnableHideUnhideExchange = value;
    }

    /// <summary>
    /// Applies legacy property values to FeatureCapabilities if they were explicitly set.
    /// </summary>
    internal void ApplyLegacyFeatureCapabilities()
    {
        // FeatureCapabilities is nullable and may have been cleared, so a fresh instance is
        // created to receive the legacy values.
        FeatureCapabilities ??= new FeatureCapabilities();
        
        // Only explicitly set legacy values override, so an untouched legacy property never
        // overwrites a value configured on FeatureCapabilities.
        if (legacyEnableTaskCancellation.HasValue)
        {
            FeatureCapabilities.EnableTaskCancellation = legacyEnableTaskCancellation.Value;
        }
        
        if (legacyEnableHideUnhideExchange.HasValue)
        {
            FeatureCapabilities.EnableHideUnhideExchange = legacyEnableHideUnhideExchange.Value;
        }
    }

    /// <summary>
    /// Zero by default; passed through to the process manager as HostWindowHandle.
    /// </summary>
    public nint HostWindowHandle { get; set; } = nint.Zero;

    public static InteropBridgeOptions FromClient(Interface.IClient client)
    {
        // The client must be the concrete Client type, because every value below is read from the
        // cast result's SDKOptions or members.
        Client actualClient = client as Client;

        // FeedbackUrl, Environment, Exchange, Invoker, CustomFormFactory, HostDataProvider and
        // HostWindowHandle are not set here, so they keep their defaults until the caller or the
        // factory fills them.
        return new()
        {
            // Launch options
            HostApplicationName = actualClient.SDKOptions.HostApplicationName,
            HostApplicationVersion = actualClient.SDKOptions.HostApplicationVersion,
            ConnectorName = actualClient.SDKOptions.ConnectorName,
            ConnectorVersion = actualClient.SDKOptions.ConnectorVersion,
            ConnectorRootPath = actualClient.SDKOptions.ConnectorRootPath,

            // Logins
            Auth = actualClient.SDKOptions.AuthProvider,

            // Logger
            Logger = actualClient.SDKOptions.Logger,

            // Hosting provider
            HostingProvider = actualClient.SDKOptions.HostingProvider,

            // Events controller
            EventsController = actualClient.EventsController,

            // Feature flag controller
            FeatureFlagController = actualClient.FeatureFlagController,

            UpdateCheckFrequency = actualClient.SDKOptions.UpdateCheckFrequency,

            // ADP Analytics
            AdpAnalytics = actualClient.SDKOptions.AdpAnalytics,

            // Progress steps manager
            ProgressStepsManager = actualClient.ProgressStepsManager
        };
    }
}

/// <summary>
/// Adds the collaborators the bridge constructor requires; the factory assigns them after
/// FromOptions.
/// </summary>
internal class InteropBridgeOptionsInternal : InteropBridgeOptions
{
    internal ITransportServer TransportServer { get; set; }

    internal IServiceRequestHandler ServiceRequestHandler { get; set; }

    internal IProcessManager ProcessManager { get; set; }

    internal IExchangeUpdatesPoller? ExchangeUpdatesPoller { get; set; }

    internal Insights.SessionManager.ISessionManager SessionManager { get; set; }

    /// <summary>
    /// The legacy fields are not copied, so ApplyLegacyFeatureCapabilities must run on the source
    /// first for their values to travel inside FeatureCapabilities. A null FeatureCapabilities is
    /// replaced with a new instance.
    /// </summary>
    internal static InteropBridgeOptionsInternal FromOptions(InteropBridgeOptions options)
    {
        return new()
        {
            // Launch options
            HostApplicationName = options.HostApplicationName,
            HostApplicationVersion = options.HostApplicationVersion,
            ConnectorName = options.ConnectorName,
            ConnectorVersion = options.ConnectorVersion,
            ConnectorRootPath = options.ConnectorRootPath,
            FeedbackUrl = options.FeedbackUrl,

            // Logins
            Auth = options.Auth,

            // Logger
            Logger = options.Logger,

            // Hosting provider
            HostingProvider = options.HostingProvider,

            // Events controller
            EventsController = options.EventsController,

            // Feature flag controller
            FeatureFlagController = options.FeatureFlagController,

            // Non-public launch options
            Exchange = options.Exchange,
            Invoker = options.Invoker,

            // Custom form
            CustomFormFactory = options.CustomFormFactory,
            HostWindowHandle = options.HostWindowHandle,

            // Host data provider
            HostDataProvider = options.HostDataProvider,

            // Environment
            Environment = options.Environment,

            // Feature capabilities
            FeatureCapabilities = options.FeatureCapabilities ?? new FeatureCapabilities(),
            UpdateCheckFrequency = options.UpdateCheckFrequency,

            // ProgressSteps
            ProgressStepsManager = options.ProgressStepsManager
        };
    }
}
