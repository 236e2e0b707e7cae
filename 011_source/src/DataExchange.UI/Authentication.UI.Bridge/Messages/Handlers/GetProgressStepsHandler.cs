using System;
using System.Threading.Tasks;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.ProgressManager.Enums;
using Autodesk.DataExchange.ProgressManager.Interfaces;
using Autodesk.DataExchange.ProgressManager.Utilities;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Messages.Interfaces;
using Autodesk.DataExchange.UI.Messages.Requests;
using Autodesk.DataExchange.UI.Messages.Responses;

namespace Autodesk.DataExchange.UI.Messages.Handlers;

/// <summary>
/// This is not a pure read. It makes the requested operation the active one on the shared progress
/// steps manager, then returns that operation's steps.
/// </summary>
internal class GetProgressStepsHandler : BaseMessageHandler
{
    private IExchange exchangeModel;

    internal GetProgressStepsHandler(IApplicationRegistry registry) : base(Constants.GetProgressStepsRequest, registry)
    {
        exchangeModel = registry.GetRequiredService<IExchange>();
    }

    protected override async Task<MessageBundle?> HandleAsyncCore(MessageBundle bundle)
    {
        // Validate the message type and extract the request
        if (bundle.Message is not GetProgressStepsRequest request)
            throw new InvalidMessageTypeException($"Invalid message type: {bundle.Message.MessageType}");

        // Try to parse the operation type from the request
        var operationType = request.Operation.GetEnumFromDescription<Operation>();
        // The request carries the enum's description text, not its name. An unmatched description
        // gives null and is rejected here.
        if (operationType == null)
            throw new ArgumentException($"Invalid operation description: {request.Operation}");

        // Use the parsed enum value
        var op = operationType.Value;

        var baseExchangeModel = exchangeModel as BaseExchangeModel;
        // Steps are fetched only after SetActiveOperation, so the returned steps belong to the
        // operation just made active.
        var progressStepsManager = baseExchangeModel.Client.ProgressStepsManager;
        
        // Setting the current active operation
        progressStepsManager.SetActiveOperation(op);

        // Get current op's progress steps now
        var progressSteps = progressStepsManager.GetProgressStepsByOperation(op);

        // Synchronously return the progress steps response
        return await Task.FromResult(new MessageBundle( new GetProgressStepsResponse(request, progressSteps)));
    }
}
