/*
 * Runs a "get latest" operation for the exchange sent by the UI. The request's DataExchange is
 * converted to a core exchange item and exchange info, an insights session is opened, and an
 * ExchangeManager in GetLatest mode does the work. If the exchange is not already flagged as
 * updated, the manager is first asked whether an update exists; if none does, the unchanged
 * exchange is returned with a success notification. Otherwise the latest data is fetched and
 * copied back into the DataExchange, which is returned. Cancellation and other errors mark the
 * session before rethrowing, and the finally block always stops the session and reports skipped
 * elements.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.ProgressManager.Utilities;
using Autodesk.DataExchange.Resources.Properties;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;
using CoreExchangeItem = Autodesk.DataExchange.Core.ExchangeItem;
using CoreDataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// GetLatest exchange handler
/// </summary>
internal class GetLatestExchangeHandler : BaseMessageHandler
{
    private readonly ILogger logger;
    private readonly IInteropBridge interopBridge;
    private readonly ISessionManager sessionManager;
    /// <summary>
    /// Evaluates to "GetLatestExchangeHandler.HandleAsyncCore" and is used as the log source for
    /// cancellation warnings.
    /// </summary>
    private const string CallerName = nameof(GetLatestExchangeHandler) + "." + nameof(HandleAsyncCore);

    internal GetLatestExchangeHandler(IApplicationRegistry registry) : base(Constants.GetLatestExchangeRequest, registry)
    {
        logger = registry.GetRequiredService<ILogger>();
        interopBridge = registry.GetRequiredService<IInteropBridge>();
        sessionManager = registry.GetRequiredService<ISessionManager>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        var message = bundle.Message;
        var dataExchange = (message as GetLatestExchangeRequest)?.Params;

        var title = dataExchange.ExchangeTitle;
        var exchangeItem = new CoreExchangeItem();
        // The item must be filled from the DataExchange before it is turned into exchange info,
        // because that info is what the session is started with.
        exchangeItem.FromDataExchange(dataExchange);
        var exchangeInfo = ExchangeInfoExtensions.FromExchangeItem(exchangeItem);

        var optionParams = new ExchangeManagerOptions()
        {
            Registry = ApplicationRegistry,
            Mode = HandlerMode.GetLatest
        };

        var exchangeManager = new ExchangeManager(optionParams);
        // Declared outside the try so the finally block can stop the session; it stays null if
        // StartSession itself throws.
        string? sessionId = null;

        try
        {
            sessionId = sessionManager.StartSession(OperationType.GetLatest, new[] { exchangeInfo });
            // An exchange already flagged with IsUpdateAvailable skips the server check and goes
            // straight to fetching.
            if (!dataExchange.IsUpdateAvailable)
            {
                if (!await exchangeManager.IsExchangeUpdateAvailable(dataExchange))
                {
                    string successMessage = string.Format(
                        Resources.Properties.Resources.NoChangesFoundInExchange_, dataExchange.ExchangeTitle);
                    interopBridge?.SendNotification(successMessage, Severity.Success);

                    // This early return still passes through finally, so the session is stopped
                    // there as well.
                    return new MessageBundle(new GetLatestExchangeResponse(message, dataExchange));
                }
            }

            var result = await exchangeManager.GetLatestAsync(exchangeItem);

            var notificationMessage = string.Format(Resources.Properties.Resources.GotLatestNamedExchange, title);
            interopBridge?.SendNotification(notificationMessage, Severity.Success);

            // The fetched result is copied into the same DataExchange instance the response
            // carries, and the method's return value is discarded.
            _ = dataExchange.FromExchangeItem(result);

            var response = new GetLatestExchangeResponse(message, dataExchange);
            return new MessageBundle(response);
        }
        catch (OperationCanceledException e)
        {
            sessionManager.SetCurrentSessionAsCancelled();
            logger.Warning(e.Message, CallerName);
            // The original cancellation is rethrown unwrapped, so callers can tell a cancel apart
            // from the wrapped failures below.
            throw;
        }
        catch (Exception exception)
        {
            sessionManager.SetCurrentSessionAsFailed(exception);
            // Any other error is wrapped with the generic OperationFailed message, and the
            // original is kept as the inner exception.
            throw new ExchangeOperationException(Resources.Properties.Resources.OperationFailed, exception);
        }
        finally
        {
            // Runs on success, on the early no-change return, on cancellation and on failure.
            sessionManager.StopSession(sessionId);
            SkippedElementsNotifier.ShowNotification(sessionManager.GetSkippedElementReportPath(), interopBridge);
        }
    }
}
