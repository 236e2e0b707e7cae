using Autodesk.DataExchange.ProgressManager;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using CoreDataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

namespace Autodesk.DataExchange.UI.Messages.Responses;

// The answers the bridge sends, each carrying the id of its request.

public class SimpleBooleanResponse(IMessage request, bool value) : BaseResponse(request)
{
    public bool Value { get; } = value;
}

/// <summary>
/// The answer to a request that failed: the error's message, where it came from and the exception's type.
/// </summary>
public class ExceptionThrownResponse(string message, IMessage request) : BaseResponse(request)
{
    public string Message { get; } = message;

    public string StackTrace { get; set; }

    public string ExceptionFullName { get; set; }
}

public class GetAccessTokenResponse(IMessage request, string accessToken) : BaseResponse(request)
{
    public string AccessToken { get; } = accessToken;
}

public class GetExchangeNameResponse(IMessage request, string exchangeName) : BaseResponse(request)
{
    public string ExchangeName { get; } = exchangeName;
}

public class GetExchangeLinkResponse(IMessage request, string url) : BaseResponse(request)
{
    public string Url { get; } = url;
}

public class GetExchangeThumbnailUrlResponse(IMessage request, string url) : BaseResponse(request)
{
    public string Url { get; } = url;
}

public class GetExchangesResponse(IMessage request) : BaseResponse(request)
{
    private readonly List<CoreDataExchange> exchanges = new();

    public IEnumerable<CoreDataExchange> Exchanges => exchanges;

    public void Add(CoreDataExchange exchange) => exchanges.Add(exchange);
}

public class GetExchangeCategoriesResponse(IMessage request) : BaseResponse(request)
{
    private readonly List<string> categories = new();

    public IEnumerable<string> Categories => categories;

    public void AddRange(IEnumerable<string> values) => categories.AddRange(values);
}

public class GetProgressStepsResponse(IMessage request, List<ProgressStep> progressSteps) : BaseResponse(request)
{
    public List<ProgressStep> ProgressSteps { get; } = progressSteps;
}

public class CheckConnectorUpdatesResponse(IMessage request, string currentVersion, ConnectorVersionInfo latestVersion, bool isVersionOutdated)
    : BaseResponse(request)
{
    public string CurrentVersion { get; } = currentVersion;

    public ConnectorVersionInfo LatestVersion { get; } = latestVersion;

    public bool IsVersionOutdated { get; } = isVersionOutdated;
}

/// <summary>
/// The exchange an operation created, loaded or updated, as it is now.
/// </summary>
public abstract class ExchangeResponse(IMessage request, CoreDataExchange exchange) : BaseResponse(request)
{
    public CoreDataExchange Exchange { get; } = exchange;
}

public class CreateExchangeResponse(IMessage request, CoreDataExchange exchange) : ExchangeResponse(request, exchange);

public class UpdateExchangeResponse(IMessage request, CoreDataExchange exchange) : ExchangeResponse(request, exchange);

public class LoadExchangeResponse(IMessage request, CoreDataExchange exchange) : ExchangeResponse(request, exchange);

public class GetLatestExchangeResponse(IMessage request, CoreDataExchange exchange) : ExchangeResponse(request, exchange);

public class UnloadExchangesResponse(IMessage request, IEnumerable<string> exchangeNames) : BaseResponse(request)
{
    public IEnumerable<string> ExchangeNames { get; } = exchangeNames;
}

/// <summary>
/// A custom form as the UI draws it: its inputs and whether it can be submitted. A form the connector does not
/// offer comes with no id and no inputs.
/// </summary>
public abstract class CustomFormResponse(IMessage request, ICustomForm form) : BaseResponse(request)
{
    public string FormId { get; } = form?.FormId;

    public bool IsReadyToCommit { get; } = form?.IsReadyToCommit ?? false;

    public IReadOnlyList<IInputDescriptor> Inputs { get; } = form?.Inputs ?? Array.Empty<IInputDescriptor>();
}

public class GetCustomFormResponse(IMessage request, ICustomForm form) : CustomFormResponse(request, form);

public class InvalidateFormResponse(IMessage request, ICustomForm form) : CustomFormResponse(request, form);

/// <summary>
/// The kind of the content bytes sent along with this answer.
/// </summary>
public class GetCustomInputContentResponse(IMessage request, MimeType mimeType) : BaseResponse(request)
{
    public MimeType MimeType { get; } = mimeType;
}

/// <summary>
/// The form after an input changed, and whether the form took the new value.
/// </summary>
public class ValidateInputResponse(IMessage request, ICustomForm form, bool accepted) : CustomFormResponse(request, form)
{
    public bool Accepted { get; } = accepted;
}
