/*
 * Translates a batch of asset messages into per-asset result messages by driving the SDK client's
 * GeometriesToInternal. Assets that carry a mesh payload are rebuilt in memory and handed over as
 * geometry, and the rest are handed over by file path. The handler copies the request settings
 * into the shared client context and runs the translation on a large-stack thread. It then maps
 * each SDK result back to its input position by asset ID. For meshes, it reads the produced ttmesh
 * file and wraps it with per-face styles from StyleHelpers. Every input slot without a result is
 * filled with a failure, so the returned array matches the input in length and order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Autodesk.DataExchange.Geometry.Proto;
using IdSetSet = FDX.Proto.IdSetSet;
using Autodesk.GeometryUtilities.MeshAPI;
using GUSDKClient = Autodesk.GeometryUtilities.SDK.Client;
using Autodesk.GeometryUtilities.SDK;
using Autodesk.GeometryUtilitiesService.Grpc;
using Autodesk.GeometryUtilitiesService.Services.Helpers;
using Google.Protobuf;
using Microsoft.Extensions.Logging;

namespace Autodesk.GeometryUtilitiesService.Services.Handlers
{
  internal sealed class GeometryTranslationHandler
  {
    /// <summary>
    /// Shared client whose Context is changed by each ApplySDKContext call, so any setting a batch
    /// leaves unset keeps the value from an earlier batch.
    /// </summary>
    private readonly GUSDKClient _sdkClient;
    private readonly ILogger _logger;

    public GeometryTranslationHandler(GUSDKClient sdkClient, ILogger logger)
    {
      this._sdkClient = sdkClient;
      this._logger = logger;
    }

    /// <summary>
    /// A null context means the client context is left as it is and nothing is written to a log
    /// file.
    /// </summary>
    public AssetResultMsg[] ProcessBatch(
      Google.Protobuf.Collections.RepeatedField<AssetInfoMsg> assets,
      ConversionContext? context,
      CancellationToken ct)
    {
      // Build SDK.AssetInfo list
      List<AssetInfo> sdkAssets = new List<AssetInfo>(assets.Count);
      // Used later to treat an asset as a mesh even when the SDK result's Geometry is not a Mesh.
      Dictionary<string, Mesh> meshAssets = new Dictionary<string, Mesh>(); // reconstructed meshes, keyed by asset ID

      for (int i = 0; i < assets.Count; i++)
      {
        AssetInfoMsg asset = assets[i];
        // A null ID becomes empty. With duplicate IDs the last entry wins here and in
        // assetIndexMap, so only the last position gets the translated result and the earlier ones
        // are later filled with "Not returned by GUSDK".
        string id = asset.Id ?? string.Empty;
        AssetInfo sdkAsset = new AssetInfo()
        {
          Id = id,
          DisplayAngleUnits = asset.DisplayAngleUnits,
          DisplayLengthUnits = asset.DisplayLengthUnits,
          LengthUnits = asset.LengthUnits
        };
        // An asset with a mesh payload is passed as in-memory geometry. Any other asset is passed
        // by FilePath, or by an empty path if FilePath is null.
        if (asset.MeshData != null && MeshHelpers.HasMeshPayload(asset.MeshData))
        {
          // Reconstruct Mesh from mesh data and pass as Geometry (in-memory path)
          Mesh mesh = MeshHelpers.ReconstructMesh(asset.MeshData);
          sdkAsset.Geometry = mesh;
          meshAssets[id] = mesh;
        }
        else
          sdkAsset.Path = asset.FilePath ?? string.Empty;
        sdkAssets.Add(sdkAsset);
      }

      string logFile = context?.LogFilePath;
      // Errors while appending to the log file are swallowed so that logging cannot fail the
      // batch.
      void Log(string message)
      {
        this._logger.LogInformation(message);
        if (!string.IsNullOrEmpty(logFile))
        {
          try
          {
            System.IO.File.AppendAllText(logFile, $"[{DateTime.Now:M/d/yyyy h:mm:ss tt}] [Info] [Handler] {message}\n");
          }
          catch { }
        }
      }

      Log($"GeometriesToInternal: {sdkAssets.Count} assets ({meshAssets.Count} mesh, {sdkAssets.Count - meshAssets.Count} file)");

      Stopwatch sw = Stopwatch.StartNew();

      // Per-request output directory
      string perRequestOutputDir = Path.Combine(Path.GetTempPath(), "gus-" + Guid.NewGuid().ToString("N")[..8]);
      // Each request gets its own temp directory named with the first eight hex characters of a
      // new GUID.
      Directory.CreateDirectory(perRequestOutputDir);
      // Per-request context copy with the unique output directory
      ConversionContext? perRequestCtx = context?.Clone();
      // The caller's context is cloned so that it is never modified. When there is no context, the
      // per-request directory is not passed to the client.
      if (perRequestCtx != null)
        perRequestCtx.OutputDirectory = perRequestOutputDir;

      Log($"[Timing] Reconstruct+classify: {sw.ElapsedMilliseconds}ms");

      AssetResultMsg[] assetResultArray = new AssetResultMsg[assets.Count];
      // Maps an asset ID to its input position so results, whatever their order, land in the
      // matching slot.
      Dictionary<string, int> assetIndexMap = new Dictionary<string, int>(assets.Count);
      for (int index = 0; index < assets.Count; ++index)
        assetIndexMap[assets[index].Id ?? string.Empty] = index;

      // Must run before the thread starts because the client reads its Context during translation.
      this.ApplySDKContext(perRequestCtx);

      sw.Restart();
      List<AssetInfo>? sdkResults = null;
      Exception? sdkException    = null;

      // Run SDK translation on a dedicated thread with a 64MB stack.
      Thread sdkThread = new Thread(() => {
        try { sdkResults = this._sdkClient.GeometriesToInternal(sdkAssets).ToList(); }
        catch (Exception ex) { sdkException = ex; }
      }, maxStackSize: 64 * 1024 * 1024) { IsBackground = true, Name = "GUSDKTranslation" };
      // Join blocks the calling thread for the whole translation, and the cancellation token is
      // not watched while it runs.
      sdkThread.Start();
      sdkThread.Join();
      // Rethrows the worker's exception on this thread and keeps its original stack trace.
      if (sdkException != null) ExceptionDispatchInfo.Capture(sdkException).Throw();

      // Cancellation is checked only after the translation finishes, so a cancelled request still
      // waits for the full SDK run.
      ct.ThrowIfCancellationRequested();

      Log($"[Timing] SDKClient.GeometriesToInternal: {sw.ElapsedMilliseconds}ms for {sdkAssets.Count} assets");

      sw.Restart();
      foreach (AssetInfo sdkResult in sdkResults)
      {
        string id = sdkResult.Id ?? string.Empty;
        // A result whose ID matches no input is dropped.
        if (assetIndexMap.TryGetValue(id, out int index))
        {
          AssetResultMsg msg = new AssetResultMsg()
          {
            Id = id
          };
          if (sdkResult.Geometry is Mesh || meshAssets.TryGetValue(id, out _))
          {
            // Prefers the mesh returned by the SDK and falls back to the reconstructed input mesh.
            Mesh mesh = sdkResult.Geometry as Mesh ?? meshAssets[id];
            string outputPath = sdkResult.OutputPath ?? string.Empty;
            // In this branch success depends on the output file existing, and
            // IsSuccessfullyTranslated is not checked.
            bool ttmeshExists = !string.IsNullOrEmpty(outputPath) && File.Exists(outputPath);

            msg.IsMesh = true;
            msg.OutputPath = outputPath;
            if (!ttmeshExists)
            {
              msg.Success = false;
              msg.ErrorMessage = string.IsNullOrEmpty(outputPath)
                ? $"Mesh {id}: GUSDK did not produce an output file (OutputPath empty)"
                : $"Mesh {id}: ttmesh file not found at '{outputPath}'";
              Log(msg.ErrorMessage);
            }
            else
            {
              // Must run before BuildPolygonMeshProto, which reads the PolygonStyleIndex and
              // PolygonStylesBytes that this call fills in.
              StyleHelpers.PopulateStylesFromMesh(msg, mesh);

              // Read ttmesh bytes and build PolygonMesh proto payload
              try
              {
                byte[] ttmeshBytes = File.ReadAllBytes(outputPath);
                msg.WrappedGeometryBytes = GeometryTranslationHandler.BuildPolygonMeshProto(ttmeshBytes, msg);
                msg.Success = msg.WrappedGeometryBytes != null && msg.WrappedGeometryBytes.Length > 0;
                if (!msg.Success)
                {
                  msg.ErrorMessage = $"Mesh {id}: BuildPolygonMeshProto returned empty bytes";
                }
              }
              catch (Exception ex)
              {
                msg.Success = false;
                msg.ErrorMessage = $"Mesh {id}: failed to build WrappedGeometryBytes: {ex.Message}";
                Log(msg.ErrorMessage);
              }
            }
            Log($"Mesh {id}: success={msg.Success}, wrappedBytes={msg.WrappedGeometryBytes?.Length ?? 0}");
          }
          else
          {
            if (sdkResult.IsSuccessfullyTranslated && !string.IsNullOrEmpty(sdkResult.OutputPath) && File.Exists(sdkResult.OutputPath))
            {
              msg.Success = true;
              msg.OutputPath = sdkResult.OutputPath;
              StyleHelpers.PopulateBodyInfoFromSDKResult(msg, sdkResult);
              StyleHelpers.PopulateStylesFromSDKResult(msg, sdkResult);
            }
            else
            {
              msg.Success = false;
              msg.ErrorMessage = sdkResult.TranslationErrorMessage ?? string.Empty;
            }
          }
          assetResultArray[index] = msg;
        }
      }

      Log($"[Timing] Post-process: {sw.ElapsedMilliseconds}ms for {sdkAssets.Count} assets");

      // Fills each slot no result reached, such as an ID the SDK skipped or an earlier duplicate,
      // with a failure entry.
      for (int index = 0; index < assetResultArray.Length; ++index)
      {
        // By reference, so assigning result writes straight into the array.
        ref AssetResultMsg? result = ref assetResultArray[index];
        if (result == null)
          result = new AssetResultMsg()
          {
            Id = assets[index].Id ?? string.Empty,
            Success = false,
            ErrorMessage = "Not returned by GUSDK"
          };
      }

      int count = assetResultArray.Count(r => r.Success);
      this._logger.LogInformation("GeometriesToInternal: {Succeeded}/{Total} succeeded", count, assetResultArray.Length);
      return assetResultArray;
    }

    /// <summary>Builds the opaque bytes field for AssetResultMsg: PolygonMesh proto wrapping ttmesh bytes + per-face styles.</summary>
    private static ByteString BuildPolygonMeshProto(byte[] ttmeshBytes, AssetResultMsg msg)
    {
      // Tolerances are fixed at -1.0 and the ttmesh bytes are copied in unchanged.
      PolygonMesh polyMesh = new PolygonMesh
      {
        AngularTolerance  = -1.0,
        LinearTolerance   = -1.0,
        ParaTolerance     = -1.0,
        Orientation       = MeshOrientation.CounterClockwise,
        Tritonmesh        = ByteString.CopyFrom(ttmeshBytes),
      };
      // Parses the id sets that AppendMeshStylesDirect serialized. If none were written,
      // PolygonStyles is left unset.
      if (msg.PolygonStylesBytes != null && !msg.PolygonStylesBytes.IsEmpty)
        polyMesh.PolygonStyles = IdSetSet.Parser.ParseFrom(msg.PolygonStylesBytes);
      // Copies the face-to-style-index map that the style population step placed on msg.
      polyMesh.PolygonStyleIndex.Add(msg.PolygonStyleIndex);
      return ByteString.CopyFrom(polyMesh.ToByteArray());
    }

    /// <summary>
    /// Does nothing for a null context. The log settings change only when a log path is given and
    /// the timeout only when it is positive, while RunInParallel, STEPFlattenAssembly and
    /// WantAssetIdAsLabel are always overwritten and DisableATFMultithread is always forced to
    /// true.
    /// </summary>
    private void ApplySDKContext(ConversionContext? ctx)
    {
      if (ctx == null)
        return;
      if (!string.IsNullOrEmpty(ctx.OutputDirectory))
        this._sdkClient.Context.OutputDirectory = ctx.OutputDirectory;
      if (!string.IsNullOrEmpty(ctx.LogFilePath))
      {
        this._sdkClient.Context.LogFile = ctx.LogFilePath;
        this._sdkClient.Context.LogTarget = LogTarget.File;
        this._sdkClient.Context.LogLevel = Autodesk.GeometryUtilities.SDK.LogLevel.Debug;
      }
      this._sdkClient.Context.RunInParallel = ctx.RunInParallel;
      if (ctx.TranslatorFileTimeoutPeriod > 0)
        this._sdkClient.Context.TranslatorFileTimeoutPeriod = ctx.TranslatorFileTimeoutPeriod;
      this._sdkClient.Context.STEPFlattenAssembly = ctx.StepFlattenAssembly;
      this._sdkClient.Context.WantAssetIdAsLabel = ctx.ExchangeWantAssetIdAsLabel;
      this._sdkClient.Context.DisableATFMultithread = true;
    }
  }
}
