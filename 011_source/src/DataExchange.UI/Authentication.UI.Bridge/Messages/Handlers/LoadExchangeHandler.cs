using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.ProgressManager.Enums;
using Autodesk.DataExchange.ProgressManager.Interfaces;
using Autodesk.DataExchange.Resources.Properties;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;
using Autodesk.DataExchange.Insights.SessionManager;
using CoreExchangeItem = Autodesk.DataExchange.Core.ExchangeItem;
using CoreDataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Loads an exchange from the cloud inside an insights session. Validation failures and
/// cancellation are rethrown as they are; other failures are wrapped in ExchangeOperationException
/// after cleanup.
/// </summary>
internal class LoadExchangeHandler : BaseMessageHandler
{
    private readonly IExchangeReader reader;
    private readonly ILogger logger;
    private readonly ISessionManager sessionManager;
    private readonly IInteropBridge interopBridge;
    private readonly IProgressStepsManager? progressStepsManager;
    private const string CallerName = nameof(LoadExchangeHandler) + "." + nameof(HandleAsyncCore);

    internal LoadExchangeHandler(IApplicationRegistry registry) : base(Constants.LoadExchangeRequest, registry)
    {
        reader = registry.GetRequiredService<IExchangeReader>();
        logger = registry.GetRequiredService<ILogger>();
        sessionManager = registry.GetRequiredService<ISessionManager>();
        interopBridge = registry.GetRequiredService<IInteropBridge>();
        progressStepsManager = registry.GetRequiredService<IProgressStepsManager>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        // The token is taken before the identifier check, but it is released only in the finally,
        // which an identifier failure never reaches.
        var cancellationToken = (reader as BaseExchangeModel)?.GetCancellationToken() ?? CancellationToken.None;

        var message = bundle.Message;
        var identifier = (message as LoadExchangeRequest)?.Identifier;
        if (identifier == null)
        {
            throw new ExchangeOperationException("Exchange identifier not specified");
        }

        var exchangeInfo = ExchangeInfoExtensions.FromExchangeIdentifier(identifier);

        Exception? exceptionEncountered = null;
        var message_Exchange_Load_Failed = Resources.Properties.Resources.ExchangeLoadFailed;
        string? sessionId = null;
        try
        {
            // Started inside the try so the finally stops the session on every path past this
            // point.
            sessionId = sessionManager.StartSession(OperationType.Load, new[] { exchangeInfo });

            var exchange = await reader.GetExchangeAsync(new DataExchangeIdentifier
            {
                CollectionId = identifier.CollectionId,
                ExchangeId = identifier.ExchangeId,
                HubId = identifier.HubId
            });

            var exchangeItem = new CoreExchangeItem();
            exchangeItem.FromDataExchange(exchange);
            // Mark as loaded from cloud, so that it is not considered as a chameleon exchange, and upload triggered 
            // exchangeItem.FromDataExchange() should ensure that this flag is not changed
            exchangeItem.IsExchangeFromRead = true;

            // This replaces the session's exchange info built from the bare identifier with one
            // built from the loaded exchange item.
            sessionManager.SetCurrentSessionExchangeInfos(new[] { ExchangeInfoExtensions.FromExchangeItem(exchangeItem) });

            await GetLatestExchangeDetailsAsync(exchange, exchangeItem, cancellationToken);
            interopBridge?.SendNotification(
                Resources.Properties.Resources.ExchangeSuccessfullyLoaded,
                Severity.Info);
            var response = new LoadExchangeResponse(message, exchange);

            return new MessageBundle(response);
        }
        catch (ValidationFailedException validationEx)
        {
            if (!sessionManager.IsCurrentSessionCancelled)
            {
                sessionManager.SetCurrentSessionAsAbortedByConnector(validationEx.Message);
            }

            throw;
        }
        catch (OperationCanceledException)
        {
            if (!sessionManager.IsCurrentSessionCancelled)
            {
                sessionManager.SetCurrentSessionAsCancelled();
            }
            logger.Information("Operation cancelled by user", CallerName);
            throw;
        }
        catch (AggregateException aggregateEx)
        {
            sessionManager.SetCurrentSessionAsFailed(aggregateEx);
            exceptionEncountered = aggregateEx;
            message_Exchange_Load_Failed = aggregateEx.Message;

            var innerEx = aggregateEx.InnerExceptions?.FirstOrDefault(n => n is ApiException);
            if (innerEx is ApiException apiException)
            {
                exceptionEncountered = apiException;
                message_Exchange_Load_Failed = apiException.Message;
            }
        }
        catch (Exception exception)
        {
            sessionManager.SetCurrentSessionAsFailed(exception);
            exceptionEncountered = exception;
            message_Exchange_Load_Failed = exception.Message;
        }
        finally
        {
            (reader as BaseExchangeModel)?.ReleaseCancellationToken();
            // Finally order: the token is released, the receive-workflow steps are reset, and the
            // session is stopped before its skipped-element report path is read.
            progressStepsManager?.ResetProgressStepsForOperation(Operation.ReceiveWorkflow);
            sessionManager.StopSession(sessionId);
            SkippedElementsNotifier.ShowNotification(sessionManager.GetSkippedElementReportPath(), interopBridge);
        }

        // Reached only from the AggregateException and general Exception catches. Success returns
        // inside the try, and the other catches rethrow.
        throw new ExchangeOperationException(message_Exchange_Load_Failed, exceptionEncountered);
    }

    /// <summary>
    /// Validation must pass before any data is fetched. Its ValidationFailedException is handled by
    /// the first catch in the caller.
    /// </summary>
    private async Task GetLatestExchangeDetailsAsync(IDataExchange exchange, IExchangeItem item, CancellationToken cancellationToken)
    {
        if (!await reader.ValidateGetLatestExchangeDetailsAsync())
        {
            throw new ValidationFailedException("Load exchange validation failed", ValidationContext.LoadExchange);
        }

        await reader.OnGetLatestExchangeDataAction(item as CoreExchangeItem, cancellationToken);

        // The flag is cleared only after the data action completes, so a failure or cancel leaves
        // IsUpdateAvailable unchanged.
        exchange.IsUpdateAvailable = false;
    }
}
