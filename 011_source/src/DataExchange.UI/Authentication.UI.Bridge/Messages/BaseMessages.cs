using Autodesk.DataExchange.UI.Messages.Interfaces;

namespace Autodesk.DataExchange.UI.Messages;

/// <summary>
/// How a request runs: a command changes the host's document and runs on its main thread, one at a time; a query
/// runs on a worker thread.
/// </summary>
public enum MessageContext
{
    Query,
    Command
}

/// <summary>
/// A message; its type is the name of its class (a request read from the UI takes the type it came with).
/// </summary>
public abstract class BaseMessage : IMessage
{
    protected BaseMessage()
    {
        MessageType = GetType().Name;
    }

    public string MessageId { get; set; }

    public string MessageType { get; set; }

    public override string ToString() => MessageType;
}

/// <summary>
/// A request from the UI. A request of a type the bridge does not know is read as a plain BaseRequest.
/// </summary>
public class BaseRequest : BaseMessage
{
    public MessageContext Context { get; set; } = MessageContext.Query;
}

/// <summary>
/// A request that changes the host's document.
/// </summary>
public abstract class BaseCommandRequest : BaseRequest
{
    protected BaseCommandRequest()
    {
        Context = MessageContext.Command;
    }
}

/// <summary>
/// The answer to a request: it carries the request's id.
/// </summary>
public abstract class BaseResponse : BaseMessage
{
    protected BaseResponse(IMessage request)
    {
        MessageId = request?.MessageId;
    }
}

/// <summary>
/// A message and, for some responses, content bytes sent along with it.
/// </summary>
public class MessageBundle
{
    public MessageBundle(IMessage message)
        : this(message, null)
    {
    }

    public MessageBundle(IMessage message, byte[] content)
    {
        Message = message;
        Content = content;
    }

    public IMessage Message { get; }

    public byte[] Content { get; }
}
