using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Autodesk.GeometryUtilities.ConversionAPI.Resources;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Extensions = Autodesk.GeometryUtilities.ConversionAPI.Internal.Extensions;
using GeneralException = Autodesk.GeometryUtilities.ConversionAPI.Exceptions.GeneralException;

using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// The conversion client.
    /// </summary>
    public class Client
    {
        #region Fields
        /// <summary>
        /// One context per client holds both the settings and per-call state. ConvertSources sets
        /// the cancellation source here and clears it again, so CancelTranslation reaches whichever
        /// call last set it.
        /// </summary>
        private FullContext _context = new FullContext();
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiates a new instance of the Client class.
        /// </summary>
        public Client()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the Client class with an output directory.
        /// </summary>
        /// <param name="outputDirectory">The output directory in which to write the results of a conversion.</param>
        public Client(string outputDirectory)
        {
            // Only stores the path. Whether the directory is blank or missing is checked when
            // ConvertSources validates, not here.
            this.Context.OutputDirectory = outputDirectory;
        }

        #endregion

        #region Public ConversionAPI
        /// <summary>
        /// The client context object.
        /// </summary>
        public Context Context
        {
            get
            {
                return _context;
            }
        }

        /// <summary>
        /// The conversion time tracker.
        /// </summary>
        public TimeTracker TimeTracker
        {
            get
            {
                return _context.TimeTracker;
            }
        }

        /// <summary>
        /// Converts the conversion specifications.
        /// </summary>
        /// <param name="conversions">The conversion specifications.</param>
        /// <returns>The results of the conversion specifications.  Not every input is guaranteed to have a corresponding output.</returns>
        public IEnumerable<TargetSpec> ConvertSources(IEnumerable<ConversionSpec> conversions)
        {
            // Started before the try so that the finally block always has a matching stop, even
            // when validation throws.
            _context.TimeTracker.StartConvertSources();

            // A fresh source is needed on every call because a cancelled source cannot be reset.
            // CancelTranslation reads this field from another thread.
            _context.CancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Fails on a blank or missing output directory, an empty spec list or a bad spec
                // before any file is written. The finally block still calls RemoveFile.
                Validate(conversions);

                // The schema file exists only for the duration of this call and is removed in the
                // finally block.
                _context.Schemas.OutputToFile();

                // The conversions sequence is enumerated several times here and in Validate and
                // CombineTargets, so a lazy query runs once per pass. Specs of any other
                // ConversionSpec subtype land in neither list and produce no result.
                var exchanges = conversions.Where((cnv) => cnv is ExchangeConversionSpec).Cast<ExchangeConversionSpec>().ToList();
                var assets = conversions.Where((cnv) => cnv is AssetConversionSpec).Cast<AssetConversionSpec>().ToList();

                var exOut = GeometryConverter.ConvertExchanges(_context, exchanges);
                // SourceInfo makes the same call with fileInfoOnly true to read only file
                // information.
                var assOut = GeometryConverter.ConvertAssets(_context, assets, fileInfoOnly: false);                       // this is (false) by default = converts domain data.
                // Results come back in input order. Specs that produced no target are dropped, so
                // the output can be shorter than the input.
                return CombineTargets(conversions, exOut, assOut);
            }
            catch (GeneralException exc)
            {
                // Library exceptions are logged and rethrown with their own type. Anything else is
                // wrapped below.
                Context.Logger.Log(Logger.Level.Error, "Exception: " + exc.Message);
                throw;
            }
            catch (Exception exc)
            {
                Context.Logger.Log(Logger.Level.Error, LogMessages.ConversionAPISystemException, exc);
                throw new GeometryConversionException(LogMessages.ConversionAPISystemException, exc);
            }
            finally
            {
                // Dispose and then null, in that order. A later CancelTranslation sees null and
                // does nothing, and one that lands between the two steps gets the
                // ObjectDisposedException it ignores.
                _context.CancellationTokenSource.Dispose();
                _context.CancellationTokenSource = null;
                _context.Schemas.RemoveFile();
                _context.TimeTracker.StopConvertSources();
            }
        }

        /// <summary>
        /// Cancels the asset conversions that ConvertSources is running (from another thread): the translator
        /// processes are stopped, the files they were writing are deleted, and ConvertSources throws a
        /// GeometryConversionException. Does nothing when no conversion is running.
        /// </summary>
        public void CancelTranslation()
        {
            try
            {
                // The field is read once. If the running conversion disposes the source meanwhile,
                // Cancel throws ObjectDisposedException, which is ignored below.
                _context.CancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // The conversion has just finished.
            }
        }

        /// <summary>
        /// Requests the geometry tessellation style info from a STEP, IFC or OBJ source file.
        /// </summary>
        /// <param name="sourceSpec">The source specification containing the path to the file.</param>
        /// <returns>The source information that provides the colors and internal ids of the geometry.</returns>
        public List<StyleInfo> GetStylesInfo(FileSourceSpec sourceSpec)
        {
            // Only STEP, IFC and OBJ pass. This check runs even when body info is already attached
            // to the spec.
            if (    sourceSpec.SourceFormat != DataFormat.STEP && 
                    sourceSpec.SourceFormat != DataFormat.IFC && 
                    sourceSpec.SourceFormat != DataFormat.OBJ)
            {
                throw new StylesException("Unsupported source format for style extraction.");
            }

            try
            {
                // The file is only read while the spec carries no body info, so repeated queries
                // on the same spec reuse what the first one attached.
                if(sourceSpec.SourceBodyInfoList == null) // Move the Extraction as early as possible!
                {
                    // Need to infer the target format.
                    //
                    {
                        DataFormat targetFormat = Extensions.InferTargetFormat(sourceSpec.SourceFormat);

                        if (targetFormat == DataFormat.Unknown)
                        {
                            throw new StylesException("Unsupported source format for body count.");
                        }

                        SourceSpecSet idSet = new SourceSpecSet();
                        // A new id set is created per call, so duplicate IDs are only detected
                        // within this one spec.
                        sourceSpec.Validate(_context, targetFormat, false, idSet);

                        // Create a new AssetConversionSpec for this one file.  Need the file now to start pulling things out of it.
                        //
                        AssetConversionSpec assetSpec = new AssetConversionSpec { Source = sourceSpec, TargetFormat = targetFormat };

                        GeometryConverter.ConvertGeometryAsset(_context, assetSpec, true);
                    }
                }
                // Null srcInfo is handled inside and yields an empty list.
                return BodyInfo.GetStylesInfoFromListOfBodyInfo(sourceSpec.SourceBodyInfoList);
            }
            catch (GeneralException exc)
            {
                Context.Logger.Log(Logger.Level.Error, "Exception: " + exc.Message);
                throw;
            }
            catch (Exception exc)
            {
                Context.Logger.Log(Logger.Level.Error, LogMessages.ConversionAPISystemException, exc);
                throw new StylesException(LogMessages.ConversionAPISystemException, exc);
            }
        }

        /// <summary>
        /// Requests the body count from a STEP, IFC or OBJ source file.
        /// </summary>
        /// <param name="sourceSpec">The source specification containing the path to the file.</param>
        /// <returns>The body count of the file.</returns>
        public int SourceBodyCount(FileSourceSpec sourceSpec)
        {
            // The MULTI and Unknown checks run only when no body info is attached. Those
            // exceptions are thrown before the try, so they are not logged.
            if (sourceSpec.SourceBodyInfoList == null) // Move the Extraction as early as possible!
            {
                // Need to infer the target format.
                //
                if (sourceSpec.SourceFormat == DataFormat.MULTI)
                {
                    throw new BodyCountException("Unsupported source format for body count.");
                }

                DataFormat targetFormat = Extensions.InferTargetFormat(sourceSpec.SourceFormat);

                if (targetFormat == DataFormat.Unknown)
                {
                    throw new BodyCountException("Unsupported source format for body count.");
                }

                try
                {
                    SourceSpecSet idSet = new SourceSpecSet();
                    sourceSpec.Validate(_context, targetFormat, false, idSet);
                    
                    // Create a new AssetConversionSpec for this one file.  Need the file now to start pulling things out of it.
                    //
                    AssetConversionSpec assetSpec = new AssetConversionSpec { Source = sourceSpec, TargetFormat = targetFormat };

                    GeometryConverter.ConvertGeometryAsset(_context, assetSpec, true);
                }
                catch (GeneralException exc)
                {
                    Context.Logger.Log(Logger.Level.Error, "Exception: " + exc.Message);
                    throw;
                }
                catch (Exception exc)
                {
                    Context.Logger.Log(Logger.Level.Error, LogMessages.ConversionAPISystemException, exc);
                    throw new BodyCountException(LogMessages.ConversionAPISystemException, exc);
                }
            }

            return sourceSpec.SourceBodyCount;
        }

        /// <summary>
        /// Requests the body info from a STEP, IFC or OBJ source file.
        /// </summary>
        /// <param name="sourceSpec">The source specification containing the path to the file.</param>
        /// <returns>The body info of the file with one entry for each body.</returns>
        public IEnumerable<BodyInfo> SourceBodyInfo(FileSourceSpec sourceSpec)
        {
            if (sourceSpec.SourceBodyInfoList == null)
            {
                // Need to infer the target format.
                //
                if (sourceSpec.SourceFormat == DataFormat.MULTI)
                {
                    throw new BodyInfoException("Unsupported source format for body info.");
                }

                DataFormat targetFormat = Extensions.InferTargetFormat(sourceSpec.SourceFormat);

                if (targetFormat == DataFormat.Unknown)
                {
                    throw new BodyInfoException("Unsupported source format for body info query.");
                }

                try
                {
                    SourceSpecSet idSet = new SourceSpecSet();
                    sourceSpec.Validate(_context, targetFormat, false, idSet);
                    
                    // Create a new AssetConversionSpec for this one file.  Need the file now to start pulling things out of it.
                    //
                    AssetConversionSpec assetSpec = new AssetConversionSpec { Source = sourceSpec, TargetFormat = targetFormat };

                    GeometryConverter.ConvertGeometryAsset(_context, assetSpec, true);
                }
                catch (GeneralException exc)
                {
                    Context.Logger.Log(Logger.Level.Error, "Exception: " + exc.Message);
                    throw;
                }
                catch (Exception exc)
                {
                    Context.Logger.Log(Logger.Level.Error, LogMessages.ConversionAPISystemException, exc);
                    throw new BodyInfoException(LogMessages.ConversionAPISystemException, exc);
                }
            }

            // Returns an empty list rather than null when extraction attached nothing.
            return  (sourceSpec.SourceBodyInfoList == null) ? new List<BodyInfo>(): sourceSpec.SourceBodyInfoList;
        }

        /// <summary>
        /// Requests source information about a set of STEP, IFC or OBJ source files.
        /// Returns with an info element per file even though conversions are done
        /// in batch at once.
        /// </summary>
        /// <param name="sourceSpecs">The source specifications containing the path to the files.</param>
        /// <returns>Body Count and Info of the source file set.</returns>
        public IEnumerable<FileSourceInfo> SourceInfo(IEnumerable<FileSourceSpec> sourceSpecs)
        {
            try
            {
                // Specs that already carry body info are left out of the batch. An Unknown format
                // or a failed Validate on any spec throws before anything is converted.
                List<AssetConversionSpec> assetSpecs = new List<AssetConversionSpec>();
                foreach (var spec in sourceSpecs)
                {
                    if (spec.SourceBodyInfoList == null)
                    {
                        DataFormat targetFormat = Extensions.InferTargetFormat(spec.SourceFormat);

                        AssetConversionSpec assetSpec = new AssetConversionSpec {
                            Source = spec,
                            TargetFormat = targetFormat
                        };

                        if (targetFormat == DataFormat.Unknown)
                        {
                            throw new SourceInfoException("Unsupported source format for source info query.");
                        }

                        SourceSpecSet idSet = new SourceSpecSet();
                        spec.Validate(_context, targetFormat, false, idSet);

                        // Create a new AssetConversionSpec for this one file.  Need the file now to start pulling things out of it.
                        //
                        assetSpecs.Add(assetSpec);
                    }
                }
                // When every spec already has body info, no conversion runs at all.
                if (assetSpecs.Count > 0)
                {
                    // Use the Batch Mode instead of processing the same conversion sequentially.
                    //
                    GeometryConverter.ConvertAssets(_context, assetSpecs, fileInfoOnly: true);
                }

                var list = new List<FileSourceInfo>();
                // This is a second pass over sourceSpecs. It yields one entry per input spec, in
                // input order, cached ones included.
                foreach (var spec in sourceSpecs)
                {
                    list.Add(new FileSourceInfo(spec));
                }

                return list;  
            }
            catch (GeneralException exc)
            {
                Context.Logger.Log(Logger.Level.Error, "Exception: " + exc.Message);
                throw;
            }
            catch (Exception exc)
            {
                Context.Logger.Log(Logger.Level.Error, LogMessages.ConversionAPISystemException, exc);
                throw new SourceInfoException(LogMessages.ConversionAPISystemException, exc);
            }
        }

        #endregion

        #region Internal Functionality
        /// <summary>
        /// Matches by == on ConversionSpec, and exchange results are searched before asset results.
        /// For example, inputs [A, B, C] with outputs for A and C give [A', C'].
        /// </summary>
        private static IEnumerable<TargetSpec> CombineTargets(IEnumerable<ConversionSpec> conversions, IEnumerable<TargetSpec> targetSet1, IEnumerable<TargetSpec> targetSet2)
        {
            List<TargetSpec> targets = new List<TargetSpec>();

            foreach (var conversion in conversions)
            {
                var result = targetSet1.FirstOrDefault((ts) => ts.ConversionSpec == conversion) ?? targetSet2.FirstOrDefault((ts) => ts.ConversionSpec == conversion);
                if (result != null)
                {
                    targets.Add(result);
                }
            }

            return targets;
        }

        internal void Validate(IEnumerable<ConversionSpec> conversions)
        {
            // Checks run in this order, and the first failure throws: output directory, then a
            // non-empty list, then each spec.
            if (string.IsNullOrWhiteSpace(Context.OutputDirectory) || !Directory.Exists(Context.OutputDirectory))
            {
                throw new OutputDirectoryException("Directory is unspecified or does not exist.");
            }

            // Count() on a null sequence throws ArgumentNullException, which ConvertSources wraps
            // as GeometryConversionException.
            if (conversions.Count() == 0)
            {
                throw new ConversionDataException("No conversion specs given to convert.");
            }

            foreach (var conversion in conversions)
            {
                conversion.Validate(_context);
            }
        }
        #endregion
    }
}
