using System.Collections.Generic;

namespace Autodesk.DataExchange.UI.Core.EventArgs
{
	/// <summary>
	/// The exchanges that have a newer version than the one the connector holds.
	/// </summary>
	internal class ExchangesModifiedEventArgs : System.EventArgs
	{
		internal ExchangesModifiedEventArgs(IEnumerable<string> exchangeIds, IEnumerable<string> exchangeNames)
		{
			ExchangeIds = exchangeIds;
			ExchangeNames = exchangeNames;
		}

		internal IEnumerable<string> ExchangeIds { get; private set; }

		internal IEnumerable<string> ExchangeNames { get; private set; }
	}
}
