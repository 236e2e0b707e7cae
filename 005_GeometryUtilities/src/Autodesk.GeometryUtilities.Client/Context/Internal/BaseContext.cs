using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.SDK;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.NativeInterop;

namespace Autodesk.GeometryUtilities.Internal;

/// <summary>
/// Base class that contains the code for all Translators
///
/// Not to be used by client
/// </summary>
internal class BaseContext : ContextSettings, IContext
{
    #region File Paths
    /// <summary>
    /// Get/Set the output directory
    /// </summary>
    public string OutputDirectory { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "ClientOutput");
    #endregion

    /// <summary>
    /// Get DXDownloadOptionsMap
    /// </summary>
    public IDownloadOptionsMap DownloadOptions { get; } = new DownloadOptionsMap();

    /// <summary>
    /// Get DXUploadOptionsMap
    /// </summary>
    public IUploadOptionsMap UploadOptions { get; } = new UploadOptionsMap();

    /// <summary>
    /// Created at field initialisation, before the constructor body runs, so the constructor can
    /// point it at a log file.
    /// </summary>
    internal ClientLogger Logger { get; } = new ClientLogger();

    /// <summary>
    /// Get/Set the ATF exchange request timeout period
    /// </summary>
    public int TranslatorFileTimeoutPeriod { get; set; } = 600;

    /// <summary>
    /// Get/Set the ATF exchange request retry count
    /// </summary>
    public int TranslatorFileRetryCount { get; set; } = 3;

    /// <summary>
    /// Get/Set inter-process json passing method, set to either JsonWithFile or JsonWithPipe
    /// </summary>
    public enum JsonPassingMethod
    {
        JsonWithFile = 0,
        JsonWithPipe = 1,
    }
    public JsonPassingMethod InterProcessMethod { get; set; } = JsonPassingMethod.JsonWithPipe;

    /// <summary>
    /// BaseContext constructor
    /// </summary>
    public BaseContext(string collectionId, string exchangeIdentifier, string accessToken)
    {
        // Any failure in creating the client, setting the token, fetching the exchange or setting
        // up the log is rethrown as ExchangeException naming both ids. The original error is kept
        // as the inner exception.
        try
        {
            // The client must exist before the AccessToken assignment below, because the token is
            // stored on it.
            DataExchangeApi = new DataExchangeApiClient
            {
                BasePath = Autodesk.GeometryUtilities.Config.LibConfig.ApiEndpoint
            };
            AccessToken = accessToken;
            Exchange = DataExchangeApi.GetExchange(collectionId, exchangeIdentifier);

            // One log file per exchange id in the temp directory. Contexts for the same exchange
            // append to the same file, and ClientLogger's static lock serialises those writes
            // within a process.
            Logger.LogFile = Path.Combine(Path.GetTempPath(), Exchange.Id + ".log");
            Logger.Target = LogTarget.File;
        }
        catch (Exception exception)
        {
            throw new ExchangeException(string.Format(ErrorMessages.ErrorRetrievingExchange, collectionId, exchangeIdentifier), exception);
        }
    }

    /// <summary>
    /// Returns the Data Exchange information from beginning to time of access
    /// </summary>
    public IExchangeInfo Exchange{ get; }

    /// <summary>
    /// Get/Set Token
    /// </summary>
    public string AccessToken
    {
        // The token has no storage of its own here; reads and writes go straight to
        // DataExchangeApi.
        get
        {
            return DataExchangeApi.AccessToken;
        }
        set
        {
            DataExchangeApi.AccessToken = value;
        }
    }

    /// <summary>
    /// Alias of AccessToken; both read and write the same value.
    /// </summary>
    public string AuthToken
    {
        get => AccessToken;
        set => AccessToken = value;
    }

    #region Logging
    /// <summary>
    /// Get/Set log level.  Defaults to LogLevel.Info
    /// </summary>
    public LogLevel LogLevel
    {
        get
        {
            return Logger.Level;
        }
        set
        {
            Logger.Level = value;
        }
    }

    /// <summary>
    /// Get/Set log target.  Defaults to LogTarget.File
    /// </summary>
    public LogTarget LogTarget
    {
        get
        {
            return Logger.Target;
        }
        set
        {
            Logger.Target = value;
        }
    }

    /// <summary>
    /// Get/Set log file
    /// </summary>
    public string LogFile
    {
        get
        {
            return Logger.LogFile;
        }
        set
        {
            Logger.LogFile = value;
        }
    }

    /// <summary>
    /// Log a message to the log file
    /// </summary>
    /// <param name="level">Log level of the message</param>
    /// <param name="message">The message to log</param>
    /// <param name="exception"> Optional parameter to send exception to the log.</param>
    public void Log(LogLevel level, string message, Exception exception = null)
    {
        Logger.Log(level, message,  exception);
    }
    #endregion

    /// <summary>
    /// Get/Set additional translation journal data be saved.  This can be used for troubleshooting.
    /// Note.  Reading these journal data during consumption may have performance impact, and is subject to data loss in consumption phase.
    /// </summary>
    public bool WantATFJournal { get; set; }

    /// <summary>
    /// Get/Set disable multithreading for ATF.  Currently used by Cloud teams for avoiding deadlock
    /// </summary>
    public bool DisableATFMultithread { get; set; }

    /// <summary>
    /// Data Exchange SDK API client object
    /// </summary>
    public DataExchangeApiClient DataExchangeApi { get; }

    /// <summary>
    /// Fulfillment Id
    /// </summary>
    public string FulfillmentID { get; set; }

    /// <summary>
    /// A new object is built on every read, picking up the current AccessToken. Changes made to a
    /// returned object are not kept.
    /// </summary>
    public virtual DXProducerOptions ProducerOptions
    {
        get
        {
            return new DXProducerOptions()
            {
                Url = Exchange.FullUrl,
                AccessToken = AccessToken

            };
        }
    }

    /// <summary>
    /// FulfillmentID is passed through as is and stays null until it is set.
    /// </summary>
    public virtual DXConsumerOptions ConsumerOptions
    {
        get
        {
            return new DXConsumerOptions()
            {
                Url = Exchange.FullUrl,
                AccessToken = AccessToken,
                FulfillmentID = FulfillmentID
            };
        }
    }

    public virtual DXUpdateConsumerOptions UpdateConsumerOptions
    {
        get
        {
            return new DXUpdateConsumerOptions()
            {
                Url = Exchange.FullUrl,
                AccessToken = AccessToken,
                FulfillmentID = FulfillmentID
            };
        }
    }
}
