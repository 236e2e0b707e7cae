/*
 * Declares one async call that takes a search filter and an exchange list and returns a list of
 * exchanges.
 */
using System.Collections.Generic;
using Autodesk.DataExchange.Core.Models;
using System.Threading.Tasks;

namespace BaseRevitConnector;

internal interface ISDKBase
{
    Task<List<DataExchange>> GetValidExchangesAsync(ExchangeSearchFilter exchangeSearchFilter, List<DataExchange> dataExchanges);
}
