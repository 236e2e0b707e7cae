/*
 * Relays the UI's notice that an exchange operation has finished to the service request handler as
 * a completed event. The request names the message type of the original operation. That type is
 * looked up in a fixed map to get the operation type, and the event carries it together with the
 * success flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class ExchangeOperationCompletedHandler : BaseMessageHandler
    {
        private readonly IServiceRequestHandler serviceRequestHandler;

        /// <summary>
        /// Maps request message types to operation kinds; GetLatestExchangeRequest counts as
        /// LoadLatest, separate from a plain Load.
        /// </summary>
        private static readonly Dictionary<string, ExchangeOperationType> OperationTypeMap = new Dictionary<string, ExchangeOperationType>
        {
            { MessageTypes.CreateExchangeRequest, ExchangeOperationType.Create },
            { MessageTypes.LoadExchangeRequest, ExchangeOperationType.Load },
            { MessageTypes.UpdateExchangeRequest, ExchangeOperationType.Update },
            { MessageTypes.DeleteExchangesRequest, ExchangeOperationType.Delete },
            { MessageTypes.GetLatestExchangeRequest, ExchangeOperationType.LoadLatest }
        };

        internal ExchangeOperationCompletedHandler(IApplicationRegistry registry)
            : base(MessageTypes.ExchangeOperationCompletedRequest, registry)
        {
            serviceRequestHandler = registry.GetRequiredService<IServiceRequestHandler>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            // A message of the wrong type throws before any event is raised.
            var request = message as ExchangeOperationCompletedRequest ?? throw new InvalidMessageTypeException($"Invalid message type: {message.MessageType}");

            // Message types not in the map raise no event, yet the handler still answers true.
            if (OperationTypeMap.TryGetValue(request.RequestMessageType, out var operationType))
            {
                serviceRequestHandler.RaiseExchangeOperationCompleted(operationType, request.Succeeded);
            }

            return new MessageBundle(new SimpleBooleanResponse(request, true));
        }
    }
}
