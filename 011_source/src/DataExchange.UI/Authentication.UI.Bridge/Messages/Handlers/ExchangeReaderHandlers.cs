/*
 * Two request handlers that act on exchanges already in the host's document. Each checks that the
 * bundle's message is its own request type and throws InvalidMessageTypeException if not. It then
 * passes the request's data on and wraps the result in a response tied to that request. The unload
 * handler turns each sent exchange into an ExchangeItem and gives the batch to a new
 * ExchangeManager in unload mode. The visibility handler forwards the ids and the flag to the
 * IExchange service it resolved once in its constructor.
 */
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Removes loaded exchanges from the host's document; answers the names of those removed.
/// </summary>
internal class UnloadExchangesHandler : BaseMessageHandler
{
    internal UnloadExchangesHandler(IApplicationRegistry registry) : base(MessageTypes.UnloadExchangesRequest, registry)
    {
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        if (bundle.Message is not UnloadExchangesRequest request)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");
        }

        // Select is lazy, so the items are built only when UnloadAsync enumerates them.
        // IsExchangeFromRead is assigned after FromDataExchange, so the request's value is the one
        // the item keeps.
        var exchangeItems = request.Params.Select(dataExchange =>
        {
            var item = new ExchangeItem();
            item.FromDataExchange(dataExchange);
            item.IsExchangeFromRead = dataExchange.IsExchangeFromRead;
            return item;
        });

        // A fresh manager is made for each request, bound to this handler's registry and the
        // Unload mode.
        var manager = new ExchangeManager(new ExchangeManagerOptions { Registry = ApplicationRegistry, Mode = HandlerMode.Unload });
        var unloaded = await manager.UnloadAsync(exchangeItems);

        // ToList fixes the unloaded names once, so the response holds a list rather than a query
        // that could run again.
        return new MessageBundle(new UnloadExchangesResponse(request, unloaded.ToList()));
    }
}

/// <summary>
/// Hides or shows the elements of exchanges in the host; answers what the exchange model answered.
/// </summary>
internal class SetExchangeVisibilityHandler : BaseMessageHandler
{
    private readonly IExchange exchange;

    internal SetExchangeVisibilityHandler(IApplicationRegistry registry) : base(MessageTypes.SetExchangeVisibilityRequest, registry)
    {
        exchange = registry.GetRequiredService<IExchange>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        if (bundle.Message is not SetExchangeVisibilityRequest request)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");
        }

        // The ids are copied into a list, and the boolean result goes back unchanged as the
        // response's Value.
        var changed = await exchange.SetExchangeVisibilityAsync(request.ExchangeIds.ToList(), request.Visible);

        return new MessageBundle(new SimpleBooleanResponse(request, changed));
    }
}
