/*
 * Handles a changed form input. It finds the form the factory already made, lets the form take the
 * new value, rebuilds its inputs, and answers the form together with whether the value was
 * accepted.
 */
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// Hands the new value of an input to its form and answers the form as it then is (its inputs built again).
/// </summary>
internal class ValidateInputHandler : BaseMessageHandler
{
    private readonly ICustomFormFactory factory;

    internal ValidateInputHandler(IApplicationRegistry registry) : base(MessageTypes.ValidateInputRequest, registry)
    {
        factory = registry.GetRequiredService<ICustomFormFactory>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        var message = bundle.Message;
        if (message is not ValidateInputRequest { Input: not null } request)
        {
            // Unlike the other handlers, a wrong type or a missing Input throws ArgumentException.
            throw new ArgumentException($"Invalid message type: {message.MessageType}");
        }

        // Only forms the factory still holds are found; a null FormId or a destroyed form yields
        // null.
        var form = factory.GetExistingForm(request.FormId);
        if (form == null)
        {
            throw new ArgumentException($"Form with ID '{request.FormId}' not found");
        }

        var accepted = await form.HandleInputUpdatedAsync(request.Input);
        // Passing refresh as true makes the form build its inputs again after the change. The
        // returned list goes unused because the response reads form.Inputs, which this call has
        // just replaced.
        await form.GetInputFieldsAsync(true);

        return new MessageBundle(new ValidateInputResponse(message, form, accepted));
    }
}
