/*
 * Converts design assets through an external translator run and copies the JSON file info it
 * returns onto each AssetInfo as body lists, units, errors and multi-body output maps. It also
 * writes in-memory meshes to .ttmesh files and reads such files back into meshes. ConvertAssets is
 * the main entry: it starts a background monitor, converts assets either in parallel buckets or
 * one by one, and fills styles. The monitor and ConvertAssets share the finished flag and the
 * context's cancellation token. On cancellation the monitor cancels running processes and deletes
 * partial output files. Most paths end in ConvertGeometryAssets or processConversion, which both
 * call RunDesignTranslator and then parse its JSON output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.SDK;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;
using FDX.Proto;
using Google.Protobuf.Collections;
using static Autodesk.GeometryUtilities.Config.Context;

namespace Autodesk.GeometryUtilities.Internal
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Unicode)]
    internal static class GeometryExchange
    {
        /// <summary>
        /// Returns the assets it processed, each mutated in place with translation results and
        /// styles. Failures are logged and followed by ProcessManager.CancelAll rather than
        /// rethrown, so after an error the list holds only the assets handled before it. In
        /// parallel mode the order of the returned list follows worker scheduling, not input order.
        /// </summary>
        public static IEnumerable<AssetInfo> ConvertAssets(Context context, IEnumerable<AssetInfo> assets, bool fileInfoOnly, bool getStylesFromSource = true)
        {
            List<AssetInfo> outAssets = new List<AssetInfo>();
            // This flag lives in the lambda's closure, and MonitorTranslation receives it by ref
            // from there. Setting it to true near the end of this method is the signal that lets
            // the monitor's polling loop return.
            bool translationsFinished = false;

            // The monitor starts before any conversion, so a cancellation requested mid-run
            // triggers process cancellation and output cleanup while workers are still busy.
            Task cancellationTask = Task.Run(() => MonitorTranslation(ref context, ref assets, ref translationsFinished));

            if (context.RunInParallel == true)
            {
                var sync = new Object();

                // Each bucket is handled by one worker. A bucket flagged ContainsDuplicates is
                // converted asset by asset; any other bucket is converted in a single
                // ConvertGeometryAssets call.
                AssetBuckets assetBuckets = new AssetBuckets(assets);
                // Leaves one processor free for other work; Math.Max keeps the count at 1 on a
                // single-processor machine. For example, 8 processors give 7 workers. With no
                // cancellation source the token is None and never cancels.
                ParallelOptions parallelOptions = new ParallelOptions
                {
                    MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1),
                    CancellationToken = context.cancellationTokenSource?.Token ?? CancellationToken.None
                };

                // The early check means an already cancelled context starts no work. Its
                // OperationCanceledException falls into the catch below, like any other failure.
                try
                {
                    // Check for cancellation
                    if (context.cancellationTokenSource != null)
                    {
                        if (context.cancellationTokenSource.Token.IsCancellationRequested)
                            throw new OperationCanceledException();
                    }

                    // Once the token is cancelled, ForEach stops scheduling buckets and throws
                    // OperationCanceledException, which the catch below handles.
                    Parallel.ForEach(assetBuckets, parallelOptions, (bucket) =>
                    {
                        // Check for cancellation
                        parallelOptions.CancellationToken.ThrowIfCancellationRequested();

                        // Empty buckets produce no conversion and add nothing to the result.
                        if (bucket.Count > 0)
                        {
                            // Batch read styles for ttmesh files before translation
                            GetStylesAndMapForTtmeshFilesBatch(bucket);

                            // If it is not a duplicate set, convert all together
                            if (!bucket.ContainsDuplicates)
                            {
                                // The whole bucket goes through one ConvertGeometryAssets call,
                                // which makes a single translator run for the list.
                                ConvertGeometryAssets(context, bucket, fileInfoOnly);
                            }

                            foreach (AssetInfo asset in bucket)
                            {
                                // Individually convert any assets which are in a duplicates set
                                if (bucket.ContainsDuplicates)
                                {
                                    // In a duplicate bucket each asset gets its own translator run
                                    // through the single-asset wrapper.
                                    ConvertGeometryAsset(context, asset, fileInfoOnly);
                                }

                                // This replaces any Styles set by the ttmesh pre-read with styles
                                // built from BodyInfoList, or with an empty list if that returns
                                // null. In-memory assets keep the styles taken from their mesh.
                                if (getStylesFromSource && !asset.IsInMemoryGeometryObject)
                                {
                                    asset.Styles = BodyInfo.GetStylesInfoFromListOfBodyInfo(asset.BodyInfoList) ?? new List<StyleInfo>();
                                }
                                // Several workers add to the same List, which is not thread-safe,
                                // so every add is serialized through this lock.
                                lock (sync)
                                {
                                    outAssets.Add(asset);
                                }
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    // Cancellation, conversion failures from any bucket and aggregated worker
                    // errors all end here. They are logged, every external process is cancelled,
                    // and the method continues to return the partial list.
                    GeomUtilsLogger.Log(LogLevel.Error, string.Format(ErrorMessages.GeometryExchangeUnexpectedParallelError, e), null);
                    ProcessManager.CancelAll();
                }
            }
            else
            {
                // Sequential path. Like the parallel path, it checks cancellation only once before
                // starting.
                try
                {
                    // Check for cancellation
                    if (context.cancellationTokenSource != null)
                    {
                        if (context.cancellationTokenSource.Token.IsCancellationRequested)
                            throw new OperationCanceledException();
                    }

                    // Batch read styles for ttmesh files before translation
                    GetStylesAndMapForTtmeshFilesBatch(assets.ToList());

                    // Each asset gets its own translator run here, even when several could share
                    // one.
                    foreach (AssetInfo asset in assets)
                    {
                        ConvertGeometryAsset(context, asset, fileInfoOnly);
                        if (getStylesFromSource && !asset.IsInMemoryGeometryObject)
                        {
                            asset.Styles = BodyInfo.GetStylesInfoFromListOfBodyInfo(asset.BodyInfoList) ?? new List<StyleInfo>();
                        }
                        outAssets.Add(asset);
                    }
                }
                catch (Exception e)
                {
                    // Same handling as the parallel branch: log, cancel processes, return what was
                    // collected.
                    GeomUtilsLogger.Log(LogLevel.Error, string.Format(ErrorMessages.GeometryExchangeUnexpectedParallelError, e), null);
                    ProcessManager.CancelAll();
                }
            }
            // The monitor sees this within about 100 ms and returns. Waiting on its task means any
            // cancellation cleanup has finished before the results are handed back.
            translationsFinished = true;
            cancellationTask.Wait();

            return outAssets;
        }

        /// <summary>
        /// Pre-reads styles from .ttmesh files for all assets that need styles.
        /// This reduces file I/O by batching the reads at a single call instead of a single read per asset inside processing loop.
        /// ConvertGeometryAsset() is another spot where a single read has to occur, but we want to avoid it for ConvertAssets().
        /// </summary>
        private static void GetStylesAndMapForTtmeshFilesBatch(IList<AssetInfo> assets)
        {
            // Find all ttmesh assets that need styles
            var ttmeshAssetsNeedingStyles = new List<AssetInfo>();
            
            foreach (AssetInfo asset in assets)
            {
                // Path.GetExtension includes the dot, and lowercasing it means ".TTMESH" also
                // matches.
                if (asset.Path != null && Path.GetExtension(asset.Path).ToLower() == ".ttmesh")
                {
                    // Assets that already carry styles are left untouched.
                    if (asset.Styles == null || asset.Styles.Count == 0)
                    {
                        ttmeshAssetsNeedingStyles.Add(asset);
                    }
                }
            }

            if (ttmeshAssetsNeedingStyles.Count == 0)
            {
                return; // Nothing to do
            }

            try
            {
                // Batch read all ttmesh files at once
                var paths = ttmeshAssetsNeedingStyles.Select(a => a.Path).ToList();
                // ReadFrom returns meshes keyed by path. An asset whose path is missing from the
                // map keeps its current style fields.
                var meshMap = MeshAPI.MeshIO.ReadFrom(paths);

                // Match each asset with its mesh and extract styles
                foreach (AssetInfo asset in ttmeshAssetsNeedingStyles)
                {
                    if (meshMap.TryGetValue(asset.Path, out var mesh))
                    {
                        var styles = new List<StyleInfo>();
                        var polygonStySetSet = new IdSetSet();
                        var polygonStyleIndex = new MapField<ulong, ulong>();
                        // The three collections are filled by GetStylesAndIndexMapping and
                        // assigned to the asset only when it returns true.
                        if (SDK.MeshUtils.GetStylesAndIndexMapping(mesh, styles, polygonStySetSet, polygonStyleIndex))
                        {
                            asset.Styles = styles;
                            asset.PolygonStySetSet = polygonStySetSet;
                            asset.PolygonStyleIndex = polygonStyleIndex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read failure is only logged as a warning. Assets keep their existing styles,
                // and the conversion that follows still runs.
                GeomUtilsLogger.Log(LogLevel.Warning, $"Failed to batch read ttmesh files for style extraction: {ex.Message}", null);
            }
        }

        /// <summary>
        /// Polls every 100 ms until either the finished flag is set, in which case it returns
        /// quietly, or the token is cancelled. On cancellation it logs the request, cancels all
        /// processes, and deletes output files for every asset.
        /// </summary>
        private static void MonitorTranslation(ref Context context, ref IEnumerable<AssetInfo> assets, ref bool translationsFinished)
        {
            // Without a cancellation source the token is None and never signals, so the loop can
            // end only through the finished flag.
            CancellationToken ct = context.cancellationTokenSource?.Token ?? CancellationToken.None;

            try
            {
                // WaitOne returns as soon as the token is cancelled, so cleanup starts at once
                // rather than at the next 100 ms tick.
                while (!ct.IsCancellationRequested)
                {
                    if (translationsFinished)
                        return;

                    // wait for or until Cancellation is requested
                    ct.WaitHandle.WaitOne(100);
                }
                GeomUtilsLogger.Log(LogLevel.Info, LogMessages.GeometryExchangeCancelRequested, null);

                ProcessManager.CancelAll();

                foreach (AssetInfo asset in assets)
                {
                    // The stem is the output file name without its last extension. For example,
                    // "part.smb" with OutputFormat "smb" gives the pattern "part*.smb", which
                    // matches every file in OutputDirectory whose name starts with "part" and ends
                    // in ".smb". An OutputFile with no '.' makes Substring throw; that lands in
                    // the outer catch and stops cleanup for the remaining assets.
                    int extensionDelimterIndex = asset.OutputFile.LastIndexOf('.');
                    string searchString = asset.OutputFile.Substring(0, extensionDelimterIndex);

                    // Get all the potential files
                    string[] buildingFiles = Directory.GetFiles(context.OutputDirectory, searchString + "*." + asset.OutputFormat);
                    foreach (string f in buildingFiles)
                    {
                        // Each file has its own catch, so one undeletable file does not stop the
                        // deletion of the rest.
                        try
                        {
                            if (File.Exists(f))
                                File.Delete(f);
                        }
                        catch (Exception e)
                        {
                            GeomUtilsLogger.Log(LogLevel.Warning, string.Format(LogMessages.GeometryExchangeFailedFileDeletion, f, e), null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GeomUtilsLogger.Log(LogLevel.Warning, string.Format(ErrorMessages.GeometryExchangeFailedCancellationCleanup, e), null);
            }
            // (The context's cancellation source belongs to its caller, who may read or cancel it again: it is not disposed here.)
        }

        /// <summary>
        /// Wraps one asset in a list so single and batch conversion share one code path.
        /// </summary>
        public static void ConvertGeometryAsset(Context context, AssetInfo asset, bool fileInfoOnly = false)
        {
            var assets = new List<AssetInfo> { asset };

            ConvertGeometryAssets(context, assets, fileInfoOnly);
        }

        /// <summary>
        /// The first asset decides the route for the whole list: in-memory geometry, nothing at all
        /// for UNKNOWN sources or an empty list, or otherwise one translator run over every asset.
        /// </summary>
        public static void ConvertGeometryAssets(Context context, List<AssetInfo> assets, bool fileInfoOnly)
        {
            if (assets.Count > 0 && assets[0].IsInMemoryGeometryObject)
            {
                ConvertInMemoryGeometry(context, assets);
                return;
            }
            else if (assets.Count == 0 || assets[0].SourceType == SourceType.UNKNOWN)
            {
                return;
            }

            // The FDX to SMB converstion has to be done with different Target option because SMB works on different path
            string target = null;
            // IFC sources get the "smb" target; every other source passes a null target to
            // ConvertOptions.
            if (assets[0].SourceType == SourceType.IFC)
            {
                target = "smb";
            }
            
            ConvertOptions options = new ConvertOptions(context, assets, target);

            try
            {
                // set file-info to source so we don't get unnecessary geometry written out
                string outJson = null;
                // The option is stored as the enum's name string, and RunDesignTranslator parses
                // it back with Enum.Parse. It defaults to FILE_INFO_WITH_TRANSLATION and switches
                // to FILE_INFO_ONLY when only file info is wanted.
                var fileInfoOption = Translator.FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION;
                var setToOption = fileInfoOption.ToString();
                if (fileInfoOnly)
                {
                    fileInfoOption = Translator.FileInfoSettingOption.FILE_INFO_ONLY;
                    setToOption = fileInfoOption.ToString();
                }
                options.SetToFullOptions("file-info-option", setToOption);

                // RunDesignTranslator returns -1 when the translator throws. The exception raised
                // here is wrapped again by the catch at the end of this method.
                if (RunDesignTranslator(options, context.InterProcessMethod, ref outJson) == -1)
                    throw new GeometryConversionException(ErrorMessages.GeometryExchangeConversionForWriteFailed);

                // Success is set before the JSON is read. ErrorInfoFromJSON can later set it back
                // to false for an asset whose error key appears.
                foreach (AssetInfo asset in assets)
                {
                    asset.IsSuccessfullyTranslated = true;
                }

                // With no JSON output, body info, OutputPath, multi-body maps and error info all
                // stay unset.
                if (outJson != null)
                {
                    // convert to JSON output to C# object
                    JObject fileInfoObj = JObject.Parse(outJson);

                    // Order matters. ProcessMultiBodyTargets reads BodyInfoList to count bodies,
                    // and it may delete OutputPath and set it to null, so both must be filled
                    // before it runs.
                    foreach (AssetInfo asset in assets)
                    {
                        BodyInfoFromJSON(context, asset, fileInfoObj);
                        // An asset with no source path gets a null OutputPath, which the
                        // multi-body step then leaves alone.
                        asset.OutputPath = asset.Path != null ? Path.Combine(context.OutputDirectory, asset.OutputFile) : null;
                        ProcessMultiBodyTargets(context, asset, fileInfoObj);
                        ErrorInfoFromJSON(asset, fileInfoObj);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure in this method, including the one thrown above for status -1,
                // reaches the caller as a GeometryConversionException with the cause as its inner
                // exception.
                throw new GeometryConversionException(ErrorMessages.GeometryExchangeConversionForWriteFailed, e);
            }
        }

        /// <summary>
        /// Sorts assets by direction: no Path means writing the object to a file, and a Path means
        /// reading that file into the object. Assets with null Geometry are skipped. All writes
        /// happen before any reads.
        /// </summary>
        private static void ConvertInMemoryGeometry(Context context, List<AssetInfo> assets)
        {
            var assetsFromObjectToFile = new List<AssetInfo>();
            var assetsFromFileToObject = new List<AssetInfo>();
            foreach (AssetInfo asset in assets)
            {
                if (asset.Geometry != null)
                {
                    if( string.IsNullOrEmpty(asset.Path))
                    {
                        // if there is not Path, it mean convert from geometry object to file
                        assetsFromObjectToFile.Add(asset);
                    }
                    else
                    {
                        // if there is a Path, it mean convert from file to geometry object
                        assetsFromFileToObject.Add(asset);
                    }
                }
            }

            if( assetsFromObjectToFile.Count > 0)
            {
                ConvertGeometryToInternalBatch(context, assetsFromObjectToFile);
            }
            if( assetsFromFileToObject.Count > 0)
            {
                ConvertInternalToGeometryBatch(context, assetsFromFileToObject);
            }
        }

        // Convert customer geometry to our internal geometry representation for efficient conversion
        // Geometry -> MeshAPI
        private static void ConvertGeometryToInternalBatch(Context context, List<AssetInfo> assets)
        {
            // Build lists for mesh path pairs and associated assets
            var meshPathPairList = new List<(MeshAPI.Mesh mesh, string path, AssetInfo asset)>();

            foreach (AssetInfo asset in assets)
            {
                // Only MeshAPI.Mesh geometry is accepted. Any other type, or a blank Id, throws
                // before anything is written, which aborts the whole batch.
                var meshAPI = asset.Geometry as MeshAPI.Mesh;
                if (meshAPI != null)
                {
                    if (string.IsNullOrWhiteSpace(asset.Id))
                    {
                        throw new GeometryConversionException(ErrorMessages.GeometryWithNullId);
                    }
                    // The output name comes from the Id. For example, Id "a1" gives
                    // OutputDirectory/a1.ttmesh. Two assets with the same Id get the same path.
                    asset.OutputPath = Path.Combine(context.OutputDirectory, asset.Id + ".ttmesh");
                    meshPathPairList.Add((meshAPI, asset.OutputPath, asset));
                } 
                else
                {
                    throw new GeometryConversionException(ErrorMessages.UnknownGeometryAPIType);
                }
            }

            if (meshPathPairList.Count == 0)
            {
                return;
            }
            // Write all meshes out to disk in one call
            MeshAPI.MeshIO.WriteTo(meshPathPairList.Select(x => (x.mesh, x.path)).ToList());
            // Now extract styles and index mapping from the newly written files and update each asset
            foreach (var (_, _, asset) in meshPathPairList)
            {
                // Success is marked once WriteTo returns. The styles are then extracted from the
                // in-memory mesh object held by the asset.
                asset.IsSuccessfullyTranslated = true;
                var mesh = asset.Geometry as MeshAPI.Mesh;
                var styles = new List<StyleInfo>();
                var polygonStySetSet = new IdSetSet();
                var polygonStyleIndex = new MapField<ulong, ulong>();
                if (SDK.MeshUtils.GetStylesAndIndexMapping(mesh, styles, polygonStySetSet, polygonStyleIndex))
                {
                    asset.Styles = styles;
                    asset.PolygonStySetSet = polygonStySetSet;
                    asset.PolygonStyleIndex = polygonStyleIndex;
                }
            }
        }

        // Convert our internal geometry representation (Protobuff) to customer specific geometry (IBrep, IMesh, etc)
        // MeshAPI -> Geometry
        private static void ConvertInternalToGeometryBatch(Context context, List<AssetInfo> assets)
        {
            // Collect the files to read for efficient batch reading
            var filesToRead = new List<AssetInfo>();
            
            foreach (AssetInfo asset in assets)
            {
                var meshAPI = asset.Geometry as MeshAPI.Mesh;
                // Only TTMESH sources with Mesh geometry are read. Mesh geometry over an SMB
                // source throws BRepToMeshUnsupported, and anything else throws
                // UnknownGeometryAPIType. Either exception aborts the batch before any file is
                // read.
                if (meshAPI != null && asset.SourceType == SourceType.TTMESH)
                {
                    filesToRead.Add(asset);
                }
                else if (meshAPI != null && asset.SourceType == SourceType.SMB)
                {
                    throw new GeometryConversionException(ErrorMessages.BRepToMeshUnsupported);
                }
                else
                {
                    throw new GeometryConversionException(ErrorMessages.UnknownGeometryAPIType);
                }
            }
            if (filesToRead.Count == 0)
            {
                return;
            }
            // Batch read all ttmesh files at once
            var paths = filesToRead.Select(a => a.Path).ToList();
            var meshMap = MeshAPI.MeshIO.ReadFrom(paths);
            
            // Assign read meshes back to each asset
            foreach (AssetInfo asset in filesToRead)
            {
                // Fields are copied into the caller's existing Mesh object instead of replacing
                // asset.Geometry, so references already held to that object see the loaded data.
                // An asset whose path is missing from the map keeps its success flag unchanged.
                if (meshMap.TryGetValue(asset.Path, out var readMesh))
                {
                    var meshAPI = asset.Geometry as MeshAPI.Mesh;
                    meshAPI.ID = readMesh.ID;
                    meshAPI.MeshColor = readMesh.MeshColor;
                    meshAPI.WantOutputColorInfo = readMesh.WantOutputColorInfo;
                    meshAPI.Vertices = readMesh.Vertices;
                    meshAPI.Faces = readMesh.Faces;
                    asset.IsSuccessfullyTranslated = true;

                    // The first BODY_COLOR style, if any, overrides the MeshColor just copied from
                    // the file. For example, a diffuse color of (255, 0, 0, 255) makes the mesh
                    // opaque red.
                    if (asset.Styles != null) 
                    {
                        StyleInfo bodyStyle = null;
                        foreach (StyleInfo style in asset.Styles)
                        { 
                            if (style.UsedFor == ColorSourceType.BODY_COLOR) 
                            { 
                                bodyStyle = style; 
                                break; 
                            }
                        } 
                        if (bodyStyle != null ) 
                        { 
                            meshAPI.MeshColor = new Autodesk.GeometryUtilities.PrimitivesAPI.Color( 
                                bodyStyle.DiffuseColor.Red, 
                                bodyStyle.DiffuseColor.Green, 
                                bodyStyle.DiffuseColor.Blue, 
                                bodyStyle.DiffuseColor.Alpha); 
                        } 
                    }
                }
            }
        }

        /// <summary>
        /// Downloads a "portion" of the exchange represented by fullFdxFilePath. In other words, the result may be as little as a subset of the total geometry in the exchange.
        /// </summary>
        /// <param name="fullFdxFilePath">Full path to the fdx file</param>
        public static void DownloadExchange(Context context, string fullFdxFilePath, string target, IExchangeInfo exchange)
        {
            // The exchange URL becomes the asset Path, so BodyInfoFromJSON and ErrorInfoFromJSON
            // look up keys under that URL. A non-zero status and a translation error flagged in
            // the JSON both end up wrapped in GeometryConversionException.
            try
            {
                ConvertOptions options = new ConvertOptions(context, fullFdxFilePath, target);
                AssetInfo asset = new AssetInfo { Path = exchange.FullUrl };
                int status = processConversion(context, fullFdxFilePath, options, asset, 600000);
                if (status != 0)
                {
                    throw new Exception(string.Format(ErrorMessages.GeometryExchangeConversionFailedStatus, status));
                }
                else if (!asset.IsSuccessfullyTranslated)
                {
                    throw new TranslationException(asset.TranslationErrorMessage);
                }
                GeomUtilsLogger.Log(LogLevel.Info, LogMessages.GeometryExchangeConversionSuccessful, null);
            }
            catch (Exception e)
            {
                throw new GeometryConversionException(ErrorMessages.GeometryExchangeConversionFailed, e);
            }
        }

        /// <summary>
        /// Runs a FILE_INFO_ONLY query with the "smb" target and query-file-path set to the source.
        /// It returns the parsed body list, or null when the JSON held no bodies for this path. The
        /// returned status is not checked; success is judged from the asset's flag.
        /// </summary>
        public static List<BodyInfo> GetSourceInfo(Context context, string sourceFileFullPath)
        {
            try
            {
                ConvertOptions options = new ConvertOptions(context, sourceFileFullPath, "smb");
                options.SetToFullOptions("file-info-option", Translator.FileInfoSettingOption.FILE_INFO_ONLY.ToString());
                options.SetToFullOptions("query-file-path", sourceFileFullPath);
                AssetInfo asset = new AssetInfo { Path = sourceFileFullPath };
                processConversion(context, sourceFileFullPath, options, asset);
                if (!asset.IsSuccessfullyTranslated)
                {
                    throw new TranslationException(asset.TranslationErrorMessage);
                }
                if (asset.BodyInfoList != null)
                {
                    return asset.BodyInfoList;
                }
            }
            catch (Exception e)
            {
                throw new GeometryConversionException(ErrorMessages.GeometryExchangeGetBodyCountStatus, e);
            }
            return null;
        }

        // Pass in a filter like ".ifc" to only use a single Translator at once for best performance
        public static void GetFileInfoForAssets(Context context, IEnumerable<AssetInfo> assets, string filter)
        {
            List<AssetInfo> includedAssets = new List<AssetInfo>();

            foreach (AssetInfo asset in assets)
            {
                if (!string.IsNullOrWhiteSpace(asset.Path))
                {
                    string ext = Path.GetExtension(asset.Path).ToLower();
                    if (filter == null)
                    {
                        includedAssets.Add(asset);
                    }
                    else if (ext == filter)
                    {
                        includedAssets.Add(asset);
                    }
                }
            }

            if (includedAssets.Count == 0)
                return;

            ConvertAssets(context, includedAssets, true, true);
        }

        /// <summary>
        /// Writes two lines, the exchange URL and then the access token, to
        /// BrepDirectory/&lt;exchange id&gt;.fdx. An existing file with that name is overwritten.
        /// Returns the file's path.
        /// </summary>
        public static String WriteFdxFile(Context context, IExchangeInfo exchange)
        {
            String exchangeId = exchange.Id;
            String filePath = Path.Combine(context.BrepDirectory, exchangeId + ".fdx");
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                // Download urls expire after 15mins, but future calls to get partial might need this path
                outputFile.WriteLine(exchange.FullUrl);
                // Access tokens expire after a few hours
                outputFile.WriteLine(context.DataExchangeApi.AccessToken);
            }

            return filePath;
        }

        /// <summary>
        /// Returns the translator status: 0 on success and -1 when the translator threw. It also
        /// returns -1 if anything here throws, including JSON parsing or body-info errors.
        /// </summary>
        private static int processConversion(Context context, string fullSourcePath, ConvertOptions options, AssetInfo asset, int milliseconds = 10000)
        {
            int status = 0;
            try
            {
                string outputString = null;
                // A null path indicates that no output is desired
                if (asset != null && string.IsNullOrEmpty(asset.Path))
                {
                    if (options.GetFromFullOptions("file-info-option") != Translator.FileInfoSettingOption.FILE_INFO_ONLY.ToString())
                        options.SetToFullOptions("file-info-option", Translator.FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION.ToString());
                }

                status = RunDesignTranslator(options, context.InterProcessMethod, ref outputString);
                asset.IsSuccessfullyTranslated = status == 0;

                // Extract info
                if (asset != null && outputString != null && outputString.Length > 0)
                {
                    JObject fileInfoObj = JObject.Parse(outputString);
                    BodyInfoFromJSON(context, asset, fileInfoObj);
                    ErrorInfoFromJSON(asset, fileInfoObj);
                }
            }
            catch (Exception)
            {
                return -1;
            }
            return status;
        }

        // input string HAS to be efficiently pipable with large sizes
        // output string doesn't need to be efficiently piped or huge in size. It must be convertable, but only to a string
        private static int RunDesignTranslator(ConvertOptions options, JsonPassingMethod intComMethod, ref string inOutPipeString)
        {
            // Builds a Translator from the context and options, runs it, and hands its output
            // string back through the ref parameter. Returns 0 on success or -1 when anything
            // throws; the exception is logged, not rethrown. The TranslationLogger is disposed
            // when the method exits.
            using (var tlogger = new TranslationLogger(GeomUtilsLogger.Logger))
            {
                int exitCode = -1;
                try
                {
                    // The journal directory is created only when journaling is requested, because
                    // the journal is written there.
                    if (options.Context.WantATFJournal && !Directory.Exists(options.Context.OutputDirectory))
                    {
                        Directory.CreateDirectory(options.Context.OutputDirectory);
                    }

                    // FileInfoSetting is parsed from the stored option name. A missing or invalid
                    // name throws and turns this call into a -1 result.
                    Translator translator = new Translator
                    {
                        ProductName = options.Context.ProductName,
                        HostSessionId = options.Context.HostSessionId,
                        EnableADP = options.Context.EnableADP,
                        DisableMultithread = options.Context.DisableATFMultithread,
                        TranslationTimeoutPeriod = options.Context.TranslatorFileTimeoutPeriod,
                        TranslationRetryCount = options.Context.TranslatorFileRetryCount,
                        ProcessorOptions = new ProcessorOptions
                        {
                            JournalPath = options.Context.WantATFJournal ? options.Context.OutputDirectory : null
                        },
                        ProducerOptions = options.MapDTProducerOptions(),
                        ConsumerOptions = options.MapDTConsumerOptions(),
                        FileInfoSetting = (Translator.FileInfoSettingOption)Enum.Parse(typeof(Translator.FileInfoSettingOption), options.GetFromFullOptions("file-info-option")),
                        WaitForAttachedDebugger = options.Context.TranslatorWaitForAttachedDebugger,
                        TranslationCancellationTesting = options.Context.TranslationCancellationTesting
                    };

                    // Only a DX producer paired with an IFC consumer switches on the default
                    // category mapping table.
                    if (translator.ProducerOptions is DXProducerOptions && translator.ConsumerOptions is IFCConsumerOptions)
                    {
                        ((DXProducerOptions)translator.ProducerOptions).UseDefaultCategoryMappingTable = true;
                    }

                    if (tlogger.IsLogging)
                    {
                        translator.LogFile = tlogger.LogFile;
                    }
                    GeomUtilsLogger.Log(LogLevel.Info, string.Format("Running DesignTranslator:{0}", translator.DllVersion), null);
                    
                    // Pipe passing is used only for JsonWithPipe; every other method passes false.
                    inOutPipeString = translator.Run(intComMethod == JsonPassingMethod.JsonWithPipe ? true : false);
                    exitCode = 0;
                }
                catch (Exception ex)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, string.Format("Failed to write/read data to/from client process: {0} {1}", ex.Message, ex.StackTrace), null);
                }

                return exitCode;
            }
        }

        /// <summary>
        /// Makes two lookups in the JSON. The source Path key fills BodyInfoList and the units, and
        /// the OutputDirectory+OutputFile key fills BodyInfoListFromTarget. Lists that are already
        /// set are never overwritten, so repeated calls keep the first result.
        /// </summary>
        private static void BodyInfoFromJSON(Context context, AssetInfo asset, JObject fileInfoObj)
        {
            if (asset.BodyInfoList == null && fileInfoObj != null)
            {
                if (!string.IsNullOrEmpty(asset.Path))
                {
                    if (fileInfoObj.ContainsKey(asset.Path))
                    {
                        JArray fileBodyInfoArr = fileInfoObj[asset.Path].Value<JArray>();

                        if (fileBodyInfoArr != null && fileBodyInfoArr.Count > 0)
                        {
                            asset.BodyInfoList = GetSourceInfoFromJson(fileBodyInfoArr);
                            GetUnitInfoFromJson(asset, fileBodyInfoArr);
                        }
                    }
                }
            }
            
            string pathKey = Path.Combine(context.OutputDirectory, asset.OutputFile);
            if (asset.BodyInfoListFromTarget == null && fileInfoObj != null)
            {
                if (fileInfoObj.ContainsKey(pathKey))
                {
                    JArray fileBodyInfoArr = fileInfoObj[pathKey].Value<JArray>();

                    if (fileBodyInfoArr != null && fileBodyInfoArr.Count > 0)
                    {
                        asset.BodyInfoListFromTarget = GetSourceInfoFromJson(fileBodyInfoArr);
                    }
                }
            }
        }

        // Return units on first match of LENGTH_UNIT for body info.  Loads LENGTH_UNIT and LengthUnits
        private static void GetUnitInfoFromJson(AssetInfo asset, JArray fileBodyInfoArr)
        {
            // already set by input
            if (!string.IsNullOrEmpty(asset.LengthUnits))
            {
                return;
            }
            if (fileBodyInfoArr == null || fileBodyInfoArr.Count == 0)
                return;

            // Uses the first element that has LENGTH_UNIT. Its integer is cast to UnitType and
            // mapped to a schema string. Display length and angle units come from that same
            // element, and only when the asset lacks them and the keys exist. Elements without
            // LENGTH_UNIT are body entries and are ignored here. Errors are rethrown wrapped.
            try
            {
                // STEP units are not stored in body info, only LENGTH_UNIT, so in other words, it is an ERROR to call this method with STEP.
                foreach (JObject jobject in fileBodyInfoArr.Children<JObject>())
                {
                    if (jobject.ContainsKey("LENGTH_UNIT"))
                    {
                        UnitType unitType = (UnitType)jobject["LENGTH_UNIT"].Value<int>();
                        asset.LengthUnits = GetSchemaFromType(unitType);

                        if (string.IsNullOrEmpty(asset.DisplayLengthUnits) && jobject.ContainsKey("DISPLAY_LENGTH_UNIT"))
                        {
                            UnitType displayUnitType = (UnitType)jobject["DISPLAY_LENGTH_UNIT"].Value<int>();
                            asset.DisplayLengthUnits = GetSchemaFromType(displayUnitType);
                        }

                        if( string.IsNullOrEmpty(asset.DisplayAngleUnits) && jobject.ContainsKey("DISPLAY_ANGLE_UNIT"))
                        {
                            UnitType displayUnitType = (UnitType)jobject["DISPLAY_ANGLE_UNIT"].Value<int>();
                            asset.DisplayAngleUnits = GetSchemaFromType(displayUnitType);
                        }

                        break;
                    }
                }
            }
            catch (Exception e)
            {
                throw new GeometryConversionException(ErrorMessages.GeometryExchangeGetBodyCountStatus, e);
            }
        }

        /// <summary>
        /// The error key is the source path plus "_ATFError", for example "a.ifc_ATFError". When
        /// present, it clears the success flag even after an earlier true and stores the message.
        /// </summary>
        private static void ErrorInfoFromJSON(AssetInfo asset, JObject fileInfoObj)
        {
            string errorKey = asset.Path + "_ATFError";
            if (fileInfoObj != null && fileInfoObj.ContainsKey(errorKey))
            {
                asset.IsSuccessfullyTranslated = false;
                asset.TranslationErrorMessage = fileInfoObj[errorKey]["errorMessage"].ToString();
            }
        }

        /// <summary>
        /// Delegates to UnitTypeSchemaMap. On failure it logs and rethrows with the original stack
        /// trace.
        /// </summary>
        public static string GetSchemaFromType(UnitType atfUnitType)
        {
            try
            {
                // Use the centralized UnitTypeSchemaMap for consistent conversion
                return UnitTypeSchemaMap.ToSchemaRepresentation(atfUnitType);
            }
            catch (Exception e)
            {
                // Log the exception or handle it as necessary
                GeomUtilsLogger.Log(LogLevel.Error, "Error in GetSchemaFromString: " + e.Message, null);
                throw;
            }
        }

        /// <summary>
        /// Acts only when the JSON has Path+"_MULTI_BODY_ID_FILE_MAP". With more than one body, for
        /// example three bodies, it records three id-to-file entries, deletes the main output and
        /// sets OutputPath to null. With one body or none, it deletes each per-body file and keeps
        /// the main output. A repeated body id makes Dictionary.Add throw.
        /// </summary>
        private static void ProcessMultiBodyTargets(Context context, AssetInfo asset, JObject fileInfoObj)
        {
            string multiBodyKey = asset.Path + "_MULTI_BODY_ID_FILE_MAP";
            if (fileInfoObj.ContainsKey(multiBodyKey))
            {
                bool outputMultiBodyFiles = asset.BodyInfoList != null && asset.BodyInfoList.Count > 1;
                JArray bodyInfoArr = fileInfoObj[multiBodyKey].Value<JArray>();

                if (bodyInfoArr != null && bodyInfoArr.Count > 0)
                {
                    if (asset.SubAssetIdToOutputMap == null && outputMultiBodyFiles)
                        asset.SubAssetIdToOutputMap = new Dictionary<string, string>();
                    foreach (JObject jobject in bodyInfoArr.Children<JObject>())
                    {
                        string multiBodyId = jobject["BREP_ASSET_ID"].ToString();
                        string multiBodyOutput = jobject["BREP_ASSET_SMB_PATH"].ToString();
                        if (outputMultiBodyFiles)
                        {
                            asset.SubAssetIdToOutputMap.Add(multiBodyId, multiBodyOutput);
                        }
                        else 
                        {
                            try 
                            {
                                if (File.Exists(multiBodyOutput))
                                    File.Delete(multiBodyOutput);
                            }
                            catch (Exception) 
                            {
                                // suppress error with single body
                            }
                        }
                    }
                    // If there are multiple bodies, technically the original request output isn't created, so clean it up
                    if (asset.OutputPath != null)
                    {
                        if (outputMultiBodyFiles)
                        {
                            try 
                            {
                                if (File.Exists(asset.OutputPath))
                                    File.Delete(asset.OutputPath);
                            }
                            catch (Exception) 
                            {
                                // suppress error if only a single status file is created
                            }
                            asset.OutputPath = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each element without LENGTH_UNIT becomes a BodyInfo. BODY_TYPE "MESH" maps to MESH and
        /// any other value to BREP; color type "BODY_COLOR" maps to BODY_COLOR and anything else to
        /// FACE_COLOR. Null or empty input returns null, but an array of only unit entries returns
        /// an empty list. A missing key throws and is rethrown wrapped.
        /// </summary>
        private static List<BodyInfo> GetSourceInfoFromJson(JArray fileBodyInfoArr)
        {
            if (fileBodyInfoArr == null || fileBodyInfoArr.Count == 0)
                return null;
            try
            {
                List<BodyInfo> bodyInfoList = new List<BodyInfo>();
                foreach (JObject jobject in fileBodyInfoArr.Children<JObject>())
                {
                    // Whole file level units are not of much concern in this method as it is used to populate the body info list. So lets leave it out.
                    if (!jobject.ContainsKey("LENGTH_UNIT"))
                    {
                        BodyInfo bodyInfo = new BodyInfo();
                        bodyInfo.BodyId = jobject["BODY_ID"].ToString();
                        bodyInfo.Type = jobject["BODY_TYPE"].ToString() == "MESH" ? BodyType.MESH : BodyType.BREP;

                        JArray colorArr = jobject["COLOR_ARRAY"].Value<JArray>();
                        if (colorArr != null && colorArr.Count > 0)
                        {
                            bodyInfo.ColorInfoList = new List<ColorInfo>();
                            for (int i = 0; i < colorArr.Count; i++)
                            {
                                ColorInfo colorInfo = new ColorInfo();
                                colorInfo.ColorType = colorArr[i]["type"].ToString() == "BODY_COLOR" ? ColorSourceType.BODY_COLOR : ColorSourceType.FACE_COLOR;
                                colorInfo.EntityId = colorArr[i]["objectId"].ToString();
                                colorInfo.RenderStyleId = colorArr[i]["styleId"].ToString();
                                colorInfo.Red = System.Convert.ToInt32(colorArr[i]["red"]);
                                colorInfo.Green = System.Convert.ToInt32(colorArr[i]["green"]);
                                colorInfo.Blue = System.Convert.ToInt32(colorArr[i]["blue"]);
                                colorInfo.Alpha = System.Convert.ToInt32(colorArr[i]["alpha"]);
                                colorInfo.Transparency = System.Convert.ToSingle(colorArr[i]["transparency"]);
                                bodyInfo.ColorInfoList.Add(colorInfo);
                            }
                        }

                        bodyInfoList.Add(bodyInfo);
                    }
                }
                return bodyInfoList;
            }
            catch (Exception e)
            {
                throw new GeometryConversionException(ErrorMessages.GeometryExchangeGetBodyCountStatus, e);
            }
        }
    }
}
