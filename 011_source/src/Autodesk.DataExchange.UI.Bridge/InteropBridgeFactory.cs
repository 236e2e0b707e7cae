/*
 * Builds an InteropBridge from public options. It first fills in a feedback URL and environment
 * when they are blank and folds legacy feature flags into FeatureCapabilities. It then copies the
 * options into the internal type and attaches a new transport server, a request handler bound to
 * that server, a process manager and the shared session manager. An update poller is added only
 * for read-only or read-write base exchange models. DestroyAsync rejects null and delegates to the
 * bridge.
 */
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.Core.Interfaces;

namespace Autodesk.DataExchange.UI.Core;

public static class InteropBridgeFactory
{
    /// <summary>
    /// Fallback used by Create when FeedbackUrl is null or empty.
    /// </summary>
    private const string FeedbackUrl = "https://feedback.example/jfe/form/FEEDBACK_FORM_ID";
    public static IInteropBridge Create(InteropBridgeOptions options)
    {
        // The defaults below are written into the caller's own options object.
        options = options ?? throw new ArgumentNullException(nameof(options));

        if (string.IsNullOrEmpty(options.FeedbackUrl))
        {
            options.FeedbackUrl = FeedbackUrl;
        }

        if (string.IsNullOrEmpty(options.Environment))
        {
            options.Environment = Constants.Env;
        }

        // Must run before FromOptions, so the copied FeatureCapabilities already hold any legacy
        // values.
        options.ApplyLegacyFeatureCapabilities();

        InteropBridgeOptionsInternal optionsInternal = InteropBridgeOptionsInternal.FromOptions(options);

        TransportServer server = new TransportServer(options.Logger);

        // The handler gets the same server instance that the bridge receives, so both use one
        // transport.
        ServiceRequestHandler handler = new(options.Invoker, server, options.Logger);
        ProcessManager processManager = new(logger: options.Logger);
        // GetInstance supplies the session manager instead of a new one being constructed here.
        Insights.SessionManager.SessionManager sessionManager = Insights.SessionManager.SessionManager.GetInstance();

        // ITransportServer -> IServiceRequestHandler
        // IServiceRequestHandler -> IMessageHandler
        // IProcessManager
        optionsInternal.TransportServer = server;
        optionsInternal.ServiceRequestHandler = handler;
        optionsInternal.ProcessManager = processManager;
        optionsInternal.SessionManager = sessionManager;
        optionsInternal.ProgressStepsManager = options.ProgressStepsManager;

        // Create ExchangeUpdatesPoller if support exchange updates background refresh
        if (options.Exchange is BaseReadOnlyExchangeModel
            || options.Exchange is BaseReadWriteExchangeModel)
        {
            // Other exchange types leave ExchangeUpdatesPoller null, and the bridge then neither
            // subscribes to nor starts any polling.
            optionsInternal.ExchangeUpdatesPoller = new ExchangeUpdatesPoller(options.Exchange, options.Logger, options.FeatureFlagController);
        }

        return new InteropBridge(optionsInternal);
    }

    public static async Task DestroyAsync(IInteropBridge bridge)
    {
        if (bridge == null)
        {
            throw new ArgumentNullException(nameof(bridge));
        }

        await bridge.DestroyAsync();
    }
}
