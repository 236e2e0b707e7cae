/*
 * Checks a Data Exchange against the open Revit document for a test harness run and reports the
 * outcome over SignalR. The public ValidateExchange loads the exchange's element data model and
 * pairs each DX element with a Revit element. Create and update runs pair by UniqueId; load runs
 * pair by the ALL_MODEL_URL parameter. It then runs the element, transformation, geometry, render
 * style and parameter checks that the request names. Each check returns error text that is empty
 * on success; the texts are gathered per category, turned into Pass/Fail harness messages, and
 * joined into one string that decides the overall result and, when not blank, is written to a
 * file. The method name given to the constructor selects the pairing, the checks that run and the
 * label on every harness message.
 */
using Autodesk.DataExchange;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.DataModels;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using Autodesk.DataExchange.SchemaObjects.Assets;
using Autodesk.DataExchange.SchemaObjects.Relationships;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using AventStack.ExtentReports;
using DataExchangeRevitConnector.TestHarness;
using Report;
using RevitConnector;
using RevitConnector.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TestHarness.SignalR.Client;
using TestHarness.SignalR.Contracts.Models;
using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;
using Material = Autodesk.Revit.DB.Material;
using Parameter = Autodesk.Revit.DB.Parameter;

namespace BaseRevitConnector.TestHarness
{
    /// <summary>
    /// Every check below reads _methodName to choose between create-style and load-style behaviour,
    /// so the same class validates both sides of an exchange.
    /// </summary>
    internal class ExchangeValidator
    {
        /// <summary>
        /// SDK client used to load the exchange, clear its stored entry and find the connector root
        /// path for output files.
        /// </summary>
        private readonly Client _client;
        /// <summary>
        /// SignalR manager that carries every message and error to the harness, tagged with
        /// execution id, connector name, implementation type and method name.
        /// </summary>
        private readonly SignalRConnectionManager _manager;
        /// <summary>
        /// The strings "CreateDataExchange", "UpdateExchange" and "LoadDataExchange" are compared
        /// against this value throughout to pick the pairing, the element checks and the parameter
        /// skip rules.
        /// </summary>
        private string _methodName = string.Empty;
        /// <summary>
        /// Its active document supplies the exchange elements, their materials and the
        /// document-wide material list.
        /// </summary>
        private readonly UIApplication _application;
        /// <summary>
        /// Allowed difference per colour channel between a Revit material colour and a render style
        /// diffuse colour; with 1, a channel of 128 matches 127 to 129.
        /// </summary>
        private readonly int _renderStyleTolerance = 1;
        /// <summary>
        /// Used with &lt;= for transparency and numeric parameter values, and with strict &lt; for
        /// scale comparisons.
        /// </summary>
        private readonly double tolerance = 0.0001;
        /// <summary>
        /// Per-component tolerance for vectors compared in IsSame, that is translations and
        /// normalized basis directions, with strict &lt;.
        /// </summary>
        private readonly double transformationTolerance = 0.001;
        /// <summary>
        /// Label sent with every harness message and error; set once in the constructor.
        /// </summary>
        private string implementationType;

        public ExchangeValidator(Client client, SignalRConnectionManager manager, string methodName,
            UIApplication application)
        {
            _client = client;
            _manager = manager;
            _methodName = methodName;
            _application = application;
            implementationType = "SourceImplementation";
            // Load runs are reported as the target implementation; every other method name,
            // including create and update, as the source.
            if (_methodName == "LoadDataExchange")
                implementationType = "TargetImplementation";
        }

        /// <summary>
        ///     Validates the exchange and sends status to harness
        /// </summary>
        /// <param name="exchangeIdentifier"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<bool> ValidateExchange(DataExchangeIdentifier exchangeIdentifier,
            ValidateExchangeRequest request)
        {
            // Stays false unless the combined validation text comes back blank.
            bool isExchangeValidated = false;
            try
            {
                StringBuilder logReport = new("Validations: ");

                //Clear storage
                _client.SDKOptions.Storage.Remove(exchangeIdentifier.ExchangeId);
                // The stored entry for this exchange id is removed and the storage saved before
                // the load that follows.
                _client.SDKOptions.Storage.Save();
                ExchangeData dxExchange = null;

                try
                {
                    await SendMessageToTestHarness(request, "DXSDK Load Exchange started.").ConfigureAwait(false);

                     // ValueOrDefault leaves dxExchange null when the response carries no value.
                     var exchangeElementDataResponse =
                     await _client.GetElementDataModelAsync(exchangeIdentifier).ConfigureAwait(false);

                     dxExchange = exchangeElementDataResponse.ValueOrDefault?.ExchangeData;

                    PluginEntry.Logger.Information($"End GetExchangeDataAsync", "ValidateExchange");
                    await SendMessageToTestHarness(request, "DXSDK Load Exchange ended.").ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // A failed load is reported but does not stop the method; the next block still
                    // runs with dxExchange possibly null, and any exception there is reported by
                    // its own catch.
                    await SendErrorToHarness(request, ex).ConfigureAwait(false);
                }

                try
                {
                    // The loaded exchange data is wrapped for the checks; "TopLevelAssembly" is
                    // passed through as given.
                    var dxElementDataModel =
                        ElementDataModel.Create(_client, dxExchange, "TopLevelAssembly");

                    // Every category appends a line even when empty, so the returned text can hold
                    // only newlines; IsNullOrWhiteSpace below treats that as a pass.
                    var error = await ValidateExchange(dxElementDataModel, exchangeIdentifier, request)
                        .ConfigureAwait(false);

                    if (string.IsNullOrWhiteSpace(error))
                    {
                        await SendMessageToTestHarness(request, "Validation : Pass").ConfigureAwait(false);
                        isExchangeValidated = true;
                    }
                    else
                    {
                        // Failure text is written to the Validations folder under
                        // ConnectorRootPath, which is created when missing; the file name is
                        // TestName, then the execution id text, then "ValidationErrors.txt".
                        Task.Run(() =>
                        {
                            var path = Path.Combine(_client.SDKOptions.ConnectorRootPath, "Validations");
                            var validationFilePath =
                                Path.Combine(path, request.TestName + request.ExecutionId.ToString() + "ValidationErrors.txt");
                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);
                            File.WriteAllText(validationFilePath, error);
                        });

                        await SendMessageToTestHarness(request, "Validation : Fail").ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from building the model or from validating produce a Fail message
                    // with the exception text, followed by the full error report.
                    await SendMessageToTestHarness(request, "Validation Exception : Fail" + Environment.NewLine + ex.Message)
                        .ConfigureAwait(false);
                    await SendErrorToHarness(request, ex).ConfigureAwait(false);
                }
            }
            finally
            {
                // Runs on every exit path, including exceptions that escape the inner catches.
                GenerateMetricReport(request.TestName, _client.SDKOptions.ConnectorRootPath);
            }

            return isExchangeValidated;
        }

        /// <summary>
        /// Records an exception as a failure in three places: the extent report test, the harness
        /// with the stack trace, and the plugin log.
        /// </summary>
        private async Task SendErrorToHarness(HarnessRequest request, Exception ex)
        {
            string message = $"Exception Thrown: " + ex.Message;
            Report.ExtentReport.Test.Fail(message);
            await _manager.SendErrorToHarness(request.ExecutionId.ToString(), message,
              request.ConnectorName, implementationType, _methodName, ex.StackTrace.ToString()).ConfigureAwait(false);
            PluginEntry.Logger.Error(message, "SendErrorToHarness");
        }

        /// <summary>
        /// Same as the exception overload for a plain message; a single space is sent as the stack
        /// trace argument.
        /// </summary>
        private async Task SendErrorToHarness(HarnessRequest request, string message)
        {
            Report.ExtentReport.Test.Fail(message);
            await _manager.SendErrorToHarness(request.ExecutionId.ToString(), message,
              request.ConnectorName, implementationType, _methodName, " ").ConfigureAwait(false);
            PluginEntry.Logger.Error(message, "SendErrorToHarness");
        }

        internal static void GenerateMetricReport(string testName, string connectorRootPath)
        {

        }

        /// <summary>
        /// For create and update runs: keeps only DX elements whose Id equals some Revit element's
        /// UniqueId and maps each to that Revit element.
        /// </summary>
        private Dictionary<Autodesk.DataExchange.DataModels.Element, Element>
            GetFdxElementsInRevitForCreateExchange(ElementDataModel revitElementDataModel,
                List<Element> revitExchangeElements)
        {
            // ToDictionary throws when two Revit elements share a key; the exception reaches the
            // catch in the private ValidateExchange and becomes a validation error for the whole
            // run.
            var exchangeElementMap =
                revitExchangeElements.ToDictionary(revitElement =>
                    revitElement.UniqueId);

            return revitElementDataModel.Elements.Where(fdxElement =>
                    exchangeElementMap.ContainsKey(fdxElement.Id))
                .ToDictionary(fdxElement => fdxElement, fdxElement =>
                    exchangeElementMap[fdxElement.Id]);
        }

        /// <summary>
        /// For load runs: keeps DX elements whose asset node Id equals the ALL_MODEL_URL string of
        /// some Revit element.
        /// </summary>
        private Dictionary<Autodesk.DataExchange.DataModels.Element, Element>
            GetFdxElementInRevitForLoadExchange(ElementDataModel revitElementDataModel, List<Element> revitExchangeElements)
        {
            var exchangeElementMap = new Dictionary<string, Element>();
            // A duplicate or null ALL_MODEL_URL value makes ToDictionary throw, which ends the
            // whole comparison through the caller's catch.
            exchangeElementMap =
                revitExchangeElements.ToDictionary(
                    revitElement => revitElement.get_Parameter(BuiltInParameter.ALL_MODEL_URL).AsString());

            return revitElementDataModel.Elements.Where(
                    fdxElement =>
                    {
                        // The asset is cast to Node to read its Id; the value selector below
                        // repeats the same lookup.
                        var dxElementId = ((Node)fdxElement.Asset).Id;
                        return exchangeElementMap.ContainsKey(dxElementId);
                    })
                .ToDictionary(fdxElement => fdxElement,
                    fdxElement =>
                    {
                        var dxElementId = ((Node)fdxElement.Asset).Id;
                        return exchangeElementMap[dxElementId];
                    });

        }

        /// <summary>
        /// Method to validate Exchanges by comparison between revitApi data and Fdx data
        /// </summary>
        /// <param name="revitElementDataModel"></param>
        /// <param name="exchangeIdentifier"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        private async Task<string> ValidateExchange(ElementDataModel revitElementDataModel,
            DataExchangeIdentifier exchangeIdentifier, ValidateExchangeRequest request)
        {
            // No listed verifications means nothing is compared and an empty string is returned,
            // which the caller reports as a pass.
            if (request.Verifications == null || !request.Verifications.Any())
            {
                PluginEntry.Logger.Warning("No verifications specified in the request.", "ValidateExchange");
                return string.Empty;
            }

            await SendMessageToTestHarness(request, "Validatation of Exchange started.").ConfigureAwait(false);
            PluginEntry.Logger.Information($"Validation of Exchange started for Exchange ID: {exchangeIdentifier.ExchangeId}", "ValidateExchange");
            StringBuilder validationErrors = new StringBuilder();
            // A missing model is a failure returned before any Revit element is read.
            if (revitElementDataModel == null)
                return validationErrors.AppendLine("Exchange data model is not available for validation.").ToString();

            // One buffer per category, so SendValidationMessage can give each category its own
            // Pass/Fail message.
            StringBuilder elementValidationErrors = new StringBuilder();
            StringBuilder transformationValidationErrors = new StringBuilder();
            StringBuilder parametersValidationErrors = new StringBuilder();
            StringBuilder renderstyleValidationErrors = new StringBuilder();
            StringBuilder geometryValidationErrors = new StringBuilder();
            try
            {
                // Revit elements tied to this exchange id, read from the active document through
                // the connector's helper.
                var exchangeElements = RevitConnector.Helpers.ExchangeElementMap.GetExchangeElements(
                        _application.ActiveUIDocument.Document, exchangeIdentifier.ExchangeId);

                Dictionary<Autodesk.DataExchange.DataModels.Element, Element> revitFdxMappedElements = new();
                // Create and update runs pair by UniqueId; every other method name uses the
                // ALL_MODEL_URL pairing.
                if (_methodName == "CreateDataExchange" || _methodName == "UpdateExchange")
                    revitFdxMappedElements = GetFdxElementsInRevitForCreateExchange(revitElementDataModel, exchangeElements);
                else
                    revitFdxMappedElements =
                        GetFdxElementInRevitForLoadExchange(revitElementDataModel, exchangeElements);

                int count = 0;
              
                PluginEntry.Logger.Information("FDXElement Count: " + revitFdxMappedElements.Count, "ValidateExchange");
                await SendMessageToTestHarness(request, "FDXElement Count: " + revitFdxMappedElements.Count).ConfigureAwait(false);
                // Either of these two entries enables all five check kinds for every pair.
                bool verificationsAll = request.Verifications.Contains("ValidateLoadedDataExchange") || request.Verifications.Contains("All");
                foreach (var kvp in revitFdxMappedElements)
                {
                    var dxElement = kvp.Key;
                    var revitElement = kvp.Value;

                    // The type element can be null; type name, family and type parameter checks
                    // are then skipped.
                    var revitTypeElement =
                        revitElement.Document?.GetElement(revitElement.GetTypeId());

                    // | binds tighter than &&, so this reads as (Elements requested or all
                    // enabled) and method is CreateDataExchange; element checks never run for
                    // update or load.
                    if (request.Verifications.Contains("Elements") | verificationsAll
                        && _methodName == "CreateDataExchange")
                    {
                        var elementError = ValidateElement(request, dxElement, revitElement, revitTypeElement);
                        if (!string.IsNullOrEmpty(elementError))
                            elementValidationErrors.AppendLine(elementError);
                    }

                    // Transformation, geometry, render style and parameter checks run for any
                    // method name when listed or when all are enabled; each non-empty result is
                    // appended to its category.
                    if (request.Verifications.Contains("Transformation") | verificationsAll)
                    {
                        var transformationError = ValidateTransformation(request, dxElement, revitElement);

                        if (!string.IsNullOrEmpty(transformationError))
                            transformationValidationErrors.AppendLine(transformationError);
                    }

                    if (request.Verifications.Contains("Geometry") | verificationsAll)
                    {
                        var geometryValidationError = ValidateGeometry(request, dxElement, revitElement);
                        if (!string.IsNullOrEmpty(geometryValidationError))
                            geometryValidationErrors.AppendLine(geometryValidationError);
                    }

                    if (request.Verifications.Contains("RenderStyle") | verificationsAll)
                    {
                        var renderStyleValidationError = ValidateRenderStyle(request, dxElement, revitElement);
                        if (!string.IsNullOrEmpty(renderStyleValidationError))
                            renderstyleValidationErrors.AppendLine(renderStyleValidationError);
                    }

                    if (request.Verifications.Contains("Parameters") | verificationsAll)
                    {
                        var parametersValidationError =
                            ValidateParameters(request, dxElement, revitElement, revitTypeElement);
                        if (!string.IsNullOrEmpty(parametersValidationError))
                            parametersValidationErrors.AppendLine(parametersValidationError);
                    }
                    count++;
                }

                revitFdxMappedElements = null;
            }
            catch (Exception ex)
            {
                // An exception while pairing or checking stops the loop; its full text is
                // recorded, and the category buffers keep what was gathered before it.
                validationErrors.AppendLine(ex.ToString());
            }

            PluginEntry.Logger.Information("started SendValidationMessage", "ValidateExchange");
            // Appends every category buffer to validationErrors and sends the per-category
            // messages, so the returned text holds any exception text plus each category's
            // failures.
            await SendValidationMessage(request, validationErrors, elementValidationErrors,
                transformationValidationErrors, parametersValidationErrors, renderstyleValidationErrors,
                geometryValidationErrors).ConfigureAwait(false);
            PluginEntry.Logger.Information("Validatation of Exchange ended.", "ValidateExchange");
            await SendMessageToTestHarness(request, "Validatation of Exchange ended.").ConfigureAwait(false);
            return validationErrors.ToString();
        }


        /// <summary>
        /// method send validation status of each component to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="elementValidationErrors"></param>
        /// <param name="transformationValidationErrors"></param>
        /// <param name="parametersValidationErrors"></param>
        /// <param name="renderstyleValidationErrors"></param>
        /// <param name="geometryValidationErrors"></param>
        /// <returns></returns>
        private async Task SendValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder elementValidationErrors, StringBuilder transformationValidationErrors, StringBuilder parametersValidationErrors, StringBuilder renderstyleValidationErrors, StringBuilder geometryValidationErrors)
        {
            // The harness sees categories in this order: element, transformation, geometry, render
            // style, parameters. Each call appends its buffer to validationErrors, even when
            // empty.
            await SendElementValidationMessage(request, validationErrors, elementValidationErrors).ConfigureAwait(false);
            await SendTransformationValidationMessage(request, validationErrors, transformationValidationErrors).ConfigureAwait(false);
            await SendGeometryValidationMessage(request, validationErrors, geometryValidationErrors).ConfigureAwait(false);
            await SendRenderStyleValidationMessage(request, validationErrors, renderstyleValidationErrors).ConfigureAwait(false);
            await SendParameterValidationMessage(request, validationErrors, parametersValidationErrors).ConfigureAwait(false);
        }

        /// <summary>
        /// method send validation status of parameters to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="parametersValidationErrors"></param>
        /// <returns></returns>
        private async Task SendParameterValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder parametersValidationErrors)
        {
            // AppendLine adds a newline even for an empty buffer, which is why the top-level
            // result uses IsNullOrWhiteSpace.
            validationErrors.AppendLine(parametersValidationErrors.ToString());
            // Pass also covers runs where parameters were not checked, because the buffer is then
            // empty.
            if (string.IsNullOrEmpty(parametersValidationErrors.ToString()))
            {
                await SendMessageToTestHarness(request,
                    $"Pass : Instance and Type Parameters - Built in and Custom parameters").ConfigureAwait(false);
            }
            else
            {
                await SendMessageToTestHarness(request,
                    $"Fail : Instance and Type Parameters - Built in and Custom parameters").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// send message to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private async Task SendMessageToTestHarness(HarnessRequest request, string message)
        {
            // When there is no extent report test, the null-conditional skips the report entry but
            // the harness message is still sent.
            Report.ExtentReport.Test?.Info(message);
            await _manager.SendMessageToHarness(request.ExecutionId.ToString(), message,
                request.ConnectorName, implementationType, _methodName, " ").ConfigureAwait(false);
        }

        /// <summary>
        /// method send validation status of RenderStyle to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="renderstyleValidationErrors"></param>
        /// <returns></returns>
        private async Task SendRenderStyleValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder renderstyleValidationErrors)
        {
            // Empty also when render styles were not requested, which reports a pass.
            validationErrors.AppendLine(renderstyleValidationErrors.ToString());
            if (string.IsNullOrEmpty(renderstyleValidationErrors.ToString()))
                await SendMessageToTestHarness(request, "Pass : Render Style (Color+Transpenrancy) Validation - Display color").ConfigureAwait(false);
            else
                await SendMessageToTestHarness(request, "Fail : Render Style (Color+Transpenrancy) Validation - Display color").ConfigureAwait(false);
        }

        /// <summary>
        /// method sends message of geometry validation
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="geometryValidationErrors"></param>
        /// <returns></returns>
        private async Task SendGeometryValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder geometryValidationErrors)
        {
            // A pass is reported as three messages, one per geometry kind; a failure as a single
            // message.
            validationErrors.AppendLine(geometryValidationErrors.ToString());
            if (string.IsNullOrEmpty(geometryValidationErrors.ToString()))
            {
                await SendMessageToTestHarness(request, "Pass : Geometry Data Types Validation of Brep").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Geometry Data Types Validation of Mesh").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Geometry Data Types Validation of Primitives").ConfigureAwait(false);
            }
            else
            {
                await SendMessageToTestHarness(request, "Fail : Geometry Data Types Validation").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// method sends transformation validation message to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="transformationValidationErrors"></param>
        /// <returns></returns>
        private async Task SendTransformationValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder transformationValidationErrors)
        {
            // A pass produces six aspect messages; any transformation failure produces one Fail
            // message.
            validationErrors.AppendLine(transformationValidationErrors.ToString());
            if (string.IsNullOrEmpty(transformationValidationErrors.ToString()))
            {
                await SendMessageToTestHarness(request, "Pass: Transformation Validation for Verified Transformation aspects – Origin").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Transformation Validation for Verified Transformation aspects - Orientation (XYZ Axis)").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Transformation Validation for Verified Transformation aspects - Translation").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Transformation Validation for Verified Transformation aspects - Scaling").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Transformation Validation for Verified Transformation aspects - Rotation").ConfigureAwait(false);
                await SendMessageToTestHarness(request, "Pass : Transformation Validation for Verified Transformation aspects - Units (Length/Dimension of the element)").ConfigureAwait(false);
            }
            else
            {
                await SendMessageToTestHarness(request, "Fail : Transformation Validation for Verified Transformation aspects").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// method to send message of element validation to harness
        /// </summary>
        /// <param name="request"></param>
        /// <param name="validationErrors"></param>
        /// <param name="elementValidationErrors"></param>
        /// <returns></returns>
        private async Task SendElementValidationMessage(HarnessRequest request, StringBuilder validationErrors, StringBuilder elementValidationErrors)
        {
            // Element results are reported only for create runs, the only runs in which
            // ValidateElement is called; the buffer is still appended for every method.
            validationErrors.AppendLine(elementValidationErrors.ToString());
            if (_methodName == "CreateDataExchange")
            {
                if (string.IsNullOrEmpty(elementValidationErrors.ToString()))
                {
                    await SendMessageToTestHarness(request, "Pass : Validation of Element Name").ConfigureAwait(false);
                    await SendMessageToTestHarness(request, "Pass : Validation of Element Category Name").ConfigureAwait(false);
                    await SendMessageToTestHarness(request, "Pass : Validation of Element Type Name").ConfigureAwait(false);
                    await SendMessageToTestHarness(request, "Pass : Validation of Element Family Name").ConfigureAwait(false);
                }
                else
                {
                    await SendMessageToTestHarness(request, "Fail : Element Validation").ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// method to validate Geometry
        /// </summary>
        /// <param name="request"></param>
        /// <param name="element"></param>
        /// <param name="revitElement"></param>
        /// <returns></returns>
        private string ValidateGeometry(HarnessRequest request, Autodesk.DataExchange.DataModels.Element element, Element revitElement)
        {
            // Returns an empty string on pass; elements without geometry pass at once.
            StringBuilder geometryErrors = new StringBuilder();
            if (!element.HasGeometry)
                return geometryErrors.ToString();

            // GetGeometryAssets returns null when the element has no design asset; the empty
            // fallback makes all counts zero and skips the comparison below.
            var dxElementGeometries = GetGeometryAssets(element) ?? Enumerable.Empty<GeometryAsset>();
            // DX geometry is counted by format; anything that is neither Brep nor Mesh counts as a
            // primitive.
            int dxElementBrepGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat == GeometryFormat.Brep).Count();
            int dxElementMeshGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat == GeometryFormat.Mesh).Count();
            int dxElementPrimitiveGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat != GeometryFormat.Brep && x.Geometry.Geometry.GeometryFormat != GeometryFormat.Mesh).Count();

            if (dxElementGeometries != null && dxElementGeometries.Count() != 0)
            {
                try
                {
                    // Revit geometry at fine detail, transformed and including instance geometry;
                    // solids count as breps, meshes as meshes, everything else as primitives.
                    var revitElementGeometryObjects = revitElement.GetGeometryObjects(ViewDetailLevel.Fine, useTransform: true, includeInstanceGeometry: true);

                    int revitElementBrepGeometries = revitElementGeometryObjects.Where(x => x is Solid).Count();
                    int revitElementMeshGeometries = revitElementGeometryObjects.Where(x => x is Mesh).Count();
                    int revitElementPrimitiveGeometries = revitElementGeometryObjects.Where(x => x is not Solid && x is not Mesh).Count();

                    // Revit must have at least as many solids and meshes as DX has breps and
                    // meshes; primitives pass when Revit has none or at least the DX count.
                    // Example: DX 2 breps, 0 meshes, 3 primitives against Revit 2 solids, 1 mesh,
                    // 0 others passes; with 1 other object it fails, since 1 < 3.
                    bool isSame = revitElementBrepGeometries >= dxElementBrepGeometries && revitElementMeshGeometries >= dxElementMeshGeometries && (revitElementPrimitiveGeometries == 0 || ! (revitElementPrimitiveGeometries < dxElementPrimitiveGeometries));

                    // When the counts don't fit or nothing came back, the geometry is read again
                    // without the transform and the same rule decides the result.
                    if (!isSame || revitElementGeometryObjects == null || revitElementGeometryObjects != null && revitElementGeometryObjects.Count == 0)
                    { 
                        revitElementGeometryObjects = revitElement.GetGeometryObjects(ViewDetailLevel.Fine, useTransform: false, includeInstanceGeometry: true);
                        revitElementBrepGeometries = revitElementGeometryObjects.Where(x => x is Solid).Count();
                        revitElementMeshGeometries = revitElementGeometryObjects.Where(x => x is Mesh).Count();
                        revitElementPrimitiveGeometries = revitElementGeometryObjects.Where(x => x is not Solid && x is not Mesh).Count();

                        isSame = revitElementBrepGeometries >= dxElementBrepGeometries && revitElementMeshGeometries >= dxElementMeshGeometries && (revitElementPrimitiveGeometries == 0 || !(revitElementPrimitiveGeometries < dxElementPrimitiveGeometries));
                    }
                    
                    if (!isSame)
                    {
                        // Identity and count lines both go into the error, so the mismatch can be
                        // read from the saved file.
                        geometryErrors.AppendLine($"Failed: Geometry types validation. Revit Element Id:{revitElement.Id} Revit Element Name:{revitElement.Name}, GroupId : {revitElement.GroupId}, Element Id: {element.Id} Element Name: {element.Name} Category: {element.Category} Type: {element.Type}");

                        geometryErrors.AppendLine($"dxElementGeometries.Count: {dxElementGeometries.Count()},revitElementGeometryObjects.Count:{revitElementGeometryObjects.Count},revitBreps:{revitElementBrepGeometries}, dxBreps:{dxElementBrepGeometries}, revitMeshes:{revitElementMeshGeometries}, dxMeshes:{dxElementMeshGeometries}, revitPrimitives: {revitElementPrimitiveGeometries}, dxPrimitives:{dxElementPrimitiveGeometries} ");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions while reading Revit geometry count as a geometry failure for this
                    // element only.
                    geometryErrors.AppendLine($"Revit Element Id:{revitElement.Id} Revit Element Name:{revitElement.Name} Element Id: {element.Id}  Element Name: {element.Name} Category: {element.Category} Failed on geometry comparision {ex.Message}");
                }
            }
            return geometryErrors.ToString();
        }

        /// <summary>
        /// method to validate RenderStyle 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="element"></param>
        /// <param name="revitElement"></param>
        /// <returns></returns>
        private string ValidateRenderStyle(HarnessRequest request, Autodesk.DataExchange.DataModels.Element element, Element revitElement)
        {
            // Passes when every render style under the DX element's geometry has a colour and
            // transparency close to some candidate Revit material.
            StringBuilder renderstyleErrors = new StringBuilder();
            try
            {
                // Material ids of the element itself (false) and those applied by paint (true).
                var listofMaterialIds = revitElement.GetMaterialIds(false);
                var paintedmaterialIds = revitElement.GetMaterialIds(true);
                var Ids = listofMaterialIds.Concat(paintedmaterialIds);
                var parameterElement = revitElement.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
                List<Material> Materials = new List<Material>();
                // The MATERIAL_ID_PARAM value is added when set and not already among those ids.
                if (parameterElement != null && parameterElement.HasValue)
                {
                    var materialElementId = parameterElement.AsElementId();
                    if (!Ids.Contains(materialElementId))
                        Materials.Add(_application.ActiveUIDocument.Document.GetElement(materialElementId) as Material);
                }

                foreach (var id in Ids)
                {
                    Materials.Add(_application.ActiveUIDocument.Document.GetElement(id) as Material);
                }
                // The category's material is a candidate as well.
                if (revitElement.Category.Material != null)
                    Materials.Add(revitElement.Category.Material);

                // Every Material in the document is added too, so a render style passes whenever
                // it matches any material in the document.
                FilteredElementCollector materialCollector = new FilteredElementCollector(_application.ActiveUIDocument.Document);
                materialCollector.OfClass(typeof(Material));
                foreach (var item in materialCollector)
                {
                    Material mat = item as Material;
                    if (!Materials.Contains(mat) && mat != null)
                        Materials.Add(mat);
                }

                // remove null if exists
                if (Materials != null)
                {
                    // as Material yields null for ids that are not materials; those are dropped
                    // before colours are read.
                    Materials.RemoveAll(item => item == null);

                    //iterate on render style assets
                    foreach (var renderStyle in GetElementRenderStyles(element))
                    {
                        // Match rule: each RGB channel within 1, and Revit transparency within
                        // 0.0001 of 100 - renderStyle.Transparency * 100. Example: render style
                        // transparency 0.25 gives 75, so a material with Transparency 75 and
                        // colour within one step per channel matches. With no candidate materials
                        // nothing is reported.
                        if (Materials.Count > 0 && !Materials.Any(material => Math.Abs(material.Color.Red - renderStyle.DiffuseColor.Red) <= _renderStyleTolerance && Math.Abs(material.Color.Green - renderStyle.DiffuseColor.Green) <= _renderStyleTolerance && Math.Abs(material.Color.Blue - renderStyle.DiffuseColor.Blue) <= _renderStyleTolerance && (Math.Abs(material.Transparency - (100 - (renderStyle.Transparency.Value * 100))) <= tolerance)))
                        {
                            var str = $"RevitElementID: {revitElement.Id},RevitElementName: {revitElement.Name}, Element: {element.Id}, ElementName: {element.Name},Category: {element.Category} Render style color {renderStyle.DiffuseColor.Red},{renderStyle.DiffuseColor.Green},{renderStyle.DiffuseColor.Blue} has no match in {Materials.Count} Revit Materials";
                            renderstyleErrors.AppendLine(str);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception becomes the whole error text for this element.
                renderstyleErrors.AppendLine(ex.Message);
            }
            return renderstyleErrors.ToString();
        }

        /// <summary>
        /// method to validate Parameters (Instance and Type parameters)
        /// </summary>
        /// <param name="request"></param>
        /// <param name="element"></param>
        /// <param name="revitElement"></param>
        /// <param name="typeElement"></param>
        /// <returns></returns>
        private string ValidateParameters(HarnessRequest request, Autodesk.DataExchange.DataModels.Element element, Element revitElement, Element typeElement)
        {
            // Runs the instance comparison, then the type comparison when a type element exists,
            // and wraps each non-empty result in a line naming both the Revit and the DX element.
            PluginEntry.Logger.Information("ValidateParameters", "ValidateParameters");
            StringBuilder paramerErrors = new StringBuilder();
            try
            {
                string instanceParametersErrors = null;
                // Get instance Parameters
                if (_methodName == "CreateDataExchange")
                {
                    instanceParametersErrors = CompareParametersforCreate(request, revitElement, element);
                }
                else
                {
                    instanceParametersErrors = CompareParametersForLoad(request, revitElement, element);
                }
                if (!string.IsNullOrWhiteSpace(instanceParametersErrors))
                {
                    string str = $"RevitElement Id: {revitElement.Id}, RevitElement Name {revitElement.Name},Element Id: {element.Id},Element Name: {element.Name} Category: {element.Category} Failed on instance parameters {instanceParametersErrors}";
                    paramerErrors.AppendLine(str);
                }

                //Get type Parameters
                if (typeElement != null)
                {
                    string typeParametersErrors = null;
                    if (_methodName == "CreateDataExchange" )
                    {
                        typeParametersErrors = CompareParametersforCreate(request, typeElement, element, true);
                    }
                    else
                    {
                        typeParametersErrors = CompareParametersForLoad(request, typeElement, element, true);
                    }
                    if (!string.IsNullOrWhiteSpace(typeParametersErrors))
                    {
                        string str = $"RevitElement Id: {revitElement.Id}, RevitElement Name {revitElement.Name},Element Id: {element.Id},Element Name: {element.Name} Category: {element.Category} Failed on type parameters {typeParametersErrors}";
                        paramerErrors.AppendLine(str);
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception stops the remaining comparisons for this element and is recorded
                // with both element identities.
                string str = $"RevitElement Id: {revitElement.Id}, RevitElement Name {revitElement.Name},Element Id: {element.Id},Element Name: {element.Name} Category: {element.Category} Failed on parameters comparision {ex.Message}";
                paramerErrors.AppendLine(str);
            }
            PluginEntry.Logger.Information("End  ValidateParameters", "ValidateParameters");
            return paramerErrors.ToString();
        }

        /// <summary>
        /// method to validate Transformation 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="element"></param>
        /// <param name="revitElement"></param>
        /// <returns></returns>
        private string ValidateTransformation(HarnessRequest request, Autodesk.DataExchange.DataModels.Element element, Element revitElement)
        {
            // Returns empty on pass; elements with no geometry instance pass without comparison.
            StringBuilder transforErrors = new StringBuilder();
            try
            {
                var revitElementGeometryInstance = revitElement.GetGeometryInstance();
                if (revitElementGeometryInstance != null && revitElementGeometryInstance.Count != 0)
                {
                    // Compares the first geometry instance's transform with the DX element matrix.
                    var transformValdation = CompareGeometryTransformation(revitElementGeometryInstance, element);

                    if (!transformValdation)
                    {
                        var str = $"Revit Element Id:{revitElement.Id} Revit Element Name:{revitElement.Name} Element Id: {element.Id} Category: {element.Category} validation for Geometry transformation failed. ";
                        transforErrors.AppendLine(str);

                        // On failure the first instance's Revit transform and all sixteen DX
                        // matrix entries are logged side by side.
                        var rstr = $"Revit BasisX : {revitElementGeometryInstance.FirstOrDefault().Transform.BasisX}, BasisY: {revitElementGeometryInstance.FirstOrDefault().Transform.BasisY}, BasisZ : {revitElementGeometryInstance.FirstOrDefault().Transform.BasisZ}, Origin:{revitElementGeometryInstance.FirstOrDefault().Transform.Origin},Scale: {revitElementGeometryInstance.FirstOrDefault().Transform.Scale}, IsTranslation:{revitElementGeometryInstance.FirstOrDefault().Transform.IsTranslation} ";
                        transforErrors.AppendLine(rstr);

                        var dxstr = $"DX Transform M11: {element.Transformation.Matrix.M11}, M12: {element.Transformation.Matrix.M12},M13: {element.Transformation.Matrix.M13} M14: {element.Transformation.Matrix.M14} M21: {element.Transformation.Matrix.M21}, M22: {element.Transformation.Matrix.M22},M23: {element.Transformation.Matrix.M23} M24: {element.Transformation.Matrix.M24} M31: {element.Transformation.Matrix.M31}, M32: {element.Transformation.Matrix.M32},M33: {element.Transformation.Matrix.M33} M34: {element.Transformation.Matrix.M34} M41: {element.Transformation.Matrix.M41}, M42: {element.Transformation.Matrix.M42},M43: {element.Transformation.Matrix.M43} M44: {element.Transformation.Matrix.M44}";
                        transforErrors.AppendLine(dxstr);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is recorded as this element's transformation error.
                string str = $"RevitElement Id: {revitElement.Id}, RevitElement Name {revitElement.Name},Element Id: {element.Id},Element Name: {element.Name} Category: {element.Category} Failed on parameters comparision {ex.Message}";
                transforErrors.AppendLine(str);
            }
            return transforErrors.ToString();
        }

        /// <summary>
        /// method to get Element Render styles (color and transparency)
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private List<RenderStyleAsset> GetElementRenderStyles(Autodesk.DataExchange.DataModels.Element element)
        {
            // Collects render style assets from every geometry asset under the element's
            // non-metadata design assets, keeping each geometry asset once by node Id.
            var renderStyleList = new List<RenderStyleAsset>();

            var elementIdToGeometryAssetElementsMap =
                new Dictionary<Autodesk.DataExchange.DataModels.Element, IEnumerable<string>>();
            Dictionary<string, GeometryAsset> geometryAssetList =
                new Dictionary<string, GeometryAsset>();
            // Children linked through a metadata relationship are ignored.
            var designAssets =
            ((Node)element.Asset).ChildNodes.Where(item => item.Relationship is not MetadataRelationship).Select(
                    item => item.Node).OfType<DesignAsset>();
            if (designAssets != null)
            {
                var geometryAssets = designAssets.SelectMany(asset =>
                {
                    return ((Node)asset).GetChildrenByType<GeometryAsset>();

                });
                var geometryIdsInElement = geometryAssets.Select(item => ((Node)item).Id);

                elementIdToGeometryAssetElementsMap.Add(element, geometryIdsInElement);
                foreach (var geometry in geometryAssets)
                {
                    // Geometry assets reachable through more than one design asset are kept once,
                    // so their render styles are not listed twice.
                    if (!geometryAssetList.ContainsKey(((Node)geometry).Id))
                        geometryAssetList.Add(((Node)geometry).Id, geometry);
                }
            }
            foreach (var geometryAsset1 in geometryAssetList.Values)
            {

                // Render styles directly under each unique geometry asset.
                renderStyleList.AddRange(((Node)geometryAsset1).GetChildrenByType<RenderStyleAsset>());

            }
            return renderStyleList;
        }

        /// <summary>
        /// method to get all parameters of an element 
        /// </summary>
        /// <param name="request"></param>
        /// <param name="revitElement"></param>
        /// <param name="element"></param>
        /// <param name="isTypeParameters"></param>
        /// <returns></returns>
        private string CompareParametersforCreate(HarnessRequest request, Element revitElement, Autodesk.DataExchange.DataModels.Element element, bool isTypeParameters = false)
        {
            // Returns empty when every matched pair agrees; Revit parameters with no DX
            // counterpart are ignored.
            var logReport = new StringBuilder();
            try
            {
                
                var revitParams = revitElement.Parameters;
                
                // Instance or type parameters of the DX element, chosen by isTypeParameters.
                var DxParameters = element.InstanceParameters;
                if (isTypeParameters)
                {
                    DxParameters = element.TypeParameters;
                }

               
                foreach (Parameter par in revitParams)
                {
                    // Parameters whose ForgeTypeId is listed in IsSkipValidationForParameter are
                    // never compared.
                    var id = par.GetTypeId().TypeId;
                    if (IsSkipValidationForParameter(id))
                    {
                        continue;
                    }
                    
                    // A DX parameter matches when its SchemaId equals the TypeId, or contains the
                    // TypeId with ':' turned into '.'; e.g. TypeId
                    // "autodesk.revit.parameter:foo-1.0.0" also matches a SchemaId containing
                    // "autodesk.revit.parameter.foo-1.0.0". The first match is used.
                    var dxParameter = DxParameters.Where(x => string.Equals(x.SchemaId, id) || !string.IsNullOrEmpty(x.SchemaId) && x.SchemaId.Contains(id.Replace(":", "."))).FirstOrDefault();
                    if (dxParameter != null)
                    {
                        var parameterValidation = CompareParameter(dxParameter, par);
                        if (!string.IsNullOrEmpty(parameterValidation))
                            logReport.AppendLine(parameterValidation);
                    }
                }
                // A summary line naming both elements follows the per-parameter lines when any
                // comparison failed.
                if (!string.IsNullOrEmpty(logReport.ToString()))
                {
                    var msg = $"Parameter validation failed for Revit ElementId: {revitElement.Id},Revit Element Name : {revitElement.Name}," +
                    $"Dx ElementId: {element.Id},Dx Element Name : {element.Name}";
                    logReport.AppendLine(msg);
                }

            }
            catch (Exception ex)
            {
                // On exception only the summary line is returned, and the exception goes to the
                // log.
                var msg = $"Parameter validation failed for Revit ElementId: {revitElement.Id},Revit Element Name : {revitElement.Name}," +
                    $"Dx ElementId: {element.Id},Dx Element Name : {element.Name},";
                logReport.AppendLine(msg);
                PluginEntry.Logger?.Error(ex);
            }
            return logReport.ToString();
        }

        /// <summary>
        /// Walks the DX parameters and requires each one, unless skipped or without SchemaId, to
        /// have a Revit counterpart that has a value and is not ElementId-stored.
        /// </summary>
        private string CompareParametersForLoad(HarnessRequest request, Element revitElement, Autodesk.DataExchange.DataModels.Element element, bool isTypeParameters = false)
        {
            var logReport = new StringBuilder();
            try
            {
                var revitParams = revitElement.Parameters;
                var DxParameters = element.InstanceParameters;
                if (isTypeParameters)
                {
                    DxParameters = element.TypeParameters;
                }

                // An element with no Revit parameters passes, whatever the DX element holds.
                if (revitParams == null || (revitParams != null && revitParams.IsEmpty))
                {
                    return logReport.ToString();
                }

                // Cast once so each DX lookup below scans a plain list.
                var parameters = revitParams.Cast<Parameter>()?.ToList();
                if (parameters == null || (parameters != null && parameters.Count == 0))
                {
                    return logReport.ToString();
                }

                foreach (var dxElementParameter in DxParameters)
                {
                    if (dxElementParameter != null && !string.IsNullOrEmpty(dxElementParameter.SchemaId) && !IsSkipValidationForParameter(dxElementParameter.SchemaId)) 
                    {
                        // Match when the text before the first '-' is equal on both sides, or when
                        // the SchemaId has ':' and the Revit TypeId contains it with ':' replaced
                        // by '.'. Example: "autodesk.revit.parameter:foo-1.0.0" and
                        // "autodesk.revit.parameter:foo-2.0.0" both reduce to
                        // "autodesk.revit.parameter:foo", so differing version suffixes still
                        // match.
                        var revitParameter = parameters.FirstOrDefault(x => x != null && x.StorageType != StorageType.ElementId && x.HasValue && (x.GetTypeId().TypeId.Split('-').FirstOrDefault() == dxElementParameter.SchemaId.Split('-').FirstOrDefault() || ((dxElementParameter.SchemaId?.Contains(":") ?? false) && (x.GetTypeId().TypeId?.Contains(dxElementParameter.SchemaId.Replace(":", ".")) ?? false))));

                        if (revitParameter == null)
                        {
                            // A DX parameter with no usable Revit counterpart is an error that
                            // lists its SchemaId and value.
                            var msg = $"DX Parameter is not present in Revit. Revit ElementId: {revitElement.Id},Revit Element Name : {revitElement.Name}," +
                    $"Dx ElementId: {element.Id},Dx Element Name : {element.Name}," +
                    string.Format("SchemaId : {0} value of dxElementParameterValue:  {1}", dxElementParameter.SchemaId, dxElementParameter.Value);
                            logReport.AppendLine(msg);
                            continue;
                        }

                        var parameterValidation = CompareParameter(dxElementParameter, revitParameter);
                        if (!string.IsNullOrEmpty(parameterValidation))
                            logReport.AppendLine(parameterValidation);
                    }
                }

                if (!string.IsNullOrEmpty(logReport.ToString()))
                {
                    var msg = $"Parameter validation failed for Revit ElementId: {revitElement.Id},Revit Element Name : {revitElement.Name}," +
                    $"Dx ElementId: {element.Id},Dx Element Name : {element.Name}";
                    logReport.AppendLine(msg);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Parameter validation failed for Revit ElementId: {revitElement.Id},Revit Element Name : {revitElement.Name}," +
                    $"Dx ElementId: {element.Id},Dx Element Name : {element.Name}";
                logReport.AppendLine(msg);
                PluginEntry.Logger?.Error(ex);
            }
            return logReport.ToString();
        }

        /// <summary>
        /// method to compare instance and type parameters
        /// </summary>
        /// <param name="dxElementParameter"></param>
        /// <param name="revitParams"></param>
        /// <returns></returns>
        private string CompareParameter(IParameter dxElementParameter, Parameter revitParams)
        {
            // Returns empty on a match, or when the Revit value is ElementId-stored or unset;
            // otherwise one line with the SchemaId and both values.
            var logReport = new StringBuilder();
            if(revitParams.StorageType == StorageType.ElementId || !revitParams.HasValue)
            {
                return logReport.ToString();
            }

            dynamic dxElementParameterValue = null;
            dynamic revitApiParameterValue = null;

            try
            {
                if (dxElementParameter != null)
                {
                    // Unwraps the DX parameter's value union; it is kept as dynamic so the
                    // comparison below binds at runtime.
                    dxElementParameterValue = dxElementParameter.Value.Value;
                }

                switch (revitParams.StorageType)
                {
                    case StorageType.Double:
                        // Doubles are read in Forge storage units through GetParameterValue.
                        revitApiParameterValue = GetParameterValue<double>(revitParams);
                        break;
                    case StorageType.Integer:
                        // Enumeration specs compare against Revit's display string rather than the
                        // stored integer.
                        if (string.Equals(dxElementParameter.SpecName, "Enumeration"))
                            revitApiParameterValue = revitParams.AsValueString();
                        else
                        {
                            // Other integers are converted according to their data type: bool,
                            // string, long or double.
                            var dataType = GetIntParameterDataType(revitParams);
                            switch (dataType)
                            {
                                case ParameterType.Bool:
                                    revitApiParameterValue = GetIntParameterValue<bool>(revitParams);
                                    break;
                                case ParameterType.String:
                                    revitApiParameterValue = GetIntParameterValue<string>(revitParams);
                                    break;
                                case ParameterType.Int64:
                                    revitApiParameterValue = GetIntParameterValue<long>(revitParams);
                                    break;
                                case ParameterType.Float64:
                                    revitApiParameterValue = GetIntParameterValue<double>(revitParams);
                                    break;
                                default:
                                    return null;
                            }
                        }
                        break;
                    case StorageType.None:
                        // None, String and any other storage are read as strings.
                        revitApiParameterValue = GetParameterValue<string>(revitParams);
                        break;
                    case StorageType.String:
                        revitApiParameterValue = GetParameterValue<string>(revitParams);
                        break;
                    default:
                        revitApiParameterValue = GetParameterValue<string>(revitParams);
                        break;
                }

                try
                {
                    // dynamic == compares at runtime: numbers across numeric types by value,
                    // strings by content; incomparable types, such as string against double,
                    // throw, and the catch below reports the pair as failed.
                    bool isAreParametersSame = dxElementParameterValue == revitApiParameterValue;
                    // For doubles whose DX union reports IsT1, a difference up to 0.0001 counts as
                    // equal; e.g. 3.00005 against 3.0 passes.
                    if (revitParams.StorageType == StorageType.Double && ((dynamic)dxElementParameter.Value).IsT1)
                    {
                        isAreParametersSame = Math.Abs(dxElementParameterValue - revitApiParameterValue) <= tolerance;
                    }

                    if (!isAreParametersSame)
                    {
                        logReport.AppendLine($"{dxElementParameter.SchemaId} failed; value of dxElementParameterValue:  {dxElementParameterValue}" +
                            $" and value of revitApiParameterValue{revitApiParameterValue} ");
                    }
                }
                catch (Exception ex)
                {
                    // A comparison that throws is reported with the same line as a mismatch, and
                    // the exception is logged.
                    logReport.AppendLine($"{dxElementParameter.SchemaId} failed; value of dxElementParameterValue " +
                        $"{dxElementParameterValue} and value of revitApiParameterValue{revitApiParameterValue} ");
                    PluginEntry.Logger?.Error(ex);
                }

            }
            catch (Exception ex)
            {
                // Exceptions while reading values are reported the same way; values not yet read
                // appear empty in the line.
                logReport.AppendLine($"{dxElementParameter.SchemaId} failed; value of dxElementParameterValue " +
                    $"{dxElementParameterValue} and value of revitApiParameterValue{revitApiParameterValue} ");
                PluginEntry.Logger?.Error(ex);
            }
            return logReport.ToString();
        }

        /// <summary>
        /// methods to skip validations for schema Ids that parameters API of Revit get NULL.
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        private bool IsSkipValidationForParameter(string typeId)
        {
            // Five ids are skipped in every run and five more only in load runs; matching is by
            // exact string, so another version suffix is not skipped.
            if (typeId == "autodesk.revit.parameter:analyticalElementHasAssociation-1.0.0" ||
                typeId == "autodesk.revit.parameter:structuralSectionShape-1.0.0" ||
                typeId == "autodesk.revit.parameter:hostSseCurvedEdgeConditionParam-1.0.0" ||
                typeId == "autodesk.revit.parameter:rbsElecPanelFeedThruLugsParam-1.0.0" ||
                typeId == "autodesk.revit.parameter:rbsElecPanelSubfeedLugsParam-1.0.0" ||
                 (_methodName == "LoadDataExchange" && (typeId == "autodesk.revit.parameter:symbolFamilyNameParam-1.0.0" ||
                 typeId == "autodesk.revit.parameter:sketchPlaneParam-1.0.0" ||
                 typeId == "autodesk.revit.parameter:symbolNameParam-1.0.0" ||
                 typeId == "autodesk.revit.parameter:viewBackClipping-1.0.0" ||
                 typeId == "autodesk.revit.parameter:roofFacesLocation-1.0.0")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// method to get <T> data type value from Revit parameter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private T GetParameterValue<T>(Parameter parameter)
        {
            // Reads a Revit parameter as T through object casts; T must equal the runtime type or
            // the cast throws, e.g. a String parameter read as double.
            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    // Double storage gives the value in Forge storage units.
                    return (T)(object)parameter.AsDoubleInForgeStorageUnit();
                case StorageType.Integer:
                    var dataType = GetIntParameterDataType(parameter);
                    switch (dataType)
                    {
                        case ParameterType.Bool:
                            return (T)(object)GetIntParameterValue<bool>(parameter);
                        case ParameterType.String:
                            return (T)(object)GetIntParameterValue<string>(parameter);
                        case ParameterType.Int64:
                            return (T)(object)GetIntParameterValue<long>(parameter);
                        case ParameterType.Float64:
                            return (T)(object)GetIntParameterValue<double>(parameter);
                        default:
                            return default(T);
                    }
                case StorageType.None:
                    // None storage has no stored value, so the display string is returned.
                    return (T)(object)parameter.AsValueString();
                case StorageType.ElementId:
                    // ElementId storage becomes the id's numeric value as text.
                    return (T)(object)parameter.AsElementId().Value.ToString();
                case StorageType.String:
                    return (T)(object)parameter.AsString();
                default:
                    // Any other storage gives default(T), which is null for string.
                    return default(T);
            }
        }

        /// <summary>
        /// method to get Parameter data type 
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private ParameterType GetIntParameterDataType(Parameter parameter)
        {
            // Classifies an integer-stored parameter by its data type TypeId; an empty TypeId
            // counts as Int64.
            string typeId = parameter.Definition.GetDataType().TypeId;
            if (string.IsNullOrEmpty(typeId))
            {
                return ParameterType.Int64;
            }

            // Takes the text between the first ':' and the following '-'; e.g.
            // "autodesk.spec:spec.bool-1.0.0" gives "spec.bool". A TypeId without ':' throws here,
            // and the callers' catches report the parameter as failed.
            var dataTypeName = typeId.Split(':')[1].Split('-')[0];

            if (dataTypeName == "spec.bool")
            {
                return ParameterType.Bool;
            }
            else if (dataTypeName == "spec.int64")
            {
                return ParameterType.Int64;
            }
            else if (dataTypeName == "spec.measurable")
            {

                return ParameterType.Float64;
            }
            else if (!dataTypeName.Contains("spec") && (parameter.StorageType == StorageType.Integer))
            {
                return ParameterType.Int64;
            }
            return ParameterType.String;
        }

        /// <summary>
        /// method to get integer paramter values 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private T GetIntParameterValue<T>(Parameter parameter)
        {
            // Follows the same classification as GetIntParameterDataType and returns the value in
            // the type it implies; T must match or the cast throws.
            var typeId = parameter.Definition.GetDataType().TypeId;
            if (string.IsNullOrEmpty(typeId))
            {
                return (T)(object)(long)parameter.AsInteger();
            }

            var dataTypeName = typeId.Split(':')[1].Split('-')[0];

            if (dataTypeName == "spec.bool")
            {
                // Any nonzero integer is true.
                return (T)(object)(parameter.AsInteger() != 0);
            }
            else if (dataTypeName == "spec.int64")
            {

                T output;
                try
                {
                    // ChangeType yields a boxed long; when T is long the cast succeeds, and when T
                    // is double it throws and the catch converts to double instead. Example:
                    // AsInteger 5 read as double gives 5.0.
                    output = (T)Convert.ChangeType(parameter.AsInteger(), typeof(long));
                }
                catch (Exception ex)
                {

                    output = (T)Convert.ChangeType(parameter.AsInteger(), typeof(double));
                }

                return output;
            }
            else if (dataTypeName == "spec.measurable")
            {
                // Measurable specs are read with AsDouble.
                return (T)(object)Convert.ToDouble(parameter.AsDouble());

            }
            else if (!dataTypeName.Contains("spec") && (parameter.StorageType == StorageType.Integer))
            {
                return (T)(object)(long)parameter.AsInteger();
            }
            // Any remaining spec uses the display string.
            return (T)(object)parameter.AsValueString();
        }

        /// <summary>
        /// Create-run check that the DX element's name, category, type name and family match the
        /// Revit instance and its type; each mismatch adds one line.
        /// </summary>
        private string ValidateElement(HarnessRequest request, Autodesk.DataExchange.DataModels.Element dxElement,
            Element revitElement, Element revitTypeElement)
        {
            StringBuilder elementErrors = new StringBuilder();
            if (!string.Equals(dxElement.Name, revitElement?.Name))
            {
                string message = $"Element name is not same: Revit Element Id:{revitElement.Id},DXElement Id : {dxElement.Id},Revit Element Name: {revitElement.Name},DXElement Name : {dxElement.Name}";
                elementErrors.AppendLine(message);
                SendMessageToTestHarness(request, message).ConfigureAwait(false);
            }

            // The category is compared by the Revit category's name.
            if (!string.Equals(dxElement.Category, revitElement?.Category.Name))
            {
                var msg = $"Element Category is not same: Revit Element Id:{revitElement.Id},DXElement Id : {dxElement.Id},Revit Element Name: {revitElement.Name}," +
                    $"DXElement Name : {dxElement.Name},Revit Element Catogory Name: {revitElement?.Category.Name},DXElement Catogory : {dxElement.Category}";
                elementErrors.AppendLine(msg);
            }

            // Without a type element, type name and family are not compared.
            if (revitTypeElement is not null)
            {
                if (!string.Equals(dxElement.Type, revitTypeElement?.Name))
                {
                    var msg = $"Element Type is not same:Revit Element Id:{revitElement.Id},DXElement Id : {dxElement.Id},Revit Element Name: {revitElement.Name},DXElement Name : {dxElement.Name},Revit Element Type Name: {revitTypeElement?.Name},DXElement Type : {dxElement.Type}, " +
                        $"Revit TypeElement Name:{revitTypeElement.Name}, DXElement Type :{dxElement.Type}, Revit Type Element ID: {revitElement.GetTypeId()}";
                    elementErrors.AppendLine(msg);
                }
                // Only ElementType has a family name; any other type element gives null, which
                // passes only when the DX family is also null.
                var revitFamilyName= (revitTypeElement as ElementType)?.FamilyName;
                if (!string.Equals(dxElement.Family, revitFamilyName))
                {
                    var msg = $"Element Family is not same: Revit Element Id: {revitElement.Id},DXElement Id : {dxElement.Id},Revit Element Name: {revitElement.Name}," +
                        $"DXElement Name : {dxElement.Name},Revit Element Family: {revitFamilyName},DXElement Family : {dxElement.Family}, " +
                    $"Revit TypeElement Name:{revitTypeElement.Name}, DXElement Type :{dxElement.Type}, Revit Type Element ID: {revitElement.GetTypeId()}";
                    elementErrors.AppendLine(msg);
                }
            }

            return elementErrors.ToString();
        }

        /// <summary>
        /// Returns the geometry assets directly contained in the element's first design asset, plus
        /// those contained in design assets aggregated under the InstanceAssets of any of its
        /// design assets. Only geometry with exactly one parent is taken.
        /// </summary>
        private IEnumerable<GeometryAsset> GetGeometryAssets(Autodesk.DataExchange.DataModels.Element dxElement)
        {
            var designAssets =
                ((Node)dxElement.Asset).ChildNodes.Where(item => item.Relationship is not MetadataRelationship).Select(
                    item => item.Node).OfType<DesignAsset>();
            // Null is returned when the element has no design asset; ValidateGeometry treats that
            // as no geometry.
            var instanceDesignAsset = designAssets.FirstOrDefault();
            if (instanceDesignAsset != null)
            {
                // Only ContainmentRelationship children are taken; geometry with several parents
                // is left out.
                List<GeometryAsset> geometryAssets = ((Node)instanceDesignAsset).ChildNodes.Where(
                            nodeRel => nodeRel.Relationship is ContainmentRelationship)
                        .Select(item => item.Node).OfType<GeometryAsset>().Where(asset => ((Node)asset).Parent.Count() == 1).ToList();

                // Follows design asset, then InstanceAsset, then aggregated design asset, then
                // contained geometry, to collect geometry carried by nested instances.
                var instanceGeometryAssets = designAssets.SelectMany(da => ((Node)da).GetChildrenByType<InstanceAsset>())
                    .SelectMany(ia => ((Node)ia).ChildNodes.Where(item => item.Relationship is AggregationRelationship).Select(item => item.Node).OfType<DesignAsset>())
                    .SelectMany(instanceDesignAsset => ((Node)instanceDesignAsset).ChildNodes.Where(
                        nodeRel => nodeRel.Relationship is ContainmentRelationship)
                        .Select(item => item.Node).OfType<GeometryAsset>().Where(asset => ((Node)asset).Parent.Count() == 1));
                geometryAssets.AddRange(instanceGeometryAssets);
                return geometryAssets;

            }

            return null;
        }

        private bool CompareGeometryTypes(List<GeometryObject> revitGeometries,
            IEnumerable<GeometryAsset> dxElementGeometries)
        {
            int revitBrepGeometries = revitGeometries.Where(x => x is Solid).Count();
            int revitMeshGeometries = revitGeometries.Where(x => x is Mesh).Count();
            int revitPrimitiveGeometries = revitGeometries.Where(x => x is Curve).Count();

            int dxElementBrepGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat == GeometryFormat.Brep).Count();
            int dxElementMeshGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat == GeometryFormat.Mesh).Count();
            int dxElementPrimitiveGeometries = dxElementGeometries.Where(x => x.Geometry.Geometry.GeometryFormat != GeometryFormat.Brep && x.Geometry.Geometry.GeometryFormat != GeometryFormat.Mesh).Count();

            return revitBrepGeometries == dxElementBrepGeometries
                   && revitMeshGeometries == dxElementMeshGeometries
                   && revitPrimitiveGeometries == dxElementPrimitiveGeometries;
        }

        /// <summary>
        /// True when the DX transform is exactly identity, when the first Revit instance transform
        /// is identity, or when the Revit transform or its inverse matches the DX matrix; an
        /// exception is logged and counts as a mismatch.
        /// </summary>
        private bool CompareGeometryTransformation(List<GeometryInstance> revitElementGeometryInstance,
            Autodesk.DataExchange.DataModels.Element dxElement)
        {
            try
            {
                var dxElementTransform = dxElement.Transformation;
                // Identity is tested by exact equality, so a near-identity matrix is not
                // short-circuited and goes through the full comparison.
                if (IsDXElementTransformIdentify(dxElementTransform))
                {
                    return true;
                }
                // Only the first geometry instance is used; ValidateTransformation calls this only
                // when there is at least one.
                var revitGeometryInstanceTransform = revitElementGeometryInstance.FirstOrDefault().Transform;
                // An identity Revit transform passes whatever the DX matrix holds.
                if (revitGeometryInstanceTransform.IsIdentity)
                {
                    return true;
                }

                if (CompareTransformWithMatrix(revitGeometryInstanceTransform, dxElementTransform))
                    return true;

                // The second attempt compares the inverse transform against the same matrix.
                if (CompareTransformWithMatrix(revitGeometryInstanceTransform.Inverse, dxElementTransform, revitGeometryInstanceTransform.Origin))
                    return true;

            }
            catch (Exception ex)
            {
                PluginEntry.Logger?.Error("dxElement:" + dxElement.Id + " Name: " + dxElement.Name + ex.Message, "CompareGeometryTransformation");
            }
            return false;
        }


        /// <summary>
        /// checks if dx element transform matrix is identify matrix or not 
        /// </summary>
        /// <param name="dxElementTransform"></param>
        /// <returns></returns>
        private bool IsDXElementTransformIdentify(Autodesk.DataExchange.Models.Components.Transformation dxElementTransform)
        {
            // All sixteen entries must equal the identity values exactly; no tolerance applies.
            if (dxElementTransform.Matrix.M11 == 1.0 && dxElementTransform.Matrix.M12 == 0.0 && dxElementTransform.Matrix.M13 == 0.0 &&
                dxElementTransform.Matrix.M14 == 0.0 && dxElementTransform.Matrix.M21 == 0.0 && dxElementTransform.Matrix.M22 == 1.0 &&
                dxElementTransform.Matrix.M23 == 0.0 && dxElementTransform.Matrix.M24 == 0.0 && dxElementTransform.Matrix.M31 == 0.0 &&
                dxElementTransform.Matrix.M32 == 0.0 && dxElementTransform.Matrix.M33 == 1.0 && dxElementTransform.Matrix.M34 == 0.0 &&
                dxElementTransform.Matrix.M41 == 0.0 && dxElementTransform.Matrix.M42 == 0.0 && dxElementTransform.Matrix.M43 == 0.0 &&
                dxElementTransform.Matrix.M44 == 1.0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches when translation, scale and rotation all agree. Each origin component is
        /// multiplied by the length of the matching basis before the translations are compared.
        /// Scale is compared through basis lengths, and rotation through normalized bases of the
        /// transform or of its inverse. Matrix rows hold the bases (M11 to M13 for X), and M14,
        /// M24, M34 hold the translation.
        /// </summary>
        public bool CompareTransformWithMatrix(Transform revitTransform, Autodesk.DataExchange.Models.Components.Transformation dxElementTransform, XYZ origin = null)
        {
            if (origin == null)
            {
                origin = revitTransform.Origin;
            }

            var translation = revitTransform.Origin;
            var basisX = revitTransform.BasisX;
            var basisY = revitTransform.BasisY;
            var basisZ = revitTransform.BasisZ;

            // The length of each basis vector is that axis's scale.
            var scaleX = basisX.GetLength();
            var scaleY = basisY.GetLength();
            var scaleZ = basisZ.GetLength();

            // Example: bases of length 2 and origin (1, 0.5, 0) give (2, 1, 0), which must match
            // M14, M24, M34 within 0.001 per component.
            var scaledTranslation = new XYZ(translation.X * scaleX, translation.Y * scaleY, translation.Z * scaleZ);

            // A conformal Revit transform has orthogonal bases of equal length; for those only the
            // mean scale is compared.
            var isUniformScale = revitTransform.IsConformal;


            var dxTransform = dxElementTransform.Matrix;
            XYZ matrixTranslation = new XYZ(dxTransform.M14, dxTransform.M24, dxTransform.M34);
            XYZ matrixBasisX = new XYZ(dxTransform.M11, dxTransform.M12, dxTransform.M13);
            XYZ matrixBasisY = new XYZ(dxTransform.M21, dxTransform.M22, dxTransform.M23);
            XYZ matrixBasisZ = new XYZ(dxTransform.M31, dxTransform.M32, dxTransform.M33);

            var matrixScaleX = matrixBasisX.GetLength();
            var matrixScaleY = matrixBasisY.GetLength();
            var matrixScaleZ = matrixBasisZ.GetLength();

            bool isEqualTranslation = IsSame(scaledTranslation, matrixTranslation);

            bool isEqualScale = false;

            if (isUniformScale)
            {
                // Example: Revit scales 2, 2, 2 against matrix scales of 2.00003 each give means 2
                // and 2.00003, a difference below 0.0001, so scale passes.
                var uniformScale = (scaleX + scaleY + scaleZ) / 3;
                var matrixUniformScale = (matrixScaleX + matrixScaleY + matrixScaleZ) / 3;
                isEqualScale = Math.Abs(uniformScale - matrixUniformScale) < tolerance;
            }
            else
            {
                // Otherwise each axis scale must match within 0.0001 on its own.
                isEqualScale = (Math.Abs(scaleX - matrixScaleX) < tolerance && Math.Abs(scaleY - matrixScaleY) < tolerance && Math.Abs(scaleZ - matrixScaleZ) < tolerance);
            }

            var bX = basisX.Normalize();
            var bY = basisY.Normalize();
            var bZ = basisZ.Normalize();

            var mbX = matrixBasisX.Normalize();
            var mbY = matrixBasisY.Normalize();
            var mbZ = matrixBasisZ.Normalize();

            // Directions are compared after normalizing, so scale does not affect the rotation
            // test.
            bool isEqualRotation = (IsSame(bX, mbX) && IsSame(bY, mbY) && IsSame(bZ, mbZ));

            bool isEqualInverseRotation = false;

            // For a pure rotation the inverse equals the transpose, so this also accepts a DX
            // matrix whose bases appear as columns rather than rows.
            var revitInverseTransformation = revitTransform.Inverse;
            if (revitInverseTransformation != null)
            {
                var ribX = revitInverseTransformation.BasisX.Normalize();
                var ribY = revitInverseTransformation.BasisY.Normalize();
                var ribZ = revitInverseTransformation.BasisZ.Normalize();

                var mbbX = matrixBasisX.Normalize();
                var mbbY = matrixBasisY.Normalize();
                var mbbZ = matrixBasisZ.Normalize();

                isEqualInverseRotation = (IsSame(ribX, mbbX) && IsSame(ribY, mbbY) && IsSame(ribZ, mbbZ));
            }

            // Translation and scale must both match; rotation may match directly or through the
            // inverse.
            return isEqualTranslation && isEqualScale && (isEqualRotation || isEqualInverseRotation);
        }

        /// <summary>
        /// Component-wise closeness with strict &lt; 0.001; used for translations and unit
        /// directions alike.
        /// </summary>
        private bool IsSame(XYZ scaledTranslation, XYZ matrixTranslation)
        {
            return Math.Abs(scaledTranslation.X - matrixTranslation.X) < transformationTolerance && Math.Abs(scaledTranslation.Y - matrixTranslation.Y) < transformationTolerance && Math.Abs(scaledTranslation.Z - matrixTranslation.Z) < transformationTolerance;
        }

        /// <summary>
        /// Value kinds for integer-stored parameters; GetIntParameterDataType picks one, and
        /// CompareParameter and GetParameterValue use it to choose the conversion.
        /// </summary>
        private enum ParameterType
        {
            Bool,
            String,
            Int64,
            Float64
        }
    }
}
