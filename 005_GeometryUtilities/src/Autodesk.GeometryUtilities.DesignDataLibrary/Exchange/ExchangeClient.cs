/*
 * Moves geometry between an exchange and local files by running the design translator. The context
 * made in the constructor holds the exchange, token, output directory, option maps and logger.
 * GetExchange pairs the context's exchange producer with a format's download options. PutExchange
 * and UpdateExchange pair a file's upload options with the context's consumer options, inside a
 * Fulfillment that is finished on success and discarded on failure. GeneralException errors are
 * logged and rethrown as they are, while any other error is logged and wrapped in
 * InternalException.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Autodesk.DesignTranslator;
using Autodesk.NativeInterop;
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.DX.Options;
using Autodesk.GeometryUtilities.SDK;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.Internal;
using GeneralException = Autodesk.GeometryUtilities.DX.GeneralException;


namespace Autodesk.GeometryUtilities.Internal
{
    internal class ExchangeClient : Autodesk.GeometryUtilities.DX.IExchangeClient
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        public ExchangeClient(string collectionId, string exchangeIdentifier, string accessToken)
        {
            // Context is get-only and is set only here, so every call on this client shares the
            // same exchange, output directory and option maps, and edits to those maps carry into
            // later calls.
            this.Context = new ExchangeContext(collectionId, exchangeIdentifier, accessToken);
        }

        public Autodesk.GeometryUtilities.DX.IExchangeContext Context { get; }

        /// <summary>
        /// How OptionExtensions writes translator options: the translator's kebab-case names, enums by name.
        /// </summary>
        internal static JsonSerializerOptions JsonSerializerOptions { get; } = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.KebabCaseLower,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };

        /// <summary>
        /// Does all the work to get an exchange file, and returns its file path.
        /// </summary>
        /// <param name="format">The format of the resulting file.</param>
        /// <returns>The path to the resulting file.</returns>
        public string GetExchange(DataFormat format = DataFormat.STEP)
        {
            // Looks up the context's download options for the format and runs the options
            // overload; STEP is used when no format is given.
            return GetExchange(this.Context.DownloadOptions[format]);
        }
        public string GetExchange(DownloadOptions options)
        {
            try
            {
                BaseContext context = (BaseContext)this.Context;
                // The directory is made before the translator runs so that the translator can
                // write there; CreateDirectory does nothing when the directory already exists.
                Directory.CreateDirectory(context.OutputDirectory);
                // This overwrites OutputFolder on the passed options object itself, so any folder
                // the caller set is replaced by the context's output directory.
                options.OutputFolder = context.OutputDirectory;
                this.Context.Log(LogLevel.Debug, string.Format(LogMessages.ClientDirOKWriting, this.Context.OutputDirectory));
                this.Context.Log(LogLevel.Info, string.Format(LogMessages.ExchangeClientDownload, options.Format));
                this.Context.Log(LogLevel.Debug, string.Format(LogMessages.ClientCollectionExchangeID, this.Context.Exchange.Collection, this.Context.Exchange.Id));
               
                // For a download, the exchange is the producer and the chosen file format is the
                // consumer; no input file is passed, so the producer's sources are left unchanged.
                RunDesignTranslator(context.ProducerOptions, options.DesignTranslatorOptions, context.InterProcessMethod);

                // The options compute the path from the output directory and the exchange ID; it
                // is not read back from the translator.
                return options.MakeFilePath(context.OutputDirectory, context.Exchange.Id);
            }
            catch (GeneralException ex)
            {
                this.Context.Log(LogLevel.Error, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.Context.Log(LogLevel.Error, "Internal error.", ex);
                throw new InternalException("Internal error.", ex);
            }
        }

        /// <summary>
        /// Attaches a file to the exchange in the context. This can only be done once.
        /// </summary>
        /// <param name="inputFile">File to add as an attachment to the exchange specified in the context information.</param>
        public string PutExchange(string inputFile, string fulfillmentID = null)
        {
            // The format comes from the extension; e.g. 'Part.STEP' lowers to '.step' and selects
            // the STEP upload options from the context.
            DataFormat format = FormatFromFile(inputFile);
            return PutExchange(inputFile, this.Context.UploadOptions[format], fulfillmentID);
        }
        public string PutExchange(string inputFile, UploadOptions options, string fulfillmentID = null)
        {
            // The check sits outside the try, so the ClientException reaches the caller unlogged
            // and unwrapped; e.g. 'a.obj' with STEP upload options gives OBJ != STEP and throws.
            if (FormatFromFile(inputFile) != options.Format) 
                throw new ClientException("Format mismatch in \"PutExchange\"");
            try
            {
                BaseContext context = (BaseContext)this.Context;
                this.Context.Log(LogLevel.Info, string.Format(LogMessages.ExchangeClientUpload, inputFile)); 
                this.Context.Log(LogLevel.Debug, string.Format(LogMessages.ClientCollectionExchangeID, this.Context.Exchange.Collection, this.Context.Exchange.Id));

                // With a null or blank fulfillmentID, Fulfillment starts a new fulfillment and
                // ends it on dispose; a given ID is used as it is and stays open after this call.
                using (Fulfillment fulfillment = new Fulfillment(context.DataExchangeApi, this.Context.Exchange, fulfillmentID))
                { 
                    context.FulfillmentID = fulfillment.Id;
                    // Discard is raised before the translator runs, so an exception leaves it true
                    // and disposal discards the fulfillment; only a completed run lowers it, so
                    // that disposal finishes the fulfillment. Disposal runs after the return value
                    // is taken, so a failure in FinishFulfillment still lands in the catch below
                    // and is wrapped as InternalException.
                    fulfillment.Discard = true; // unless the upload succeeds
                    // Here the file's format is the producer, with inputFile added as its source,
                    // and the context's consumer options are the target.
                    RunDesignTranslator(options.DesignTranslatorOptions, context.ConsumerOptions, context.InterProcessMethod, inputFile);
                    fulfillment.Discard = false;
                    return fulfillment.Id;
                }
            }
            catch (GeneralException ex)
            {
                this.Context.Log(LogLevel.Error, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.Context.Log(LogLevel.Error, "Internal error.", ex);
                throw new InternalException("Internal error.", ex);
            }
        }

        /// <summary>
        /// Updates an exchange file with a newer version. This can only be done if a file is already attached.
        /// </summary>
        /// <param name="inputFile">File to add as an attachment to the exchange specified in the context information.</param>
        public string UpdateExchange(string inputFile, string fulfillmentID = null)
        {
            DataFormat format = FormatFromFile(inputFile);
            return UpdateExchange(inputFile, this.Context.UploadOptions[format], fulfillmentID);
        }
        public string UpdateExchange(string inputFile, UploadOptions options, string fulfillmentID = null)
        {
            if (FormatFromFile(inputFile) != options.Format) 
                throw new ClientException("Format mismatch in \"UpdateExchange\"");
            try
            {
                BaseContext context = (BaseContext)this.Context;
                this.Context.Log(LogLevel.Info, string.Format(LogMessages.ExchangeClientUpdate, inputFile)); 
                this.Context.Log(LogLevel.Debug, string.Format(LogMessages.ClientCollectionExchangeID, this.Context.Exchange.Collection, this.Context.Exchange.Id));

                using (Fulfillment fulfillment = new Fulfillment(context.DataExchangeApi, this.Context.Exchange, fulfillmentID))
                { 
                    context.FulfillmentID = fulfillment.Id;
                    fulfillment.Discard = true; // unless the update succeeds
                    // The only difference from PutExchange is the consumer side, which is
                    // context.UpdateConsumerOptions in place of ConsumerOptions.
                    RunDesignTranslator(options.DesignTranslatorOptions, context.UpdateConsumerOptions, context.InterProcessMethod, inputFile);
                    fulfillment.Discard = false;
                    return fulfillment.Id;
                }
            }
            catch (GeneralException ex)
            {
                this.Context.Log(LogLevel.Error, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                this.Context.Log(LogLevel.Error, "Internal error.", ex);
                throw new InternalException("Internal error.", ex);
            }
        }

        private DataFormat FormatFromFile(string fileName)
        {
            // Matching is case-insensitive through ToLower and uses the extension with its dot; a
            // name with no extension or any other extension gives DataFormat.Unknown.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case (".glb"): return DataFormat.GLTF;
                case (".gltf"): return DataFormat.GLTF;
                case (".ifc"): return DataFormat.IFC;
                case (".obj"): return DataFormat.OBJ;
                case (".stp"): return DataFormat.STEP;
                case (".step"): return DataFormat.STEP;
                case (".svf"): return DataFormat.SVF;
                default: return DataFormat.Unknown;
            }
        }

        private void RunDesignTranslator(ProducerOptions producerOptions, ConsumerOptions consumerOptions, BaseContext.JsonPassingMethod passingMethod, string inputFile = null)
        {
            try
            {
                // Only uploads pass an input file, and it is appended to the producer's Sources
                // list before the translator is built.
                if (inputFile != null) AddInputFileToOptions(producerOptions, inputFile);
                using (TranslationLogger translationLogger = new TranslationLogger(((BaseContext)this.Context).Logger))
                {
                    // The output directory is needed here only when a journal is wanted, because
                    // JournalPath is set to it in that case and left null otherwise.
                    if (this.Context.WantATFJournal && !Directory.Exists(this.Context.OutputDirectory))
                    {
                        Directory.CreateDirectory(this.Context.OutputDirectory);
                    }
                    Translator translator = new Translator
                    {
                        ProcessorOptions = new ProcessorOptions()
                        {
                            JournalPath = this.Context.WantATFJournal ? this.Context.OutputDirectory : null,
                        },
                        ConsumerOptions = consumerOptions,
                        ProducerOptions = producerOptions
                    };
                    // Logger
                    if (translationLogger.IsLogging) translator.LogFile = translationLogger.LogFile;
                    // The flag is true only for the JsonWithPipe passing method; every other
                    // method passes false.
                    translator.Run(passingMethod == BaseContext.JsonPassingMethod.JsonWithPipe);
                }
            }
            catch (Exception ex)
            {
                // Every failure in this method, including the unsupported-format exception from
                // AddInputFileToOptions, is rewrapped as 'Conversion error.' with the original as
                // its inner exception.
                throw new InternalException("Conversion error.", ex);
            }
            this.Context.Log(LogLevel.Info, LogMessages.GeometryExchangeConversionSuccessful);
        }

        private void AddInputFileToOptions(ProducerOptions producerOptions, string inputFile)
        {
            // Only IFC, OBJ and STEP producer options take a source file; any other producer type
            // throws.
            if (producerOptions is IFCProducerOptions) {
                ((IFCProducerOptions)producerOptions).Sources.Add(new Source { Name = inputFile });
            } else if (producerOptions is OBJProducerOptions) {
                ((OBJProducerOptions)producerOptions).Sources.Add(new Source { Name = inputFile });
            } else if (producerOptions is STEPProducerOptions) {
                ((STEPProducerOptions)producerOptions).Sources.Add(new Source { Name = inputFile });
            } else {
                throw new DataFormatNotSupportedException("Upload data format not supported.");
            }
        }
    }
}
