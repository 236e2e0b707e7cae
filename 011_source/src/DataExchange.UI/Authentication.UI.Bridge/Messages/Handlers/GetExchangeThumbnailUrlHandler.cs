/*
 * Answers a UI request for an exchange's thumbnail URL. The requested exchange ID is mapped to a
 * file URN through the cached exchanges list, and the ID itself is used when no cached exchange
 * matches. The hosting provider is then asked for the metadata descriptor, and the link is read
 * from its first included item. A missing descriptor raises NotFoundException, while a missing
 * link anywhere along that chain yields an empty string.
 */
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers
{
    internal class GetExchangeThumbnailUrlHandler : BaseMessageHandler
    {
        private readonly IHostingProvider _hostingProvider;
        private readonly IExchange _exchange;

        internal GetExchangeThumbnailUrlHandler(IApplicationRegistry registry) :
            base(Constants.GetExchangeThumbnailUrlRequest, registry)
        {
            _hostingProvider = registry.GetRequiredService<IHostingProvider>();
            _exchange = registry.GetRequiredService<IExchange>();
        }

        protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
        {
            var message = bundle.Message;

            // A request of the wrong type throws instead of returning a null bundle.
            if (message is not GetExchangeThumbnailUrlRequest request)
            {
                throw new InvalidMessageTypeException($"Invalid message type: {message.MessageType}");
            }

            // The hosting provider knows the exchange by its file URN (as the UI lists it)
            var fileUrn = _exchange.GetCachedExchanges()?.FirstOrDefault(e => e.ExchangeID == request.ExchangeId)?.FileURN ?? request.ExchangeId;
            var descriptor = await _hostingProvider.GetExchangeMetadataDescriptorAsync(request.ProjectId, fileUrn);

            if (descriptor == null)
            {
                throw new NotFoundException($"Failed to find exchange metadata for {request.ExchangeId}");
            }

            // Only the first included entry is read, so an empty Included list or a thumbnail
            // without a link gives a response carrying "" rather than an error.
            var thumbnailJobUrl = descriptor?.Metadata?.Included?.FirstOrDefault()?.Relationships?.Thumbnails?.Meta?.Link?.Href ?? string.Empty;

            return new MessageBundle(new GetExchangeThumbnailUrlResponse(message, thumbnailJobUrl));
        }
    }
}
