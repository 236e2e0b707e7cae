/*
 * Declares exchange change tracking: marking exchanges modified for a changed view, clearing one
 * exchange, querying update readiness, and toggling document-change listening.
 */
using System.Collections.Generic;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector
{
    internal interface IExchangeUpdateMonitor
    {
        void AddModifiedExchangesForModifiedView(List<string> transactions, IRevitView modifiedView);

        void RemoveExchangeAsModified(string exchangeId);

        bool IsExchangeReadyForUpdate(string exchangeId);

        void SetRevitDocumentChangedEvent(bool enable);
    }
}
