/*
 * Adapts ConnectorRevitModel to ISDKBase. It holds the model given at construction and passes
 * GetValidExchangesAsync straight through to it.
 */
using Autodesk.DataExchange.Core.Models;
using RevitConnector;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BaseRevitConnector
{
    /// <summary>
    /// Implementation of ISDKBase that forwards calls
    /// to the actual ConnectorRevitModel.
    /// </summary>
    class SDKBase : ISDKBase
    {
        public SDKBase(RevitConnector.ConnectorRevitModel connectorRevitModel) => ConnectorRevitModel = connectorRevitModel;

        public ConnectorRevitModel ConnectorRevitModel { get; }

        /// <summary>
        /// Nothing is awaited or filtered here. The model's task, its results and its exceptions
        /// reach the caller unchanged.
        /// </summary>
        public Task<List<DataExchange>> GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<DataExchange> dataExchanges) =>
            ConnectorRevitModel.GetValidExchangesAsync(exchangeSearchFilter, dataExchanges);
    }
}
