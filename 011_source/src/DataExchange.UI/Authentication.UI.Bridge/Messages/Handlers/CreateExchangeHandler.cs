/*
 * Creates a new exchange from the UI's create request inside an insights session. The request
 * parameters are mapped to an ExchangeInput, and a create-mode ExchangeManager performs the
 * creation. The session is tagged first with the requested exchange details and then with the
 * created exchange, and a success notification is pushed through the interop bridge. Failures are
 * recorded as cancelled, aborted by connector or failed, then rethrown. On every path the session
 * is stopped and any skipped-element report is offered afterwards.
 */
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Utilities;
using DataExchange = Autodesk.DataExchange.Core.Models.DataExchange;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Models;
using Task = System.Threading.Tasks.Task;
using ResourceStrings = Autodesk.DataExchange.Resources.Properties.Resources;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class CreateExchangeHandler : BaseMessageHandler
    {
        private readonly ILogger logger;
        private readonly IHostingProvider hostingProvider;
        private readonly IExchangeWriter writer;
        private readonly IInteropBridge interopBridge;
        private readonly ISessionManager sessionManager;

        /// <summary>
        /// Caller tag passed to the logger, here 'CreateExchangeHandler.HandleAsyncCore'.
        /// </summary>
        private const string CallerName = $"{nameof(CreateExchangeHandler)}.{nameof(HandleAsyncCore)}";

        internal CreateExchangeHandler(IApplicationRegistry registry)
            : base(MessageTypes.CreateExchangeRequest, registry)
        {
            logger = registry.GetRequiredService<ILogger>();
            hostingProvider = registry.GetRequiredService<IHostingProvider>();
            writer = registry.GetRequiredService<IExchangeWriter>();
            interopBridge = registry.GetRequiredService<IInteropBridge>();
            sessionManager = registry.GetRequiredService<ISessionManager>();
        }

        /// <summary>
        /// Copies the UI's create parameters field by field into the input the exchange manager
        /// expects, with the exchange name becoming the title; FolderName is not carried over here
        /// and is used only for session tracking.
        /// </summary>
        internal static ExchangeInput ConvertParams(CreateExchangeParams inputParams)
        {
            return new ExchangeInput
            {
                HubId = inputParams.HubId,
                HubRegion = inputParams.HubRegion,
                ProjectID = inputParams.ProjectId,
                ProjectName = inputParams.ProjectName,
                ProjectType = inputParams.ProjectType,
                FolderID = inputParams.FolderId,
                FolderPath = inputParams.FolderPath,
                ExchangeTitle = inputParams.ExchangeName,
                ExchangeDescription = inputParams.ExchangeDescription,
                Attributes = inputParams.Attributes
            };
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            var inputParams = (message as CreateExchangeRequest)?.Params;

            var input = ConvertParams(inputParams);
            var title = input.ExchangeTitle;
            var manager = new ExchangeManager(new ExchangeManagerOptions
            {
                Registry = this.ApplicationRegistry,
                Mode = HandlerMode.Create
            });

            // Declared outside the try so the finally block can stop the session; it stays null if
            // StartSession throws.
            string sessionId = null;

            try
            {
                sessionId = sessionManager.StartSession(OperationType.Create);

                // Set exchange info early in the session
                sessionManager.SetCurrentSessionExchangeInfos(new[]
                {
                    new ExchangeInfo
                    {
                        ExchangeName = inputParams.ExchangeName,
                        FolderName = inputParams.FolderName,
                        FolderId = inputParams.FolderId,
                        HubId = inputParams.HubId,
                        HubRegion = inputParams.HubRegion
                    }
                });

                var de = await manager.CreateAsync(input);

                // Update session tracking with exchange info
                sessionManager.SetCurrentSessionExchangeInfos(new[] { de.FromDataExchange() });

                // Send success notification before StopSession reset the status.
                var createdNotification = string.Format(ResourceStrings.CreatedNamedExchange, title);
                interopBridge?.SendNotification(createdNotification, Severity.Success, 5000, null, null);

                // The response carries the created exchange back to the UI; the finally block
                // still runs before the caller receives it.
                return new MessageBundle(new CreateExchangeResponse(message, de));
            }
            catch (ValidationFailedException validationEx)
            {
                // A validation failure is recorded as aborted by the connector, with its message,
                // unless the user had already cancelled, so an existing cancel is not overwritten.
                if (!sessionManager.IsCurrentSessionCancelled)
                {
                    sessionManager.SetCurrentSessionAsAbortedByConnector(validationEx.Message);
                }
                // The original validation exception is rethrown unwrapped, unlike the API and
                // general failures below.
                throw;
            }
            catch (System.OperationCanceledException)
            {
                // Handle cancelation
                sessionManager.SetCurrentSessionAsCancelled();
                logger.Information("Operation cancelled by user", CallerName);
                // Cancellation is also rethrown as is, so callers can tell it apart from a
                // failure.
                throw;
            }
            catch (ApiException apiEx)
            {
                var exceptionMessage = ResourceStrings.OperationFailed;

                // Example: a 409 means the exchange already exists and is recorded as aborted by
                // the connector rather than failed; 401, 403 and any other code mark the session
                // failed, each with its own user-facing message.
                switch (apiEx.StatusCode)
                {
                    case 401:
                        exceptionMessage = ResourceStrings.OperationFailedUnAuthorized;
                        sessionManager.SetCurrentSessionAsFailed(apiEx);
                        break;
                    case 403:
                        exceptionMessage = ResourceStrings.OperationFailedDenied;
                        sessionManager.SetCurrentSessionAsFailed(apiEx);
                        break;
                    case 409:
                        // If an exchange already exists and trying to re-create.
                        exceptionMessage = ResourceStrings.DataExchangeCreationFailedExchangeExists;
                        sessionManager.SetCurrentSessionAsAbortedByConnector(exceptionMessage);
                        break;
                    default:
                        exceptionMessage = ResourceStrings.OperationFailed;
                        sessionManager.SetCurrentSessionAsFailed(apiEx);
                        break;
                }

                // The chosen localized message becomes the thrown message, with the API exception
                // kept as the inner exception.
                throw new ExchangeOperationException(exceptionMessage, apiEx);
            }
            catch (System.Exception ex)
            {
                // Any other exception marks the session failed and is wrapped with the generic
                // failure message.
                sessionManager.SetCurrentSessionAsFailed(ex);
                throw new ExchangeOperationException(ResourceStrings.OperationFailed, ex);
            }
            finally
            {
                // Runs on success and on every failure path, so the session started above is
                // closed in each case.
                sessionManager.StopSession(sessionId);

                // Using the same interop bridge here as cancel and create will be in use
                // both from desktop, i.e after creating the exchange no other operation
                // can happen in desktop, so we safely use it. Putting it here to avoid passing
                // through different handlers like ExchangeManager

                SkippedElementsNotifier.ShowNotification(
            sessionManager.GetSkippedElementReportPath(), interopBridge);
            }
        }
    }
}
