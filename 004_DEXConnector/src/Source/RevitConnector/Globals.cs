/*
 * Keeps an in-memory list of exchange store items that is shared across the plugin, with lookup
 * and removal by exchange ID. The static constructor creates the list empty, and the public setter
 * lets callers replace it wholesale.
 */
using System.Collections.Generic;
using System.Linq;
using RevitConnector.Helpers;
using RevitConnector.Models;

namespace RevitConnector
{
    /// <summary>
    ///     Central class where globals persist while plugin is active.
    /// </summary>
    internal static class Globals
    {
        static Globals()
        {
            Exchanges = new List<ExchangeStoreItem>();
        }

        public static List<ExchangeStoreItem> Exchanges { get; set; }

        public static ExchangeStoreItem GetExchangeStoreItem(string exchangeId)
        {
            // Returns the first item whose ExchangeID matches by ordinal string equality, or null
            // when none matches or the list is empty.
            return Exchanges.FirstOrDefault(n => n.ExchangeID == exchangeId);
        }

        public static bool RemoveExchange(string exchangeId)
        {
            ExchangeStoreItem exchangeToRemove = Exchanges.FirstOrDefault(x => x.ExchangeID == exchangeId);
            if (exchangeToRemove != null)
            {
                PluginEntry.Logger?.Debug("Found Exchange in local store. Proceeding to remove", nameof(RemoveExchange));
                Exchanges.Remove(exchangeToRemove);
                return true;
            }

            return false;
        }
    }
}
