/*
 * Exposes geometry conversion and inspection as gRPC calls. It maps protobuf requests onto two
 * lazily created native clients: a conversion client for file and exchange sources, and an SDK
 * client for asset batches. Their results are mapped back into response messages. Every handler
 * except Ping, Shutdown and CancelTranslation runs through Execute, which holds one lock for the
 * whole call, so those RPCs run one at a time against shared client state whose settings carry
 * over from call to call. Execute also installs a per-call cancellation source that
 * CancelTranslation can trigger, and turns any exception into the RPC's own failure response
 * instead of a gRPC error.
 */
using Autodesk.GeometryUtilitiesService.Grpc;
using Autodesk.GeometryUtilitiesService.Services.Helpers;
using Autodesk.GeometryUtilitiesService.Services.Handlers;
using Grpc.Core;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using GeometryUtilities = Autodesk.GeometryUtilities;

namespace Autodesk.GeometryUtilitiesService.Services
{
    /// <summary>
    /// Overrides the generated gRPC base class. Each override returns an already completed task,
    /// because Execute runs the work synchronously on the calling gRPC thread while holding the
    /// lock, rather than awaiting anything.
    /// </summary>
    public class GeometryUtilitiesServiceImpl : Grpc.GeometryUtilitiesService.GeometryUtilitiesServiceBase
    {
        private readonly IHostApplicationLifetime _lifetime;
        private readonly ILogger<GeometryUtilitiesServiceImpl> _logger;
        /// <summary>
        /// Reported by Ping in every health reply; no other method here reads it.
        /// </summary>
        private const string Version = "1.0.0";

        // Per-request cancellation: replaced at the start of each cancellable RPC.
        private volatile CancellationTokenSource? _activeCts;
        /// <summary>
        /// Held by Execute for the whole body of an RPC, so at most one Execute-based call touches
        /// the clients at a time. Later callers block their own gRPC threads until it is released,
        /// while Ping, Shutdown and CancelTranslation never take it.
        /// </summary>
        private readonly System.Threading.Lock _lock = new();

        // The source queries run the translator too, which wants an output folder even when it writes nothing.
        private readonly Lazy<GeometryUtilities.ConversionAPI.Client> _conversionClient = new(() => new GeometryUtilities.ConversionAPI.Client(Path.GetTempPath()));
        /// <summary>
        /// Built on the first SDK-based call. The default Lazy thread-safety mode creates it only
        /// once even if two threads ask at the same moment, and the same instance is reused
        /// afterwards.
        /// </summary>
        private readonly Lazy<GeometryUtilities.SDK.Client> _sdkClient = new(() => new GeometryUtilities.SDK.Client());
        /// <summary>
        /// Guards only the reading and swapping of _activeCts. It is separate from _lock so
        /// CancelTranslation can reach the current source while a long operation still holds _lock.
        /// </summary>
        private readonly object _ctsLock = new();

        /// <summary>
        /// Creates a new gRPC service implementation.
        /// </summary>
        /// <param name="lifetime">Host application lifetime, used by Shutdown to trigger graceful shutdown.</param>
        /// <param name="logger">Logger.</param>
        public GeometryUtilitiesServiceImpl(
            IHostApplicationLifetime lifetime,
            ILogger<GeometryUtilitiesServiceImpl> logger)
        {
            _lifetime = lifetime;
            _logger = logger;
        }

        /// <summary>
        /// Both properties create their client on first access and then return the same instance to
        /// every RPC on this service object. Context settings written by one call are therefore
        /// still present for the next.
        /// </summary>
        private GeometryUtilities.ConversionAPI.Client ConversionClient => _conversionClient.Value;
        private GeometryUtilities.SDK.Client SDKClient => _sdkClient.Value;

        // ==================== Conversion RPCs ====================

        /// <summary>
        /// Converts one or more sources to the specified output formats.
        /// </summary>
        public override Task<ConvertSourcesResponse> ConvertSources(ConvertSourcesRequest request, ServerCallContext context)
        {
            // Exchange specs are collected and sent to the conversion client in one batch after
            // the loop, while asset specs are translated as soon as they are met. As a result, all
            // asset results come before any exchange result in the response, whatever the request
            // order.
            return Execute(ct =>
            {
                // Stays true even when individual conversions fail; the outcome of each item is
                // carried in its own ConversionResult, not in this flag.
                var response = new ConvertSourcesResponse { Success = true };
                var specs = new List<GeometryUtilities.ConversionAPI.ConversionSpec>();
                // Grows in step with specs, one entry per exchange spec. Because only empty
                // strings are ever added, every exchange result below ends up with an empty
                // AssetId, whichever branch of the index check is taken.
                var specIds = new List<string>(); // parallel list of Specification Ids

                foreach (var specItem in request.Specs)
                {
                    // Items whose oneof is unset match neither case and are skipped silently,
                    // producing no result entry at all.
                    switch (specItem.SpecCase)
                    {
                        // The target format goes through ConvertDataFormat, so an unset or
                        // unmapped value is requested as STEP.
                        case ConversionSpecItem.SpecOneofCase.ExchangeSpec:
                            specs.Add(new GeometryUtilities.ConversionAPI.ExchangeConversionSpec
                            {
                                Exchange = new GeometryUtilities.ConversionAPI.Exchange
                                {
                                    CollectionId = specItem.ExchangeSpec.Exchange.CollectionId,
                                    ExchangeId = specItem.ExchangeSpec.Exchange.ExchangeId,
                                    AccessToken = specItem.ExchangeSpec.Exchange.AccessToken
                                },
                                TargetFormat = ConvertDataFormat(specItem.ExchangeSpec.TargetFormat)
                            });
                            specIds.Add(string.Empty); // Exchange specs don't have asset IDs in the protobuf
                            break;
                        case ConversionSpecItem.SpecOneofCase.AssetSpec:
                            // A new handler is built for each asset spec, but every one shares the
                            // single SDK client, so their context changes touch the same object.
                            var handler = new GeometryTranslationHandler(this.SDKClient, _logger);
                            // The handler receives the request context and the cancellation token
                            // along with the assets, and its results are copied field by field
                            // into ConversionResult messages below.
                            var sdkResults = handler.ProcessBatch(specItem.AssetSpec.Assets, request.Context, ct);
                            foreach (var sdkResult in sdkResults)
                            {
                                response.Results.Add(new ConversionResult
                                {
                                    AssetId = sdkResult.Id,
                                    Success = sdkResult.Success,
                                    OutputPath = sdkResult.OutputPath,
                                    ErrorMessage = sdkResult.ErrorMessage,
                                    IsMesh = sdkResult.IsMesh,
                                    MeshFilePath = sdkResult.MeshFilePath
                                });
                            }
                            break;
                    }
                }

                // Checked after all asset batches have run, so a cancel that arrives during them
                // skips the exchange conversion entirely and the call returns the cancelled
                // response.
                ct.ThrowIfCancellationRequested();

                if (specs.Count > 0)
                {
                    var conversionClient = this.ConversionClient;
                    // Writes the request settings onto the shared client before converting. A null
                    // context leaves whatever an earlier call, such as a download RPC, already
                    // set.
                    ApplyContext(conversionClient, request.Context);

                    // ToList fixes the results in one list, so the count and indexing below work
                    // on a single snapshot. Cancellation is only checked again after the whole
                    // batch returns.
                    var targetSpecs = conversionClient.ConvertSources(specs).ToList();
                    ct.ThrowIfCancellationRequested();

                    for (int i = 0; i < targetSpecs.Count; i++)
                    {
                        var conversionResult = new ConversionResult();

                        // Pair with Asset Id or Specification Id from request
                        conversionResult.AssetId = i < specIds.Count ? specIds[i] : string.Empty;

                        // Only file targets carry a status and a path. Any other target type is
                        // reported as a failed entry with a fixed message.
                        if (targetSpecs[i] is GeometryUtilities.ConversionAPI.FileTargetSpec fileTarget)
                        {
                            // Success is true only for Succeeded. Status goes through
                            // ConvertStatus, which turns anything other than Succeeded or Failed
                            // into Unknown, so Success false with Status Unknown is possible.
                            conversionResult.Success = fileTarget.Status == GeometryUtilities.ConversionAPI.ConversionStatus.Succeeded;
                            conversionResult.Status = ConvertStatus(fileTarget.Status);
                            conversionResult.OutputPath = fileTarget.Path ?? string.Empty;

                            // Reads body info back from the written output and copies the target's
                            // styles onto the result; see PopulateBodyInfo for how failures there
                            // are absorbed.
                            PopulateBodyInfoFromTarget(conversionResult, fileTarget, conversionClient);

                            // An OBJ output with a non-empty path is flagged as a mesh, and
                            // MeshFilePath is set to the same path as OutputPath.
                            if (fileTarget.TargetFormat == GeometryUtilities.ConversionAPI.DataFormat.OBJ &&
                                !string.IsNullOrEmpty(fileTarget.Path))
                            {
                                conversionResult.IsMesh = true;
                                conversionResult.MeshFilePath = fileTarget.Path;
                            }
                        }
                        else
                        {
                            // Reported as Failed, not Unknown, because the result cannot be read
                            // at all without a file target.
                            conversionResult.Success = false;
                            conversionResult.Status = ConversionStatus.Failed;
                            conversionResult.ErrorMessage = "Unknown target spec type";
                        }

                        response.Results.Add(conversionResult);
                    }
                }
                return response;
            },
            ex => new ConvertSourcesResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Returns the number of bodies in a source file.
        /// </summary>
        public override Task<SourceBodyCountResponse> GetSourceBodyCount(SourceBodyCountRequest request, ServerCallContext context)
        {
            // There is no token check inside this action. The query cannot be interrupted once it
            // starts; it is only skipped if the call was already cancelled when Execute checked
            // before invoking it.
            return Execute(ct =>
            {
                // Only needs the conversion client — no SDK state.
                var conversionClient = this.ConversionClient;
                var sourceSpec = new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = request.FilePath };
                // The count comes straight from the client for a single file, with no check that
                // the path exists; a missing file surfaces through whatever the client throws.
                int bodyCount = conversionClient.SourceBodyCount(sourceSpec);
                return new SourceBodyCountResponse { Success = true, BodyCount = bodyCount };
            },
            ex => new SourceBodyCountResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Returns body information for a source file.
        /// </summary>
        public override Task<SourceBodyInfoResponse> GetSourceBodyInfo(SourceBodyInfoRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                var sourceSpec = new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = request.FilePath };
                var response = new SourceBodyInfoResponse { Success = true };
                // Each body becomes an id plus the integer value of its type through
                // ToBodyInfoMsg, with a null id sent as empty.
                response.BodyInfoList.AddRange(this.ConversionClient.SourceBodyInfo(sourceSpec).Select(ToBodyInfoMsg));
                return response;
            },
            ex => new SourceBodyInfoResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Returns style information for a source file.
        /// </summary>
        public override Task<StylesInfoResponse> GetStylesInfo(StylesInfoRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                var sourceSpec = new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = request.FilePath };
                var response = new StylesInfoResponse { Success = true };
                // ToStyleInfoMsg fills any missing colour channel with 0 and a missing alpha with
                // 255, and a missing transparency with 0.
                response.Styles.AddRange(this.ConversionClient.GetStylesInfo(sourceSpec).Select(ToStyleInfoMsg));
                return response;
            },
            ex => new StylesInfoResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Returns metadata about a source file.
        /// </summary>
        public override Task<SourceInfoResponse> GetSourceInfo(SourceInfoRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // One file spec is built per requested path, and all of them are queried in a
                // single client call rather than one call per file.
                var sourceSpecs = request.FilePaths.Select(path => new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = path }).ToList();
                var response = new SourceInfoResponse { Success = true };
                foreach (var info in this.ConversionClient.SourceInfo(sourceSpecs))
                {
                    // Each entry is labelled with the path reported back by the client, or empty
                    // when that path is null, instead of being matched to the request by position.
                    var infoMsg = new FileSourceInfoMsg { FilePath = info.SourceSpec.Path ?? string.Empty };
                    infoMsg.BodyInfoList.AddRange(info.BodyInfo.Select(ToBodyInfoMsg));
                    infoMsg.Styles.AddRange(info.StyleInfo.Select(ToStyleInfoMsg));
                    response.SourceInfos.Add(infoMsg);
                }
                return response;
            },
            ex => new SourceInfoResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        // ==================== SDK RPCs ====================

        /// <summary>
        /// Converts assets to internal mesh representation.
        /// </summary>
        public override Task<GeometriesToInternalResponse> GeometriesToInternal(GeometriesToInternalRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                var sdkClient = this.SDKClient;
                var handler = new GeometryTranslationHandler(sdkClient, _logger);
                // Uses the same handler as the asset branch of ConvertSources, so both RPCs share
                // one translation path and the one SDK client.
                var results = handler.ProcessBatch(request.Assets, request.Context, ct);

                var response = new GeometriesToInternalResponse { Success = true };
                // The handler's results are already response messages and are appended in the
                // order it returns them, without any re-sorting by request position.
                response.Results.AddRange(results);
                return response;
            },
            ex => new GeometriesToInternalResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Converts mesh assets to specified output format.
        /// </summary>
        public override Task<InternalToGeometriesResponse> InternalToGeometries(InternalToGeometriesRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // The folder name is gus-itg- followed by the first eight characters of a fresh
                // GUID. The N format has no dashes, so e.g. gus-itg-3f2a9c01 is eight hex digits.
                // A new folder per call keeps the staged inputs and outputs of separate calls
                // apart.
                string shortOutputDir = Path.Combine(
                    Path.GetTempPath(), "gus-itg-" + Guid.NewGuid().ToString("N")[..8]);
                Directory.CreateDirectory(shortOutputDir);

                // Writes any inline ttmesh bytes into the new folder and otherwise points at the
                // caller's file path. It must run before the SDK call, which reads every input
                // from disk.
                var sdkAssets = BuildSDKAssetInfosForLoad(request.Assets, shortOutputDir);

                // When wantInMemoryMesh is set, keep a lookup from asset id to the
                // staged ttmesh path so we can load the mesh below and serialize it
                // back into ResultMeshData.
                bool wantInMemoryMesh = request.Context?.WantInMemoryMesh ?? false;
                Dictionary<string, string>? ttmeshInputPaths = null;
                // The lookup rebuilds the same id plus .ttmesh path that BuildSDKAssetInfosForLoad
                // writes, so the fallback below can find the staged file. With duplicate ids, the
                // last asset wins.
                if (wantInMemoryMesh)
                {
                    ttmeshInputPaths = new Dictionary<string, string>(sdkAssets.Count);
                    for (int i = 0; i < request.Assets.Count; i++)
                    {
                        var ai = request.Assets[i];
                        if (ai.TtmeshBytes is not null && !ai.TtmeshBytes.IsEmpty)
                        {
                            ttmeshInputPaths[ai.Id ?? string.Empty] =
                                Path.Combine(shortOutputDir, ai.Id + ".ttmesh");
                        }
                    }
                }

                // Cloning leaves the caller's request message untouched while redirecting output
                // into the temp folder. With no context at all, nothing is applied and the SDK
                // client keeps the settings from earlier calls.
                ConversionContext? sdkContext = request.Context?.Clone();
                if (sdkContext is not null) sdkContext.OutputDirectory = shortOutputDir;
                ApplySDKContext(SDKClient, sdkContext ?? request.Context);

                // Materialised before the parallel loop so it can be partitioned safely.
                // Cancellation is checked only after the whole SDK call has returned.
                var sdkResults = SDKClient.InternalToGeometries(sdkAssets).ToList();
                ct.ThrowIfCancellationRequested();

                // One slot per input asset, filled by request position, so the response follows
                // request order rather than the order the SDK returned results.
                var results = new AssetResultMsg[sdkAssets.Count];

                // Build lookup dictionary for O(1) access instead of per-result loop
                var idToIndex = new Dictionary<string, int>(request.Assets.Count);
                // Maps each id to its position. With duplicates the last index wins: ids a, b, a
                // give a→2 and b→1, so slot 0 is never filled and is dropped below.
                for (int i = 0; i < request.Assets.Count; i++)
                {
                    idToIndex[request.Assets[i].Id ?? string.Empty] = i;
                }

                // Each iteration writes only its own slot of results, and the two dictionaries are
                // only read here, so the loop needs no locking of its own.
                System.Threading.Tasks.Parallel.ForEach(sdkResults, sdkResult =>
                {
                    var resultId = sdkResult.Id ?? string.Empty;
                    // Results whose id matches no request asset are discarded without any log
                    // entry.
                    if (!idToIndex.TryGetValue(resultId, out int index))
                    {
                        return;
                    }

                    var resultMsg = new AssetResultMsg
                    {
                        Id = resultId,
                        Success = sdkResult.IsSuccessfullyTranslated,
                        OutputPath = sdkResult.OutputPath ?? string.Empty,
                        ErrorMessage = sdkResult.TranslationErrorMessage ?? string.Empty
                    };

                    GeometryUtilities.MeshAPI.Mesh? ownedMesh = null;

                    // A mesh returned directly by the SDK takes precedence. The staged-file
                    // fallback is tried only when in-memory data was requested and the staged file
                    // still exists.
                    if (sdkResult.Geometry is GeometryUtilities.MeshAPI.Mesh mesh)
                    {
                        ownedMesh = mesh;
                    }
                    else if (wantInMemoryMesh
                             && ttmeshInputPaths is not null
                             && ttmeshInputPaths.TryGetValue(resultId, out var ttmeshPath)
                             && File.Exists(ttmeshPath))
                    {
                        // SDK returned AssetInfo without a Mesh geometry — load the
                        // mesh back from the staged ttmesh and serialize that.
                        try
                        {
                            // ReadFrom takes an array of paths and returns a keyed collection.
                            // Only the first loaded mesh is used, and an empty collection leaves
                            // ownedMesh null.
                            var loaded = GeometryUtilities.MeshAPI.MeshIO.ReadFrom(new[] { ttmeshPath });
                            if (loaded is not null && loaded.Count > 0)
                            {
                                ownedMesh = loaded.Values.First();
                            }
                        }
                        catch (Exception readEx)
                        {
                            // A read failure only logs a warning. The result is still returned
                            // with its SDK fields, just without mesh data.
                            _logger?.LogWarning(readEx,
                                "Failed to read ttmesh fallback for asset {AssetId}", resultId);
                        }
                    }

                    if (ownedMesh is not null)
                    {
                        {
                            // Only the first style is examined. When it is a body colour, its
                            // diffuse RGBA is copied onto the mesh before serialization, so the
                            // serialized data carries that colour.
                            var sdkStyles = sdkResult.Styles?.FirstOrDefault();
                            if (sdkStyles is not null && sdkStyles.UsedFor == GeometryUtilities.PrimitivesAPI.ColorSourceType.BODY_COLOR)
                            {
                                var c = sdkStyles.DiffuseColor;
                                ownedMesh.MeshColor = new GeometryUtilities.PrimitivesAPI.Color(c.Red, c.Green, c.Blue, c.Alpha);
                            }
                        }
                        // IsMesh is set whenever a mesh was found, even when the caller did not
                        // ask for the mesh bytes.
                        resultMsg.IsMesh = true;
                        if (wantInMemoryMesh)
                        {
                            // Serialized after the colour has been applied, so the message
                            // reflects the recoloured mesh.
                            resultMsg.ResultMeshData = MeshHelpers.SerializeMeshToMsg(ownedMesh);
                        }
                    }

                    // Both helpers append to the message. PopulateStylesFromSDKResult adds one
                    // body per style only when the SDK result itself holds a Mesh, not for a mesh
                    // loaded from the staged file.
                    PopulateBodyInfoFromSDKResult(resultMsg, sdkResult);
                    PopulateStylesFromSDKResult(resultMsg, sdkResult);

                    results[index] = resultMsg;
                });

                // Success is true even if every asset failed; each failure is reported only inside
                // its own result.
                var response = new InternalToGeometriesResponse { Success = true };
                foreach (var r in results)
                {
                    // Guard against null entries (TryGetValue miss).
                    if (r is not null) response.Results.Add(r);
                }
                return response;
            },
            ex => new InternalToGeometriesResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Downloads Exchange and converts to STEP format.
        /// </summary>
        public override Task<DownloadExchangeAsSTEPResponse> DownloadExchangeAsSTEP(DownloadExchangeAsSTEPRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // These settings are written onto the shared conversion client and stay there
                // after the call. Later calls that go through ApplyContext overwrite only the
                // fields that method sets.
                var conversionClient = this.ConversionClient;

                conversionClient.Context.OutputDirectory = request.OutputPath;
                conversionClient.Context.Logger.LogFile = request.LogFilePath;
                conversionClient.Context.Logger.LogTarget = GeometryUtilities.ConversionAPI.Logger.Target.File;
                conversionClient.Context.Logger.LogLevel = GeometryUtilities.ConversionAPI.Logger.Level.Info;
                conversionClient.Context.RunInParallel = false;
                // Conversion runs sequentially, with the translator file timeout fixed at 7200 in
                // whatever unit the client uses, ignoring any timeout the caller might want.
                conversionClient.Context.TranslatorFileTimeoutPeriod = 7200;

                // Config is optional. Without it, the STEP flatten, protocol and asset-id label
                // settings keep whatever value the client last held.
                if (request.Config is not null)
                {
                    conversionClient.Context.Options.STEP.FlattenAssembly = request.Config.IsFlatStepAssembly;
                    conversionClient.Context.Options.STEP.Protocol = FormatHelpers.ConvertStepProtocol(request.Config.StepProtocol);
                    conversionClient.Context.Options.Exchange.WantAssetIdAsLabel = request.Config.WantAssetIdAsLabel;
                }
                // Exchange parameters are always turned off for STEP output, whether or not a
                // config was sent.
                conversionClient.Context.Options.Exchange.WantParameters = false;

                var exchangeSpec = new GeometryUtilities.ConversionAPI.ExchangeConversionSpec
                {
                    Exchange = new GeometryUtilities.ConversionAPI.Exchange
                    {
                        CollectionId = request.CollectionId,
                        ExchangeId = request.ExchangeId,
                        AccessToken = request.AccessToken
                    },
                    TargetFormat = GeometryUtilities.ConversionAPI.DataFormat.STEP
                };

                // Cancellation is checked before and after the blocking conversion. A cancel
                // issued during it only takes effect once the conversion returns.
                ct.ThrowIfCancellationRequested();
                // The null-conditional lets a null return from the client reach the explicit check
                // below instead of throwing inside ToList.
                var targetSpecs = conversionClient.ConvertSources(new[] { exchangeSpec })?.ToList();
                ct.ThrowIfCancellationRequested();

                // DIAG: log actual raw result shape so sidecar log shows whether
                // the SDK returned null, empty, or an exception-swallowed state.
                _logger.LogInformation("Download STEP raw: targetSpecs null={IsNull} count={Count} firstType={Type}",
                    targetSpecs is null,
                    targetSpecs?.Count ?? -1,
                    targetSpecs?.FirstOrDefault()?.GetType().FullName ?? "(none)");

                if (targetSpecs is null)
                {
                    // Defensive: most of the time the SDK logs its own exception and
                    // returns null. Surface a clear message rather than NRE.
                    return new DownloadExchangeAsSTEPResponse
                    {
                        Success = false,
                        ErrorMessage = "STEP conversion returned no result (SDK likely logged the underlying failure)."
                    };
                }
                // Only the first target is examined. A non-file target, any status other than
                // Succeeded, or an empty path all produce the same failure message.
                if (targetSpecs.FirstOrDefault() is not GeometryUtilities.ConversionAPI.FileTargetSpec fileTarget
                    || fileTarget.Status != GeometryUtilities.ConversionAPI.ConversionStatus.Succeeded
                    || string.IsNullOrEmpty(fileTarget.Path))
                {
                    return new DownloadExchangeAsSTEPResponse
                    {
                        Success = false,
                        ErrorMessage = "STEP conversion failed or output path is invalid"
                    };
                }

                _logger.LogInformation("Download STEP returning path={Path}", fileTarget.Path);
                // Returns the path reported by the target; request.OutputPath was used only as the
                // output directory.
                return new DownloadExchangeAsSTEPResponse { Success = true, OutputFilePath = fileTarget.Path };
            },
            ex => new DownloadExchangeAsSTEPResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Downloads Exchange and converts to IFC format.
        /// </summary>
        public override Task<DownloadExchangeAsIFCResponse> DownloadExchangeAsIFC(DownloadExchangeAsIFCRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                var conversionClient = this.ConversionClient;

                // Same logging, sequencing and timeout settings as the STEP download, again
                // written onto the shared client and left in place afterwards.
                conversionClient.Context.OutputDirectory = request.OutputPath;
                conversionClient.Context.Logger.LogFile = request.LogFilePath;
                conversionClient.Context.Logger.LogTarget = GeometryUtilities.ConversionAPI.Logger.Target.File;
                conversionClient.Context.Logger.LogLevel = GeometryUtilities.ConversionAPI.Logger.Level.Info;
                conversionClient.Context.RunInParallel = false;
                conversionClient.Context.TranslatorFileTimeoutPeriod = 7200;

                // IFC output always requests exchange parameters, enables the IFC
                // parameter-mapping option and converts all geometry to faceted B-rep, none of
                // which depends on the request.
                conversionClient.Context.Options.Exchange.WantParameters = true;
                conversionClient.Context.Options.IFC.UseRevitToIFCParameterMapping = true;
                conversionClient.Context.Options.IFC.GeometryConversion = GeometryUtilities.ConversionAPI.IFCOptions.GeometryConversionEnum.AllToFacetedBRep;

                var exchangeSpec = new GeometryUtilities.ConversionAPI.ExchangeConversionSpec
                {
                    Exchange = new GeometryUtilities.ConversionAPI.Exchange
                    {
                        CollectionId = request.CollectionId,
                        ExchangeId = request.ExchangeId,
                        AccessToken = request.AccessToken
                    },
                    TargetFormat = GeometryUtilities.ConversionAPI.DataFormat.IFC
                };

                ct.ThrowIfCancellationRequested();
                var targetSpecs = conversionClient.ConvertSources(new[] { exchangeSpec });
                // A null return from ConvertSources would make FirstOrDefault throw, which Execute
                // then turns into a failure response carrying that exception's message.
                var fileTarget = targetSpecs.FirstOrDefault() as GeometryUtilities.ConversionAPI.FileTargetSpec;
                ct.ThrowIfCancellationRequested();

                // Any missing file target, unsuccessful status or empty path produces the same
                // fixed failure message.
                if (fileTarget is null || fileTarget.Status != GeometryUtilities.ConversionAPI.ConversionStatus.Succeeded || string.IsNullOrEmpty(fileTarget.Path))
                {
                    return new DownloadExchangeAsIFCResponse { Success = false, ErrorMessage = "IFC conversion failed or output path is invalid" };
                }

                return new DownloadExchangeAsIFCResponse { Success = true, OutputFilePath = fileTarget.Path };
            },
            ex => new DownloadExchangeAsIFCResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Downloads Exchange and converts to OBJ format.
        /// </summary>
        public override Task<DownloadExchangeAsOBJResponse> DownloadExchangeAsOBJ(DownloadExchangeAsOBJRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // This path does not use the conversion client. It drives the translator directly,
                // pointing the producer at the exchange endpoint built from the two ids.
                string apiUrl = BuildExchangeUrl(request.CollectionId, request.ExchangeId);

                var producerOptions = new Autodesk.DesignTranslator.DXProducerOptions
                {
                    Url = apiUrl,
                    AccessToken = request.AccessToken
                };

                var consumerOptions = new Autodesk.DesignTranslator.OBJConsumerOptions
                {
                    OutputFolder = request.OutputPath
                };

                // The translator writes its own log to the requested file; nothing about it is set
                // on the shared clients, so this call leaves their settings unchanged.
                var translator = new Autodesk.DesignTranslator.Translator
                {
                    ProducerOptions = producerOptions,
                    ConsumerOptions = consumerOptions,
                    LogFile = request.LogFilePath
                };

                ct.ThrowIfCancellationRequested();
                // Run blocks until the translation ends. Only a null or empty return string counts
                // as failure, and its content is otherwise ignored.
                string result = translator.Run(false);
                if (string.IsNullOrEmpty(result))
                {
                    // Thrown rather than returned so Execute logs it and builds the failure
                    // response from its message.
                    throw new InvalidOperationException("DesignTranslator.Run() returned empty for OBJ conversion");
                }
                ct.ThrowIfCancellationRequested();

                // Reports the requested output folder, not the path of any file the translator
                // created inside it.
                return new DownloadExchangeAsOBJResponse { Success = true, OutputFilePath = request.OutputPath };
            },
            ex => new DownloadExchangeAsOBJResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Downloads Exchange and converts to SVF format.
        /// </summary>
        public override Task<GenerateSVFViewableResponse> GenerateSVFViewable(GenerateSVFViewableRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // Same producer setup as the OBJ download, with only the consumer type and the
                // optional view data differing.
                string apiUrl = BuildExchangeUrl(request.CollectionId, request.ExchangeId);

                var producerOptions = new Autodesk.DesignTranslator.DXProducerOptions
                {
                    Url = apiUrl,
                    AccessToken = request.AccessToken
                };

                var consumerOptions = new Autodesk.DesignTranslator.SVFConsumerOptions
                {
                    OutputFolder = request.OutputPath
                };

                if (request.ViewData is not null)
                {
                    // Nine floats in a fixed order: world up, then front, then north, each as x,
                    // y, z. It is left unset when the request carries no ViewData.
                    consumerOptions.ViewData = new float[]
                    {
                        request.ViewData.WorldUpX, request.ViewData.WorldUpY, request.ViewData.WorldUpZ,
                        request.ViewData.WorldFrontX, request.ViewData.WorldFrontY, request.ViewData.WorldFrontZ,
                        request.ViewData.WorldNorthX, request.ViewData.WorldNorthY, request.ViewData.WorldNorthZ
                    };
                }

                var translator = new Autodesk.DesignTranslator.Translator
                {
                    ProducerOptions = producerOptions,
                    ConsumerOptions = consumerOptions,
                    LogFile = request.LogFilePath
                };

                ct.ThrowIfCancellationRequested();
                string result = translator.Run(false);
                if (string.IsNullOrEmpty(result))
                {
                    throw new InvalidOperationException("DesignTranslator.Run() returned empty for SVF conversion");
                }
                ct.ThrowIfCancellationRequested();

                // As with OBJ, the returned path is the requested folder rather than a generated
                // file name.
                return new GenerateSVFViewableResponse { Success = true, OutputFilePath = request.OutputPath };
            },
            ex => new GenerateSVFViewableResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        /// <summary>
        /// Converts mesh file to TTMesh format.
        /// </summary>
        public override Task<ConvertSerializedMeshResponse> ConvertSerializedMeshFile(ConvertSerializedMeshRequest request, ServerCallContext context)
        {
            return Execute(ct =>
            {
                // A missing file is answered directly, without touching the client and without
                // logging an error.
                if (!File.Exists(request.MeshFilePath))
                {
                    return new ConvertSerializedMeshResponse
                    {
                        Success = false,
                        ErrorMessage = "Mesh file not found: " + request.MeshFilePath
                    };
                }

                var conversionClient = this.ConversionClient;
                // ApplyContext also returns early on null, so this check only skips the call;
                // without a context, the client keeps earlier settings.
                if (request.Context is not null)
                {
                    ApplyContext(conversionClient, request.Context);
                }

                // The target format goes through ConvertDataFormat, so an unset or unmapped value
                // asks for STEP.
                var assetSpec = new GeometryUtilities.ConversionAPI.AssetConversionSpec
                {
                    Source = new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = request.MeshFilePath },
                    TargetFormat = ConvertDataFormat(request.TargetFormat)
                };

                ct.ThrowIfCancellationRequested();
                var targetSpecs = conversionClient.ConvertSources(new[] { assetSpec });
                var fileTarget = targetSpecs.FirstOrDefault() as GeometryUtilities.ConversionAPI.FileTargetSpec;
                ct.ThrowIfCancellationRequested();

                // Unlike the download RPCs, an empty output path still counts as success here and
                // is returned as an empty string.
                if (fileTarget is null || fileTarget.Status != GeometryUtilities.ConversionAPI.ConversionStatus.Succeeded)
                {
                    return new ConvertSerializedMeshResponse { Success = false, ErrorMessage = "Mesh conversion failed" };
                }

                return new ConvertSerializedMeshResponse
                {
                    Success = true,
                    OutputFilePath = fileTarget.Path ?? string.Empty
                };
            },
            ex => new ConvertSerializedMeshResponse { Success = false, ErrorMessage = ex.Message },
            context);
        }

        // ==================== Service RPCs ====================

        /// <summary>
        /// Health check.
        /// </summary>
        public override Task<PingResponse> Ping(PingRequest request, ServerCallContext context)
        {
            // Lightweight health check - runs on gRPC threadpool without acquiring the global lock.
            // This ensures Ping responses are not delayed by long-running conversion tasks.
            return Task.FromResult(new PingResponse { Healthy = true, Version = Version });
        }

        /// <summary>
        /// Shutdown the server.
        /// </summary>
        public override Task<ShutdownResponse> Shutdown(ShutdownRequest request, ServerCallContext context)
        {
            // Schedule a graceful host shutdown after a short delay so the Shutdown
            // RPC itself can return to the client first.
            _ = Task.Run(async () =>
            {
                await Task.Delay(100);
                _lifetime.StopApplication();
            });
            // Always acknowledges, since the stop itself happens on a background task after this
            // reply has been sent.
            return Task.FromResult(new ShutdownResponse { Acknowledged = true });
        }

        /// <summary>
        /// Cancel in-flight translation.
        /// </summary>
        public override Task<CancelTranslationResponse> CancelTranslation(CancelTranslationRequest request, ServerCallContext context)
        {
            // Read under _ctsLock so the reference is the one Execute installed. The lock is
            // released before Cancel, so callbacks registered on the token run without it held.
            CancellationTokenSource? cts;
            lock (_ctsLock)
            {
                cts = _activeCts;
            }

            try
            {
                // Null when nothing is running. Cancelling only sets the token, and the operation
                // stops at its next token check, not mid-call inside a client.
                cts?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // Race: operation just completed and disposed the CTS. Safe to ignore —
                // the operation is no longer in flight.
            }

            // Acknowledged even when no operation was running and nothing was cancelled.
            return Task.FromResult(new CancelTranslationResponse { Acknowledged = true });
        }

        // ==================== Cancellation scaffolding ====================

        // Replaces the CTS with a fresh one linked to the client's call token.
        // Returns the new token so the handler can enforce cancellation directly.
        // Caller must dispose the CTS after the operation completes.
        private CancellationToken BeginCancellableOperation(ServerCallContext context)
        {
            // Called by Execute while _lock is held, so only one source is created at a time and
            // it always belongs to the running operation.
            lock (_ctsLock)
            {
                // Normally already null, because EndCancellableOperation clears it and _lock keeps
                // operations from overlapping.
                _activeCts?.Dispose();
                // Linking to the call's token means a client disconnect or deadline also cancels
                // the operation, not only CancelTranslation.
                _activeCts = CancellationTokenSource.CreateLinkedTokenSource(context.CancellationToken);
                return _activeCts.Token;
            }
        }

        /// <summary>
        /// Detaches the finished source and disposes it; Execute calls it from finally, so it runs
        /// on success, failure and cancellation alike.
        /// </summary>
        private void EndCancellableOperation(CancellationTokenSource cts)
        {
            lock (_ctsLock)
            {
                // Clears the field only if no newer source has replaced it, so a later operation's
                // source is never dropped here.
                if (_activeCts == cts)
                {
                    _activeCts = null;
                }
            }
            // Dispose outside the lock so cancellation handlers can't deadlock us.
            try
            {
                cts.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Already disposed by another code path — ignore.
            }
        }

        /// <summary>
        /// Runs action under _lock with a fresh token and always yields a completed task. The
        /// result is the action's value, onError with a fixed cancelled message, or onError with
        /// the logged exception. The gRPC thread blocks for the whole run, including time spent
        /// waiting for the lock.
        /// </summary>
        private Task<T> Execute<T>(Func<CancellationToken, T> action, Func<Exception, T> onError, ServerCallContext context)
        {
            CancellationTokenSource? cts = null;

            try
            {
                using (_lock.EnterScope())
                {
                    // The token is replaced only once the lock is held, so a queued request can't take the running one's.
                    var ct = BeginCancellableOperation(context);
                    // Captures the very source BeginCancellableOperation stored, so finally ends
                    // exactly this operation's source and no other.
                    lock (_ctsLock) { cts = _activeCts; }
                    // Stops a call the client has already abandoned before any work starts.
                    ct.ThrowIfCancellationRequested();
                    return Task.FromResult(action(ct));
                }
            }
            catch (OperationCanceledException)
            {
                // Every cancellation reports the same message, whether it came from
                // CancelTranslation, the client or a deadline, and it is not logged as an error.
                return Task.FromResult(onError(new OperationCanceledException("Translation was cancelled")));
            }
            catch (Exception ex)
            {
                // Logs the exception type along with the exception itself before handing the
                // original exception to onError for the response message.
                _logger.LogError(ex, "Execute failed: {ExceptionType}", ex.GetType().Name);
                return Task.FromResult(onError(ex));
            }
            finally
            {
                // cts stays null only if something failed before it was captured, in which case
                // there is no source to end.
                if (cts is not null)
                {
                    EndCancellableOperation(cts);
                }
            }
        }

        // ==================== Helper Methods ====================

        private static string BuildExchangeUrl(string collectionId, string exchangeId)
        {
            // An unset DXSDKEnvironment counts as prod. Only a value equal to stg, ignoring case,
            // selects the staging host; every other value selects the production host.
            var env = System.Environment.GetEnvironmentVariable("DXSDKEnvironment") ?? "prod";
            string host = env.Equals("stg", StringComparison.OrdinalIgnoreCase)
                ? "developer-stg.api.autodesk.com"
                : "developer.api.autodesk.com";
            // The ids are inserted into the path exactly as received, with no encoding or
            // validation.
            return $"https://{host}/exchange/v1/collections/{collectionId}/exchanges/{exchangeId}";
        }

        /// <summary>
        /// Copies request settings onto the conversion client: output directory and log file only
        /// when non-empty, timeout only when positive, the rest always. E.g. a timeout of 0 after a
        /// download call keeps that call's 7200.
        /// </summary>
        private static void ApplyContext(GeometryUtilities.ConversionAPI.Client client, ConversionContext? ctx)
        {
            if (ctx is null) return;

            if (!string.IsNullOrEmpty(ctx.OutputDirectory))
            {
                client.Context.OutputDirectory = ctx.OutputDirectory;
            }
            if (!string.IsNullOrEmpty(ctx.LogFilePath))
            {
                client.Context.Logger.LogFile = ctx.LogFilePath;
                client.Context.Logger.LogTarget = GeometryUtilities.ConversionAPI.Logger.Target.File;
                client.Context.Logger.LogLevel = GeometryUtilities.ConversionAPI.Logger.Level.Info;
            }
            // Set unconditionally, so a context that omits these fields resets them to the
            // protobuf defaults, false or the zero enum value, rather than keeping earlier values.
            client.Context.RunInParallel = ctx.RunInParallel;
            if (ctx.TranslatorFileTimeoutPeriod > 0)
            {
                client.Context.TranslatorFileTimeoutPeriod = ctx.TranslatorFileTimeoutPeriod;
            }
            client.Context.Options.STEP.FlattenAssembly = ctx.StepFlattenAssembly;
            // Protocol and IFC geometry mode are converted by FormatHelpers from their message
            // enums.
            client.Context.Options.STEP.Protocol = FormatHelpers.ConvertStepProtocol(ctx.StepProtocol);
            client.Context.Options.Exchange.WantAssetIdAsLabel = ctx.ExchangeWantAssetIdAsLabel;
            client.Context.Options.Exchange.WantParameters = ctx.ExchangeWantParameters;
            client.Context.Options.IFC.GeometryConversion = FormatHelpers.ConvertIfcGeometryConversion(ctx.IfcGeometryConversion);
        }

        /// <summary>
        /// Same pattern for the SDK client, which takes fewer options: no STEP protocol,
        /// exchange-parameter or IFC geometry setting is copied.
        /// </summary>
        private static void ApplySDKContext(GeometryUtilities.SDK.Client client, ConversionContext? ctx)
        {
            if (ctx is null) return;

            if (!string.IsNullOrEmpty(ctx.OutputDirectory))
            {
                client.Context.OutputDirectory = ctx.OutputDirectory;
            }
            if (!string.IsNullOrEmpty(ctx.LogFilePath))
            {
                client.Context.LogFile = ctx.LogFilePath;
                client.Context.LogTarget = GeometryUtilities.SDK.LogTarget.File;
                client.Context.LogLevel = GeometryUtilities.SDK.LogLevel.Info;
            }
            client.Context.RunInParallel = ctx.RunInParallel;
            if (ctx.TranslatorFileTimeoutPeriod > 0)
            {
                client.Context.TranslatorFileTimeoutPeriod = ctx.TranslatorFileTimeoutPeriod;
            }
            client.Context.STEPFlattenAssembly = ctx.StepFlattenAssembly;
            client.Context.WantAssetIdAsLabel = ctx.ExchangeWantAssetIdAsLabel;
            // The ATF multithread option is disabled on every call, independent of anything in the
            // context.
            client.Context.DisableATFMultithread = true;
        }

        /// <summary>
        /// Builds SDK AssetInfo objects for the InternalToGeometries entry point. Unlike
        /// BuildSDKAssetInfos, this does NOT reconstruct the mesh into memory —
        /// the SDK loads the file at Path.
        /// </summary>
        private static List<GeometryUtilities.SDK.AssetInfo> BuildSDKAssetInfosForLoad(
            Google.Protobuf.Collections.RepeatedField<AssetInfoMsg> assets,
            string shortOutputDir)
        {
            // Filling an array by index in parallel keeps the input order without locking; the
            // array is copied into a list at the end.
            var sdkAssets = new GeometryUtilities.SDK.AssetInfo[assets.Count];
            System.Threading.Tasks.Parallel.For(0, assets.Count, i =>
            {
                // Ids, unit strings and the fallback path are copied with nulls turned into empty
                // strings.
                var asset = assets[i];
                var ai = new GeometryUtilities.SDK.AssetInfo
                {
                    Id = asset.Id ?? string.Empty,
                    DisplayAngleUnits = asset.DisplayAngleUnits ?? string.Empty,
                    DisplayLengthUnits = asset.DisplayLengthUnits ?? string.Empty,
                    LengthUnits = asset.LengthUnits ?? string.Empty
                };
                if (asset.TtmeshBytes is not null && !asset.TtmeshBytes.IsEmpty)
                {
                    // The caller staged bytes instead of a file: write them out
                    // so the SDK can read them from disk.
                    string ttmeshPath = Path.Combine(shortOutputDir, asset.Id + ".ttmesh");
                    // Resolves the staged path and requires its folder to be exactly the staging
                    // folder, so ids with separators or .. are rejected. E.g. id ../x resolves
                    // into the temp root and throws, and Parallel.For wraps that in an
                    // AggregateException that Execute reports.
                    if (!string.Equals(Path.GetDirectoryName(Path.GetFullPath(ttmeshPath)),
                            Path.GetFullPath(shortOutputDir), StringComparison.OrdinalIgnoreCase))
                    {
                        throw new ArgumentException("Asset id is not a valid file name: " + asset.Id);
                    }
                    // Overwrites any file of the same name already in the staging folder.
                    File.WriteAllBytes(ttmeshPath, asset.TtmeshBytes.ToByteArray());
                    ai.Path = ttmeshPath;
                }
                else
                {
                    // Without inline bytes, the caller's file path is passed through as given, and
                    // the SDK reads it from there.
                    ai.Path = asset.FilePath ?? string.Empty;
                }
                sdkAssets[i] = ai;
            });
            return new List<GeometryUtilities.SDK.AssetInfo>(sdkAssets);
        }

        /// <summary>
        /// Builds SDK assets sequentially in request order from file paths. When a message carries
        /// mesh data, it also attaches an in-memory mesh rebuilt by MeshHelpers.
        /// </summary>
        private static List<GeometryUtilities.SDK.AssetInfo> BuildSDKAssetInfos(Google.Protobuf.Collections.RepeatedField<AssetInfoMsg> assets)
        {
            var sdkAssets = new List<GeometryUtilities.SDK.AssetInfo>();
            foreach (var asset in assets)
            {
                var sdkAsset = new GeometryUtilities.SDK.AssetInfo
                {
                    Id = asset.Id ?? string.Empty,
                    Path = asset.FilePath ?? string.Empty,
                    DisplayAngleUnits = asset.DisplayAngleUnits ?? string.Empty,
                    DisplayLengthUnits = asset.DisplayLengthUnits ?? string.Empty,
                    LengthUnits = asset.LengthUnits ?? string.Empty
                };

                // HasMeshPayload decides; a MeshData message that is present but carries no
                // payload leaves Geometry unset.
                if (asset.MeshData is not null && Services.Helpers.MeshHelpers.HasMeshPayload(asset.MeshData))
                {
                    var mesh = ReconstructMesh(asset.MeshData);
                    sdkAsset.Geometry = mesh;
                }

                sdkAssets.Add(sdkAsset);
            }
            return sdkAssets;
        }

        /// <summary>
        /// Copies the SDK result's body lists onto the <see cref="AssetResultMsg"/>.
        /// </summary>
        private static void PopulateBodyInfoFromSDKResult(AssetResultMsg msg, GeometryUtilities.SDK.AssetInfo sdkResult)
        {
            // Copies both source and target body lists, skipping whichever is null, and casts each
            // body type to its integer value.
            if (sdkResult.BodyInfoList is not null)
            {
                foreach (var b in sdkResult.BodyInfoList)
                {
                    msg.BodyInfoList.Add(new BodyInfoMsg
                    {
                        Id = b.BodyId ?? string.Empty,
                        BodyType = (int)b.Type,
                    });
                }
            }
            if (sdkResult.BodyInfoListFromTarget is not null)
            {
                foreach (var b in sdkResult.BodyInfoListFromTarget)
                {
                    msg.BodyInfoListFromTarget.Add(new BodyInfoMsg
                    {
                        Id = b.BodyId ?? string.Empty,
                        BodyType = (int)b.Type,
                    });
                }
            }
        }

        /// <summary>
        /// Same copy as the AssetResultMsg overload, writing into a ConversionResult instead.
        /// </summary>
        private static void PopulateBodyInfoFromSDKResult(ConversionResult result, GeometryUtilities.SDK.AssetInfo sdkResult)
        {
            if (sdkResult.BodyInfoList is not null)
            {
                foreach (var b in sdkResult.BodyInfoList)
                {
                    result.BodyInfoList.Add(new BodyInfoMsg
                    {
                        Id = b.BodyId ?? string.Empty,
                        BodyType = (int)b.Type,
                    });
                }
            }
            if (sdkResult.BodyInfoListFromTarget is not null)
            {
                foreach (var b in sdkResult.BodyInfoListFromTarget)
                {
                    result.BodyInfoListFromTarget.Add(new BodyInfoMsg
                    {
                        Id = b.BodyId ?? string.Empty,
                        BodyType = (int)b.Type,
                    });
                }
            }
        }

        /// <summary>
        /// Only meshes carry styles here. The extraction gets an empty binding set, and the index
        /// map it fills is not read afterwards.
        /// </summary>
        private static void PopulateStylesFromSDKResult(AssetResultMsg msg, GeometryUtilities.SDK.AssetInfo sdkResult)
        {
            if (sdkResult.Geometry is not GeometryUtilities.MeshAPI.Mesh mesh)
            {
                return;
            }

            var stylesList = new List<GeometryUtilities.PrimitivesAPI.StyleInfo>();
            var emptyBindingInfo = new FDX.Proto.IdSetSet();
            var fdxStyleIdIndexMap = new Google.Protobuf.Collections.MapField<ulong, ulong>();

            // A false return only prints a warning to standard error, and whatever styles were
            // collected are still copied below.
            if (!GeometryUtilities.SDK.MeshUtils.GetStylesAndIndexMapping(
                    mesh,
                    stylesList,
                    emptyBindingInfo,
                    fdxStyleIdIndexMap))
            {
                // Log so the root cause can be traced when this happens.
                System.Console.Error.WriteLine(
                    "[WARN] MeshUtils.GetStylesAndIndexMapping returned false for asset " + msg.Id);
            }

            foreach (var styleInfo in stylesList)
            {
                // Guard against null RenderStyleId from SDK.
                var bodyInfoId = styleInfo.RenderStyleId ?? string.Empty;

                // Each style becomes its own body entry, keyed by its render style id, so two
                // styles give two bodies.
                msg.BodyInfoList.Add(new BodyInfoMsg
                {
                    Id = bodyInfoId,
                    BodyType = 1  // Geometry/solid per BodyType enum
                });

                // Attaches the style to the body just added by indexing the last element. Missing
                // colour channels and alpha become 0, and a missing transparency becomes 0.
                msg.BodyInfoList[msg.BodyInfoList.Count - 1].Styles.Add(new StyleInfoMsg
                {
                    RenderStyleId = styleInfo.RenderStyleId ?? string.Empty,
                    UsedFor = (int)styleInfo.UsedFor,
                    Transparency = styleInfo.Transparency ?? 0,
                    DiffuseColorRed = styleInfo.DiffuseColor?.Red ?? 0,
                    DiffuseColorGreen = styleInfo.DiffuseColor?.Green ?? 0,
                    DiffuseColorBlue = styleInfo.DiffuseColor?.Blue ?? 0,
                    DiffuseColorAlpha = styleInfo.DiffuseColor?.Alpha ?? 0
                });
            }

            // Also serialize the styles list as JSON for callers that read it as text.
            if (stylesList.Count > 0)
            {
                // Written only when at least one style exists, using the anonymous type's
                // camel-case names as JSON keys. A missing transparency is written as JSON null
                // here, while the message field uses 0.
                msg.SerializedStylesJson = JsonSerializer.Serialize(stylesList.Select(s => new
                {
                    renderStyleId = s.RenderStyleId,
                    usedFor       = (int)s.UsedFor,
                    transparency  = s.Transparency,
                    diffuseRed    = s.DiffuseColor?.Red   ?? 0,
                    diffuseGreen  = s.DiffuseColor?.Green ?? 0,
                    diffuseBlue   = s.DiffuseColor?.Blue  ?? 0,
                    diffuseAlpha  = s.DiffuseColor?.Alpha ?? 0
                }));
            }
        }

        /// <summary>
        /// Same extraction and body-per-style layout as the AssetResultMsg overload, but without
        /// the JSON copy.
        /// </summary>
        private static void PopulateStylesFromSDKResult(ConversionResult result, GeometryUtilities.SDK.AssetInfo sdkResult)
        {
            if (sdkResult.Geometry is not GeometryUtilities.MeshAPI.Mesh mesh)
            {
                return;
            }

            var stylesList = new List<GeometryUtilities.PrimitivesAPI.StyleInfo>();
            var emptyBindingInfo = new FDX.Proto.IdSetSet();
            var fdxStyleIdIndexMap = new Google.Protobuf.Collections.MapField<ulong, ulong>();

            if (!GeometryUtilities.SDK.MeshUtils.GetStylesAndIndexMapping(
                    mesh,
                    stylesList,
                    emptyBindingInfo,
                    fdxStyleIdIndexMap))
            {
                System.Console.Error.WriteLine(
                    "[WARN] MeshUtils.GetStylesAndIndexMapping returned false for asset " + result.AssetId);
            }

            foreach (var styleInfo in stylesList)
            {
                var bodyInfoId = styleInfo.RenderStyleId ?? string.Empty;

                result.BodyInfoList.Add(new BodyInfoMsg
                {
                    Id = bodyInfoId,
                    BodyType = 1
                });

                result.BodyInfoList[result.BodyInfoList.Count - 1].Styles.Add(new StyleInfoMsg
                {
                    RenderStyleId = styleInfo.RenderStyleId ?? string.Empty,
                    UsedFor = (int)styleInfo.UsedFor,
                    Transparency = styleInfo.Transparency ?? 0,
                    DiffuseColorRed = styleInfo.DiffuseColor?.Red ?? 0,
                    DiffuseColorGreen = styleInfo.DiffuseColor?.Green ?? 0,
                    DiffuseColorBlue = styleInfo.DiffuseColor?.Blue ?? 0,
                    DiffuseColorAlpha = styleInfo.DiffuseColor?.Alpha ?? 0
                });
            }
        }

        /// <summary>
        /// Same extraction, starting from a mesh directly rather than from an SDK result, so there
        /// is no type check first.
        /// </summary>
        private static void PopulateStylesFromMesh(ConversionResult result, GeometryUtilities.MeshAPI.Mesh mesh)
        {
            var stylesList = new List<GeometryUtilities.PrimitivesAPI.StyleInfo>();
            var emptyBindingInfo = new FDX.Proto.IdSetSet();
            var fdxStyleIdIndexMap = new Google.Protobuf.Collections.MapField<ulong, ulong>();

            if (!GeometryUtilities.SDK.MeshUtils.GetStylesAndIndexMapping(
                    mesh,
                    stylesList,
                    emptyBindingInfo,
                    fdxStyleIdIndexMap))
            {
                System.Console.Error.WriteLine(
                    "[WARN] MeshUtils.GetStylesAndIndexMapping returned false for asset " + result.AssetId);
            }

            foreach (var styleInfo in stylesList)
            {
                result.BodyInfoList.Add(new BodyInfoMsg
                {
                    Id = styleInfo.RenderStyleId ?? string.Empty,
                    BodyType = 1
                });

                result.BodyInfoList[result.BodyInfoList.Count - 1].Styles.Add(new StyleInfoMsg
                {
                    RenderStyleId = styleInfo.RenderStyleId ?? string.Empty,
                    UsedFor = (int)styleInfo.UsedFor,
                    Transparency = styleInfo.Transparency ?? 0,
                    DiffuseColorRed = styleInfo.DiffuseColor?.Red ?? 0,
                    DiffuseColorGreen = styleInfo.DiffuseColor?.Green ?? 0,
                    DiffuseColorBlue = styleInfo.DiffuseColor?.Blue ?? 0,
                    DiffuseColorAlpha = styleInfo.DiffuseColor?.Alpha ?? 0
                });
            }
        }

        /// <summary>
        /// Maps the gRPC format enum; any value not listed, including an unset one, becomes STEP.
        /// </summary>
        private static GeometryUtilities.ConversionAPI.DataFormat ConvertDataFormat(Grpc.DataFormat format)
        {
            return format switch
            {
                Grpc.DataFormat.Step => GeometryUtilities.ConversionAPI.DataFormat.STEP,
                Grpc.DataFormat.Ifc => GeometryUtilities.ConversionAPI.DataFormat.IFC,
                Grpc.DataFormat.Obj => GeometryUtilities.ConversionAPI.DataFormat.OBJ,
                Grpc.DataFormat.Svf => GeometryUtilities.ConversionAPI.DataFormat.SVF,
                Grpc.DataFormat.Smb => GeometryUtilities.ConversionAPI.DataFormat.SMB,
                Grpc.DataFormat.Ttmesh => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                _ => GeometryUtilities.ConversionAPI.DataFormat.STEP
            };
        }

        /// <summary>
        /// Case-insensitive through ToUpperInvariant, so obj maps to OBJ; any unrecognised text
        /// becomes STEP.
        /// </summary>
        private static GeometryUtilities.ConversionAPI.DataFormat ConvertDataFormatFromString(string format)
        {
            return format.ToUpperInvariant() switch
            {
                "STEP" => GeometryUtilities.ConversionAPI.DataFormat.STEP,
                "IFC" => GeometryUtilities.ConversionAPI.DataFormat.IFC,
                "OBJ" => GeometryUtilities.ConversionAPI.DataFormat.OBJ,
                "SVF" => GeometryUtilities.ConversionAPI.DataFormat.SVF,
                "SMB" => GeometryUtilities.ConversionAPI.DataFormat.SMB,
                "TTMESH" => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                _ => GeometryUtilities.ConversionAPI.DataFormat.STEP
            };
        }

        /// <summary>
        /// Anything other than Succeeded or Failed, including future values, maps to Unknown.
        /// </summary>
        private static Grpc.ConversionStatus ConvertStatus(GeometryUtilities.ConversionAPI.ConversionStatus status)
        {
            return status switch
            {
                GeometryUtilities.ConversionAPI.ConversionStatus.Succeeded => Grpc.ConversionStatus.Succeeded,
                GeometryUtilities.ConversionAPI.ConversionStatus.Failed => Grpc.ConversionStatus.Failed,
                _ => Grpc.ConversionStatus.Unknown
            };
        }

        /// <summary>
        /// Chooses by lowercased extension, e.g. Part.STP gives .stp and so STEP. A path with no
        /// extension or an unlisted one gives Unknown.
        /// </summary>
        private static GeometryUtilities.ConversionAPI.DataFormat InferSourceFormat(string filePath)
        {
            var extension = Path.GetExtension(filePath).ToLowerInvariant();
            return extension switch
            {
                ".obj" => GeometryUtilities.ConversionAPI.DataFormat.OBJ,
                ".stp" or ".step" => GeometryUtilities.ConversionAPI.DataFormat.STEP,
                ".ifc" => GeometryUtilities.ConversionAPI.DataFormat.IFC,
                ".meshbin" => GeometryUtilities.ConversionAPI.DataFormat.Mesh,
                ".ttmesh" => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                ".smb" => GeometryUtilities.ConversionAPI.DataFormat.SMB,
                ".svf" => GeometryUtilities.ConversionAPI.DataFormat.SVF,
                _ => GeometryUtilities.ConversionAPI.DataFormat.Unknown
            };
        }

        /// <summary>
        /// OBJ, SMB, TTMESH and Mesh map to TTMESH, IFC and STEP map to SMB, and anything else also
        /// falls back to TTMESH.
        /// </summary>
        private static GeometryUtilities.ConversionAPI.DataFormat GetInternalTargetFormat(GeometryUtilities.ConversionAPI.DataFormat sourceFormat)
        {
            return sourceFormat switch
            {
                GeometryUtilities.ConversionAPI.DataFormat.OBJ => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                GeometryUtilities.ConversionAPI.DataFormat.IFC or GeometryUtilities.ConversionAPI.DataFormat.STEP => GeometryUtilities.ConversionAPI.DataFormat.SMB,
                GeometryUtilities.ConversionAPI.DataFormat.SMB => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                GeometryUtilities.ConversionAPI.DataFormat.TTMESH or GeometryUtilities.ConversionAPI.DataFormat.Mesh => GeometryUtilities.ConversionAPI.DataFormat.TTMESH,
                _ => GeometryUtilities.ConversionAPI.DataFormat.TTMESH
            };
        }

        /// <summary>
        /// Only SMB maps to STEP; every other source format, Mesh included, gets OBJ.
        /// </summary>
        private static GeometryUtilities.ConversionAPI.DataFormat GetOutputTargetFormat(GeometryUtilities.ConversionAPI.DataFormat sourceFormat)
        {
            return sourceFormat switch
            {
                GeometryUtilities.ConversionAPI.DataFormat.SMB => GeometryUtilities.ConversionAPI.DataFormat.STEP,
                GeometryUtilities.ConversionAPI.DataFormat.Mesh => GeometryUtilities.ConversionAPI.DataFormat.OBJ,
                _ => GeometryUtilities.ConversionAPI.DataFormat.OBJ
            };
        }

        /// <summary>
        /// Both overloads forward to PopulateBodyInfo with the message's two body lists.
        /// </summary>
        private static void PopulateBodyInfoFromTarget(
            AssetResultMsg msg,
            GeometryUtilities.ConversionAPI.FileTargetSpec fileTarget,
            GeometryUtilities.ConversionAPI.Client client)
        {
            PopulateBodyInfo(msg.BodyInfoList, msg.BodyInfoListFromTarget, fileTarget, client);
        }

        private static void PopulateBodyInfoFromTarget(
            ConversionResult msg,
            GeometryUtilities.ConversionAPI.FileTargetSpec fileTarget,
            GeometryUtilities.ConversionAPI.Client client)
        {
            PopulateBodyInfo(msg.BodyInfoList, msg.BodyInfoListFromTarget, fileTarget, client);
        }

        /// <summary>
        /// Fills the target list from the written file and adds one body holding the target's
        /// styles; either part may add nothing.
        /// </summary>
        private static void PopulateBodyInfo(
            Google.Protobuf.Collections.RepeatedField<BodyInfoMsg> bodyInfoList,
            Google.Protobuf.Collections.RepeatedField<BodyInfoMsg> bodyInfoListFromTarget,
            GeometryUtilities.ConversionAPI.FileTargetSpec fileTarget,
            GeometryUtilities.ConversionAPI.Client client)
        {
            // Reads body info back only from an existing output file. Any exception is dropped,
            // leaving the target list as it was.
            if (!string.IsNullOrEmpty(fileTarget.Path) && File.Exists(fileTarget.Path))
            {
                try
                {
                    var bodyInfos = client.SourceBodyInfo(new GeometryUtilities.ConversionAPI.FileSourceSpec { Path = fileTarget.Path });
                    foreach (var bi in bodyInfos)
                    {
                        bodyInfoListFromTarget.Add(ToBodyInfoMsg(bi));
                    }
                }
                catch
                {
                    // BodyInfo not available for all formats
                }
            }

            // Target styles go onto one body with an empty id; BodyType is 1 for TTMESH output and
            // 0 otherwise.
            if (fileTarget.Styles is not null && fileTarget.Styles.Count > 0)
            {
                var outputBody = new BodyInfoMsg
                {
                    Id = string.Empty,
                    BodyType = fileTarget.TargetFormat == GeometryUtilities.ConversionAPI.DataFormat.TTMESH ? 1 : 0,
                };
                foreach (var style in fileTarget.Styles)
                {
                    outputBody.Styles.Add(ToStyleInfoMsg(style));
                }

                // Sub-entity entries carry only the map key as EntityId and UsedFor 1, with no
                // colour or transparency.
                if (fileTarget.SubEntStyles?.SubEntityStylesMap is not null)
                {
                    foreach (var kvp in fileTarget.SubEntStyles.SubEntityStylesMap)
                    {
                        outputBody.Styles.Add(new StyleInfoMsg
                        {
                            EntityId = kvp.Key ?? string.Empty,
                            UsedFor = 1
                        });
                    }
                }

                bodyInfoList.Add(outputBody);
            }
        }

        /// <summary>
        /// A null body id becomes empty, and the type is sent as its integer value.
        /// </summary>
        private static BodyInfoMsg ToBodyInfoMsg(GeometryUtilities.ConversionAPI.BodyInfo bodyInfo)
        {
            return new BodyInfoMsg { Id = bodyInfo.BodyId ?? string.Empty, BodyType = (int)bodyInfo.Type };
        }

        /// <summary>
        /// A missing colour gives 0 for red, green and blue but 255 for alpha. The style copies
        /// built from SDK meshes use 0 alpha instead.
        /// </summary>
        private static StyleInfoMsg ToStyleInfoMsg(GeometryUtilities.PrimitivesAPI.StyleInfo style)
        {
            return new StyleInfoMsg
            {
                RenderStyleId = style.RenderStyleId ?? string.Empty,
                UsedFor = (int)style.UsedFor,
                Transparency = style.Transparency ?? 0,
                DiffuseColorRed = style.DiffuseColor?.Red ?? 0,
                DiffuseColorGreen = style.DiffuseColor?.Green ?? 0,
                DiffuseColorBlue = style.DiffuseColor?.Blue ?? 0,
                DiffuseColorAlpha = style.DiffuseColor?.Alpha ?? 255,
            };
        }

        /// <summary>
        /// Delegates to MeshHelpers; BuildSDKAssetInfos calls it only after HasMeshPayload has
        /// returned true.
        /// </summary>
        private static GeometryUtilities.MeshAPI.Mesh ReconstructMesh(MeshDataMsg md)
        {
            return Services.Helpers.MeshHelpers.ReconstructMesh(md);
        }

        /// <summary>
        /// Thin wrapper that writes the mesh to the given path through MeshIO.
        /// </summary>
        private static void WriteMeshToFile(GeometryUtilities.MeshAPI.Mesh mesh, string filePath)
        {
            GeometryUtilities.MeshAPI.MeshIO.WriteTo(mesh, filePath);
        }
    }
}
