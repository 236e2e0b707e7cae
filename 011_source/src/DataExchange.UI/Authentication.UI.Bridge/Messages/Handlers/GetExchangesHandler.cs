/*
 * Returns exchanges to the UI either as one exchange looked up by identifier or as a filtered
 * list. The identifier wins when both are set, and with neither set the response is empty. When
 * the eventing status constant equals "ON" (ignoring case), the returned exchanges go to the
 * events controller to set their subscription status.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using CoreDataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

internal class GetExchangesHandler : BaseMessageHandler
{
    private readonly IExchange exchange;

    internal GetExchangesHandler(IApplicationRegistry registry) : base(Constants.GetExchangesRequest, registry)
    {
        exchange = registry.GetRequiredService<IExchange>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        var message = bundle.Message;
        var request = message as GetExchangesRequest;
        if (request == null)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {message.MessageType}");
        }

        var response = new GetExchangesResponse(message);

        if (request.Identifier != null)
        {
            // The reader is resolved per request from the registry, not once in the constructor.
            var exchangeReader = ApplicationRegistry.GetRequiredService<IExchangeReader>();
            var dataExchange = await exchangeReader.GetExchangeAsync(request.Identifier);

            // A null lookup result leaves the response empty rather than failing.
            if (dataExchange is not null)
            {
                response.Add(dataExchange);
            }
        }
        else if (request.Filter != null)
        {
            var dataExchanges = await exchange.GetExchangesAsync(request.Filter);
            if (dataExchanges != null && dataExchanges.Count > 0)
            {
                // Sorts newest first, so an exchange with a later CreateTime is added before one
                // with an earlier CreateTime.
                dataExchanges = dataExchanges.OrderByDescending(nn => nn.CreateTime).ToList();
                dataExchanges.ForEach(e => { response.Add(e); });
            }
        }

        if (string.Equals(Constants.EventingStatus, "ON", StringComparison.InvariantCultureIgnoreCase))
        {
            // If no events controller is registered, the null-coalesce to Task.CompletedTask makes
            // this await a no-op.
            await (ApplicationRegistry.GetService<IEventsController>()?.SetSubscribeStatusForCachedExchanges(response.Exchanges.ToList()) ?? Task.CompletedTask);
        }

        return new MessageBundle(response);
    }
}
