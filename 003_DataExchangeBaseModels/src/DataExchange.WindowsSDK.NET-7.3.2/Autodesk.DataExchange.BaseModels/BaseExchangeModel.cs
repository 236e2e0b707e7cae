using Autodesk.DataExchange.Core.Events;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.BaseModels
{
    /// <summary>
    /// Base of a connector's exchange model: holds the client and its options, the token of the running operation,
    /// and answers the UI's questions about the exchange list (<see cref="IExchange"/>).
    /// </summary>
    public abstract class BaseExchangeModel : IExchange
    {
        #region Attributes

        protected SDKOptions _sDKOptions;
        private CancellationTokenSource operationCancellation;
        private List<Core.Models.DataExchange> cachedExchanges = new List<Core.Models.DataExchange>();
        #endregion Attributes

        /// <summary>
        /// Initializes a new instance of the BaseExchangeModel class.
        /// </summary>
        /// <param name="client">The ACC client.</param>
        protected BaseExchangeModel(IClient client)
        {
            _sDKOptions = (client as Client)?.SDKOptions;
            Client = client;
        }

        /// <summary>
        /// Gets or sets the ACC client.
        /// </summary>
        public virtual IClient Client { get; protected internal set; }

        /// <summary>
        /// Gets the client's events controller (exchanges modified by others).
        /// </summary>
        public IEventsController EventsController => (Client as Client)?.EventsController;

        /// <summary>
        /// Gets a token for the operation that starts: it is cancelled when the client's operation is cancelled.
        /// </summary>
        public CancellationToken GetCancellationToken()
        {
            ReleaseCancellationToken();
            operationCancellation = CancellationTokenSource.CreateLinkedTokenSource((Client as Client)?.OperationCancellationToken ?? CancellationToken.None);
            return operationCancellation.Token;
        }

        /// <summary>
        /// Releases the token of the operation that ended.
        /// </summary>
        public void ReleaseCancellationToken()
        {
            operationCancellation?.Dispose();
            operationCancellation = null;
        }

        /// <summary>
        /// Raises <see cref="BeforeGetExchanges"/> and waits for its subscribers.
        /// </summary>
        public Task RaiseBeforeGetExchangeEventAsync(ExchangeSearchFilter exchangeSearchFilter)
        {
            return RaiseAsync(BeforeGetExchanges, exchangeSearchFilter);
        }

        /// <summary>
        /// Keeps the exchanges that were got as the cached ones, raises <see cref="AfterGetExchanges"/> and waits for its subscribers.
        /// </summary>
        public Task RaiseAfterGetExchangeEventAsync(ExchangeSearchFilter exchangeSearchFilter, List<Core.Models.DataExchange> dataExchanges)
        {
            cachedExchanges = dataExchanges ?? new List<Core.Models.DataExchange>();
            return RaiseAsync(AfterGetExchanges, cachedExchanges);
        }

        private async Task RaiseAsync<T>(EventHandler<T> handler, T args)
        {
            if (handler != null)
            {
                await Task.WhenAll(handler.GetInvocationList().Cast<EventHandler<T>>().Select(action => Task.Run(() => action(this, args))));
            }
        }

        #region IExchange

        /// <summary>
        /// Gets the exchanges for the search filter; by default the cached ones.
        /// </summary>
        public virtual Task<List<Core.Models.DataExchange>> GetExchangesAsync(ExchangeSearchFilter exchangeSearchFilter)
        {
            return Task.FromResult(GetCachedExchanges());
        }

        /// <summary>
        /// Gets the exchanges that were last got.
        /// </summary>
        public virtual List<Core.Models.DataExchange> GetCachedExchanges()
        {
            return cachedExchanges;
        }

        /// <summary>
        /// Selects the elements of the exchanges in the host; a connector that can do it overrides this.
        /// </summary>
        public virtual Task<bool> SelectElementsAsync(List<string> exchangeIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shows or hides the elements of the exchanges in the host; a connector that can do it overrides this.
        /// </summary>
        public virtual Task<bool> SetExchangeVisibilityAsync(List<string> exchangeIds, bool visible)
        {
            throw new NotSupportedException();
        }
        #endregion IExchange

        #region Events

        /// <summary>
        /// Event triggered before exchanges are got.
        /// </summary>
        public event EventHandler<ExchangeSearchFilter> BeforeGetExchanges;

        /// <summary>
        /// Event triggered after exchanges are got.
        /// </summary>
        public event EventHandler<List<Core.Models.DataExchange>> AfterGetExchanges;

        /// <summary>
        /// Event triggered when an exchange is updated.
        /// </summary>
        public virtual event EventHandler<ExchangeUpdatedEventArgs> ExchangeUpdated;

        #endregion Events
    }
}
