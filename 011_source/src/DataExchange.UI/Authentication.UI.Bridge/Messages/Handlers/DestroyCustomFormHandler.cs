/*
 * Removes a custom form when the UI asks for it. The request's form id is passed to the registered
 * custom-form factory, and a true boolean response is returned synchronously through a completed
 * task.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class DestroyCustomFormHandler : BaseMessageHandler
    {
        private readonly ICustomFormFactory factory;

        internal DestroyCustomFormHandler(IApplicationRegistry registry) : base(MessageTypes.DestroyCustomFormRequest, registry)
        {
            factory = registry.GetRequiredService<ICustomFormFactory>();
        }

        protected override Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            // Other message types are rejected before the factory is touched.
            if (message is not DestroyCustomFormRequest request)
            {
                throw new InvalidMessageTypeException($"Invalid message type: {message.MessageType}");
            }

            factory.Destroy(request.FormId);

            // No await is needed, so the response is wrapped in an already completed task.
            return Task.FromResult(new MessageBundle(new SimpleBooleanResponse(message, true)));
        }
    }
}
