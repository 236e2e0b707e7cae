/*
 * Runs a test harness's load-exchange request inside Revit: it opens or creates a model, loads the
 * requested data exchange through the connector API, optionally validates it or builds a metrics
 * report, and then closes the model again. Document work is handed to Revit through three
 * DocumentHandler/ExternalEvent pairs made in the constructor; async code raises an event and then
 * polls the handler every 100 ms. Progress and errors go to both the Extent test report and the
 * SignalR manager. PluginEntry static flags are shared with the rest of the plugin and are set on
 * entry and cleared in the closing finally block.
 */
using Autodesk.DataExchange;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.TestHarness;
using Autodesk.Revit.UI;
using BaseRevitConnector.TestHarness.MetricsCollector;
using DataExchangeRevitConnector.TestHarness;
using Report;
using RevitConnector;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TestHarness.SignalR.Client;
using TestHarness.SignalR.Contracts.Interfaces;

namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// Serves as the harness target; a single instance keeps its handlers and events across
    /// requests, and each LoadDataExchange call resets them first.
    /// </summary>
    public class TargetImplementation : ITestHarnessTarget, ITestHarnessContract
    {
        private readonly ConnectorAPI _connectorAPI;
        private readonly SignalRConnectionManager _manager;
        private readonly Client _client;
        private readonly UIApplication _application;
        /// <summary>
        /// Each handler is paired with the ExternalEvent below it, and raising that event is how
        /// its open, create or close work reaches Revit.
        /// </summary>
        private DocumentHandler _openDocumentHandler;
        private ExternalEvent _externalOpenDocumentEvent;
        private ExternalEvent _externalCloseDocumentEvent;
        private DocumentHandler? _closeDocumentHandler;
        private DocumentHandler? _createNewProjectHandler;
        private ExternalEvent? _externalCreateNewProjectHandlerEvent;

        /// <summary>
        /// Creates one handler and one ExternalEvent per document action, because Revit runs an
        /// external event's handler only in its own API context; the idle task queue is also bound
        /// to this application here.
        /// </summary>
        public TargetImplementation(UIApplication application, ConnectorAPI connectorAPI, SignalRConnectionManager manager, Client client)
        {
            _application = application;
            _connectorAPI = connectorAPI;
            _manager = manager;
            _client = client;

            _openDocumentHandler = new DocumentHandler();
            _externalOpenDocumentEvent = ExternalEvent.Create(_openDocumentHandler);

            _closeDocumentHandler = new DocumentHandler();
            _externalCloseDocumentEvent = ExternalEvent.Create(_closeDocumentHandler);

            _createNewProjectHandler = new DocumentHandler();
            _externalCreateNewProjectHandlerEvent = ExternalEvent.Create(_createNewProjectHandler);

            RevitIdleTaskQueue.Initialize(_application);
        }

        /// <summary>
        /// This is the main method that will be called when the Target application receives a request to load a data exchange
        /// </summary>
        /// <param name="request">The request object containing information needed to load a data exchange</param>
        /// <returns>LoadDataExchangeResponse object containing data about the loaded exchange</returns>
        public async Task<LoadDataExchangeResponse> LoadDataExchange(LoadDataExchangeRequest request)
        {
            // Handlers keep their Document, Exception and view state from the last run, and the
            // polling loops below would end at once on stale values without these resets.
            _openDocumentHandler.Reset();
            _closeDocumentHandler!.Reset();
            _createNewProjectHandler!.Reset();
            RevitConnector.PluginEntry.IsLoadExchangeUsingTestHarness = true;
            // Cleared so that the close wait in the finally block sees this run's close and not an
            // earlier one.
            PluginEntry.IsDocumentClosed = false;

            ExtentReport.CreateTest(request.TestName);
            Report.ExtentReport.Test?.Info($"{request.ExecutionId}");

            // When only a project URN is given, the collection id is looked up from it; a null
            // response leaves CollectionID null, and the check below then reports it.
            if (!string.IsNullOrEmpty(request.ProjectURN) && string.IsNullOrEmpty(request.CollectionID))
            {
                var getColletionIdResponse = await _client.GetCollectionIdAsync(request.ProjectURN, null).ConfigureAwait(false);
                request.CollectionID = getColletionIdResponse?.Value;
            }

            // An exchange URN plus a collection id is turned into an ExchangeID through the
            // exchange details; a missing value leaves ExchangeID null.
            if (!string.IsNullOrEmpty(request.ExchangeUrn) && !string.IsNullOrEmpty(request.CollectionID))
            {
                DataExchangeIdentifier dataExchangeIdentifier = new DataExchangeIdentifier();
                dataExchangeIdentifier.ExchangeId = request.ExchangeUrn;
                dataExchangeIdentifier.CollectionId = request.CollectionID;
                var exchangeDetails = await _client.GetExchangeDetailsAsync(request.CollectionID, request.ExchangeUrn).ConfigureAwait(false);
                request.ExchangeID = exchangeDetails.ValueOrDefault?.ExchangeID;
            }

            LoadDataExchangeResponse dxResponse = new LoadDataExchangeResponse();
            // The ?? true makes a null id count as empty, and All on an empty string is true, so
            // "", "   " and null all give true while "abc" gives false.
            bool isExchangeOrCollectionEmpty = request.ExchangeID?.ToString().All(c => c == ' ') ?? true;
            bool isCollectOrCollectionEmpty = request.CollectionID?.ToString().All(c => c == ' ') ?? true;
            bool isDocumentOpened = false;
            try
            {
                // Check for empty exchange or collection ID and return if found with error message
                if ((string.IsNullOrEmpty(request.ExchangeID) || string.IsNullOrEmpty(request.CollectionID)) ||
                    isExchangeOrCollectionEmpty || isCollectOrCollectionEmpty)
                {
                    // Ends the request with an empty response before any document is opened.
                    await SendErrorToHarness(request, $"Exchange or Collection Id is empty {request.ConnectorName},{request.ExchangeID}, {request.CollectionID}");
                    return dxResponse;
                }
            }
            catch (Exception ex)
            {
                // An exception here is reported to the harness, but the method still goes on to
                // open the model.
                await SendErrorToHarness(request, ex);
            }

            var model = request.Model;

            try
            {
                // A missing model or the literal "Empty model" selects a new blank project instead
                // of opening a file.
                if (string.IsNullOrEmpty(model) || model == "Empty model")
                {
                    _createNewProjectHandler.DocumentAction = DocumentAction.New;
                    _createNewProjectHandler.ModelPath = model;
                    _externalCreateNewProjectHandlerEvent!.Raise();
                    // Waits until the new document exists and its active view is set; the loop has
                    // no timeout and ends early only when the handler records an exception.
                    while(_createNewProjectHandler.Document is null || !_createNewProjectHandler.IsActiveViewSet)
                    {
                        if (_createNewProjectHandler.Exception != null)
                        {
                            break;
                        }
                        await Task.Delay(100);
                    }
                    if (_createNewProjectHandler.Exception != null)
                    {
                        PluginEntry.Logger.Error($"CreateNewProjectHandler: {_createNewProjectHandler.Exception.Message}", "LoadDataExchange");
                    }

                    // Set even when the handler reported an exception, so the close step in the
                    // finally block still runs.
                    isDocumentOpened = true;
                }
                else
                {
                    // The handler opens the path returned by Utilities.GetCopyModel for the named
                    // model, not the raw model value.
                    _openDocumentHandler.ModelPath = Utilities.GetCopyModel(model);
                    _externalOpenDocumentEvent.Raise();
                    // Same wait as for a new project: the loop ends on a document with an active
                    // view, or on a recorded exception.
                    while (_openDocumentHandler.Document is null || !_openDocumentHandler.IsActiveViewSet)
                    {
                        if (_openDocumentHandler.Exception != null)
                        {
                            break;
                        }
                        await Task.Delay(100).ConfigureAwait(false);
                    }
                    if (_openDocumentHandler.Exception != null)
                    {
                        PluginEntry.Logger.Error($"OpenDocumentHandler: {_openDocumentHandler.Exception.Message}", "LoadDataExchange");
                    }

                    isDocumentOpened = true;
                }

            }
            catch (Exception ex)
            {
                await SendErrorToHarness(request, ex);
            }
                
            // Stays set while the exchange loads and is reset in the finally block, even if
            // loading throws.
            PluginEntry.IsSuppressWarning = true;
            try
            {
                try
                {
                    // An empty action is queued and WaitForIdleAsync is then awaited with 30000,
                    // so the load below starts only after that wait completes.
                    RevitIdleTaskQueue.Enqueue(() => { });
                    await RevitIdleTaskQueue.WaitForIdleAsync(30000).ConfigureAwait(false);

                    string message = $"Exchange Loading {request.ConnectorName}";
                    await SendMessageToHarness(request, message);

                   DataExchangeIdentifier dataExchangeIdentifier = new DataExchangeIdentifier
                   {
                        ExchangeId = request.ExchangeID,
                        CollectionId = request.CollectionID,
                        HubId = RevitConnector.Helpers.Utilities.HubID
                   };
                    // Written inside the Revit task below and read after it completes, so the
                    // validation status can be copied onto the final response.
                    ValidateExchangeResponse? validateExchangeResponse = null;

                    // On Revit's main thread through Revit.Async: WPF's Application.Current.Dispatcher can't run here.
                    var loadExchangeResponse = Revit.Async.RevitTask.RunAsync(async () =>
                    {
                        // A null exchange item gives a "failure" response that echoes the
                        // request's ids, and no validation or metrics step runs.
                        var exchangeItem = await _connectorAPI.LoadExchangeAsync(dataExchangeIdentifier).ConfigureAwait(false);
                        if (exchangeItem == null)
                        {
                            message = $"Load Exchange exchangeItem is null {request.ConnectorName}";
                            await SendMessageToHarness(request, message);
                            return new LoadDataExchangeResponse { ExchangeID = request.ExchangeID, CollectionID = request.CollectionID, Status = "failure", ExchangeItem = null };
                        }
                        else
                        {
                            // Ids come from the loaded item, so ContainerID becomes the response's
                            // CollectionID.
                            var loadExchangeResponse = new LoadDataExchangeResponse
                            {
                                ExchangeID = exchangeItem.ExchangeID,
                                CollectionID = exchangeItem.ContainerID,
                                Status = "success"
                            };

                            message = $"Exchange Loaded {request.ConnectorName}";
                            await SendMessageToHarness(request, message);

                            var metricsCollectorTests = new TestData();
                            // Tests named in TestData only get a metrics report and skip
                            // verification; any other test is verified only when it brings at
                            // least one verification.
                            if (metricsCollectorTests.TestNames.Contains(request.TestName))
                            {
                                ExchangeValidator.GenerateMetricReport(request.TestName, _client.SDKOptions.ConnectorRootPath);
                            }
                            else if (request.Verifications != null && request.Verifications.Any())
                            {
                                validateExchangeResponse = await ValidateLoadedDataExchange(dataExchangeIdentifier, new ValidateExchangeRequest
                                {
                                    CollectionID = request.CollectionID,
                                    ExchangeID = request.ExchangeID,
                                    ExchangeItem = exchangeItem,
                                    ExecutionId = request.ExecutionId,
                                    TestId = request.TestId,
                                    ConnectorName = request.ConnectorName,
                                    SequenceNumber = request.SequenceNumber,
                                    TestName = request.TestName,
                                    Verifications = request.Verifications
                                }).ConfigureAwait(false);

                                // Validation replaces "success" with "Success" or "Failed", or
                                // with null when no response comes back.
                                loadExchangeResponse.Status = validateExchangeResponse?.Status;
                            }
                            return loadExchangeResponse;
                        }
                    });
                    dxResponse = await loadExchangeResponse;
                    // Copies the validation status again onto the awaited response, so it holds
                    // even when the task's own response was built without it.
                    if (validateExchangeResponse != null)
                    {
                        dxResponse.Status = validateExchangeResponse.Status;
                    }
                    return dxResponse;
                }
                catch (Exception ex)
                {
                    // The error is reported and then rethrown, so the caller still sees the
                    // failure after the finally block has closed the document.
                    await SendErrorToHarness(request, ex);
                    throw;
                }
            }
            finally
            {
                // Flags are reset first so that later Revit events are handled normally even if
                // closing the document throws.
                PluginEntry.IsSuppressWarning = false;
                PluginEntry.IsLoadExchangeUsingTestHarness = false;
                if (isDocumentOpened)
                {
                    try
                    {
                        _closeDocumentHandler.DocumentAction = DocumentAction.Close;
                        _externalCloseDocumentEvent.Raise();

                        // Waits until the close handler holds a document and
                        // PluginEntry.IsDocumentClosed turns true; a recorded exception ends the
                        // wait, and the error is only logged.
                        while (_closeDocumentHandler.Document is null || !PluginEntry.IsDocumentClosed)
                        {
                            if (_closeDocumentHandler.Exception != null)
                            {
                                break;
                            }
                            await Task.Delay(100).ConfigureAwait(false);
                        }
                        if (_closeDocumentHandler.Exception != null)
                        {
                            PluginEntry.Logger.Error($"CloseDocumentHandler: {_closeDocumentHandler.Exception.Message}", "LoadDataExchange");
                        }
                    }
                    catch(Exception ex)
                    {
                        PluginEntry.Logger.Error(ex.Message, "LoadDataExchange");
                    }
                }
                // Reports are flushed and the document folder removed on every path that reaches
                // this block, whether loading succeeded, failed or threw.
                ExtentReport.FlushReports();

                Utilities.DeleteDocumentFolder();
            }
        }

        /// <summary>
        /// Runs ExchangeValidator for the loaded exchange and turns its boolean into a response:
        /// true gives "Success", false gives "Failed", and StepResult is false in both.
        /// </summary>
        private async Task<ValidateExchangeResponse> ValidateLoadedDataExchange(DataExchangeIdentifier exchangeIdentifier, ValidateExchangeRequest validateExchangeRequest)
        {
            bool isValid = false;
            PluginEntry.Logger.Information("Validatation of Loaded Data Exchange started", "ValidateLoadedDataExchange");
            try
            {
                var validator = new ExchangeValidator(_client, _manager, "LoadDataExchange", _application);
                isValid = await validator.ValidateExchange(exchangeIdentifier, validateExchangeRequest).ConfigureAwait(false);
                PluginEntry.Logger.Information("Validatation of Loaded Data Exchange ended", "ValidateLoadedDataExchange");
            }
            catch (Exception ex)
            {
                // A validator exception goes to the harness with its stack trace and the request's
                // sequence number, and a failed response is returned instead of throwing.
                await _manager.SendErrorToHarness(
                    validateExchangeRequest.ExecutionId.ToString(),
                    ex.Message,
                    validateExchangeRequest.ConnectorName,
                    nameof(TargetImplementation),
                    nameof(ValidateLoadedDataExchange),
                    ex.StackTrace.ToString(),
                    validateExchangeRequest.SequenceNumber
                );

                return new ValidateExchangeResponse { Status = "Failed", Result = false, StepResult = false };
            }

            return new ValidateExchangeResponse { Status = isValid ? "Success" : "Failed", Result = isValid, StepResult = false };
        }

        /// <summary>
        /// Announces itself to the harness, calls LoadExchangeAsync for the request's exchange and
        /// collection ids, and returns the loaded item's ids with "success"; harness messages are
        /// tagged with the LoadDataExchange method name and sequence number 0.
        /// </summary>
        public async Task<LoadDataExchangeResponse> UnloadExchange(LoadDataExchangeRequest request)
        {
            await _manager.SendMessageToHarness(request.ExecutionId.ToString(), "Unload Exchange started for " + request.ConnectorName, request.ConnectorName, nameof(TargetImplementation), nameof(LoadDataExchange), "", 0);
            try
            {
                DataExchangeIdentifier dataExchangeIdentifier = new DataExchangeIdentifier
                {
                    ExchangeId = request.ExchangeID,
                    CollectionId = request.CollectionID,
                    HubId = "<HUB_ID>"
                };

                Autodesk.DataExchange.Core.ExchangeItem exchangeResult = await _connectorAPI.LoadExchangeAsync(dataExchangeIdentifier);
                return new LoadDataExchangeResponse
                {
                    ExchangeID = exchangeResult.ExchangeID,
                    CollectionID = exchangeResult.ContainerID,
                    Status = "success"
                };
            }
            catch (Exception ex)
            {
                // Reported with the stack trace and rethrown, so the harness call still fails.
                await _manager.SendErrorToHarness(request.ExecutionId.ToString(), ex.Message, request.ConnectorName, nameof(TargetImplementation), nameof(LoadDataExchange), ex.StackTrace.ToString(), 0);
                throw;
            }
        }

        /// <summary>
        /// Prefixes the message with "Exception Thrown: ", marks the current Extent test failed
        /// when there is one, and sends the stack trace along with it.
        /// </summary>
        private async Task SendErrorToHarness(LoadDataExchangeRequest request, Exception ex)
        {
            string ErrMsg = $"Exception Thrown: {ex.Message}";
            Report.ExtentReport.Test?.Fail(ErrMsg);
            await _manager.SendErrorToHarness(request.ExecutionId.ToString(), ErrMsg, request.ConnectorName,
                nameof(TargetImplementation), nameof(LoadDataExchange), ex.StackTrace.ToString(), 0);
        }

        /// <summary>
        /// Marks the current test as failed when there is one, and sends the text with an empty
        /// stack trace, because no exception exists here.
        /// </summary>
        private async Task SendErrorToHarness(LoadDataExchangeRequest request, string message)
        {
            Report.ExtentReport.Test?.Fail(message);
            await _manager.SendErrorToHarness(request.ExecutionId.ToString(), message, request.ConnectorName,
                nameof(TargetImplementation), nameof(LoadDataExchange), "", 0);
        }

        /// <summary>
        /// Logs the message as info on the current test when there is one and passes it to the
        /// harness with sequence number 0.
        /// </summary>
        private async Task SendMessageToHarness(LoadDataExchangeRequest request, string message)
        {
            Report.ExtentReport.Test?.Info(message);
            await _manager.SendMessageToHarness(request.ExecutionId.ToString(), message, request.ConnectorName,
                nameof(TargetImplementation), nameof(LoadDataExchange), "", 0);
        }
    }
}
