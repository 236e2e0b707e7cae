/*
 * Forwards a UI request to select the elements of the given exchanges to the IExchange service,
 * and answers true once the selection completes.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class SelectElementsHandler : BaseMessageHandler
    {
        private readonly IExchange exchange;

        public SelectElementsHandler(IApplicationRegistry registry) : base(Constants.SelectElementsRequest, registry)
        {
            exchange = registry.GetRequiredService<IExchange>();
        }

        protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            var request = message as SelectElementsRequest;

            if (request == null)
            {
                throw new InvalidMessageTypeException($"Invalid message type: " + $"{message.MessageType}");
            }

            // The IDs are materialized into a list before the call; an empty list is passed on
            // unchanged.
            var exchangeIds = request.ExchangeIds.ToList();

            await exchange.SelectElementsAsync(exchangeIds);

            // True is sent whenever SelectElementsAsync completes, and an exception from it
            // propagates instead.
            return new MessageBundle(new SimpleBooleanResponse(bundle.Message, true));
        }
    }
}
