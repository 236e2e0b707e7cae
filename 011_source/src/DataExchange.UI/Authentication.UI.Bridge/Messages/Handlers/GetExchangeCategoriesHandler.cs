/*
 * Returns the categories of one data exchange. The handler requires a non-null exchange identifier
 * and reaches the Client instance held by the registered exchange model. It asks that client for
 * the exchange's categories and fills the response with the distinct values. A failed or empty
 * fetch yields an empty response rather than an error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.Models;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetExchangeCategoriesHandler : BaseMessageHandler
    {
        private readonly IExchange exchange;

        internal GetExchangeCategoriesHandler(IApplicationRegistry registry) : base(MessageTypes.GetExchangeCategoriesRequest, registry)
        {
            exchange = registry.GetRequiredService<IExchange>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var msg = bundle.Message;
            if (msg is not GetExchangeCategoriesRequest request)
            {
                throw new InvalidMessageTypeException($"Invalid message type: {msg.MessageType}");
            }

            // Checked before any client lookup, so a missing identifier fails fast with
            // ArgumentNullException.
            if (request.Identifier == null)
            {
                throw new ArgumentNullException(nameof(request.Identifier), "Data Exchange Identifier cannot be null");
            }

            var response = new GetExchangeCategoriesResponse(msg);

            // Get the Client instance from the exchange model
            var exchangeModel = exchange as Autodesk.DataExchange.BaseModels.BaseExchangeModel;
            // The registered exchange must be a BaseExchangeModel with a client; otherwise the
            // request fails with InvalidOperationException.
            if (exchangeModel?.Client == null)
            {
                throw new InvalidOperationException("Client instance is not available");
            }

            // The client must also be the concrete Client type, since the categories call is made
            // on that type.
            var client = exchangeModel.Client as Client;
            if (client == null)
            {
                throw new InvalidOperationException("Client instance is not of expected type");
            }


            var categoryResponse = await client.GetExchangeCategoriesAsync(request.Identifier);

            // Add categories to the response if fetch was successful, otherwise return empty list
            if (categoryResponse != null && categoryResponse.IsSuccess && categoryResponse.Value != null)
            {
                // Distinct drops duplicate categories using their default equality, so a category
                // returned twice appears once.
                response.AddRange(categoryResponse.Value.Distinct());
            }

            return new MessageBundle(response);
        }
    }
}
