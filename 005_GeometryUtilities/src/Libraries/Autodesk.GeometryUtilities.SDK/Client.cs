/*
 * Downloads data exchanges as IFC, STEP or SVF, inspects local STEP, OBJ and IFC files for body
 * counts and styles, and translates asset lists in either direction through GeometryExchange, all
 * driven by one shared Context. Each public operation logs its entry, catches every exception,
 * logs it and returns a sentinel (0, null, -1 or an empty list) instead of throwing. Downloads and
 * translations run inside a WorkingDirectory scope that is disposed on every exit path.
 * Source-file inspection results are cached per path for the life of the instance. The two
 * translation methods set a running flag and a fresh cancellation token source on the context,
 * which CancelTranslation uses to stop a run in progress.
 */
using System;
using System.IO;
using System.Collections.Generic;
using FDX.Proto;
using System.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using System.Threading;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.Internal;
using Autodesk.GeometryUtilities.DX;

namespace Autodesk.GeometryUtilities.SDK
{
    /// <summary>
    /// The Client Class of our SDK.
    /// It uses all the classes above to export/import into many formats
    /// </summary>
    [Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
    public class Client
    {
        /// <summary>
        /// Shared by every operation and passed to GeometryExchange; it carries the auth token,
        /// output directory, API client, cancellation source and multi-body flag used below.
        /// </summary>
        private readonly Context _context;
        /// <summary>
        /// Created on the first GetSourceFileInfo call and keyed by the exact path string, so two
        /// spellings of the same file are cached separately.
        /// </summary>
        private Dictionary<string, List<BodyInfo>> _cachedStepFileInfo;
        /// <summary>
        /// True only while a translation method is inside its try block; CancelTranslation acts
        /// only when it is set.
        /// </summary>
        private bool isRunningInternalTranslation = false;

        /// <summary>
        /// Gets the context.
        /// </summary>
        /// <value>The context.</value>
        public IContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        public Client() : this(new DataExchangeApiClient(), null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Client" /> class.
        /// </summary>
        /// <param name="dataExchangeApi">The data exchange API.</param>
        /// <param name="context">The context; optional.</param>
        internal Client(DataExchangeApiClient dataExchangeApi, Context context)
        {
            // The public constructor always passes null here, so it always gets a new Context
            // built around the supplied API client.
            _context = context ?? new Context(dataExchangeApi);
        }

        /// <summary>
        /// Downloads as ifc.
        /// </summary>
        /// <param name="collectionId">The model GUID.</param>
        /// <param name="exchangeIdentifier">The exchange identifier.</param>
        /// <returns>int.</returns>
        [Obsolete("Method is obsolete. Please use ConvertSources in the ConversionAPI using an ExchangeConversionSpec.")]
        public int DownloadWholeExchangeAsIFC(string collectionId, string exchangeIdentifier)
        {
            // The entry log records the method name and the assembly version from DllVersion.
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            using (var dir = new WorkingDirectory(_context))
            {
                try
                {
                    // With no token, this throws ForgeAPIException before any request is made; the
                    // catch below turns it into a return of 0.
                    CheckAuthToken();
                    var exchangeInfo = _context.DataExchangeApi.GetExchange(collectionId, exchangeIdentifier);
                    GeomUtilsLogger.Log(LogLevel.Debug, (String.Format(LogMessages.ClientCollectionExchangeID, exchangeInfo.Collection, exchangeInfo.Id)));

                    // The FDX file written from the exchange description is the input that
                    // DownloadExchange converts, so it must be written first.
                    var fdxFile = GeometryExchange.WriteFdxFile(_context, exchangeInfo);
                    GeometryExchange.DownloadExchange(_context, fdxFile, "ifc", exchangeInfo);

                    // 1 means success and 0 means failure; the value is not a count.
                    return 1;
                }
                catch (Exception ex)
                {
                    // An exception whose message is exactly "outputDir doesn't exist" is left
                    // unlogged only when logging goes to a file; any other message or log target
                    // is logged. The return value is 0 either way.
                    if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                    {
                        GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedDownloadGeometryAsIfc, ex);
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Downloads as step.
        /// </summary>
        /// <param name="collectionId">The model GUID.</param>
        /// <param name="exchangeIdentifier">The exchange identifier.</param>
        /// <returns>int.</returns>
        [Obsolete("Method is obsolete. Please use ConvertSources in the ConversionAPI using an ExchangeConversionSpec.")]
        public int DownloadWholeExchangeAsSTEP(string collectionId, string exchangeIdentifier)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            using (var dir = new WorkingDirectory(_context))
            {
                try
                {
                    CheckAuthToken();
                    var exchangeInfo = _context.DataExchangeApi.GetExchange(collectionId, exchangeIdentifier);
                    GeomUtilsLogger.Log(LogLevel.Debug, (String.Format(LogMessages.ClientCollectionExchangeID, exchangeInfo.Collection, exchangeInfo.Id)));

                    var fdxFile = GeometryExchange.WriteFdxFile(_context, exchangeInfo);
                    // Same flow as the IFC download; only the format key "stp" and the error
                    // message differ.
                    GeometryExchange.DownloadExchange(_context, fdxFile, "stp", exchangeInfo);

                    return 1;
                }
                catch (Exception ex)
                {
                    if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                    {
                        GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedDownloadGeometryAsStep, ex);
                    }

                    return 0;
                }
            }
        }

        /// <summary>
        /// Downloads as SVF.
        /// </summary>
        /// <param name="collectionId">The model GUID.</param>
        /// <param name="exchangeIdentifier">The exchange identifier.</param>
        /// <returns>System.String.</returns>
        [Obsolete("Method is obsolete. Please use ConvertSources in the ConversionAPI using an ExchangeConversionSpec.")]
        public string DownloadWholeExchangeAsSVF(string collectionId, string exchangeIdentifier)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            using (var dir = new WorkingDirectory(_context))
            {
                try
                {
                    CheckAuthToken();
                    var exchangeInfo = _context.DataExchangeApi.GetExchange(collectionId, exchangeIdentifier);
                    GeomUtilsLogger.Log(LogLevel.Debug, (String.Format(LogMessages.ClientCollectionExchangeID, exchangeInfo.Collection, exchangeInfo.Id)));

                    // The returned path is built, not checked: output directory, exchange id, then
                    // "1". For example "C:\out" and exchange "abc" give "C:\out\abc\1".
                    var outputDir = Path.Combine(_context.OutputDirectory, exchangeInfo.Id, "1");
                    var fdxFile = GeometryExchange.WriteFdxFile(_context, exchangeInfo);
                    GeometryExchange.DownloadExchange(_context, fdxFile, "svf", exchangeInfo);

                    return outputDir;
                }
                catch (Exception ex)
                {
                    if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                    {
                        GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedDownloadGeometryAsSVF, ex);
                    }

                    // null is the failure signal for callers expecting a directory.
                    return null;
                }
            }
        }

        /// <summary>
        /// Get the body count from a step file
        /// </summary>
        /// <param name="fileFullPath">File path</param>
        /// <returns></returns>
        [Obsolete("Method is obsolete. Please use SourceBodyCount in the ConversionAPI.")]
        public int GetBodyCount(string fileFullPath)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            // -1 stays the result if any exception is thrown before a count is assigned.
            int bodyCount = -1;

            try
            {
                // The extension is lowered, so "Part.STEP" yields ".step" and passes; a path with
                // no extension yields "" and is rejected.
                var ext = Path.GetExtension(fileFullPath).ToLower();

                if (!File.Exists(fileFullPath) ||
                    (ext != ".stp" && ext != ".step" && ext != ".ifc"))
                {
                    throw new Exception(ErrorMessages.ClientNotValidSourceFile);
                }

                // This goes through the per-path cache, so repeated calls for one file parse it
                // once; a null result becomes -1 in the counting helper.
                var srcInfo = GetSourceFileInfo(fileFullPath);
                // Only BREP entries are counted, so an IFC file holding only mesh bodies gives 0.
                bodyCount = GetBodyCountFromListOfBodyInfo(srcInfo, BodyType.BREP);
                return bodyCount;
            }
            catch (Exception ex)
            {
                if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedGettingBodyCount, ex);
                }
            }

            return bodyCount;
        }

        [Obsolete("Method is obsolete. Please use SourceBodyCount in the ConversionAPI.")]
        public int GetObjMeshCount(string objFileFullPath)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            int bodyCount = -1;

            try
            {
                var ext = Path.GetExtension(objFileFullPath).ToLower();

                // OBJ and IFC are accepted here; STEP files are rejected.
                if (!File.Exists(objFileFullPath) ||
                    (ext != ".obj" && ext != ".ifc"))
                {
                    throw new Exception(ErrorMessages.ClientNotValidObjFile);
                }

                var srcInfo = GetSourceFileInfo(objFileFullPath);
                // Only MESH entries are counted; a null info list gives -1.
                bodyCount = GetBodyCountFromListOfBodyInfo(srcInfo, BodyType.MESH);
                return bodyCount;
            }
            catch (Exception ex)
            {
                if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedGettingBodyCount, ex);
                }
            }

            return bodyCount;
        }

        /// <summary>
        /// Get the StyleInfos for a step or obj file
        /// </summary>
        /// <param name="sourceFileFullPath">File path</param>
        /// <returns></returns>
        [Obsolete("Method is obsolete. Please use GetStylesInfo in the ConversionAPI.")]
        public List<StyleInfo> GetStylesInfo(string sourceFileFullPath)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            // Stays null when validation, parsing or style extraction throws.
            List<StyleInfo> styleInfoList = null;
            try
            {
                var ext = Path.GetExtension(sourceFileFullPath).ToLower();

                if (!File.Exists(sourceFileFullPath) ||
                    (ext != ".stp" && ext != ".step" && ext != ".obj" && ext != ".ifc"))
                {
                    throw new Exception(ErrorMessages.ClientNotValidSourceFile);
                }

                var srcInfo = GetSourceFileInfo(sourceFileFullPath);
                styleInfoList = BodyInfo.GetStylesInfoFromListOfBodyInfo(srcInfo);
            }
            catch (Exception ex)
            {
                if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedGettingBodyCount, ex);
                }
            }
            return styleInfoList;
        }

        /// <summary>
        /// Get some information about a step or obj file
        /// </summary>
        /// <param name="sourceFileFullPath">File path</param>
        /// <returns></returns>
        [Obsolete("Method is obsolete and has been deprecated.")]
        public List<BodyInfo> GetSourceFileInfo(string sourceFileFullPath)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            // The cache is created lazily, so a Client that never inspects files never allocates
            // it.
            if (_cachedStepFileInfo == null)
            {
                _cachedStepFileInfo = new Dictionary<string, List<BodyInfo>>();
            }

            List<BodyInfo> bodyInfo = null;
            // A hit returns the same List instance each time, so changes a caller makes to it are
            // seen by later calls for that path.
            if (_cachedStepFileInfo.ContainsKey(sourceFileFullPath))
            {
                bodyInfo = _cachedStepFileInfo[sourceFileFullPath];
            }
            else
            {
                try
                {
                    var ext = Path.GetExtension(sourceFileFullPath).ToLower();

                    if (!File.Exists(sourceFileFullPath) ||
                        (ext != ".stp" && ext != ".step" && ext != ".obj" && ext != ".ifc"))
                    {
                        throw new Exception(ErrorMessages.ClientNotValidSourceFile);
                    }

                    bodyInfo = GeometryExchange.GetSourceInfo(_context, sourceFileFullPath);

                    // Whatever GetSourceInfo returns, including null, is stored; if validation or
                    // parsing throws, nothing is added and the next call tries again.
                    _cachedStepFileInfo.Add(sourceFileFullPath, bodyInfo);
                }
                catch (Exception ex)
                {
                    if (ex.Message != "outputDir doesn't exist" || GeomUtilsLogger.LogTarget != LogTarget.File)
                    {
                        GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientFailedGettingBodyCount, ex);
                    }
                }
            }
            return bodyInfo;
        }

        /// <summary>
        /// Used only in the entry log lines.
        /// </summary>
        internal String DllVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();


        [Obsolete("Method is obsolete. Please use the ConversionAPI Client class and use the ConvertSources method.")]
        public IEnumerable<AssetInfo> GeometriesToInternal(IEnumerable<AssetInfo> assets)
        {
            // The source is replaced again inside the try block, and that later instance is the
            // one CancelTranslation sees.
            _context.cancellationTokenSource = new CancellationTokenSource();

            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            // The flag scope records the context's multi-body setting before it is forced to true,
            // and restores it on dispose; with stacked usings the working directory is disposed
            // first, then the flag.
            using (var multiBodyFlag = new ScopedAllowMultiBodyFlag(_context))
            using (var dir = new WorkingDirectory(_context))
            {
                try
                {
                    _context.cancellationTokenSource = new CancellationTokenSource();
                    isRunningInternalTranslation = true;
                    _context.AllowMultiBodyStepToSMBTranslation = true;
                    // The same ConvertAssets call as InternalToGeometries except that the fourth
                    // argument is true here.
                    var assetsTranslated = GeometryExchange.ConvertAssets(_context, assets, false, true);

                    bool hasFailure = false;
                    foreach (var asset in assetsTranslated)
                    {
                        // checkAssetBodyCount with a null list only validates and logs. A failing
                        // BREP asset is tolerated with an info log when the caller had multi-body
                        // translation enabled before this call; any other failure marks the batch
                        // as failed and stops the loop.
                        if (!checkAssetBodyCount(asset, null) && !hasFailure)
                        {
                            if ((asset.BodyType == BodyType.BREP) && multiBodyFlag.GetPrevMultiBodyFlag())
                            {
                                GeomUtilsLogger.Log(LogLevel.Info, String.Format(ErrorMessages.GeometryExchangeMultiBrepBodyInSourceFile, asset.Path));
                            }
                            else
                            {
                                hasFailure = true;
                                GeomUtilsLogger.Log(LogLevel.Error, String.Format(ErrorMessages.GeometryExchangeMultiBodyInSourceFile, asset.Path));
                                break;
                            }
                        }

                        // BREP assets get styles from their body info, and sub-entity styles only
                        // when styles were found.
                        if (asset.BodyType == BodyType.BREP)
                        {
                            if (asset.BodyInfoList != null)
                            {
                                asset.Styles = BodyInfo.GetStylesInfoFromListOfBodyInfo(asset.BodyInfoList);
                                if (asset.Styles != null)
                                {
                                    asset.SubEntStyles = BodyInfo.GetSubEntityStylesFromListOfBodyInfo(asset.BodyInfoList);
                                }
                            }
                        }
                        else if (asset.BodyType == BodyType.MESH)
                        {
                            if (asset.BodyInfoList != null)
                            {
                                asset.PolygonStySetSet = new IdSetSet();
                                asset.PolygonStyleIndex = new Google.Protobuf.Collections.MapField<ulong, ulong>();
                                // Body info from the target is preferred over the source when both
                                // exist.
                                if (asset.BodyInfoListFromTarget != null)
                                {
                                    BodyInfo.GetPolygonStylesAndMap(asset.BodyInfoListFromTarget, asset.PolygonStySetSet, asset.PolygonStyleIndex);
                                }
                                else
                                {
                                    BodyInfo.GetPolygonStylesAndMap(asset.BodyInfoList, asset.PolygonStySetSet, asset.PolygonStyleIndex);
                                }

                                // Empty containers are replaced with null, so an asset with no
                                // polygon styles carries none rather than empty collections.
                                if (asset.PolygonStySetSet.CalculateSize() == 0)
                                {
                                    asset.PolygonStySetSet = null;
                                }
                                if (asset.PolygonStyleIndex.Count == 0)
                                {
                                    asset.PolygonStyleIndex = null;
                                }
                            }
                        }
                    }

                    // One rejected asset discards the whole batch: an empty list is returned, not
                    // the assets translated so far.
                    if (hasFailure)
                    {
                        return new List<AssetInfo>();
                    }

                    return assetsTranslated;
                }
                catch (Exception ex)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientConvertToInternalError, ex);
                    return new List<AssetInfo>();
                }
                finally
                {
                    // Clears the flag on success, failure and early return alike, so later cancel
                    // requests are ignored until the next run.
                    isRunningInternalTranslation = false;
                }
            }
        }

        [Obsolete("Method is obsolete. Please use the ConversionAPI Client class and use the ConvertSources method.")]
        public IEnumerable<AssetInfo> InternalToGeometries(IEnumerable<AssetInfo> assets)
        {
            GeomUtilsLogger.Log(LogLevel.Info, String.Format("Entering {0} with GUSDK:{1}", System.Reflection.MethodBase.GetCurrentMethod().Name, DllVersion));

            using (var dir = new WorkingDirectory(_context))
            {
                try
                {
                    _context.cancellationTokenSource = new CancellationTokenSource();
                    isRunningInternalTranslation = true;
                    // No body-count check or style attachment is done in this direction; the
                    // converted assets are returned as produced.
                    return GeometryExchange.ConvertAssets(_context, assets, false, false);
                }
                catch (Exception ex)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientConvertToNeutralGeometryError, ex);
                    return new List<AssetInfo>();
                }
                finally
                {
                    isRunningInternalTranslation = false;
                }
            }
        }

        /// <summary>
        /// Cancels the token source set by the running translation and then clears it, so a second
        /// call during the same run finds null and does nothing. Outside a translation it only logs
        /// an error.
        /// </summary>
        public void CancelTranslation()
        {
            if (isRunningInternalTranslation)
            {
                if (_context.cancellationTokenSource != null && !_context.cancellationTokenSource.IsCancellationRequested)
                {
                    _context.cancellationTokenSource.Cancel();
                    _context.cancellationTokenSource = null;
                }
            }
            else
            {
                GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.ClientIgnoringCancellationRequest);
            }
        }

        /// <summary>
        /// Restores the context's multi-body flag to its value at construction when disposed, and
        /// exposes that earlier value so the caller can tell whether multi-body BREP sources were
        /// already allowed.
        /// </summary>
        class ScopedAllowMultiBodyFlag : IDisposable
        {
            Context _context;
            bool _prevAllowMultiBodyFlag;

            public ScopedAllowMultiBodyFlag(Autodesk.GeometryUtilities.Config.Context inContext)
            {
                _context = inContext;
                _prevAllowMultiBodyFlag = inContext.AllowMultiBodyStepToSMBTranslation;
            }

            public void Dispose()
            {
                _context.AllowMultiBodyStepToSMBTranslation = _prevAllowMultiBodyFlag;
            }

            public bool GetPrevMultiBodyFlag()
            {
                return _prevAllowMultiBodyFlag;
            }
        }

        /// <summary>
        /// Counts the entries of the given type; a null list gives -1 and an empty list 0. For
        /// example [BREP, MESH, BREP] with BREP gives 2.
        /// </summary>
        int GetBodyCountFromListOfBodyInfo(List<BodyInfo> srcInfo, BodyType bodyType)
        {
            int bodyCount = -1;
            if (srcInfo != null)
            {
                int bodyTypeCount = 0;
                for (int i = 0; i < srcInfo.Count; i++)
                {
                    if (srcInfo[i].Type == bodyType)
                    {
                        bodyTypeCount++;
                    }
                }

                return bodyTypeCount;
            }

            return bodyCount;
        }

        /// <summary>
        /// A null or empty token is rejected.
        /// </summary>
        void CheckAuthToken()
        {
            if (String.IsNullOrEmpty(_context.AuthToken))
            {
                throw new ForgeAPIException(ErrorMessages.ClientNotAuthorized);
            }
        }

        /// <summary>
        /// Returns false when a source holds more than one body of the kind checked: more than one
        /// MESH for OBJ, more than one BREP for STEP, more than one body of any type for IFC; other
        /// source types pass. With a non-null list it also sets the asset's style data and appends
        /// its styles to that list; with null it only validates.
        /// </summary>
        bool checkAssetBodyCount(AssetInfo asset, List<StyleInfo>? styleInfoListCollections)
        {
            if (asset.SourceType == SourceType.OBJ)
            {
                List<BodyInfo>? bodyInfoList;
                // Body info from the target is preferred when present, matching the choice made in
                // GeometriesToInternal.
                if (asset.BodyInfoListFromTarget != null)
                {
                    bodyInfoList = asset.BodyInfoListFromTarget;
                }
                else
                {
                    bodyInfoList = asset.BodyInfoList;
                }

                // A null info list counts as -1 here and therefore passes.
                if (GetBodyCountFromListOfBodyInfo(bodyInfoList, BodyType.MESH) > 1)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, String.Format(ErrorMessages.GeometryExchangeMultiMeshBodyInObjFile, asset.Path));
                    return false;
                }

                if (styleInfoListCollections != null)
                {
                    asset.Styles = BodyInfo.GetStylesInfoFromListOfBodyInfo(bodyInfoList);

                    if (asset.Styles != null)
                    {
                        styleInfoListCollections.AddRange(asset.Styles);
                        asset.PolygonStySetSet = new IdSetSet();
                        asset.PolygonStyleIndex = new Google.Protobuf.Collections.MapField<ulong, ulong>();
                        BodyInfo.GetPolygonStylesAndMap(bodyInfoList, asset.PolygonStySetSet, asset.PolygonStyleIndex);

                        // Empty containers are replaced with null, as in GeometriesToInternal.
                        if (asset.PolygonStySetSet.CalculateSize() == 0)
                        {
                            asset.PolygonStySetSet = null;
                        }
                        if (asset.PolygonStyleIndex.Count == 0)
                        {
                            asset.PolygonStyleIndex = null;
                        }
                    }
                }
            }
            else if (asset.SourceType == SourceType.STEP)
            {
                // Same rule for STEP sources, counting BREP bodies in the source body info.
                if (GetBodyCountFromListOfBodyInfo(asset.BodyInfoList, BodyType.BREP) > 1)
                {
                    GeomUtilsLogger.Log(LogLevel.Error, String.Format(ErrorMessages.GeometryExchangeMultiBrepBodyInSourceFile, asset.Path));
                    return false;
                }

                if (styleInfoListCollections != null)
                {
                    asset.Styles = BodyInfo.GetStylesInfoFromListOfBodyInfo(asset.BodyInfoList);

                    if (asset.Styles != null)
                    {
                        styleInfoListCollections.AddRange(asset.Styles);
                        asset.SubEntStyles = BodyInfo.GetSubEntityStylesFromListOfBodyInfo(asset.BodyInfoList);
                    }
                }
            }
            else if (asset.SourceType == SourceType.IFC && asset.BodyInfoList.Count > 1)
            {
                GeomUtilsLogger.Log(LogLevel.Error, String.Format(ErrorMessages.GeometryExchangeMultiBodyInSourceFile, asset.Path));
                return false;
            }

            return true;
        }
    }
}
