/*
 * Creates a custom form for the requested form id through the registered factory, loads its input
 * fields, and returns the form in the response.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using System;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetCustomFormHandler : BaseMessageHandler
    {
        private readonly ICustomFormFactory factory;

        internal GetCustomFormHandler(IApplicationRegistry registry) : base(MessageTypes.GetCustomFormRequest, registry)
        {
            factory = registry.GetRequiredService<ICustomFormFactory>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            // Other message types throw before any form is created.
            if (message is not GetCustomFormRequest request)
            {
                throw new InvalidMessageTypeException($"Invalid message type: {message.MessageType}");
            }

            // The factory creates the form asynchronously from the request's form id; a null
            // result is allowed and skips field loading.
            var form = await factory.CreateAsync(request.FormId);
            
            // Load input fields before sending response to ensure they're available when setData is called
            if (form != null)
            {
                await form.GetInputFieldsAsync(false);
            }

            // The response carries the form, or null when the factory produced none.
            return new MessageBundle(new GetCustomFormResponse(message, form));
        }
    }
}
