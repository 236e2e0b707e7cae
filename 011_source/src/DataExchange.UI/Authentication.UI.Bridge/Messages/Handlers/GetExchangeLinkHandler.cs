/*
 * Builds a web link for a data exchange sent by the UI. The request's exchange is copied into an
 * ExchangeItem, ExchangeUrl formats the URL from it, and the URL is returned synchronously in a
 * completed task.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Helper;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;
using DataExchange = Autodesk.DataExchange.Core.Models.DataExchange;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.UI.Utilities;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetExchangeLinkHandler : BaseMessageHandler
    {
        internal GetExchangeLinkHandler(IApplicationRegistry registry)
            : base(MessageTypes.GetExchangeLinkRequest, registry)
        {
            // No additional dependencies needed for URL formatting
        }

        protected override Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;
            var dataExchange = (message as GetExchangeLinkRequest)?.Params;
            // The URL is built from an ExchangeItem rather than the raw exchange, so the data
            // passes through FromDataExchange first.
            var exchangeItem = new ExchangeItem();
            exchangeItem.FromDataExchange(dataExchange);
            var exchangeUrl = ExchangeUrl.GetExchangeUrl(exchangeItem);

            return Task.FromResult(new MessageBundle(new GetExchangeLinkResponse(message, exchangeUrl)));
        }
    }
}
