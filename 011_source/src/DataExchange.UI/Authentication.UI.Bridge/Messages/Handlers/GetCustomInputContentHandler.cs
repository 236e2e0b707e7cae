/*
 * Fetches the content behind one input of an already created custom form. The form is looked up by
 * id in the factory and asked for that input's content. The content's MIME type goes into the
 * response, while the raw content travels as a second part of the message bundle.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using System;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetCustomInputContentHandler : BaseMessageHandler
    {
        private readonly ICustomFormFactory factory;

        internal GetCustomInputContentHandler(IApplicationRegistry registry) : base(MessageTypes.GetCustomInputContentRequest, registry)
        {
            factory = registry.GetRequiredService<ICustomFormFactory>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            if (message is not GetCustomInputContentRequest request)
            {
                // Wrong message types and unknown form ids both throw ArgumentException here, not
                // InvalidMessageTypeException as in the other handlers.
                throw new ArgumentException($"Invalid message type: {message.MessageType}");
            }

            var form = factory.GetExistingForm(request.FormId);
            if (form == null)
            {
                throw new ArgumentException($"Form with ID '{request.FormId}' not found");
            }

            var customContent = await form.GetInputContentAsync(request.InputId);
            return new MessageBundle(new GetCustomInputContentResponse(message, customContent.MimeType), customContent.Content);
        }
    }
}
