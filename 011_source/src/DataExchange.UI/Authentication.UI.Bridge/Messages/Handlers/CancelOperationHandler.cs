/*
 * Handles a cancel request from the UI. If the registered exchange model is a BaseExchangeModel
 * with a client, that client is told to cancel its running operation. The current insights session
 * is then marked as cancelled, and the handler answers with a true boolean response.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.Insights.SessionManager;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class CancelOperationHandler : BaseMessageHandler
    {
        private IExchange exchangeModel; 
        private readonly ISessionManager sessionManager;

        internal CancelOperationHandler(IApplicationRegistry registry)
            : base(MessageTypes.CancelOperationRequest, registry)
        {
            exchangeModel = registry.GetRequiredService<IExchange>();
            sessionManager = registry.GetRequiredService<ISessionManager>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var msg = bundle.Message;
            // Any other message type is rejected before anything is cancelled.
            if (msg is not CancelOperationRequest request)
            {
                throw new InvalidMessageTypeException($"Invalid message type: {msg.MessageType}");
            }

            ((exchangeModel as BaseExchangeModel)?.Client)?.CancelOperation();
            // The session is marked cancelled even when the cast or client lookup above yields
            // null, so session tracking records the cancel either way.
            sessionManager.SetCurrentSessionAsCancelled();

            var response = new SimpleBooleanResponse(request, true);
            return new MessageBundle(response);
        }
    }
}
