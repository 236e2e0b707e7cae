/*
 * Deletes the exchanges selected in the UI. The request's list of data exchanges is converted to
 * exchange items and handed to a delete-mode ExchangeManager. On success a notification is sent
 * and a true boolean response is returned. Any failure marks the current session failed and is
 * rethrown, wrapped with a localized deletion-failed message. The finally block calls StopSession
 * with the local session id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;
using ResourceStrings = Autodesk.DataExchange.Resources.Properties.Resources;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    using DataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

    internal class DeleteExchangesHandler : BaseMessageHandler
    {
        private readonly ILogger logger;
        private readonly IInteropBridge interopBridge;
        private readonly ISessionManager sessionManager;

        private const string CallerName = $"{nameof(DeleteExchangesHandler)}.{nameof(HandleAsyncCore)}";

        internal DeleteExchangesHandler(IApplicationRegistry registry)
            : base(MessageTypes.DeleteExchangesRequest, registry)
        {
            logger = registry.GetRequiredService<ILogger>();
            interopBridge = registry.GetRequiredService<IInteropBridge>();
            sessionManager = registry.GetRequiredService<ISessionManager>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            var inputParams = (message as DeleteExchangesRequest)?.Params;

            // Conversion happens before the try block, so an error while converting the request is
            // neither wrapped nor recorded in the session.
            var selectedExchangeList = ConvertToExchangeItems(inputParams);
            string sessionId = null;

            try
            {
                var options = new ExchangeManagerOptions
                {
                    Registry = this.ApplicationRegistry,
                    Mode = HandlerMode.Delete
                };

                // ExchangeManager.DeleteAsync runs one session per exchange
                var manager = new ExchangeManager(options);
                await manager.DeleteAsync(selectedExchangeList);

                // Notify after the deletion completes
                interopBridge?.SendNotification(ResourceStrings.DeletedSelectedExchanges, Severity.Success, 5000, null, null);
                return new MessageBundle(new SimpleBooleanResponse(message, true));
            }
            catch (System.Exception ex)
            {
                sessionManager.SetCurrentSessionAsFailed(ex);
                // The inner exception keeps the original cause; cancellations are caught here too
                // and wrapped like any other error.
                throw new ExchangeOperationException(ResourceStrings.DeletingSelectedExchangesFailed, ex);
            }
            finally
            {
                sessionManager.StopSession(sessionId);
            }
        }

        /// <summary>
        /// Builds one ExchangeItem per data exchange, in input order, by filling a fresh item from
        /// each exchange; the result is materialized as a list so the sequence is enumerated once.
        /// </summary>
        private List<ExchangeItem> ConvertToExchangeItems(IEnumerable<DataExchange> dataExchanges)
            => dataExchanges
                .Select(de => 
                {
                    var item = new ExchangeItem();
                    item.FromDataExchange(de);
                    return item;
                })
                .ToList();
    }
}
