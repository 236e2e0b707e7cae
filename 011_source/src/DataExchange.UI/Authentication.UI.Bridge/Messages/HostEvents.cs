/*
 * Messages the host pushes to the UI unasked. Each is a class nested here whose properties are
 * read-only and set from its constructor arguments. The shared base gives every event a fresh id
 * when it is constructed.
 */
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Enums;

namespace Autodesk.DataExchange.UI.Messages;

/// <summary>
/// What the host tells the UI without being asked. Each event has a new id; its type is its class name.
/// </summary>
public static class HostEvents
{
    public abstract class HostEvent : BaseMessage
    {
        protected HostEvent()
        {
            // An event answers no request, so it gets a new GUID as its id instead of carrying a
            // request's id.
            MessageId = Guid.NewGuid().ToString();
        }
    }

    public class MarkExchangesAsUpdated(IEnumerable<string> exchangeIds) : HostEvent
    {
        public IEnumerable<string> ExchangeIds { get; } = exchangeIds;
    }

    public class RefreshExchangeList : HostEvent
    {
    }

    public class SetWindowState(WindowState windowState) : HostEvent
    {
        public WindowState WindowState { get; } = windowState;
    }

    public class SetDocumentName(string documentName) : HostEvent
    {
        public string DocumentName { get; } = documentName;
    }

    public class SetExchangeName(string exchangeName) : HostEvent
    {
        public string ExchangeName { get; } = exchangeName;
    }

    /// <summary>
    /// TimeoutMs, Link and LinkText are kept exactly as passed; no default or check is applied
    /// here.
    /// </summary>
    public class SendNotification(string message, Severity severity, int timeoutMs, string link, string linkText) : HostEvent
    {
        public string Message { get; } = message;

        public Severity Severity { get; } = severity;

        public int TimeoutMs { get; } = timeoutMs;

        public string Link { get; } = link;

        public string LinkText { get; } = linkText;
    }

    public class InvalidateCustomForm(string formId) : HostEvent
    {
        public string FormId { get; } = formId;
    }

    /// <summary>
    /// Percentage is stored as given; nothing here enforces a range.
    /// </summary>
    public class UpdateProgressStep(string stepId, double percentage) : HostEvent
    {
        public string StepId { get; } = stepId;

        public double Percentage { get; } = percentage;
    }

    public class SetApplicationMode(ApplicationMode applicationMode) : HostEvent
    {
        public ApplicationMode ApplicationMode { get; } = applicationMode;
    }
}
