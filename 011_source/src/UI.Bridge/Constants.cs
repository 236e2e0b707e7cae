using Autodesk.DataExchange.UI.Messages;

namespace Autodesk.DataExchange.UI
{
    /// <summary>
    /// Settings of the bridge, and message types (the same values as <see cref="MessageTypes"/>).
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The Data Exchange environment the UI is told when the connector names none.
        /// </summary>
        internal const string Env = "prod";

        /// <summary>
        /// "ON": the exchanges the UI lists are subscribed to change events of the events controller.
        /// </summary>
        internal const string EventingStatus = "ON";

        /// <summary>
        /// The list of released connector versions (JSON array of ConnectorVersionInfo).
        /// </summary>
        internal const string ConnectorVersionsUrl = "https://developer.api.autodesk.com/dx/connectors/v1/versions";

        internal const string GetExchangesRequest = nameof(Messages.Requests.GetExchangesRequest);
        internal const string GetExchangeThumbnailUrlRequest = nameof(Messages.Requests.GetExchangeThumbnailUrlRequest);
        internal const string GetProgressStepsRequest = nameof(Messages.Requests.GetProgressStepsRequest);
        internal const string SelectElementsRequest = nameof(Messages.Requests.SelectElementsRequest);
        internal const string InvalidateFormRequest = nameof(Messages.Requests.InvalidateFormRequest);
        internal const string HandleFormSubmissionRequest = nameof(Messages.Requests.HandleFormSubmissionRequest);
        internal const string LoadExchangeRequest = MessageTypes.LoadExchangeRequest;
        internal const string GetLatestExchangeRequest = MessageTypes.GetLatestExchangeRequest;
    }
}
