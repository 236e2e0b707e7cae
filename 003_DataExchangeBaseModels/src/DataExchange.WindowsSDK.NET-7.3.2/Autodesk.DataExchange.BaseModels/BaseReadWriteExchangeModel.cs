using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Enums;
using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Interface;
using Autodesk.DataExchange.Models;
using Autodesk.DataExchange.SchemaObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.BaseModels
{
    /// <summary>
    /// Represents a base model for data exchange operations in ACC DataExchange.
    /// </summary>
    public abstract class BaseReadWriteExchangeModel : BaseExchangeModel, IExchangeReader, IExchangeWriter
    {
        #region Attributes

        private IClient _client;
        private IExchangeReader reader;
        private IExchangeWriter writer;
        #endregion Attributes

        /// <summary>
        /// Updates an existing exchange asynchronously.
        /// </summary>
        /// <param name="exchangeItem">The exchange item to update.</param>
        /// <param name="cancellationToken">Optional cancellation token for the asynchronous operation. The default value is none.</param>
        /// <returns>A task representing the update operation.</returns>
        public abstract Task UpdateExchangeAsync(ExchangeItem exchangeItem, CancellationToken cancellationToken = default);
        /// <summary>
        /// Asynchronously  unloads the list of exchange data files if any of the files is not generated.
        /// </summary>
        /// <returns>List of file name which are failed to generate.</returns>
        public abstract Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges);

        /// <summary>
        /// Replaces the reader that every call in the Reader region delegates to. No event handlers
        /// are attached to it here.
        /// </summary>
        internal void SetReader(IExchangeReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Replaces the writer that every call in the Writer region delegates to.
        /// </summary>
        internal void SetWriter(IExchangeWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// These options provide the logger that every handler's catch block calls without a null
        /// check. They also provide the host and contract used by GetExchangeRequest.
        /// </summary>
        internal void SetSDKOptions(SDKOptions sdkOptions)
        {
            _sDKOptions = sdkOptions;
        }

        /// <summary>
        /// Gets or sets the ACC client.
        /// </summary>
        public override IClient Client
        {
            // The value must not be null, because the subscriptions below dereference it after the
            // field is assigned. Removing each handler before adding it keeps one subscription per
            // handler when the same client is set again.
            get => _client; protected internal set
            {
                _client = value;
                _client.ViewableGenerationStarted -= ACCViewableGenerationStartedEventHandler;
                _client.ViewableGenerationStarted += ACCViewableGenerationStartedEventHandler;

                _client.ViewableGenerationCompleted -= ACCViewableGeneratedEventHandler;
                _client.ViewableGenerationCompleted += ACCViewableGeneratedEventHandler;
            }
        }

        /// <summary>
        /// Event handler for the ACC viewable generated event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ACCViewableGeneratedEventHandler(object sender, EventArgs e)
        {
            // Because this handler is async void, the client raising the event does not wait for
            // subscribers. A failure in any subscriber is caught here and logged only as a warning
            // carrying its message.
            try
            {
                if (ViewableGenerationCompleted != null)
                {
                    // Each subscriber runs on the thread pool, so they run concurrently and in no
                    // fixed order. This model, not the client or writer, is passed as sender.
                    var tasks = ViewableGenerationCompleted.GetInvocationList()
                     .Cast<EventHandler>()
                     .Select(subscriber => Task.Run(() => subscriber(this, e)))
                     .ToArray();

                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ACCViewableGeneratedEventHandler");
            }
        }

        /// <summary>
        /// Event handler for the ACC viewable generation started event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ACCViewableGenerationStartedEventHandler(object sender, EventArgs e)
        {
            // This follows the same pattern as the completed handler: subscribers run concurrently
            // on the thread pool, the raiser does not wait, and failures are only logged.
            try
            {
                if (ViewableGenerationStarted != null)
                {
                    var tasks = ViewableGenerationStarted.GetInvocationList()
                     .Cast<EventHandler>()
                     .Select(subscriber => Task.Run(() => subscriber(this, e)))
                     .ToArray();

                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ACCViewableGenerationStartedEventHandler");
            }
        }

        /// <summary>
        /// Event handler for the exchange creation started event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="beforeCreateExchangeEventArgs">The event arguments.</param>
        private void ExchangeCreationStartedEventHandler(object sender, BeforeCreateExchangeEventArgs beforeCreateExchangeEventArgs)
        {
            // Subscribers are called synchronously on the raising thread. If one throws, the rest
            // of the invocation list is skipped and a warning is logged, so the writer never sees
            // the exception.
            try
            {
                // Subscribers get a new args object that carries only ExchangeInput, with this
                // model as sender.
                if (BeforeCreateExchange != null)
                {
                    // Subscribers run before the writer goes on, so they see the exchange in order.
                    BeforeCreateExchange(this, new BeforeCreateExchangeEventArgs() { ExchangeInput = beforeCreateExchangeEventArgs.ExchangeInput });
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ExchangeCreationStartedEventHandler");
            }
        }

        /// <summary>
        /// Event handler for the exchange creation completed event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="afterCreateExchangeEventArgs">The event arguments.</param>
        private void ExchangeCreatedEventHandler(object sender, AfterCreateExchangeEventArgs afterCreateExchangeEventArgs)
        {
            // This behaves like the creation-started handler: synchronous calls, a throw skips
            // later subscribers, and the exception is logged rather than passed to the writer.
            try
            {
                // Subscribers get a new args object that carries only DataExchange, with this
                // model as sender.
                if (AfterCreateExchange != null)
                {
                    // Subscribers run before the writer goes on, so they see the exchange in order.
                    AfterCreateExchange(this, new AfterCreateExchangeEventArgs() { DataExchange = afterCreateExchangeEventArgs.DataExchange });
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ExchangeCreatedEventHandler");
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the BaseReadWriteExchangeModel class.
        /// </summary>
        /// <param name="client">The ACC client.</param>
        public BaseReadWriteExchangeModel(IClient client) : base(client)
        {
            // The reader and writer share the client passed to this constructor.
            reader = new ExchangeReader(client);
            writer = new ExchangeWriter(client);

            // Each removal before an add keeps a single subscription per handler, even if the same
            // handler were added twice.
            writer.BeforeCreateExchange -= ExchangeCreationStartedEventHandler;
            writer.BeforeCreateExchange += ExchangeCreationStartedEventHandler;

            writer.AfterCreateExchange -= ExchangeCreatedEventHandler;
            writer.AfterCreateExchange += ExchangeCreatedEventHandler;

            writer.ViewableGenerationStarted -= ACCViewableGenerationStartedEventHandler;
            writer.ViewableGenerationStarted += ACCViewableGenerationStartedEventHandler;

            writer.ViewableGenerationCompleted -= ACCViewableGeneratedEventHandler;
            writer.ViewableGenerationCompleted += ACCViewableGeneratedEventHandler;

            // EventsController comes from the base class. When it is null, this class never raises
            // ExchangeUpdated.
            if (EventsController != null)
            {
                EventsController.ExchangeModified += ExchangeModifiedEventHandler;
            }
        }

        /// <summary>
        /// Event handler for exchange modification events.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="exchangeUpdatedEventArgs">The event arguments.</param>
        private void ExchangeModifiedEventHandler(object sender, ExchangeUpdatedEventArgs exchangeUpdatedEventArgs)
        {
            // The event is re-raised with this model as sender and the same args object.
            ExchangeUpdated?.Invoke(this, exchangeUpdatedEventArgs);
        }
        #endregion Constructors

        #region Writer

        /// <summary>
        /// Creates a new data exchange asynchronously.
        /// </summary>
        /// <param name="exchange">The exchange input data.</param>
        /// <param name="cancellationToken">Optional cancellation token for the asynchronous operation. The default value is none.</param>
        /// <returns>A task representing the creation operation.</returns>
        public virtual async Task<Core.Models.DataExchange> CreateExchangeAsync(ExchangeInput exchange, CancellationToken cancellationToken = default)
        {
            // Create and viewable events raised by the writer during this call reach this model's
            // subscribers through the handlers wired in the constructor.
            return await writer.CreateExchangeAsync(exchange, cancellationToken);
        }

        /// <summary>
        /// Gets the exchange request.
        /// </summary>
        /// <param name="exchange">The exchange input data.</param>
        /// <returns>The exchange request.</returns>
        internal ExchangeCreateRequestBase GetExchangeRequest(ExchangeInput exchange)
        {
            // This throws if exchange or its Attributes is null, and ToDictionary throws
            // ArgumentException on a duplicate key. Attributes are copied into a new dictionary.
            // Host stays null when no options have been set.
            ExchangeCreateRequestACC request = new ExchangeCreateRequestACC()
            {
                Host = _sDKOptions?.HostingProvider,
                Description = exchange.ExchangeDescription,
                Attributes = exchange.Attributes.ToDictionary(n => n.Key, n => n.Value),
                FolderPath = exchange.FolderPath,
                FileName = exchange.ExchangeTitle,
                ACCFolderURN = exchange.FolderID,
                ProjectId = exchange.ProjectID

            };

            // Contract keeps the request's default unless a provider is configured.
            if (_sDKOptions?.ContractProvider != null)
            {
                request.Contract = _sDKOptions.ContractProvider;
            }
            // ProjectType is nullable on the input, and a missing value leaves the request default
            // in place.
            if (exchange.ProjectType != null)
            {
                request.ProjectType = exchange.ProjectType.Value;
            }
            return request;
        }

        /// <summary>
        /// Validates whether one can update the data exchange or not.
        /// </summary>
        /// <returns> Reasons why the update operation can't go through.</returns> 
        public virtual Task<IEnumerable<string>> ValidateCanUpdateExchangeAsync(Dictionary<string, object> parameters)
        {
            return writer.ValidateCanUpdateExchangeAsync(parameters);
        }

        /// <summary>
        /// Validates whether one can create a new data exchange or not.
        /// </summary>
        /// <returns> Reasons why the creation operation can't go through.</returns> 
        public virtual Task<IEnumerable<string>> ValidateCanCreateExchangeAsync()
        {
            return writer.ValidateCanCreateExchangeAsync();
        }
        /// <summary>
        /// Deletes the specified exchange data exchange asynchronously.
        /// </summary>
        /// <returns>True if exchange deleted successfully.</returns> 
        public virtual Task<bool> DeleteExchangeAsync(ExchangeItem exchangeItem)
        {
            return writer.DeleteExchangeAsync(exchangeItem);
        }
        #endregion

        #region Reader
        /// <summary>
        /// Gets the exchange details for the specified exchange identifier Async.
        /// </summary>
        /// <returns>Returns exchange details.</returns> 
        public virtual async Task<Core.Models.DataExchange> GetExchangeAsync(DataExchangeIdentifier exchangeIdentifier)
        {
            return await reader.GetExchangeAsync(exchangeIdentifier);
        }

        /// <summary>
        /// Gets the latest version for a collection of exchangeIdentifiers.
        /// </summary>
        /// <param name="dataExchanges">The data exchanges to check.</param>
        /// <returns>A list of exchangeIdentifiers with the new contentVersion.</returns>
        public virtual async Task<List<Core.Models.DataExchange>> GetLatestUpdatesForExchangesAsync(List<Core.Models.DataExchange> dataExchanges)
        {
            return await reader.GetLatestUpdatesForExchangesAsync(dataExchanges);
        }

        /// <summary>
        ///  Validates whether the user can get the latest exchange details.
        /// </summary>
        /// <returns>Whether the user can get the latest exchange details</returns>
        public virtual Task<bool> ValidateGetLatestExchangeDetailsAsync()
        {
            return reader.ValidateGetLatestExchangeDetailsAsync();
        }


        /// <summary>
        /// Gets all the valid exchanges for the user provided search filter in ACC Hub.
        /// </summary>
        /// <param name="exchangeSearchFilter">Exchange search filter describing details of the exchange search.</param>
        /// <returns>List of DataExchange representing the data exchanges in ACC Hub.</returns> 
        public virtual async Task<List<Core.Models.DataExchange>> GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<Core.Models.DataExchange> dataExchanges)
        {
            // The before event always fires first, and the after event receives the reader's
            // result. If the reader throws, the after event is not raised.
            await RaiseBeforeGetExchangeEventAsync(exchangeSearchFilter);

            var validExchanges = await reader.GetValidExchangesAsync(exchangeSearchFilter, dataExchanges);

            await RaiseAfterGetExchangeEventAsync(exchangeSearchFilter, validExchanges);

            return validExchanges;
        }
        /// <summary>
        ///  This method invokes the GetLatestExchangeDetails delegate and passes the exchange details along as its parameter.
        /// </summary>
        /// <param name="sender">Reference to the object raising the event.</param>
        /// <param name="exchangeItem">Exchange data wrapped as ExchangeItem.</param>
        public async Task InvokeOnGetLatestExchangeDetailsAsync(object sender, ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
        {
            // With no subscribers, this completes at once and nothing is awaited.
            if (GetLatestExchangeDetails != null)
            {
                GetLatestExchangeDetailsEventArgs args = new GetLatestExchangeDetailsEventArgs()
                {
                    ExchangeItem = exchangeItem,
                    CancellationToken = cancellationToken
                };

                // All subscribers share one args object, including the cancellation token. They
                // are started one after another on this thread, so one that throws before
                // returning its task stops the loop and later subscribers are not started.
                List<Task> tasks = new List<Task>();
                foreach (Func<GetLatestExchangeDetailsEventArgs, Task> subscriber in GetLatestExchangeDetails.GetInvocationList())
                {
                    tasks.Add(subscriber(args));
                }

                // Wait for all async methods
                await Task.WhenAll(tasks);
            }
        }

        /// <summary>
        /// This method is called when one invokes the GetLatestExchangeDetails API.
        /// It will call the InvokeOnGetLatestExchangeDetailsAsync method.
        /// </summary>
        /// <param name="exchangeItem">Exchange data wrapped as ExchangeItem.</param>
        public virtual async Task OnGetLatestExchangeDataAction(ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
        {
            // Before handlers run concurrently on the thread pool, and all of them must finish
            // before the main subscribers start.
            try
            {
                if (BeforeGetLatestExchangeDetails != null)
                {
                    var beforeGetLatestExchangeDetailsTasks = BeforeGetLatestExchangeDetails.GetInvocationList().Cast<EventHandler>().Select(action => Task.Run(() => action(this, EventArgs.Empty))).ToArray();
                    await Task.WhenAll(beforeGetLatestExchangeDetailsTasks);
                }

                // Cancellation is checked only here, once. After this point, the subscribers must
                // observe the token passed in args.
                cancellationToken.ThrowIfCancellationRequested();
                await InvokeOnGetLatestExchangeDetailsAsync(this, exchangeItem, cancellationToken);

                // Each after handler gets its own args instance, and none of them run if a main
                // subscriber fails.
                if (AfterGetLatestExchangeDetails != null)
                {
                    var afterGetLatestExchangeDetailsTasks = AfterGetLatestExchangeDetails.GetInvocationList().Cast<EventHandler<AfterGetLatestExchangeDetailsEventArgs>>()
                                     .Select(action => Task.Run(() => action(this, new AfterGetLatestExchangeDetailsEventArgs()
                                     {
                                         ExchangeItem = exchangeItem
                                     })))
                                     .ToArray();
                    await Task.WhenAll(afterGetLatestExchangeDetailsTasks);
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is logged here, and `throw;` rethrows it with its stack
                // intact. Other exceptions, including those from handlers, propagate unlogged.
                _sDKOptions.Logger.Information("Operation cancelled by user", nameof(OnGetLatestExchangeDataAction));
                throw;
            }
        }

        /// <summary>
        /// Determines whether the exchange can be checked for updates.
        /// </summary>
        /// <returns>Returns <c>true</c> if updates can be checked; otherwise, <c>false</c>.</returns>
        public virtual Task<bool> ValidateGetLatestExchangeAsync()
        {
            return reader.ValidateGetLatestExchangeAsync();
        }
        #endregion Reader

        #region Events


        /// <summary>
        /// Event triggered after retrieving the latest exchange details.
        /// </summary>
        public event EventHandler<AfterGetLatestExchangeDetailsEventArgs> AfterGetLatestExchangeDetails;

        /// <summary>
        /// Event triggered before retrieving the latest exchange details.
        /// </summary>
        public event EventHandler BeforeGetLatestExchangeDetails;

        /// <summary>
        /// Event triggered before creating a new exchange.
        /// </summary>
        public event EventHandler<BeforeCreateExchangeEventArgs> BeforeCreateExchange;

        /// <summary>
        /// Event triggered after creating a new exchange.
        /// </summary>
        public event EventHandler<AfterCreateExchangeEventArgs> AfterCreateExchange;

        /// <summary>
        ///  Event triggered when a data exchange needs to update its exchange details.
        /// </summary>
        public event Func<GetLatestExchangeDetailsEventArgs, Task> GetLatestExchangeDetails;

        /// <summary>
        /// Event triggered when viewable generation is completed.
        /// </summary>
        public event EventHandler ViewableGenerationCompleted;

        /// <summary>
        /// Event triggered when viewable generation starts.
        /// </summary>
        public event EventHandler ViewableGenerationStarted;

        /// <summary>
        /// Event triggered when an exchange is updated.
        /// </summary>
        public override event EventHandler<ExchangeUpdatedEventArgs> ExchangeUpdated;

        #endregion Events
    }
}
