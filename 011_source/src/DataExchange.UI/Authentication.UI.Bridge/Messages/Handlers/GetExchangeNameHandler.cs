/*
 * Answers a request for an exchange name by asking the registered host data provider for one and
 * returning it in the response; the request's content is not read.
 */
using System.Threading.Tasks;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Responses;
using System;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetExchangeNameHandler : BaseMessageHandler
    {
        private readonly IHostDataProvider hostingDataProvider;

        internal GetExchangeNameHandler(IApplicationRegistry registry)
            : base(MessageTypes.GetExchangeNameRequest, registry)
        {
            hostingDataProvider = registry.GetRequiredService<IHostDataProvider>();
        }

        protected override async Task<MessageBundle> HandleAsyncCore(MessageBundle bundle)
        {
            // The name is fetched from the host on each request, so nothing is cached in the
            // handler.
            var title = await hostingDataProvider.GetExchangeNameAsync();
            return new MessageBundle(new GetExchangeNameResponse(bundle.Message, title));
        }
    }
}
