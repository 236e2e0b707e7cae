/*
 * Message-type keys that handlers register under, each the compile-time name of a request class,
 * so renaming a class renames its key with it. The serializer maps an incoming "messageType"
 * string to a class by the same simple name. A handler's key therefore matches the type of request
 * it receives.
 */
namespace Autodesk.DataExchange.UI.Messages;

/// <summary>
/// The message types the handlers answer: each is the name of its request class.
/// </summary>
internal static class MessageTypes
{
    /// <summary>
    /// nameof gives the simple class name, e.g. "GetAccessTokenRequest", which is the same key the
    /// serializer's RequestTypes dictionary uses.
    /// </summary>
    internal const string GetAccessTokenRequest = nameof(Requests.GetAccessTokenRequest);
    internal const string GetExchangeNameRequest = nameof(Requests.GetExchangeNameRequest);
    internal const string ShowLogFileRequest = nameof(Requests.ShowLogFileRequest);
    internal const string GetExchangeLinkRequest = nameof(Requests.GetExchangeLinkRequest);
    internal const string ViewExchangeOnWebRequest = nameof(Requests.ViewExchangeOnWebRequest);
    internal const string CancelOperationRequest = nameof(Requests.CancelOperationRequest);
    internal const string SetUiWindowHandleRequest = nameof(Requests.SetUiWindowHandleRequest);
    internal const string GetExchangeCategoriesRequest = nameof(Requests.GetExchangeCategoriesRequest);
    internal const string CheckConnectorUpdatesRequest = nameof(Requests.CheckConnectorUpdatesRequest);
    internal const string LoadExchangeRequest = nameof(Requests.LoadExchangeRequest);
    internal const string GetLatestExchangeRequest = nameof(Requests.GetLatestExchangeRequest);
    internal const string UnloadExchangesRequest = nameof(Requests.UnloadExchangesRequest);
    internal const string SetExchangeVisibilityRequest = nameof(Requests.SetExchangeVisibilityRequest);
    internal const string CreateExchangeRequest = nameof(Requests.CreateExchangeRequest);
    internal const string UpdateExchangeRequest = nameof(Requests.UpdateExchangeRequest);
    internal const string DeleteExchangesRequest = nameof(Requests.DeleteExchangesRequest);
    internal const string ExchangeOperationCompletedRequest = nameof(Requests.ExchangeOperationCompletedRequest);
    /// <summary>
    /// Four form request types are keyed here; InvalidateFormRequest and
    /// HandleFormSubmissionRequest are keyed in Constants instead.
    /// </summary>
    internal const string GetCustomFormRequest = nameof(Requests.GetCustomFormRequest);
    internal const string ValidateInputRequest = nameof(Requests.ValidateInputRequest);
    internal const string DestroyCustomFormRequest = nameof(Requests.DestroyCustomFormRequest);
    internal const string GetCustomInputContentRequest = nameof(Requests.GetCustomInputContentRequest);
}
