/*
 * Gives connectors default host data that they can override member by member, and wraps one shared
 * HTTP client for plain GET requests.
 */
using Autodesk.DataExchange.UI.Core.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Autodesk.DataExchange.UI.Core
{
	/// <summary>
	/// Host data of a connector that gives none: no known latest version, no proposed exchange name.
	/// </summary>
	public class BaseHostDataProvider : IHostDataProvider
	{
		public virtual Task<ConnectorVersionInfo> GetLatestConnectorVersionAsync()
		{
			return Task.FromResult<ConnectorVersionInfo>(null);
		}

		public virtual Task<string> GetExchangeNameAsync()
		{
			return Task.FromResult(string.Empty);
		}

		public virtual Task ExchangeSelectionChangedEventAsync(IEnumerable<string> exchangeIds)
		{
			return Task.CompletedTask;
		}

		public virtual Task<bool> CancelOperationAsync()
		{
			// Answers true without stopping anything.
			return Task.FromResult(true);
		}
	}

	internal class HttpClientWrapper : IHttpClientWrapper
	{
		/// <summary>
		/// Being static, one client serves every wrapper instance, and its 10-second timeout
		/// applies to each GET made through it.
		/// </summary>
		private static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = System.TimeSpan.FromSeconds(10) };

		public Task<string> GetAsStringAsync(string url)
		{
			return client.GetStringAsync(url);
		}
	}
}
