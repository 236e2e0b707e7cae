/*
 * Handlers that act on the desktop around the UI rather than on exchange data. Two of them open a
 * folder or a URL through Shell.Open and answer its boolean in a SimpleBooleanResponse. The third
 * stores the UI window's handle on the process manager and always answers true. Each constructor
 * resolves its services from the registry: the logger with GetService, and the options and process
 * manager with GetRequiredService.
 */
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Helper;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using Autodesk.DataExchange.UI.Utilities;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Opens the connector's log folder (<c>&lt;ConnectorRootPath&gt;/logs</c>); answers whether it could be opened.
/// </summary>
internal class ShowLogFileHandler : BaseMessageHandler
{
    private readonly ILogger logger;
    private readonly InteropBridgeOptions options;

    internal ShowLogFileHandler(IApplicationRegistry registry) : base(MessageTypes.ShowLogFileRequest, registry)
    {
        logger = registry.GetService<ILogger>();
        options = registry.GetRequiredService<InteropBridgeOptions>();
    }

    protected override Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        // Nothing checks the message type here, so any bundle routed to this handler is answered.
        // A null ConnectorRootPath becomes empty, which leaves the relative path "logs".
        var opened = Shell.Open(Path.Combine(options.ConnectorRootPath ?? string.Empty, "logs"), logger);
        return Task.FromResult(new MessageBundle(new SimpleBooleanResponse(bundle.Message, opened)));
    }
}

/// <summary>
/// Opens the exchange's web page in the browser; answers whether it could be opened.
/// </summary>
internal class ViewExchangeOnWebHandler : BaseMessageHandler
{
    private readonly ILogger logger;

    internal ViewExchangeOnWebHandler(IApplicationRegistry registry) : base(MessageTypes.ViewExchangeOnWebRequest, registry)
    {
        logger = registry.GetService<ILogger>();
    }

    protected override Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        // The property pattern also rejects a request whose Params is null, with the same
        // exception as a wrong type.
        if (bundle.Message is not ViewExchangeOnWebRequest { Params: not null } request)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");
        }

        // The URL is built from an ExchangeItem filled from the request's exchange, not from the
        // exchange object itself.
        var exchangeItem = new ExchangeItem();
        exchangeItem.FromDataExchange(request.Params);
        var opened = Shell.Open(ExchangeUrl.GetExchangeUrl(exchangeItem), logger);

        return Task.FromResult(new MessageBundle(new SimpleBooleanResponse(request, opened)));
    }
}

/// <summary>
/// Keeps the handle of the UI's window, which the connector reads from <see cref="IInteropBridge.UiWindowHandle"/>.
/// </summary>
internal class SetUiWindowHandleHandler : BaseMessageHandler
{
    private readonly IProcessManager processManager;

    internal SetUiWindowHandleHandler(IApplicationRegistry registry) : base(MessageTypes.SetUiWindowHandleRequest, registry)
    {
        processManager = registry.GetRequiredService<IProcessManager>();
    }

    protected override Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        if (bundle.Message is not SetUiWindowHandleRequest request)
        {
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");
        }

        // The wire value is a long; the unchecked cast to nint keeps every bit in a 64-bit process
        // and drops the high half in a 32-bit one.
        processManager.UiWindowHandle = (nint)request.WindowHandle;

        return Task.FromResult(new MessageBundle(new SimpleBooleanResponse(request, true)));
    }
}
