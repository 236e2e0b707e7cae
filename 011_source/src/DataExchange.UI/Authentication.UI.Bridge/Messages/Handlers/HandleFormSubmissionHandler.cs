/*
 * Passes a form submission from the UI, including the request's Commit flag, to an existing custom
 * form that the factory finds by form ID. A form that no longer exists is not recreated. That case
 * is also answered with true, so the response is true whenever no exception is thrown.
 */
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Handles form submission requests
/// </summary>
internal class HandleFormSubmissionHandler : BaseMessageHandler
{
    private readonly ICustomFormFactory factory;

    /// <summary>
    /// Creates a new instance with provided <see cref="IApplicationRegistry"/>
    /// </summary>
    /// <param name="registry"></param>
    internal HandleFormSubmissionHandler(IApplicationRegistry registry)
        : base(Constants.HandleFormSubmissionRequest, registry)
    {
        factory = registry.GetRequiredService<ICustomFormFactory>();
    }

    /// <inheritdoc cref="BaseMessageHandler.HandleAsync"/>
    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        var message = bundle.Message;
        if (message is not HandleFormSubmissionRequest request)
        {
            // A wrong message type raises ArgumentException here, unlike the exchange handlers,
            // which use InvalidMessageTypeException.
            throw new ArgumentException($"Invalid message type: {message.MessageType}");
        }

        // Don't create the form if it no longer exists
        var form = factory.GetExistingForm(request.FormId);
        if (form == null)
        {
            return new MessageBundle(new SimpleBooleanResponse(message, true));
        }

        // An exception from the form's submission propagates, and no response bundle is built.
        await form.HandleFormSubmissionAsync(request.Commit);

        return new MessageBundle(new SimpleBooleanResponse(message, true));
    }
}
