using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core.Interfaces
{
	/// <summary>
	/// Runs code on the host application's main thread (the connector hands it in).
	/// </summary>
	public interface IMainThreadInvoker
	{
		Task<T> InvokeAsync<T>(Func<Task<T>> func);
	}

	/// <summary>
	/// What the host application tells the UI about itself (the connector hands it in).
	/// </summary>
	public interface IHostDataProvider
	{
		/// <summary>
		/// Gets the latest version of the connector, or null when the host does not know it.
		/// </summary>
		Task<ConnectorVersionInfo> GetLatestConnectorVersionAsync();

		/// <summary>
		/// Gets the name the UI proposes for a new exchange.
		/// </summary>
		Task<string> GetExchangeNameAsync();

		Task ExchangeSelectionChangedEventAsync(IEnumerable<string> exchangeIds);

		Task<bool> CancelOperationAsync();
	}
}
