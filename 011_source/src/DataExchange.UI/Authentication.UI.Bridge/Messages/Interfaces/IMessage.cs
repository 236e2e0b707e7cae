namespace Autodesk.DataExchange.UI.Messages.Interfaces;

/// <summary>
/// A message between the bridge and the UI: a request, its response, or a host event.
/// </summary>
public interface IMessage
{
    /// <summary>
    /// Gets the id of the message; a response carries the id of its request.
    /// </summary>
    string MessageId { get; }

    /// <summary>
    /// Gets the type of the message: the name of its class.
    /// </summary>
    string MessageType { get; }
}

/// <summary>
/// Answers the requests of one message type.
/// </summary>
internal interface IMessageHandler
{
    string MessageType { get; }

    Task<MessageBundle> HandleAsync(MessageBundle bundle);
}
