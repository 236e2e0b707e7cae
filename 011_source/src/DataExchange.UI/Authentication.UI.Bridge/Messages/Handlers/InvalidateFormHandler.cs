using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Handles form invalidation requests
/// </summary>
internal class InvalidateFormHandler : BaseMessageHandler
{
    private readonly ICustomFormFactory factory;

    /// <summary>
    /// Creates a new instance with provided <see cref="IApplicationRegistry"/>
    /// </summary>
    /// <param name="registry"></param>
    internal InvalidateFormHandler(IApplicationRegistry registry)
        : base(Constants.InvalidateFormRequest, registry)
    {
        factory = registry.GetRequiredService<ICustomFormFactory>();
    }

    /// <inheritdoc cref="BaseMessageHandler.HandleAsync"/>
    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        var message = bundle.Message;
        if (message is not InvalidateFormRequest request)
        {
            // A wrong message type throws ArgumentException, not InvalidMessageTypeException.
            throw new ArgumentException($"Invalid message type: {message.MessageType}");
        }

        // Only readonly. The writable state is handled via the ribbon button state 
        var form = factory.GetExistingForm(request.FormId);
        // Unlike form submission, a missing form throws here, because the response is built from
        // the form.
        if (form == null)
        {
            throw new ArgumentException($"Form with ID '{request.FormId}' not found");
        }

        // Awaited before the response is built, so the response sees the form after this call
        // completes.
        await form.GetInputFieldsAsync(true);

        return new MessageBundle(new InvalidateFormResponse(message, form));
    }
}
