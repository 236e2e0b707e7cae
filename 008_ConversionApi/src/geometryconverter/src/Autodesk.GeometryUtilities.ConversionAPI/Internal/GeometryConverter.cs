using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.NativeInterop;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Resources;
using GeneralException = Autodesk.GeometryUtilities.ConversionAPI.Exceptions.GeneralException;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
    /// <summary>
    /// Internal class to intercept and handle the geometry conversion results
    /// </summary>
    internal class GeometryConverter
    {
        /// <summary>
        /// Convert the assets using Autodesk.DesignTranslator.
        /// This allows conversion of a single file or converting multiple files in batch mode.
        /// </summary>
        /// <param name="context">Context argument.</param>
        /// <param name="conversions">List of conversion specs for the input asset files.</param>
        /// <param name="fileInfoOnly">Produce file info files only.</param>
        /// <param name="getStylesFromSource">Get the styles from each source asset.</param>
        /// <returns>See <see cref="TargetSpec"/>.</returns>
        public static IEnumerable<TargetSpec> ConvertAssets(
            FullContext context,
            IEnumerable<AssetConversionSpec> conversions,
            bool fileInfoOnly = false,
            bool getStylesFromSource = true)
        {
            // Get the results as targets to return
            var targets = new List<TargetSpec>();

            // Set up a monitor for canceling translations
            bool translationsFinished = false;
            // The lambda captures translationsFinished and passes it by ref, so the monitor reads
            // the same variable this method sets later. Every exit path below must set it to true
            // and then Wait. If that is skipped and no cancellation arrives, the monitor keeps
            // polling every 100 ms and never ends.
            var cancelMonitoringTask = Task.Run(() => MonitorTranslation(ref context, ref conversions, ref translationsFinished));

            // Run the translator in parallel mode or sequential mode
            if (context.RunInParallel)
            {
                var sync = new object();
                var assetBuckets = new AssetBuckets(conversions);

                ParallelOptions parallelOptions = new ParallelOptions()
                {
                    MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1),
                    CancellationToken = context.CancellationTokenSource?.Token ?? CancellationToken.None
                };

                try
                {
                    if (context.CancellationTokenSource != null)
                    {
                        // Return immediately if cancel is requested
                        if (context.CancellationTokenSource.Token.IsCancellationRequested)
                        {
                            // This is caught by the catch-all below, so a cancel requested before
                            // the start reaches the caller as a GeometryConversionException, not
                            // as an OperationCanceledException. The same applies when
                            // Parallel.ForEach stops on the token.
                            throw new OperationCanceledException();
                        }
                    }

                    // For each set of conversions with identical targets, spawn a task to handle it
                    Parallel.ForEach(assetBuckets, parallelOptions, bucket =>
                    {
                        // Checked for each bucket, so buckets that have not started yet are
                        // skipped once a cancel arrives. A bucket already converting is stopped
                        // only by the monitor's CancelAll.
                        parallelOptions.CancellationToken.ThrowIfCancellationRequested();

                        if (bucket.Count > 0)
                        {
                            var results = new List<TargetSpec>();
                            // ConvertGeometryAsset turns an empty or ambiguous result into a
                            // Failed spec for that one conversion.
                            if (!bucket.ContainsDuplicates)
                            {
                                results.AddRange(ConvertGeometryAssets(context, bucket, fileInfoOnly));
                            }
                            else
                            {
                                // This can happen if there is a file with multiple geometries, and
                                // different attributes are applied to each geometry, causing a
                                // directory input scenario.
                                // The attributes will be set from the source spec info, so just handle
                                // each asset separately.
                                foreach (var conversion in bucket)
                                {
                                    results.Add(ConvertGeometryAsset(context, conversion, fileInfoOnly));
                                }
                            }

                            if (getStylesFromSource)
                            {
                                foreach (var result in results)
                                {
                                    if (result is FileTargetSpec && result.ConversionSpec is AssetConversionSpec asc)
                                    {
                                        if (asc.Source is FileSourceSpec fileSource)
                                        {
                                            ((FileTargetSpec)result).ExtractStylesFromBodies(fileSource);
                                        }
                                        else if (asc.Source is GeometrySourceSpec geomSource)
                                        {
                                            if (geomSource.GeometryData is Mesh mesh)
                                            {
                                                ((FileTargetSpec)result).ExtractStylesFromMesh(mesh);
                                            }
                                        }
                                    }
                                }
                            }

                            // List<T> is not thread-safe. Each bucket builds its results locally
                            // and holds the lock only to append them. Targets from different
                            // buckets end up in no fixed order.
                            lock (sync)
                            {
                                targets.AddRange(results);
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Catch-all for unexpected exceptions to ensure processes are cancelled.
                    try
                    {
                        // Cancelling comes first, so child processes are stopped even if logging
                        // throws. The finally still stops the monitor.
                        ProcessManager.CancelAll();
                        context.Logger.Log(Logger.Level.Error,
                            string.Format(LogMessages.GeometryExchangeUnexpectedError, ex), identifier: null);
                    }
                    finally
                    {
                        translationsFinished = true;
                        // The monitor is joined before rethrowing, so any cancellation cleanup of
                        // output files has finished before the caller sees the exception.
                        cancelMonitoringTask.Wait();
                    }
                    throw new GeometryConversionException(LogMessages.GeometryExchangeUnexpectedErrorLog, ex);
                }
            }
            else
            {
                try
                {
                    if (context.CancellationTokenSource != null)
                    {
                        // Return immediately if cancel is requested
                        if (context.CancellationTokenSource.Token.IsCancellationRequested)
                        {
                            throw new OperationCanceledException();
                        }
                    }

                    // In sequential mode the token is checked only once, before the loop. After
                    // that, a cancel takes effect only through the monitor killing translator
                    // processes.
                    foreach (var conversion in conversions)
                    {
                        var result = ConvertGeometryAsset(context, conversion, fileInfoOnly);

                        // Only file sources get styles in this path. Geometry sources are handled
                        // when the mesh is written.
                        if (getStylesFromSource)
                        {
                            if (conversion.Source is FileSourceSpec fileSource && result is FileTargetSpec)
                            {
                                ((FileTargetSpec)result).ExtractStylesFromBodies(fileSource);
                            }
                        }

                        targets.Add(result);
                    }
                }
                catch (Exception ex)
                {
                    // Catch-all for unexpected exceptions to ensure processes are cancelled.
                    try
                    {
                        ProcessManager.CancelAll();
                        context.Logger.Log(Logger.Level.Error,
                            string.Format(LogMessages.GeometryExchangeUnexpectedError, ex), identifier: null);
                    }
                    finally
                    {
                        translationsFinished = true;
                        cancelMonitoringTask.Wait();
                    }
                    throw new GeometryConversionException(LogMessages.GeometryExchangeUnexpectedErrorLog, ex);
                }
            }

            // Wait for the cancellation task to complete.
            translationsFinished = true;
            // On the normal path this Wait also blocks until the monitor's cancellation cleanup
            // has finished, if a cancel was requested during the run.
            cancelMonitoringTask.Wait();

            return targets;
        }

        /// <summary>
        /// Convert a single asset.
        /// This differs from ConvertAssets because the bucket of assets is just a single asset.
        /// </summary>
        /// <param name="context">Context argument.</param>        
        /// <param name="conversion">Conversion spec.</param>
        /// <param name="fileInfoOnly">Produce file info files only.</param>
        /// <returns>See <see cref="TargetSpec"/>.</returns>
        public static TargetSpec ConvertGeometryAsset(
            FullContext context,
            AssetConversionSpec conversion,
            bool fileInfoOnly = false)
        {
            var convertedList = ConvertGeometryAssets(
                context, new List<AssetConversionSpec>() { conversion }, fileInfoOnly);
            // Any count other than one, including zero for an Unknown source format, gives a
            // Failed result. That result is always a FileTargetSpec, even for a file->geometry
            // conversion.
            if (convertedList.Count() == 1)
            {
                return convertedList.ElementAt(0);
            }
            else
            {
                return new FileTargetSpec(conversion, context) { Status = ConversionStatus.Failed };
            }
        }

        /// <summary>
        /// Convert assets using Autodesk.DesignTranslator. Does not support cancellation.
        /// This allows conversion of a single file or converting multiple files in batch mode.
        /// Converting a set of conversion specs is different than converting a single conversion spec
        /// because they share the same destination directory.
        /// </summary>
        /// <param name="context">Context argument.</param>
        /// <param name="conversions">List of conversion specs for the input files.</param>
        /// <param name="fileInfoOnly">Produce file info files only.</param>
        /// <returns>See <see cref="TargetSpec"/>.</returns>
        public static IEnumerable<TargetSpec> ConvertGeometryAssets(
            FullContext context,
            List<AssetConversionSpec> conversions,
            bool fileInfoOnly)
        {
            var targets = new List<TargetSpec>();

            // Only the first spec is inspected. The whole list takes the branch, and the source
            // format check, chosen by its first element.
            if (conversions.Count > 0 && conversions[0].IsGeometryConversion)
            {
                targets = ConvertInMemoryGeometry(context, conversions);
            }
            else
            {
                // Nothing is translated for an Unknown source format, and the caller receives an
                // empty list.
                if (conversions.Count == 0 || conversions[0].Source.SourceFormat == DataFormat.Unknown)
                    return targets;
                try
                {
                    var options = new ConverterOptions(context, conversions);
                    var option = fileInfoOnly ?
                        Translator.FileInfoSettingOption.FILE_INFO_ONLY :
                        Translator.FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION;

                    string jsonString = null;
                    var returnCode = RunDesignTranslator(context, options, option, ref jsonString);

                    // RunDesignTranslator has already logged the cause. This throw is caught by
                    // the catch-all below and wrapped again unless it is a GeneralException.
                    if (!returnCode)
                    {
                        throw new GeometryConversionException(LogMessages.GeometryExchangeUnexpectedErrorLog, null);
                    }

                    // jsonString cannot be null or empty here, because RunDesignTranslator
                    // replaces an empty result with "{}". An empty object makes every target skip
                    // body and error info.
                    JObject fileInfoObj = JObject.Parse(jsonString);
                    foreach (var conversion in conversions)
                    {
                        var fileTargetSpec = new FileTargetSpec(conversion, context);

                        if (fileInfoObj.HasValues)
                        {
                            // The identifier is the key prefix for error lookup. Sources that are
                            // neither file nor multi-source get no body or error info.
                            string identifier = null;
                            if (conversion.Source is FileSourceSpec fileSource)
                            {
                                identifier = fileSource.Path;
                            }
                            else if (conversion.Source is MultiSourceSpec multiSource)
                            {
                                identifier = multiSource.TempJSONFilePath;
                            }
                            if (identifier != null)
                            {
                                // Get the body info and error info from the input and output files
                                BodyInfoFromJSON(context, conversion, fileTargetSpec, fileInfoObj);
                                ErrorInfoFromJSON(fileTargetSpec, identifier, fileInfoObj);
                            }
                        }
                        targets.Add(fileTargetSpec);
                    }
                }
                catch (GeneralException)
                {
                    // GeneralException types pass through unchanged, so callers can tell them
                    // apart from the generic wrapper.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new GeometryConversionException(LogMessages.GeometryExchangeUnexpectedErrorLog, ex);
                }
            }
            return targets;
        }

        private static void MonitorTranslation(
            ref FullContext context, 
            ref IEnumerable<AssetConversionSpec> conversions, 
            ref bool translationsFinished)
        {
            // Without a CancellationTokenSource the token is None. It never fires, and the loop
            // just polls translationsFinished.
            CancellationToken token = context.CancellationTokenSource?.Token ?? CancellationToken.None;

            try
            {
                // Translator subprocesses will be cancelled in the child process by the Run method.
                // This code here only tags the cancellation.
                while (!token.IsCancellationRequested)
                {
                    // Return when the translations finish without being cancelled.
                    if (translationsFinished)
                    {
                        return;
                    }
                    // WaitOne returns early when the token is signalled, so a cancel is noticed
                    // without waiting out the full 100 ms.
                    token.WaitHandle.WaitOne(100);
                }

                // Cancel subprocesses
                context.Logger.Log(Logger.Level.Info, 
                    LogMessages.GeometryExchangeCancelRequested, identifier: null);
                // Processes that a parallel bucket starts after the request would escape a single
                // CancelAll. This is why the loop below keeps cancelling every 100 ms until the
                // converting thread sets translationsFinished.
                ProcessManager.CancelAll();
                // Also those that start after the request, until the translations end.
                while (!translationsFinished)
                {
                    Thread.Sleep(100);
                    ProcessManager.CancelAll();
                }

                // Attempt to delete files that were in the process of being generated for the canceled translations
                foreach (var conversion in conversions)
                {
                    // delete any file pre-transform file created
                    var position = conversion.OutputFile.LastIndexOf('.');
                    // For an output file such as "part.step", this searches the output directory
                    // for "part*" followed by the target suffix. Any file whose name starts with
                    // the stem and ends with the suffix is matched. If OutputFile has no '.',
                    // LastIndexOf returns -1 and Substring throws. The outer catch then logs a
                    // warning and cleanup stops for every remaining conversion.
                    var nameNoExt = conversion.OutputFile.Substring(0, position);
                    var friends = Directory.GetFiles(context.OutputDirectory, $"{nameNoExt}*{conversion.TargetFormat.FileSuffixFromFormat()}");
                    foreach (var unwantedFriend in friends)
                    {
                        try
                        {
                            if (File.Exists(unwantedFriend))
                            {
                                File.Delete(unwantedFriend);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed deletion is only logged, and the remaining files are still
                            // tried.
                            context.Logger.Log(Logger.Level.Warning,
                                string.Format(LogMessages.GeometryExchangeFailedFileDeletion, unwantedFriend, ex), identifier: null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything is caught here, so the monitor task never faults and the caller's
                // Wait never rethrows from it.
                context.Logger.Log(Logger.Level.Warning,
                    string.Format(LogMessages.GeometryExchangeFailedCancellationCleanup, context.OutputDirectory, ex), identifier: null);
            }

        }

        /// <summary>
        /// Convert exchanges using Autodesk.DesignTranslator.
        /// Converting exchanges in bulk is different than converting a single exchange.
        /// </summary>
        /// <param name="context">Context argument.</param>
        /// <param name="conversions">List of exchange conversion specs for the input exchanges.</param>
        /// <returns>See <see cref="TargetSpec"/>.</returns>
        internal static IEnumerable<TargetSpec> ConvertExchanges(
            FullContext context,
            IEnumerable<ExchangeConversionSpec> conversions)
        {
            List<TargetSpec> targetSpecs = new List<TargetSpec>();
            foreach (var conversion in conversions)
            {
                var targetSpec = ConvertExchange(context, conversion);
                if (targetSpec != null)
                {
                    targetSpecs.Add(targetSpec);
                }
            }
            return targetSpecs;
        }

        /// <summary>
        /// Convert an exchange using Autodesk.DesignTranslator.
        /// Converting a single exchange is different than converting exchanges in bulk.
        /// </summary>
        /// <param name="context">Context argument.</param>
        /// <param name="conversion">Exchange conversion spec.</param>
        /// <returns>See <see cref="TargetSpec"/>.</returns>
        internal static TargetSpec ConvertExchange(
            FullContext context,
            ExchangeConversionSpec conversion)
        {
            try
            {
                var options = new ConverterOptions(context, conversion);

                // RunDesignTranslator replaces this with "{}" if the run produces nothing, so the
                // Contains calls below always have a string to search.
                string jsonString = string.Empty;
                var returnCode = RunDesignTranslator(
                    context, options, Translator.FileInfoSettingOption.FILE_INFO_NO, ref jsonString);
                // The status comes from the return code first. ErrorInfoFromExchange can then only
                // lower it to Failed.
                var targetSpec = new FileTargetSpec(conversion, context) { Status =
                    (returnCode == true ? ConversionStatus.Succeeded : ConversionStatus.Failed) };

                ErrorInfoFromExchange(targetSpec, conversion.Exchange, jsonString);

                return targetSpec;
            }
            catch (Exception ex)
            {
                // Unlike ConvertGeometryAssets, every exception is wrapped here, including
                // GeneralException.
                context.Logger.Log(Logger.Level.Error, string.Format(LogMessages.GeometryExchangeUnexpectedError, ex), identifier: null);
                throw new GeometryConversionException(LogMessages.GeometryExchangeUnexpectedErrorLog, ex);
            }
        }

        /// <summary>
        /// The results come back grouped: all geometry-&gt;file targets first, then all
        /// file-&gt;geometry targets. They are not in the order of the input list.
        /// </summary>
        private static List<TargetSpec> ConvertInMemoryGeometry(
            FullContext context,
            List<AssetConversionSpec> conversions)
        {
            var targets = new List<TargetSpec>();

            // Separate the conversions into file->geometry and geometry->file
            List<AssetConversionSpec> geometryToFileConversions = new List<AssetConversionSpec>();
            List<AssetConversionSpec> fileToGeometryConversions = new List<AssetConversionSpec>();

            foreach (var conversion in conversions)
            {
                if (conversion.Source is GeometrySourceSpec)
                {
                    geometryToFileConversions.Add(conversion);
                }
                else
                {
                    fileToGeometryConversions.Add(conversion);
                }
            }

            // Process geometry->file conversions in batch
            if (geometryToFileConversions.Count > 0)
            {
                targets.AddRange(ConvertGeometryToFileBatch(context, geometryToFileConversions));
            }

            // Process file->geometry conversions in batch  
            if (fileToGeometryConversions.Count > 0)
            {
                targets.AddRange(ConvertFileToGeometryBatch(context, fileToGeometryConversions));
            }

            return targets;
        }

        private static List<TargetSpec> ConvertGeometryToFileBatch(
            FullContext context,
            List<AssetConversionSpec> conversions)
        {
            var targets = new List<TargetSpec>();

            // Prepare geometries and file paths for batch processing
            var geometriesToSave = new List<(Mesh geometry, string filePath, AssetConversionSpec conversion)>();

            foreach (var conversion in conversions)
            {
                // Each target starts as Failed and becomes Succeeded only after the batch write.
                // Sources that do not hold a Mesh stay Failed.
                var targetSpec = new FileTargetSpec(conversion, context) { Status = ConversionStatus.Failed };
                targets.Add(targetSpec);

                if (((GeometrySourceSpec)conversion.Source).GeometryData is Mesh mesh)
                {
                    var path = Path.Combine(context.OutputDirectory, conversion.OutputFile);
                    geometriesToSave.Add((mesh, path, conversion));
                }
            }

            // Batch process all geometry->file conversions
            if (geometriesToSave.Count > 0)
            {
                // Use the batch WriteTo method - static method approach
                var meshFilePairs = geometriesToSave.Select(x => (x.geometry, x.filePath)).ToList();
                // A single call writes every mesh. If it throws, no target is updated and the
                // exception propagates.
                MeshIO.WriteTo(meshFilePairs);

                // Update targets with results
                foreach (var (geometry, _, conversion) in geometriesToSave)
                {
                    if (targets.Find(t => t.ConversionSpec == conversion) is FileTargetSpec fileTargetSpec)
                    {
                        fileTargetSpec.ExtractStylesFromMesh(geometry);
                        fileTargetSpec.Status = ConversionStatus.Succeeded;
                    }
                }
            }

            return targets;
        }

        private static List<TargetSpec> ConvertFileToGeometryBatch(
            FullContext context,
            List<AssetConversionSpec> conversions)
        {
            var targets = new List<TargetSpec>();

            // Prepare file paths for batch processing
            var filesToLoad = new List<(string filePath, AssetConversionSpec conversion, GeometryTargetSpec targetSpec)>();

            foreach (var conversion in conversions)
            {
                var targetSpec = new GeometryTargetSpec(conversion, context) { Status = ConversionStatus.Failed };
                targets.Add(targetSpec);

                // Only TTMESH sources are loaded, and they are assumed to be file sources. Every
                // other format stays Failed.
                if (conversion.Source.SourceFormat == DataFormat.TTMESH)
                {
                    FileSourceSpec fileSource = (FileSourceSpec)conversion.Source;
                    filesToLoad.Add((fileSource.Path, conversion, targetSpec));
                }
            }

            // Batch process all file->geometry conversions
            if (filesToLoad.Count > 0)
            {
                // Use the batch ReadFrom method - static method approach
                var filePaths = filesToLoad.Select(x => x.filePath).ToList();
                var loadedMeshes = MeshIO.ReadFrom(filePaths);

                // Update targets with results
                foreach (var (filePath, conversion, targetSpec) in filesToLoad)
                {
                    // A path missing from the returned map leaves its target Failed.
                    if (loadedMeshes.TryGetValue(filePath, out var mesh))
                    {
                        // Apply styles from source
                        var fileSource = (FileSourceSpec)conversion.Source;
                        if (fileSource.Styles != null)
                        {
                            // Only the first body-colour style is applied to the mesh. Face
                            // colours are ignored.
                            var colorStyle = fileSource.Styles.Find(s => s.UsedFor == ColorSourceType.BODY_COLOR);
                            if (colorStyle != null)
                            {
                                var color = colorStyle.DiffuseColor;
                                mesh.MeshColor = new PrimitivesAPI.Color(
                                    color.Red, color.Green, color.Blue, color.Alpha);
                            }
                        }

                        targetSpec.GeometryData = mesh;
                        targetSpec.Status = ConversionStatus.Succeeded;
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// Actually does the geometry->file conversion: writes geometry data to a file
        /// </summary>
        private static TargetSpec ConvertGeometryToFile(FullContext context, AssetConversionSpec conversion)
        {
            var targetSpec = new FileTargetSpec(conversion, context) { Status = ConversionStatus.Failed };

            if (((GeometrySourceSpec)conversion.Source).GeometryData is Mesh mesh)
            {
                var path = Path.Combine(context.OutputDirectory, conversion.OutputFile);
                MeshIO.WriteTo(mesh, path);

                targetSpec.ExtractStylesFromMesh(mesh);
                targetSpec.Status = ConversionStatus.Succeeded;
            }

            return targetSpec;
        }

        /// <summary>
        /// Actually does the file->geometry conversion: reads file data into an in-memory object
        /// </summary>
        private static TargetSpec ConvertFileToGeometry(FullContext context, AssetConversionSpec conversion)
        {
            var targetSpec = new GeometryTargetSpec(conversion, context) { Status = ConversionStatus.Failed };

            if (conversion.Source.SourceFormat == DataFormat.TTMESH)
            {
                FileSourceSpec fileSource = (FileSourceSpec)conversion.Source;

                Mesh mesh = new Mesh();
                MeshIO.ReadFrom(mesh, fileSource.Path);

                if (fileSource.Styles != null)
                {
                    var colorStyle = fileSource.Styles.Find(s => s.UsedFor == ColorSourceType.BODY_COLOR);
                    if (colorStyle != null)
                    {
                        var color = colorStyle.DiffuseColor;
                        mesh.MeshColor = new PrimitivesAPI.Color(color.Red, color.Green, color.Blue, color.Alpha);
                    }
                }

                targetSpec.GeometryData = mesh;
                targetSpec.Status = ConversionStatus.Succeeded;
            }

            return targetSpec;
        }

        /// <summary>
        /// Returns true only when translator.Run completes without throwing. Any exception is
        /// logged and reported as false, never rethrown. On return, inOutPipeString is never null
        /// or empty.
        /// </summary>
        private static bool RunDesignTranslator(
            FullContext context,
            ConverterOptions options,
            Translator.FileInfoSettingOption fileInfoOption,
            ref string inOutPipeString)
        {
            using ( var logger = new TranslationLogger(context.Logger) )
            {
                bool returnCode = false;
                try
                {
                    // The journal is written into the output directory, so that directory must
                    // exist before the translator starts.
                    if (options.Context.WantATFJournal && !Directory.Exists(options.Context.OutputDirectory))
                    {
                        Directory.CreateDirectory(options.Context.OutputDirectory);
                    }
                    var translator = new Translator
                    {
                        ProductName = options.Context.ProductName,
                        HostSessionId = options.Context.HostSessionId,
                        EnableADP = options.Context.EnableADP,
                        DisableMultithread = options.Context.DisableATFMultithread,
                        TranslationTimeoutPeriod = options.Context.TranslatorFileTimeoutPeriod,
                        TranslationRetryCount = options.Context.TranslatorFileRetryCount,
                        ProcessorOptions = new ProcessorOptions
                        {
                            JournalPath = options.Context.WantATFJournal ? options.Context.OutputDirectory : null,
                        },
                        ProducerOptions = options.ProducerOptions,
                        ConsumerOptions = options.ConsumerOptions,
                        FileInfoSetting = fileInfoOption,
                        WaitForAttachedDebugger = options.Context.TranslatorWaitForAttachedDebugger,
                        TranslationCancellationTesting = options.Context.TranslationCancellationTesting
                    };

                    if (!string.IsNullOrEmpty(context.DebugOutput))
                    {
                        var debugInfo = new JObject
                        {
                            ["debug-output"] = context.DebugOutput
                        };
                        // The debug options are passed as JSON in the form {"debug-output":
                        // <value>}.
                        translator.ProcessorOptions.DebugOptions = debugInfo.ToString();
                    }

                    // Logger set up
                    if ( logger.IsLogging )
                    {
                        translator.LogFile = logger.LogFile;
                    }

                    context.Logger.Log(
                        Logger.Level.Info, $"Running DesignTranslator:{translator.DllVersion}", identifier: null);

                    var tt_start = Stopwatch.StartNew();
                    inOutPipeString = translator.Run(context.TranslatorComMethod == 
                        FullContext.TranslatorComEnum.WithPipe);
                    tt_start.Stop();
                    // Measures wall-clock seconds for the whole translator run, including time
                    // spent in subprocesses.
                    context.TimeTracker.AddDesignTranslatorTime(tt_start.Elapsed.TotalSeconds);

                    if (!string.IsNullOrWhiteSpace(inOutPipeString))
                    {
                        // Reading the timing info is best-effort. A parse error, or a
                        // "_TIMING_INFO" value that is not an object (null after the cast), is
                        // swallowed, so it never changes the return code. The caller parses the
                        // string again on its own.
                        try
                        {
                            // This is a Geometry-Converter specific added property
                            JObject process_info = JObject.Parse(inOutPipeString);
                            if (process_info.ContainsKey("_TIMING_INFO"))
                            {
                                var timing_info = process_info["_TIMING_INFO"] as JObject;
                                if (timing_info.ContainsKey("totalATFTime"))
                                {
                                    var atfTime = timing_info["totalATFTime"].Value<double>();
                                    context.TimeTracker.AddATFTime(atfTime);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // We don't know what has gone wrong here.
                            // Prevent further action and depend on the pipe string caller to log the information
                        }
                    }

                    returnCode = true;
                }
                catch (Exception ex)
                {
                    context.Logger.Log(
                        Logger.Level.Error, $"Failed to run DesignTranslator process: {ex.Message} {ex.StackTrace}", identifier: null);
                }
                finally
                {
                    // Temporary MULTI sources are deleted whether the run succeeded, failed or
                    // threw.
                    if (options.ProducerOptions is MULTIProducerOptions producerOptions)
                    {
                        producerOptions.DeleteSources();
                    }

                    // This runs after a failure as well, so callers always get parseable JSON. In
                    // the worst case that is the empty object "{}".
                    if (string.IsNullOrEmpty(inOutPipeString))
                    {
                        inOutPipeString = "{}";
                    }
                }
                return returnCode;
            }
        }

        /// <summary>
        /// Fill the source and target BodyInfo lists of a file source from the JSON file info.
        /// </summary>
        /// <param name="context">Context argument.</param>
        /// <param name="conversion">Conversion spec.</param>
        /// <param name="targetSpec">Conversion target spec.</param>
        /// <param name="fileInfoObj">JSON file info object.</param>
        private static void BodyInfoFromJSON(
            Context context, 
            AssetConversionSpec conversion, 
            TargetSpec targetSpec,
            JObject fileInfoObj)
        {
            // Body info is kept only on file sources. Other sources are left unchanged.
            if (!(conversion.Source is FileSourceSpec fileSource))
            {
                return;
            }

            // Lists that are already set are kept. JSON data fills a list only when it is null.
            if (fileSource.SourceBodyInfoList == null)
            {
                if (fileInfoObj != null && !string.IsNullOrEmpty(fileSource.Path) && fileInfoObj.ContainsKey(fileSource.Path))
                {
                    // The JSON is keyed by the source path exactly as given, so a differently
                    // written path finds no entry.
                    var fileBodyInfoArr = fileInfoObj[fileSource.Path].Value<JArray>();
                    if (fileBodyInfoArr != null && fileBodyInfoArr.Count > 0)
                    {
                        // GetUnitInfoFromJson leaves the units alone if the target already has
                        // them set.
                        fileSource.SourceBodyInfoList = GetSourceInfoFromJson(fileBodyInfoArr);
                        // Only need to set units from source if the user did not set it
                        GetUnitInfoFromJson(targetSpec, fileBodyInfoArr);
                    }
                }
            }

            // Get the output info
            var outFile = Path.Combine(context.OutputDirectory, conversion.OutputFile);
            if (fileSource.TargetBodyInfoList == null)
            {
                // Output info is keyed by the combined path OutputDirectory plus OutputFile.
                if (fileInfoObj != null && fileInfoObj.ContainsKey(outFile))
                {
                    var fileBodyInfoArr = fileInfoObj[outFile].Value<JArray>();
                    if (fileBodyInfoArr != null && fileBodyInfoArr.Count > 0)
                    {
                        fileSource.TargetBodyInfoList = GetSourceInfoFromJson(fileBodyInfoArr);
                    }
                }
            }
        }

        /// <summary>
        /// Parse JSON to get the info for each converted body.
        /// </summary>
        /// <param name="fileBodyInfoArr">JSON body info array.</param>
        private static List<BodyInfo> GetSourceInfoFromJson(JArray fileBodyInfoArr)
        {
            // An empty or missing array gives null, not an empty list, so the caller's list stays
            // unset.
            if (fileBodyInfoArr == null || fileBodyInfoArr.Count == 0)
            {
                return null;
            }

            var bodies = new List<BodyInfo>();

            foreach (var el in fileBodyInfoArr.Children<JObject>())
            {
                // This check makes sure that an element is a body
                if (!el.ContainsKey("LENGTH_UNIT"))
                {
                    var bodyInfo = new BodyInfo { BodyId = el["BODY_ID"].ToString() };
                    string bodyType = el["BODY_TYPE"].ToString();

                    if (bodyType == "OTHER")
                    {
                        bodyInfo.Type = BodyType.Other;
                    }
                    else if (bodyType == "MESH")
                    {
                        bodyInfo.Type = BodyType.Mesh;
                    }
                    else
                    {
                        // Any body type string other than "OTHER" or "MESH" is treated as BRep.
                        bodyInfo.Type = BodyType.BRep;
                    }

                    // Get the color
                    var colorArr = el["COLOR_ARRAY"].Value<JArray>();
                    if (colorArr != null && colorArr.Count > 0)
                    {
                        bodyInfo.ColorInfoList = new List<ColorInfo>();
                        for (int i = 0; i < colorArr.Count; i++)
                        {
                            ColorInfo colorInfo = new ColorInfo();
                            // Any colour type other than "BODY_COLOR" is treated as a face colour.
                            colorInfo.ColorType = colorArr[i]["type"].ToString() == 
                                "BODY_COLOR" ? ColorSourceType.BODY_COLOR : ColorSourceType.FACE_COLOR;
                            colorInfo.EntityId = colorArr[i]["objectId"].ToString();
                            colorInfo.RenderStyleId = colorArr[i]["styleId"].ToString();
                            colorInfo.DiffuseColor = new PrimitivesAPI.Color(
                                Convert.ToInt32(colorArr[i]["red"]),
                                Convert.ToInt32(colorArr[i]["green"]),
                                Convert.ToInt32(colorArr[i]["blue"]),
                                Convert.ToInt32(colorArr[i]["alpha"]));
                            colorInfo.Transparency = Convert.ToSingle(colorArr[i]["transparency"]);
                            bodyInfo.ColorInfoList.Add(colorInfo);
                        }
                    }

                    bodies.Add(bodyInfo);
                }
            }

            return bodies;
        }

        private static void GetUnitInfoFromJson(TargetSpec targetSpec, JArray fileBodyInfoArr)
        {
            if (targetSpec.LengthUnits != UnitType.Undefined)
            {
                return;
            }
            if (fileBodyInfoArr == null || fileBodyInfoArr.Count == 0)
            {
                return;
            }
            foreach (var el in fileBodyInfoArr.Children<JObject>())
            {
                if (el.ContainsKey("LENGTH_UNIT"))
                {
                    // The first unit record wins. Its integer is cast to UnitType as it stands.
                    targetSpec.LengthUnits = (UnitType)el["LENGTH_UNIT"].Value<int>();
                    return;
                }
            }
        }

        /// <summary>
        /// Look for errors parsing the input file to determine whether it succeeded.
        /// </summary>
        /// <param name="targetSpec">Conversion target spec.</param>
        /// <param name="identifier">Input file path or temp JSON file from exchange.</param>
        /// <param name="fileInfoObj">JSON object from the temp file.</param>
        private static void ErrorInfoFromJSON(TargetSpec targetSpec, string identifier, JObject fileInfoObj)
        {
            // For example, the identifier "C:\in\part.step" gives the key
            // "C:\in\part.step_ATFError". The key only has to be present; its value is not read.
            string errorKey = identifier + "_ATFError";
            if (fileInfoObj != null && fileInfoObj.ContainsKey(errorKey))
            {
                targetSpec.Status = ConversionStatus.Failed;
            }
        }

        /// <summary>
        /// Look for errors parsing the JSON text output to determine whether it succeeded.
        /// </summary>
        /// <param name="targetSpec">Conversion target spec.</param>
        /// <param name="exchange">Exchange to convert.</param>
        /// <param name="jsonString">JSON text output from running the converter process.</param>
        private static void ErrorInfoFromExchange(FileTargetSpec targetSpec, Exchange exchange, string jsonString)
        {
            // These are plain substring tests on the whole text. All three strings must appear
            // somewhere, not necessarily in the same entry. On failure the target path is cleared.
            if (jsonString.Contains(exchange.CollectionId) &&
                jsonString.Contains(exchange.ExchangeId) &&
                jsonString.Contains("_ATFError"))
            {
                targetSpec.Status = ConversionStatus.Failed;
                targetSpec.Path = string.Empty;
            }
        }
    }
}
