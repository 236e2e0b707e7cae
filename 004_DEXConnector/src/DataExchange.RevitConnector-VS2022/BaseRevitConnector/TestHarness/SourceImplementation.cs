/*
 * Serves test-harness requests that create and update data exchanges from a Revit model.
 * CreateDataExchange opens a temporary copy of the requested model through an external event and
 * polls until it is open. It then waits for Revit to go idle, creates the exchange through
 * ConnectorAPI, optionally validates it, and closes the document in its finally block.
 * UpdateExchange either runs CreateDataExchange first, setting _keepDocumentOpen so the model
 * stays open, or looks up a stored exchange by name. It then applies each requested kind of model
 * change, pushes an update and validates when the file version moved. Both methods share the two
 * DocumentHandler instances and the flag as instance state, and report progress and errors to the
 * harness and the extent report through small helpers that never throw.
 */
using AventStack.ExtentReports;
using BaseRevitConnector.TestHarness.MetricsCollector;
using Revit.Async;
using Autodesk.DataExchange;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.UI.TestHarness;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataExchangeRevitConnector.TestHarness;
using RevitConnector;
using RevitConnector.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using TestHarness.SignalR.Client;
using TestHarness.SignalR.Contracts.Interfaces;


namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// Implementation class that manages the target app calls from the test harness.
    /// </summary>
    public class SourceImplementation : ITestHarnessSource
    {
        /// <summary>
        /// Revit UI application, used to create the idle queue, to modify the model and to build
        /// each ExchangeValidator.
        /// </summary>
        private readonly UIApplication _application;
        /// <summary>
        /// Connector entry point that both methods use to register suppressed UI arguments and to
        /// create and update exchanges.
        /// </summary>
        private readonly ConnectorAPI _connectorAPI;
        /// <summary>
        /// Supplies SDKOptions.ConnectorRootPath for metric reports and UpdateData, and is handed
        /// to every ExchangeValidator.
        /// </summary>
        private readonly Client _client;
        /// <summary>
        /// Open event and handler pair; raising the event makes Revit run the handler later on its
        /// own thread, so callers poll the handler's fields instead of awaiting a result.
        /// </summary>
        private ExternalEvent? _externalOpenDocumentEvent = null;
        private DocumentHandler? _openDocumentHandler = null;
        /// <summary>
        /// Close event and handler pair, used the same way from the finally blocks of both public
        /// methods.
        /// </summary>
        private ExternalEvent? _externalCloseDocumentEvent = null;
        private DocumentHandler? _closeDocumentHandler = null;
        // set while UpdateExchange creates its exchange: the model stays open for the update's changes, and the update closes it
        private bool _keepDocumentOpen = false;
        /// <summary>
        /// SignalR manager through which the helper methods forward messages and errors to the
        /// harness.
        /// </summary>
        private readonly SignalRConnectionManager _manager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceImplementation"/> class.
        /// </summary>
        /// <param name="application">App instance</param>
        public SourceImplementation(UIApplication application, ConnectorAPI connectorAPI, SignalRConnectionManager manager, Client client)
        {
            _application = application;
            _connectorAPI = connectorAPI;
            _manager = manager;
            _client = client;
            // Create External Event for opening a document
            _openDocumentHandler = new DocumentHandler();
            // ExternalEvent.Create is done here, once per instance; the public methods only reset
            // the handlers and raise these events.
            _externalOpenDocumentEvent = ExternalEvent.Create(_openDocumentHandler);
            // Create External Event for closing a document
            _closeDocumentHandler = new DocumentHandler();
            _externalCloseDocumentEvent = ExternalEvent.Create(_closeDocumentHandler);

            // Initialize the RevitIdleTaskQueue with the current Revit UIApplication
            RevitIdleTaskQueue.Initialize(_application);
        }

        /// <summary>
        /// Creates an Exchange for the given model.
        /// Autodesk.DataExchange.Core.Models.DataExchangeIdentifier provides the exchange identifier for the created exchange.
        /// This is a demo implementation.
        /// </summary>
        /// <param name="request">Payload to send the message format for creation of Exchange</param>
        /// <returns>CreateDataExchangeRequest response</returns>
        public async Task<CreateDataExchangeResponse> CreateDataExchange(CreateDataExchangeRequest request)
        {
            // Both handlers are reset before each run so the wait loops below start from a fresh
            // handler state rather than a previous request's document or exception.
            _openDocumentHandler.Reset();
            _closeDocumentHandler.Reset();
            
            // this flag is used to close the document after the operation is completed
            // if open document is called then it is being closed in the finally block given below.
            bool isDocumentOpened = false;
            // CreateTest sets Report.ExtentReport.Test, which the helper methods write to, so it
            // has to come before any message is sent.
            Report.ExtentReport.CreateTest(request.TestName);
            Report.ExtentReport.Test.Info(request.ExecutionId.ToString());

            try
            {
                Exception? exception = null;
                // Any incoming name is replaced by "Demo" plus 14 digits of local time down to the
                // second, so two calls in the same second get the same name.
                request.Name = "Demo" + DateTime.Now.ToString("yyyyMMddHHmmss");
                // Hub, project and folder fall back to the Utilities defaults only when the
                // request leaves them null or empty.
                if (string.IsNullOrEmpty(request.HubID))
                {
                    request.HubID = RevitConnector.Helpers.Utilities.HubID;
                }
                if (string.IsNullOrEmpty(request.ProjectID))
                {
                    request.ProjectID = RevitConnector.Helpers.Utilities.ProjectID;
                }
                if (string.IsNullOrEmpty(request.FolderID))
                {
                    request.FolderID = RevitConnector.Helpers.Utilities.FolderID;
                }
                var model = request.Model;
                try
                {
                    // A null, empty or "Empty model" value skips opening, and isDocumentOpened
                    // stays false so the finally block closes nothing.
                    if (!String.IsNullOrEmpty(model) && model != "Empty model")
                    {

                        // Make a copy of the sample model in a temporary folder to do undo operation after the API call.
                        var modelPath = Utilities.GetCopyModel(model);
                        // Raise the event.
                        _openDocumentHandler.ModelPath = modelPath;
                        // Polls every 100 ms until the handler reports a document with its active
                        // view set, or an exception; the loop has no time limit and ends only on
                        // one of these conditions.
                        _externalOpenDocumentEvent.Raise();
                        while (_openDocumentHandler.Document == null || !_openDocumentHandler.IsActiveViewSet)
                        {
                            if (_openDocumentHandler.Exception != null)
                            {
                                break;
                            }
                            await Task.Delay(100).ConfigureAwait(false);
                        }
                        // A handler exception is only logged; the method carries on, and
                        // isDocumentOpened is still set so the finally block tries to close.
                        if (_openDocumentHandler.Exception != null)
                        {
                            PluginEntry.Logger.Error($"OpenDocumentHandler: {_openDocumentHandler.Exception.Message}", "CreateDataExchange");
                        }
                        isDocumentOpened = true;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from copying the model or raising the event are captured rather than
                    // thrown, so the harness is told but exchange creation still goes ahead.
                    exception = ex;
                }
                if (exception != null)
                {
                    await SendErrorToHarness(request, exception).ConfigureAwait(false);
                }
                // Registered before CreateExchangeAsync so the suppression arguments are already
                // in place when the exchange is created.
                _connectorAPI.AddSuppressUIArgs(new SaveRevitDocumentDialogUIArgs { SaveAs = true, });
                // An empty action is queued and then awaited with a 30000 ms limit, which lets
                // Revit reach idle after opening the model before the exchange is created.
                RevitIdleTaskQueue.Enqueue(() =>
                {
                    // Optionally log or get some info from Revit here
                });
                await RevitIdleTaskQueue.WaitForIdleAsync(30000).ConfigureAwait(false);
                await SendMessageToHarness(request, $"Create data exchange started for {request.ConnectorName}").ConfigureAwait(false);
                // Arguments go in the order name, folder, project, hub.
                ExchangeItem? exchangeItem = await _connectorAPI.CreateExchangeAsync(request.Name, request.FolderID, request.ProjectID, request.HubID).ConfigureAwait(false);
                // A null item gives a Failed response with no IDs; the finally block still closes
                // the document and flushes the report.
                if (exchangeItem == null)
                {
                    await SendMessageToHarness(request, "Create Exchange exchangeItem is null " + request.ConnectorName);
                    return new CreateDataExchangeResponse() { Status = "Failed" };
                }
                else
                {
                    await SendMessageToHarness(request, $"Create data exchange completed for {request.ConnectorName}").ConfigureAwait(false);
                }

                // The identifier is built from the created item and feeds both validation and the
                // response IDs.
                var exchangeIdentifier = new DataExchangeIdentifier()
                {
                    ExchangeId = exchangeItem.ExchangeID,
                    CollectionId = exchangeItem.ContainerID,
                    HubId = exchangeItem.HubId
                };
                bool isValid = true;
                
                // validating exchange
                var exchangeValidator = new ExchangeValidator(_client, _manager, "CreateDataExchange", _application);
                // Tests listed in TestData.TestNames get a metric report instead of validation,
                // and isValid stays true for them.
                TestData testData = new();
                if (testData.TestNames.Contains(request.TestName))
                {
                    ExchangeValidator.GenerateMetricReport(request.TestName, _client.SDKOptions.ConnectorRootPath);
                }
                else
                {
                    // this is RST Advanced Sample Project in TD3
                    if (request.TestName == "RevitConnector-STG-FunctionalTest-CreateExchange-rstadvancedsampleproject")
                    {
                        request.Verifications = ["All"];
                    }
                    // if the test case requires both meta data and number of instances validation.
                    if (request.Verifications != null && request.Verifications.Any())
                    {
                        // using the created exchange validator to validate the exchange.
                        isValid = await exchangeValidator.ValidateExchange(exchangeIdentifier,
                            new ValidateExchangeRequest
                            {
                                ExchangeItem = exchangeItem,
                                ExecutionId = request.ExecutionId,
                                TestId = request.TestId,
                                ConnectorName = request.ConnectorName,
                                SequenceNumber = request.SequenceNumber,
                                TestName = request.TestName,
                                Verifications = request.Verifications
                            }
                        ).ConfigureAwait(false);
                    }
                }

                // Status is the only field that reflects validation; the IDs are returned either
                // way.
                CreateDataExchangeResponse response = new CreateDataExchangeResponse
                {
                    ExchangeID = exchangeIdentifier.ExchangeId,
                    CollectionID = exchangeIdentifier.CollectionId,
                    Status = isValid ? "Success" : "Failed",
                };
                return response;
            }
            catch (Exception ex)
            {
                // The error is reported and then rethrown unchanged; the finally block still runs
                // afterwards.
                await SendErrorToHarness(request, ex).ConfigureAwait(false);
                throw;
            }
            finally
            {
                // close the document if it was opened
                if (isDocumentOpened && !_keepDocumentOpen)
                {
                    try
                    {
                        _closeDocumentHandler.DocumentAction = DocumentAction.Close;
                        _externalCloseDocumentEvent.Raise();
                        // Waits in 100 ms steps until the handler has a document and
                        // PluginEntry.IsDocumentClosed is true, or until the handler reports an
                        // exception.
                        while (_closeDocumentHandler.Document == null || PluginEntry.IsDocumentClosed == false)
                        {
                            if (_closeDocumentHandler.Exception != null)
                            {
                                break;
                            }
                            await Task.Delay(100).ConfigureAwait(false);
                        }
                        if (_closeDocumentHandler.Exception != null)
                        {
                            PluginEntry.Logger.Error($"CloseDocumentHandler: {_closeDocumentHandler.Exception.Message}", "CreateDataExchange");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Close failures are logged and reported but not rethrown, so they cannot
                        // replace the method's return value or its original exception.
                        PluginEntry.Logger.Error(ex.Message, "CreateDataExchange");
                        await SendErrorToHarness(request, ex).ConfigureAwait(false);
                    }
                }

                // Runs on every exit path, including the early Failed return and the rethrow.
                Report.ExtentReport.FlushReports();
                Utilities.DeleteDocumentFolder();
            }
        }

        /// <summary>
        /// Writes to the current report test and then to the harness; any failure, including a
        /// missing Test, is only logged, so reporting never breaks the operation.
        /// </summary>
        private async Task SendMessageToHarness(CreateDataExchangeRequest request, string message)
        {
            try
            {
                Report.ExtentReport.Test.Info(message);
                await _manager.SendMessageToHarness(
                    request.ExecutionId.ToString(),
                    message,
                    request.ConnectorName,
                    "SourceImplementation",
                    "CreateDataExchange",
                    " ",
                    0).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PluginEntry.Logger.Error(e.Message, "SendMessageToHarness");
            }
        }

        /// <summary>
        /// Marks the report test as failed if one exists and forwards the message and stack trace
        /// to the harness; its own failures are only logged.
        /// </summary>
        private async Task SendErrorToHarness(CreateDataExchangeRequest request, Exception ex)
        {
            try
            {
                string message = $"Exception Thrown: {ex.Message}";
                Report.ExtentReport.Test?.Fail(message);
                await _manager.SendErrorToHarness(
                    request.ExecutionId.ToString(),
                    message,  // Error message
                    request.ConnectorName,  // Application name
                    "SourceImplementation", // Tab Name      
                    "CreateDataExchange",   // Scenario name
                    ex.StackTrace.ToString(),      // Stacktrace (optional)
                    0                          // Sequence number (optional)
                ).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PluginEntry.Logger.Error(e.Message, "SendErrorToHarness");
            }
        }

        /// <summary>
        /// Update Exchange for the given model.
        /// Autodesk.DataExchange.Core.Models.DataExchangeIdentifier provides the exchange identifier for the updated exchange.
        /// This is a demo implementation.
        /// </summary>
        /// <param name="request">Payload to send the message format for updation of Exchange</param>
        /// <returns>UpdateDataExchangeRequest response</returns>
        public async Task<UpdateExchangeResponse> UpdateExchange(UpdateExchangeRequest request)
        {
            // Same reset and report setup as CreateDataExchange; a nested CreateDataExchange call
            // below repeats it with the same test name.
            _openDocumentHandler.Reset();
            _closeDocumentHandler.Reset();
            Report.ExtentReport.CreateTest(request.TestName);
            Report.ExtentReport.Test.Info(request.ExecutionId.ToString());

            ExchangeItem? exchangeItem = null;
            bool isDocumentOpened = false;
            try
            {

                // An empty name means no exchange is named yet, so one is created first from the
                // request's model.
                if (string.IsNullOrEmpty(request.Name))
                {
                    var createDataExchangeRequest = new CreateDataExchangeRequest
                    {
                        ConnectorName = request.ConnectorName,
                        ExecutionId = request.ExecutionId,
                        TestId = request.TestId,
                        SequenceNumber = request.SequenceNumber,
                        TestName = request.TestName,
                        Model = request.Model
                    };

                    // isDocumentOpened makes this method's finally block close the model;
                    // _keepDocumentOpen stops the nested call's finally block from closing it
                    // first.
                    isDocumentOpened = _keepDocumentOpen = true;
                    var createExchangeResponse = await CreateDataExchange(createDataExchangeRequest).ConfigureAwait(false);
                    // Built from the create response before the null check; the create response
                    // carries no hub, so HubId stays unset on this path.
                    exchangeItem = new ExchangeItem()
                    {
                        ExchangeID = createExchangeResponse.ExchangeID,
                        ContainerID = createExchangeResponse.CollectionID,
                        Name = createDataExchangeRequest.Name
                    };
                    // A null ExchangeID ends the run as Failed; a create that failed validation
                    // still has an ID and continues to the update steps.
                    if (createExchangeResponse.ExchangeID == null)
                    {
                        await SendMessageToHarnessUpdate(request, "Create Exchange exchangeItem is null " + request.ConnectorName);
                        return new UpdateExchangeResponse() { Status = "Failed" };
                    }
                    else
                    {
                        await SendMessageToHarnessUpdate(request, $"Create data exchange completed for {request.ConnectorName}").ConfigureAwait(false);
                    }
                    // The generated "Demo…" name is what UpdateExchangeAsync uses below to address
                    // the new exchange.
                    request.Name = createDataExchangeRequest.Name;
                }
                else
                {
                    // Takes the first stored exchange with that name; with no match every ID and
                    // the version are null and only Name is kept.
                    var stored = Globals.Exchanges.FirstOrDefault(e => e.Name == request.Name);
                    exchangeItem = new ExchangeItem { ExchangeID = stored?.ExchangeID, ContainerID = stored?.CollectionID, HubId = stored?.HubId, Name = request.Name, FileVersion = stored?.FileVersionUrn };
                }
                var exchangeValidator = new ExchangeValidator(_client, _manager, "UpdateExchange", _application);

                // Starts false, so when updates are requested the result is Success only if some
                // step sees a version change and then passes validation.
                bool isValid = false;
                var exchangeIdentifier = new DataExchangeIdentifier()
                {
                    ExchangeId = exchangeItem.ExchangeID,
                    CollectionId = exchangeItem.ContainerID,
                    HubId = exchangeItem.HubId
                };


                // A single validation request object is reused by every update step.
                var validateExchangeRequest = new ValidateExchangeRequest
                {
                    ExchangeItem = exchangeItem,
                    ExecutionId = request.ExecutionId,
                    TestId = request.TestId,
                    ConnectorName = request.ConnectorName,
                    SequenceNumber = request.SequenceNumber,
                    TestName = request.TestName,
                    Verifications = request.Verifications
                };

                // Update must not be null, because Any is called on it here; a 6000 ms pause comes
                // before the first modification.
                if (request.Update.Any())
                {
                    await Task.Delay(6000).ConfigureAwait(false);
                    // A single UpdateData command, rooted at the connector path, serves all the
                    // modification steps.
                    var command = new UpdateData(_client.SDKOptions.ConnectorRootPath);

                    // Up to four steps run in this fixed order, each only if its kind is listed,
                    // and each pushes another version of the exchange.
                    if (request.Update.Contains("Element"))
                    {
                        // RevitTask.RunAsync runs the block in Revit's API context so ModifyData
                        // can edit the model; the update call and its 30 s wait happen inside that
                        // block too.
                        await RevitTask.RunAsync(async () =>
                        {
                            // For example, a previous version of 2 and a new one of 3 gives the
                            // success message and a validation; equal versions give the failure
                            // message, and isValid keeps its earlier value.
                            var previousVersion = exchangeItem.FileVersion;
                            command.ModifyData(_application, "Element");
                            // The returned item replaces exchangeItem, so the next step compares
                            // against this new version and the response returns the latest item.
                            exchangeItem = await _connectorAPI.UpdateExchangeAsync(request.Name).ConfigureAwait(false);
                            // A fixed 30000 ms pause after the update, before the version
                            // comparison and validation.
                            await Task.Delay(30000).ConfigureAwait(false);
                            if (previousVersion != exchangeItem.FileVersion)
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated sucessfully to V{exchangeItem.FileVersion} {request.ConnectorName}").ConfigureAwait(false);
                                isValid = await exchangeValidator.ValidateExchange(exchangeIdentifier, validateExchangeRequest).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated failed {request.ConnectorName}").ConfigureAwait(false);
                            }
                        }).ConfigureAwait(false);

                        // The "V2" to "V5" labels are fixed per kind and do not come from the
                        // actual file version.
                        if (isValid)
                        {
                            string message = "V2 Update exchange validation completed";
                            await SendMessageToHarnessUpdate(request, message).ConfigureAwait(false);
                        }
                    }

                    // Same sequence as the Element step, applied to instance parameters.
                    if (request.Update.Contains("InstanceParameter"))
                    {
                        await RevitTask.RunAsync(async () =>
                        {
                            var previousVersion = exchangeItem.FileVersion;
                            command.ModifyData(_application, "InstanceParameter");
                            exchangeItem = await _connectorAPI.UpdateExchangeAsync(request.Name).ConfigureAwait(false);
                            await Task.Delay(30000).ConfigureAwait(false);
                            if (previousVersion != exchangeItem.FileVersion)
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated sucessfully to V{exchangeItem.FileVersion} {request.ConnectorName}").ConfigureAwait(false);
                                isValid = await exchangeValidator.ValidateExchange(exchangeIdentifier, validateExchangeRequest).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated failed {request.ConnectorName}").ConfigureAwait(false);
                            }
                        }).ConfigureAwait(false);

                        if (isValid)
                        {
                            string message = "V3 Update exchange validation completed";
                            await SendMessageToHarnessUpdate(request, message);
                        }
                    }

                    // Same sequence, applied to type parameters.
                    if (request.Update.Contains("TypeParameter"))
                    {
                        await RevitTask.RunAsync(async () =>
                        {
                            var previousVersion = exchangeItem.FileVersion;
                            command.ModifyData(_application, "TypeParameter");
                            exchangeItem = await _connectorAPI.UpdateExchangeAsync(request.Name).ConfigureAwait(false);
                            await Task.Delay(30000).ConfigureAwait(false);
                            if (previousVersion != exchangeItem.FileVersion)
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated sucessfully to V{exchangeItem.FileVersion} {request.ConnectorName}").ConfigureAwait(false);
                                isValid = await exchangeValidator.ValidateExchange(exchangeIdentifier, validateExchangeRequest).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated failed {request.ConnectorName}").ConfigureAwait(false);
                            }
                        }).ConfigureAwait(false);

                        if (isValid)
                        {
                            string message = "V4 Update exchange validation completed";
                            await SendMessageToHarnessUpdate(request, message);
                        }

                    }

                    // Same sequence, applied to the generic change kind.
                    if (request.Update.Contains("Generic"))
                    {
                        await RevitTask.RunAsync(async () =>
                        {
                            var previousVersion = exchangeItem.FileVersion;
                            command.ModifyData(_application, "Generic");
                            exchangeItem = await _connectorAPI.UpdateExchangeAsync(request.Name).ConfigureAwait(false);
                            await Task.Delay(30000).ConfigureAwait(false);
                            if (previousVersion != exchangeItem.FileVersion)
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated sucessfully to V{exchangeItem.FileVersion} {request.ConnectorName}").ConfigureAwait(false);
                                isValid = await exchangeValidator.ValidateExchange(exchangeIdentifier, validateExchangeRequest).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendMessageToHarnessUpdate(request, $"Exchange updated failed {request.ConnectorName}").ConfigureAwait(false);
                            }
                        }).ConfigureAwait(false);

                        if (isValid)
                        {
                            string message = "V5 Update exchange validation completed";
                            await SendMessageToHarnessUpdate(request, message);
                        }
                    }
                }

                // With an empty Update list the result is Success without validation; for example
                // ["Element"] with an unchanged version gives Failed.
                var response = await Task.FromResult(
                    new UpdateExchangeResponse
                    {
                        ExchangeItem = exchangeItem,
                        Status = (isValid || !request.Update.Any()) ? "Success" : "Failed",
                    });
                return response;
            }
            catch (Exception ex)
            {
                // The error is reported and rethrown; the finally block below still closes the
                // model.
                await SendErrorToHarnessUpdate(request, ex);
                throw;
            }
            finally
            {
                // Cleared before closing, so a later CreateDataExchange closes its own document
                // even if the close below fails.
                _keepDocumentOpen = false;

                // close the document if it was opened
                if (isDocumentOpened)
                {
                    try
                    {
                        _closeDocumentHandler.DocumentAction = DocumentAction.Close;
                        _externalCloseDocumentEvent.Raise();
                        while (_closeDocumentHandler.Document == null || PluginEntry.IsDocumentClosed == false)
                        {
                            if (_closeDocumentHandler.Exception != null)
                            {
                                break;
                            }
                            await Task.Delay(100).ConfigureAwait(false);
                        }
                        if (_closeDocumentHandler.Exception != null)
                        {
                            PluginEntry.Logger.Error($"CloseDocumentHandler: {_closeDocumentHandler.Exception.Message}", "UpdateExchange");
                        }
                    }
                    catch (Exception ex)
                    {
                        PluginEntry.Logger.Error(ex.Message, "UpdateExchange");
                        await SendErrorToHarnessUpdate(request, ex).ConfigureAwait(false);
                    }
                }

                // Flushes the report and removes the temporary document folder on every exit path.
                Report.ExtentReport.FlushReports();
                Utilities.DeleteDocumentFolder();
            }
        }

        /// <summary>
        /// Same as SendMessageToHarness, but tagged with the UpdateExchange scenario.
        /// </summary>
        private async Task SendMessageToHarnessUpdate(UpdateExchangeRequest request, string message)
        {
            try
            {
                Report.ExtentReport.Test.Info(message);
                await _manager.SendMessageToHarness(
                    request.ExecutionId.ToString(),
                    message,
                    request.ConnectorName,
                    "SourceImplementation",
                    "UpdateExchange",
                    " ",
                    0).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PluginEntry.Logger.Error(e.Message, "SendMessageToHarnessUpdate");
            }
        }

        /// <summary>
        /// Same as SendErrorToHarness; the null-conditional turns a missing stack trace into an
        /// empty string before it is sent.
        /// </summary>
        private async Task SendErrorToHarnessUpdate(UpdateExchangeRequest request, Exception ex)
        {
            try
            {
                string message = $"Exception Thrown: {ex.Message}";
                Report.ExtentReport.Test?.Fail(message);
                await _manager.SendErrorToHarness(
                    request.ExecutionId.ToString(),
                    message,  // Error message
                    request.ConnectorName,  // Application name
                    "SourceImplementation", // Tab Name      
                    "UpdateExchange",   // Scenario name
                    $"{ex.StackTrace?.ToString()}",      // Stacktrace (optional)
                    0                          // Sequence number (optional)
                ).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                PluginEntry.Logger.Error(e.Message, "SendErrorToHarnessUpdate");
            }
        }
    }
}
