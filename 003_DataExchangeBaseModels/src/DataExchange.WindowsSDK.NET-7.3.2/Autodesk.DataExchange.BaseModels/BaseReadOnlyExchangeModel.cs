using Autodesk.DataExchange.Core;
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
    /// Represents a base model for reading data exchanges in ACC DataExchange (a connector that only loads).
    /// </summary>
    public abstract class BaseReadOnlyExchangeModel : BaseExchangeModel, IExchangeReader
    {
        private readonly IExchangeReader reader;

        /// <summary>
        /// Initializes a new instance of the BaseReadOnlyExchangeModel class.
        /// </summary>
        /// <param name="client">The ACC client.</param>
        protected BaseReadOnlyExchangeModel(IClient client) : base(client)
        {
            reader = new ExchangeReader(client);
        }

        /// <summary>
        /// Asynchronously unloads the exchanges from the host.
        /// </summary>
        /// <returns>Names of the exchanges that could not be unloaded.</returns>
        public abstract Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges);

        /// <inheritdoc />
        public virtual Task<Core.Models.DataExchange> GetExchangeAsync(DataExchangeIdentifier exchangeIdentifier) => reader.GetExchangeAsync(exchangeIdentifier);

        /// <inheritdoc />
        public virtual Task<List<Core.Models.DataExchange>> GetLatestUpdatesForExchangesAsync(List<Core.Models.DataExchange> dataExchanges) =>
            reader.GetLatestUpdatesForExchangesAsync(dataExchanges);

        /// <inheritdoc />
        public virtual Task<bool> ValidateGetLatestExchangeAsync() => reader.ValidateGetLatestExchangeAsync();

        /// <inheritdoc />
        public virtual Task<bool> ValidateGetLatestExchangeDetailsAsync() => reader.ValidateGetLatestExchangeDetailsAsync();

        /// <inheritdoc />
        public virtual async Task<List<Core.Models.DataExchange>> GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<Core.Models.DataExchange> dataExchanges)
        {
            await RaiseBeforeGetExchangeEventAsync(exchangeSearchFilter);
            var validExchanges = await reader.GetValidExchangesAsync(exchangeSearchFilter, dataExchanges);
            await RaiseAfterGetExchangeEventAsync(exchangeSearchFilter, validExchanges);
            return validExchanges;
        }

        /// <summary>
        /// Raises BeforeGetLatestExchangeDetails, waits for every GetLatestExchangeDetails subscriber (they bring the
        /// exchange's data into the host), then raises AfterGetLatestExchangeDetails.
        /// </summary>
        public virtual async Task OnGetLatestExchangeDataAction(ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
        {
            BeforeGetLatestExchangeDetails?.Invoke(this, EventArgs.Empty);
            cancellationToken.ThrowIfCancellationRequested();

            var args = new GetLatestExchangeDetailsEventArgs { ExchangeItem = exchangeItem, CancellationToken = cancellationToken };
            var subscribers = GetLatestExchangeDetails?.GetInvocationList().Cast<Func<GetLatestExchangeDetailsEventArgs, Task>>() ?? [];
            await Task.WhenAll(subscribers.Select(subscriber => subscriber(args)));

            AfterGetLatestExchangeDetails?.Invoke(this, new AfterGetLatestExchangeDetailsEventArgs { ExchangeItem = exchangeItem });
        }

        /// <inheritdoc />
        public event Func<GetLatestExchangeDetailsEventArgs, Task> GetLatestExchangeDetails;

        /// <inheritdoc />
        public event EventHandler<AfterGetLatestExchangeDetailsEventArgs> AfterGetLatestExchangeDetails;

        /// <inheritdoc />
        public event EventHandler BeforeGetLatestExchangeDetails;
    }
}
