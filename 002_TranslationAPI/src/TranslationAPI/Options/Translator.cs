using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization;

namespace Autodesk.DesignTranslator
{

    /// <summary>
    /// Represents a translator which executes Autodesk Design Translators.
    /// </summary>
    public class Translator
    {
        /// <summary>
        /// Holds options for processing translated file.
        /// It is fine to leave it as null, then no post translation processing will occur.
        /// </summary>
        public ProcessorOptions ProcessorOptions { get; set; } = new ProcessorOptions();

        /// <summary>
        /// Enable Hoops library ADP! (default: true)
        /// </summary>
        public bool EnableADP { get; set; } = true;

        /// Translation timeout in seconds; less than or equal to 0 mean wait forever assuming to complete,
        /// default is 600
        public int TranslationTimeoutPeriod { get; set; } = 600;

        /// Number of attempts that are made to successfully translate, in case the translation process timesout before completion,
        /// default is 3
        public int TranslationRetryCount { get; set; } = 3;

        /// <summary>
        /// Empty translator.
        /// </summary>
        public Translator() { }

        /// <summary>
        /// Initializes translator with provided options.
        /// </summary>
        public Translator(ProducerOptions producerOptions, ConsumerOptions consumerOptions)
        {
            // Either argument may be null here. The failure only comes from Validate or ToJSON.
            ProducerOptions = producerOptions;
            ConsumerOptions = consumerOptions;
        }

        /// <summary>
        /// Returns version of this dll
        /// </summary>
        public String DllVersion { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Runs translator using the values provided in ProducerOptions, ConsumerOptions and ProcessorOptions.
        /// </summary>
        public String Run(bool usePipe = false)
        {
            // Validation runs outside the try block, so a ValidationException reaches the caller
            // unwrapped, and no process is started.
            Validate();

            String resultFileInfo = String.Empty;

            // Setup translator exe path
            string translatorExe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                                "Autodesk.DesignTranslator.exe");
            string filename = "";

            try
            {
                using (Process translatorProcess = new Process())
                {
                    translatorProcess.StartInfo.UseShellExecute = true;
                    translatorProcess.StartInfo.FileName = translatorExe;
                    translatorProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    if (usePipe)
                    {
                        // In pipe mode, filename holds a pipe name rather than a path to a file.
                        filename = Guid.NewGuid().ToString();
                        translatorProcess.StartInfo.Arguments = "/pipe \"" + filename + "\"";

                        String jsonData = ToJSON().ToString();
                        try
                        {
                            // A single instance is allowed, and the server exists before the
                            // process starts, so the child can connect as soon as it runs.
                            using (NamedPipeServerStream pipeServer =
                                new NamedPipeServerStream(filename,
                                                          PipeDirection.InOut, 1))
                            {
                                // start process
                                translatorProcess.Start();

                                // Let the process manager know about the process, so that it
                                // can be terminated in case something goes wrong.
                                ProcessManager.Add(translatorProcess);

                                // Wait for a client to connect (a process that is stopped before it connects never will)
                                var connecting = pipeServer.WaitForConnectionAsync();
                                // WaitAny returns 1 when the exit task finishes first. Checking
                                // connecting as well covers the case where both finished, so a
                                // client that connected and then exited is not treated as a
                                // failure.
                                if (Task.WaitAny(connecting, translatorProcess.WaitForExitAsync()) == 1 && !connecting.IsCompleted)
                                {
                                    throw new TranslationException("Translator exe exited before connecting to the pipe");
                                }
                                // Disposing sw would also close pipeServer before the reply is
                                // read.
                                StreamWriter sw = new StreamWriter(pipeServer);
                                sw.Write(jsonData);
                                // The NUL marks the end of the JSON, because the pipe stays open
                                // for the reply.
                                sw.Write('\0');
                                sw.Flush();
                                
                                if (OperatingSystem.IsWindows()) pipeServer.WaitForPipeDrain(); // not supported (throws) on other systems
                                
                                using (StreamReader sr = new StreamReader(pipeServer))
                                {
                                    // ReadToEnd returns only when the child closes its end of the
                                    // pipe.
                                    String result = sr.ReadToEnd();
                                    // An empty reply is accepted only when no file info was
                                    // requested.
                                    if (FileInfoSetting != FileInfoSettingOption.FILE_INFO_NO
                                                && string.IsNullOrWhiteSpace(result))
                                    {
                                        
                                        throw new TranslationException("Expected data not received from pipe");
                                    }
                                    resultFileInfo = result;
                                }
                                // The exit code is read only after the reply, so a failing process
                                // is still drained first.
                                translatorProcess.WaitForExit();

                                if (translatorProcess.ExitCode != 0)
                                {
                                    throw new TranslationException("Translator exe returned non-zero exit code");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every pipe failure, including the TranslationExceptions above, is
                            // wrapped here and then wrapped again by the outer catch.
                            throw new TranslationException("Failed to translate using pipe server", ex);
                        }
                    }
                    else
                    {
                        var tempPath = Path.GetTempPath();
                        // A random name under the temp folder keeps concurrent runs from sharing
                        // an options file.
                        filename = Path.Combine(tempPath, Path.ChangeExtension(Guid.NewGuid().ToString(), "json"));

                        // write optionsString to a json file under the temp directory
                        String jsonData = ToJSON().ToString();
                        File.WriteAllText(filename, jsonData);

                        translatorProcess.StartInfo.Arguments = "/file \"" + filename + "\"";

                        translatorProcess.Start();
                        ProcessManager.Add(translatorProcess);
                        // There is no timeout on this side. TranslationTimeoutPeriod and
                        // TranslationRetryCount are passed to the exe in the JSON.
                        translatorProcess.WaitForExit();

                        if (translatorProcess.ExitCode != 0)
                        {
                            throw new TranslationException("Translator exe returned non-zero exit code");
                        }

                        //Read the fileinfo out
                        String resultFile = filename + ".fileinfo";
                        // A missing .fileinfo file is not an error. The result then stays empty.
                        if (File.Exists(resultFile))
                        {
                            String result = File.ReadAllText(resultFile);
                            if (FileInfoSetting != FileInfoSettingOption.FILE_INFO_NO
                                                && string.IsNullOrWhiteSpace(result))
                            {
                                throw new TranslationException("Expected data not received from source info file");
                            }

                            resultFileInfo = result;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure after validation reaches the caller as a TranslationException, with
                // the cause kept as the inner exception.
                throw new TranslationException("Error occurred when attempting to run translator exe", e);
            }
            finally
            {
                // delete the temporary file
                if (File.Exists(filename))
                {
                    // Only the options file is deleted here.
                    File.Delete(filename);
                }
            }

            return resultFileInfo;
        }

        /// <summary>
        /// Checks if translator options are valid.  Throws ValidationException if options are not valid.
        /// </summary>
        public void Validate()
        {
            // Producer and consumer are required, but ProcessorOptions is optional.
            if (ProducerOptions == null)
            {
                throw new ValidationException("Translator: no producer options have been specified.");
            }

            if (ConsumerOptions == null)
            {
                throw new ValidationException("Translator: no consumer options have been specified.");
            }

            // The producer is validated before the consumer, so its errors are reported first.
            ProducerOptions.Validate();
            ConsumerOptions.Validate();

            if (ProcessorOptions != null)
            {
                ProcessorOptions.Validate();
            }
        }

        /// <summary>
        /// Holds definition of options of the source files and their format.
        /// </summary>
        public ProducerOptions ProducerOptions { get; set; }

        /// <summary>
        /// Holds definition of options of where output files should be written and format of output file.
        /// </summary>
        public ConsumerOptions ConsumerOptions { get; set; }

        /// <summary>
        /// Translated product name
        /// </summary>
        public String ProductName { get; set; }

        /// <summary>
        /// Host session id
        /// </summary>
        public String HostSessionId { get; set; }

        /// <summary>
        /// Filepath to write log file that is generated
        /// </summary>
        public String LogFile { get; set; }

        /// <summary>
        /// Enables all options available in the API against the file being translated.  This option is only intended to be used for testing purposes, not for actual translations.
        /// </summary>
        public bool OptionsCoverageTesting { get; set; }

        /// <summary>
        /// Test translation interruption and cancellation handling.
        /// </summary>
        public bool TranslationCancellationTesting { get; set; }

        /// <summary>
        /// Disable multithreading, which is enabled by default.
        /// </summary>
        public bool DisableMultithread { get; set; }

        /// <summary>
        /// If true, the translator will display a dialog that permits an external debugger to attach to the process.
        /// </summary>
        public bool WaitForAttachedDebugger { get; set; }

        /// <summary>
        /// Option to get file information of the input file(s)
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum FileInfoSettingOption
        {

            /// Only translation without file information
            [EnumMember(Value = "FILE_INFO_NO")]
            FILE_INFO_NO,

            /// Only file information without translation
            [EnumMember(Value = "FILE_INFO_ONLY")]
            FILE_INFO_ONLY,

            /// File information with translation
            [EnumMember(Value = "FILE_INFO_WITH_TRANSLATION")]
            FILE_INFO_WITH_TRANSLATION
        }

        /// The file information setting option; default is "FILE_INFO_NO"
        public FileInfoSettingOption FileInfoSetting { get; set; }

        /// <summary>
        /// Converts translator options to a string in Json format.
        /// </summary>
        public JObject ToJSON()
        {
            if (ProducerOptions == null)
            {
                throw new JSONSerializeException("Cannot serialize a null set of producer options.");
            }

            if (ConsumerOptions == null)
            {
                throw new JSONSerializeException("Cannot serialize a null set of consumer options.");
            }

            JObject translatorOptions = new JObject { ["producer"] = ProducerOptions.ToJSON(),
                                                      ["consumer"] = ConsumerOptions.ToJSON() };

            // The processor section is omitted when it serializes to an empty object.
            if (ProcessorOptions != null && ProcessorOptions.ToJSON().Count > 0)
            {
                translatorOptions["processor"] = ProcessorOptions.ToJSON();
            }

            // Without ProductName, HostSessionId and EnableADP are not sent at all. With it, a
            // null HostSessionId is written as JSON null.
            if (!string.IsNullOrWhiteSpace(ProductName))
            {
                translatorOptions["host-product-info"] = new JObject { ["product-name"] = ProductName,
                                                                      ["host-session-id"] = HostSessionId,
                                                                      ["enable-adp"] = EnableADP };
            }

            if (!string.IsNullOrWhiteSpace(LogFile))
            {
                translatorOptions["log-file"] = LogFile;
            }

            // Testing flags are written only when true.
            if (OptionsCoverageTesting)
            {
                translatorOptions["options-coverage-testing"] = OptionsCoverageTesting;
            }

            if (TranslationCancellationTesting)
            {
                translatorOptions["translation-cancellation-testing"] = TranslationCancellationTesting;
            }

            // ToString gives the member name, which matches the EnumMember value. The default is
            // FILE_INFO_NO, the zero member.
            translatorOptions["file-info-option"] = FileInfoSetting.ToString();
            // These keys are always sent, whatever their values.
            translatorOptions["disable-multithread"] = DisableMultithread;
            translatorOptions["translation-timeout-period"] = TranslationTimeoutPeriod;
            translatorOptions["translations-retry-count"] = TranslationRetryCount;
            translatorOptions["wait-for-attached-debugger"] = WaitForAttachedDebugger;

            return translatorOptions;
        }

        /// Returns JSON format of translator options
        public override string ToString()
        {
            return ToJSON().ToString();
        }
    }
}
