using Autodesk.GeometryUtilities.PrimitivesAPI.IO;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// The conversion context.
    /// </summary>
    public class Context
    {     
        #region Public ConversionAPI
        /// <summary>
        /// The output directory path.
        /// </summary>
        public string OutputDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// The host product name. Included in export converter session metadata.
        /// </summary>
        public string ProductName
        {
            get;
            set;
        }

        /// <summary>
        /// The host session id. Included in export converter session metadata.
        /// </summary>
        public string HostSessionId
        {
            get;
            set;
        }

        /// <summary>
        /// Specifies if geometry is worked as a batch, otherwise one source at a time.
        /// </summary>
        public bool RunInParallel
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether extra debug output will be emitted during conversion operations.  This will 
        /// incur a performance penalty during the conversion and should only be used when debugging. 
        /// </summary>
        public bool WantATFJournal
        {
            get;
            set;
        }

        /// <summary>
        /// Allows conversion operations to disable all ATF multithreading. This is used primarily for testing. 
        /// </summary>
        public bool DisableATFMultithread
        {
            get;
            set;
        }

        /// <summary>
        /// Debug options for Translators.  Specified as a string representing JSON.  Currently supports the following
        /// properties:
        /// debug-output - supported options are 'xml' and 'atfxz'.  Defines the format to use for the ATF debug output.
        /// 'xml' debug output will emit XML files after each stage of a conversion.  'atfxz' instructs the translators
        /// to emit a compressed 'journal' file that describes the conversion process after it has been completed.  This
        /// file can then be replayed within the translator tests.  The default behavior is for extra ouput to be turned off.
        ///     eg. debug-output: "xml"
        /// 
        /// multi-source-json - The file name of a JSON file that specifies configuration information for multi-source
        /// conversion.  This is used by the mass translation process.  Users of the conversion API should not need this option.
        /// </summary>
        public string DebugOptions
        {
            get { return _debugOptions; }
            // DebugOutput is reset on every set, but MultiSourceJson keeps its previous value when
            // the new string omits the key or names a missing file.
            set
            {
                _debugOptions = value;
                DebugOutput = null;
                // Parse debug option string, setting properties in the context accordingly
                if (!string.IsNullOrEmpty(_debugOptions))
                {
                    // Invalid JSON throws from JObject.Parse. By that point the raw string is
                    // already stored and DebugOutput is already null.
                    var optionsJson = JObject.Parse(_debugOptions);
                    if (optionsJson["debug-output"] != null)
                    {
                        // Matching is case-insensitive because the value is lowercased. Values
                        // other than "atfxz" or "xml" leave DebugOutput null.
                        string temp = ((string)optionsJson["debug-output"]).ToLower();

                        if (temp == "atfxz" || temp == "xml")
                            DebugOutput = temp;
                    }
                    if (optionsJson["multi-source-json"] != null)
                    {
                        string temp = (string)optionsJson["multi-source-json"];

                        // File existence is checked only at the time of the set. A file created
                        // later is not picked up until the options are set again.
                        if (File.Exists(temp))
                            MultiSourceJson = temp;
                    }
                }
            }
        }

        /// <summary>
        /// The conversion options collection.
        /// </summary>
        public Options Options { get; } = new Options();

        /// <summary>
        /// Common source material class for various files like STEP, IFC and OBJ, including color and 'node tree' information.
        /// </summary>
        public SchemaRegistry Schemas { get; } = new SchemaRegistry();
        #endregion

        #region Internal ConversionAPI

        /// <summary>
        /// Enables ADP. This is not a user feature.
        /// </summary>
        public bool EnableADP
        {
            // Defaults to true, so ADP is on unless a caller turns it off.
            get;
            set;
        } = true;

        /// <summary>
        /// The number of seconds to wait for a single file operation while deleting chunk files. Defaults to 10 minutes.
        /// </summary>
        public int TranslatorFileTimeoutPeriod
        {
            // In seconds: 600 s = 10 minutes.
            get;
            set;
        } = 600;

        /// <summary>
        /// The number of times the delete is retried on a chunk file. Defaults to 3.
        /// </summary>
        public int TranslatorFileRetryCount
        {
            get;
            set;
        } = 3;

        /// <summary>
        /// The client logger.
        /// </summary>
        public Logger Logger { get; } = new Logger();
        #endregion

        #region Private Fields
        private string _debugOptions;
        #endregion

        #region Private and Internal Properties
        internal string DebugOutput { get; private set; }
        internal string MultiSourceJson { get; private set; }
        #endregion
    }
}
