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
    public abstract class BaseWriteOnlyExchangeModel : BaseExchangeModel, IExchangeWriter
    {
        #region Attributes

        private IClient _client;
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
        /// Replaces the writer that every call in the Writer region delegates to. No event handlers
        /// are attached to it here.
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
        /// Event handler for the ACC viewable generated event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ACCViewableGenerated(object sender, EventArgs e)
        {
            // Because this handler is async void, the raiser does not wait. Subscribers run
            // concurrently on the thread pool, and any failure is logged only as a warning.
            try
            {
                if (ViewableGenerationCompleted != null)
                {
                    var tasks = ViewableGenerationCompleted.GetInvocationList()
                     .Cast<EventHandler>()
                     .Select(subscriber => Task.Run(() => subscriber(this, e)))
                     .ToArray();

                    // wait for all handlers to complete.
                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ACCViewableGenerated");
            }
        }

        /// <summary>
        /// Event handler for the ACC viewable generation started event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private async void ACCViewableGenerationStarted(object sender, EventArgs e)
        {
            // This follows the same pattern as ACCViewableGenerated: subscribers run concurrently,
            // the raiser does not wait, and failures are only logged.
            try
            {
                if (ViewableGenerationStarted != null)
                {
                    var tasks = ViewableGenerationStarted.GetInvocationList()
                     .Cast<EventHandler>()
                     .Select(subscriber => Task.Run(() => subscriber(this, e)))
                     .ToArray();

                    // wait for all handlers to complete.
                    await Task.WhenAll(tasks);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ACCViewableGenerationStarted");
            }
        }

        /// <summary>
        /// Event handler for the exchange creation started event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="beforeCreateExchangeEventArgs">The event arguments.</param>
        private void ExchangeCreationStarted(object sender, BeforeCreateExchangeEventArgs beforeCreateExchangeEventArgs)
        {
            // The writer's args object is passed on unchanged, so every subscriber shares the
            // instance the writer raised. A subscriber that throws skips the rest of the list and
            // is only logged.
            try
            {
                if (BeforeCreateExchange != null)
                {
                    // Subscribers run before the writer goes on, so they see the exchange in order.
                    BeforeCreateExchange(this, beforeCreateExchangeEventArgs);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "ExchangeCreationStarted");
            }
        }

        /// <summary>
        /// Event handler for the exchange creation completed event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="afterCreateExchangeEventArgs">The event arguments.</param>
        private void AfterExchangeCreatedEventHandler(object sender, AfterCreateExchangeEventArgs afterCreateExchangeEventArgs)
        {
            // The args object is passed on unchanged, and a throwing subscriber skips the rest of
            // the list and is only logged.
            try
            {
                if (AfterCreateExchange != null)
                {
                    // Subscribers run before the writer goes on, so they see the exchange in order.
                    AfterCreateExchange(this, afterCreateExchangeEventArgs);
                }
            }
            catch (Exception ex)
            {
                // Log warning if an exception occurs
                _sDKOptions.Logger.Warning(ex.Message, "AfterExchangeCreatedEventHandler");
            }
        }

        /// <summary>
        /// Gets or sets the ACC client.
        /// </summary>
        public override IClient Client
        {
            get => _client; protected internal set
            {
                // The value must not be null, because the subscriptions below dereference it after
                // assignment. Removing before adding keeps one subscription per handler when the
                // same client is set again.
                _client = value;
                _client.ViewableGenerationStarted -= ACCViewableGenerationStarted;
                _client.ViewableGenerationStarted += ACCViewableGenerationStarted;

                _client.ViewableGenerationCompleted -= ACCViewableGenerated;
                _client.ViewableGenerationCompleted += ACCViewableGenerated;
            }
        }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the BaseWriteOnlyExchangeModel class.
        /// </summary>
        /// <param name="client">The ACC client.</param>
        public BaseWriteOnlyExchangeModel(IClient client) : base(client)
        {
            // Unlike the read-write model, this model has no reader and does not forward
            // ExchangeUpdated.
            writer = new ExchangeWriter(client);

            // Each removal before an add keeps a single subscription per handler.
            writer.BeforeCreateExchange -= ExchangeCreationStarted;
            writer.BeforeCreateExchange += ExchangeCreationStarted;

            writer.AfterCreateExchange -= AfterExchangeCreatedEventHandler;
            writer.AfterCreateExchange += AfterExchangeCreatedEventHandler;

            writer.ViewableGenerationStarted -= ACCViewableGenerationStarted;
            writer.ViewableGenerationStarted += ACCViewableGenerationStarted;

            writer.ViewableGenerationCompleted -= ACCViewableGenerated;
            writer.ViewableGenerationCompleted += ACCViewableGenerated;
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
            return await writer.CreateExchangeAsync(exchange, cancellationToken);
        }

        /// <summary>
        /// Gets the exchange request.
        /// </summary>
        /// <param name="exchange">The exchange input data.</param>
        /// <returns>The exchange request.</returns>
        internal ExchangeCreateRequestBase GetExchangeRequest(ExchangeInput exchange)
        {
            // This throws if exchange or its Attributes is null, and ToDictionary throws on a
            // duplicate key. ProjectType is never copied here, so the request keeps its default.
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
            return request;
        }

        /// <summary>
        /// Validates whether one can update the data exchange or not.
        /// </summary>
        /// <param name="parameters">Dictionary containing parameters for validation.</param>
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

        #region Events


        /// <summary>
        /// Event triggered before creating a new exchange.
        /// </summary>
        public event EventHandler<BeforeCreateExchangeEventArgs> BeforeCreateExchange;

        /// <summary>
        /// Event triggered after creating a new exchange.
        /// </summary>
        public event EventHandler<AfterCreateExchangeEventArgs> AfterCreateExchange;

        /// <summary>
        /// Event triggered when viewable generation is completed.
        /// </summary>
        public event EventHandler ViewableGenerationCompleted;

        /// <summary>
        /// Event triggered when viewable generation starts.
        /// </summary>
        public event EventHandler ViewableGenerationStarted;

        #endregion Events
    }
}
