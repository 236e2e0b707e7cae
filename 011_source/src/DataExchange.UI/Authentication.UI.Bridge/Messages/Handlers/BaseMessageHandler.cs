/*
 * Base of the message handlers: the constructor requires a message type and a registry, and
 * HandleAsync rejects a bundle without a message before passing it to the subclass's
 * HandleAsyncCore.
 */
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Base of the handlers: answers the requests of one message type with the services of the registry.
/// </summary>
internal abstract class BaseMessageHandler : IMessageHandler
{
    protected BaseMessageHandler(string messageType, IApplicationRegistry registry)
    {
        MessageType = messageType ?? throw new ArgumentNullException(nameof(messageType));
        ApplicationRegistry = registry ?? throw new ArgumentNullException(nameof(registry));
    }

    public string MessageType { get; }

    protected IApplicationRegistry ApplicationRegistry { get; }

    public Task<MessageBundle> HandleAsync(MessageBundle bundle)
    {
        // A null bundle and a null Message both throw ArgumentNullException naming bundle;
        // HandleAsync is not async, so it throws on the call itself rather than returning a
        // faulted task.
        if (bundle?.Message == null)
        {
            throw new ArgumentNullException(nameof(bundle));
        }

        return HandleAsyncCore(bundle);
    }

    protected abstract Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle);
}
