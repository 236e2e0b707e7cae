using Autodesk.GeometryUtilities.Internal;
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.Config;

/// <summary>
/// Settings of the SDK Client: what the translator is asked for, where its output goes, and the client's log.
///
/// Not to be used by client
/// </summary>
internal class Context : ContextSettings, IContext
{
    /// <summary>
    /// Get/Set inter-process json passing method, set to either JsonWithFile or JsonWithPipe
    /// </summary>
    public enum JsonPassingMethod
    {
        JsonWithFile = 0,
        JsonWithPipe = 1,
    }

    /// <summary>
    /// Context constructor
    /// </summary>
    public Context(DataExchangeApiClient dataExchangeApi)
    {
        DataExchangeApi = dataExchangeApi;
    }

    /// <summary>
    /// Data Exchange API client object
    /// </summary>
    public DataExchangeApiClient DataExchangeApi { get; }

    /// <summary>
    /// Cancels the running translation (see Client.CancelTranslation)
    /// </summary>
    public CancellationTokenSource cancellationTokenSource { get; set; }

    public JsonPassingMethod InterProcessMethod { get; set; } = JsonPassingMethod.JsonWithPipe;

    /// <summary>
    /// Get/Set Token; it is the Data Exchange API client's
    /// </summary>
    public string AuthToken
    {
        get => DataExchangeApi.AccessToken;
        set => DataExchangeApi.AccessToken = value;
    }

    public bool WantATFJournal { get; set; }
    public bool DisableATFMultithread { get; set; }
    public int TranslatorFileTimeoutPeriod { get; set; } = 600;
    public int TranslatorFileRetryCount { get; set; } = 3;
    public bool TranslatorWaitForAttachedDebugger { get; set; }
    public bool TranslationCancellationTesting { get; set; }

    #region File Paths
    /// <summary>
    /// Get/Set the output directory
    /// </summary>
    public string OutputDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "ClientOutput");

    /// <summary>
    /// The temp folder of one call, made and deleted by Internal.WorkingDirectory
    /// </summary>
    public string WorkingDirectory { get; set; }

    /// <summary>
    /// Folder of the .fdx files (they hold the access token), inside the working directory
    /// </summary>
    public string BrepDirectory => Path.Combine(WorkingDirectory, "brep");
    #endregion

    #region Logging
    // The SDK logs through the static GeomUtilsLogger; these set it.
    public LogLevel LogLevel
    {
        get => GeomUtilsLogger.LogLevel;
        set => GeomUtilsLogger.LogLevel = value;
    }

    public LogTarget LogTarget
    {
        get => GeomUtilsLogger.LogTarget;
        set => GeomUtilsLogger.LogTarget = value;
    }

    public string LogFile
    {
        get => GeomUtilsLogger.LogFile;
        set => GeomUtilsLogger.LogFile = value;
    }

    public void Log(LogLevel level, string message, Exception exception = null)
    {
        GeomUtilsLogger.Log(level, message, exception);
    }
    #endregion
}
