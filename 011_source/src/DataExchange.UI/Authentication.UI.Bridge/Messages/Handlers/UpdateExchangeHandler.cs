/*
 * Pushes the host's data to an existing exchange inside a tracked session. The request's exchange
 * becomes an ExchangeItem, a session opens for the Update operation, and a new ExchangeManager in
 * Update mode does the work. On success the handler sends a notification and answers the exchange.
 * Each kind of failure marks the session differently before rethrowing. The finally block stops
 * the session and shows the skipped-element report on every path.
 */
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;
using ResourceStrings = Autodesk.DataExchange.Resources.Properties.Resources;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Sends the host's current data to an exchange as its new version; answers the exchange as the connector then
/// holds it.
/// </summary>
internal class UpdateExchangeHandler : BaseMessageHandler
{
    private readonly ILogger logger;
    private readonly IInteropBridge interopBridge;
    private readonly ISessionManager sessionManager;

    /// <summary>
    /// The caller tag passed to the logger with the cancellation message.
    /// </summary>
    private const string CallerName = $"{nameof(UpdateExchangeHandler)}.{nameof(HandleAsyncCore)}";

    internal UpdateExchangeHandler(IApplicationRegistry registry) : base(MessageTypes.UpdateExchangeRequest, registry)
    {
        logger = registry.GetRequiredService<ILogger>();
        interopBridge = registry.GetRequiredService<IInteropBridge>();
        sessionManager = registry.GetRequiredService<ISessionManager>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        if (bundle.Message is not UpdateExchangeRequest { Params: not null } request)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");
        }

        var dataExchange = request.Params;
        var exchangeItem = new ExchangeItem();
        exchangeItem.FromDataExchange(dataExchange);
        var manager = new ExchangeManager(new ExchangeManagerOptions { Registry = ApplicationRegistry, Mode = HandlerMode.Update });
        // Declared outside the try so that finally can stop the session. If StartSession throws,
        // the id is still null when StopSession runs.
        string sessionId = null;

        try
        {
            sessionId = sessionManager.StartSession(OperationType.Update, new[] { exchangeItem.FromExchangeItem() });

            await manager.UpdateAsync(exchangeItem);

            interopBridge.SendNotification(string.Format(ResourceStrings.UpdatedNamedExchange, dataExchange.ExchangeTitle), Severity.Success);
            // The answer is built from the request's exchange and from exchangeItem as it stands
            // after UpdateAsync.
            return new MessageBundle(new UpdateExchangeResponse(request, dataExchange.FromExchangeItem(exchangeItem)));
        }
        catch (ValidationFailedException validationEx)
        {
            // A validation failure is marked as aborted by the connector only when the session is
            // not already cancelled, so a user's cancellation keeps its status.
            if (!sessionManager.IsCurrentSessionCancelled)
            {
                sessionManager.SetCurrentSessionAsAbortedByConnector(validationEx.Message);
            }
            throw;
        }
        catch (OperationCanceledException)
        {
            // This catch sits before the general one, so a cancellation is recorded as cancelled,
            // not as failed.
            sessionManager.SetCurrentSessionAsCancelled();
            logger.Information("Operation cancelled by user", CallerName);
            throw;
        }
        catch (Exception ex)
        {
            sessionManager.SetCurrentSessionAsFailed(ex);
            throw;
        }
        finally
        {
            // Runs on success and on every exception. The skipped-element report is shown only
            // after the session has stopped.
            sessionManager.StopSession(sessionId);
            SkippedElementsNotifier.ShowNotification(sessionManager.GetSkippedElementReportPath(), interopBridge);
        }
    }
}
