using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using CoreDataExchange = Autodesk.DataExchange.Core.Models.DataExchange;

namespace Autodesk.DataExchange.UI.Messages.Requests;

// The requests the UI sends, one class per message type (the type is the class name). Those that change the host's
// document, and the form requests that reach it (the connector's form reads and isolates in it), are commands (see
// MessageContext).

public class GetAccessTokenRequest : BaseRequest { }

public class GetExchangeNameRequest : BaseRequest { }

public class ShowLogFileRequest : BaseRequest { }

public class CancelOperationRequest : BaseRequest { }

public class CheckConnectorUpdatesRequest : BaseRequest { }

public class SetUiWindowHandleRequest : BaseRequest
{
    public long WindowHandle { get; set; }
}

public class GetExchangeLinkRequest : BaseRequest
{
    public CoreDataExchange Params { get; set; }
}

public class ViewExchangeOnWebRequest : BaseRequest
{
    public CoreDataExchange Params { get; set; }
}

public class GetExchangeThumbnailUrlRequest : BaseRequest
{
    public string ProjectId { get; set; }

    public string ExchangeId { get; set; }
}

/// <summary>
/// One exchange by its identifier, or the exchanges the filter finds.
/// </summary>
public class GetExchangesRequest : BaseRequest
{
    public DataExchangeIdentifier Identifier { get; set; }

    public ExchangeSearchFilter Filter { get; set; }
}

public class GetProgressStepsRequest : BaseRequest
{
    /// <summary>
    /// Gets or sets the operation by its description, e.g. "createExchange".
    /// </summary>
    public string Operation { get; set; }
}

public class GetExchangeCategoriesRequest : BaseRequest
{
    public DataExchangeIdentifier Identifier { get; set; }
}

public class ExchangeOperationCompletedRequest : BaseRequest
{
    /// <summary>
    /// Gets or sets the message type of the request whose operation finished, e.g. "CreateExchangeRequest".
    /// </summary>
    public string RequestMessageType { get; set; }

    public bool Succeeded { get; set; }
}

public class LoadExchangeRequest : BaseCommandRequest
{
    public DataExchangeIdentifier Identifier { get; set; }
}

public class GetLatestExchangeRequest : BaseCommandRequest
{
    public CoreDataExchange Params { get; set; }
}

public class UnloadExchangesRequest : BaseCommandRequest
{
    public List<CoreDataExchange> Params { get; set; } = new();
}

public class SelectElementsRequest : BaseCommandRequest
{
    public List<string> ExchangeIds { get; set; } = new();
}

public class SetExchangeVisibilityRequest : BaseCommandRequest
{
    public List<string> ExchangeIds { get; set; } = new();

    public bool Visible { get; set; }
}

public class CreateExchangeRequest : BaseCommandRequest
{
    public CreateExchangeParams Params { get; set; }
}

/// <summary>
/// Where and under which name the new exchange is created.
/// </summary>
public class CreateExchangeParams
{
    public string HubId { get; set; }

    public string HubRegion { get; set; }

    public string ProjectId { get; set; }

    public string ProjectName { get; set; }

    public ProjectType? ProjectType { get; set; }

    public string FolderId { get; set; }

    public string FolderPath { get; set; }

    public string FolderName { get; set; }

    public string ExchangeName { get; set; }

    public string ExchangeDescription { get; set; }

    public Dictionary<string, string> Attributes { get; set; } = new();
}

public class UpdateExchangeRequest : BaseCommandRequest
{
    public CoreDataExchange Params { get; set; }
}

public class DeleteExchangesRequest : BaseCommandRequest
{
    public List<CoreDataExchange> Params { get; set; } = new();
}

public class GetCustomFormRequest : BaseCommandRequest
{
    public string FormId { get; set; }
}

public class InvalidateFormRequest : BaseCommandRequest
{
    public string FormId { get; set; }
}

public class DestroyCustomFormRequest : BaseRequest
{
    public string FormId { get; set; }
}

/// <summary>
/// An input of the form that the user changed, with its new value.
/// </summary>
public class ValidateInputRequest : BaseCommandRequest
{
    public string FormId { get; set; }

    public IInputDescriptor Input { get; set; }
}

public class GetCustomInputContentRequest : BaseRequest
{
    public string FormId { get; set; }

    public string InputId { get; set; }
}

public class HandleFormSubmissionRequest : BaseCommandRequest
{
    public string FormId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the form is submitted (true) or dismissed (false).
    /// </summary>
    public bool Commit { get; set; }
}
