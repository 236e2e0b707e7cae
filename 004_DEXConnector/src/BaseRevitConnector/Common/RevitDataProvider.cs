/*
 * Supplies host-side answers to the Data Exchange UI for a wrapped Revit document. Most members
 * return already finished tasks with fixed results, and GetExchangeNameAsync derives a default
 * exchange name from the document's views.
 */
using System.Linq;
using System.Threading.Tasks;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.Core;

namespace BaseRevitConnector.Common
{
    internal class RevitDataProvider : IHostDataProvider
    {
        private IRevitDocument document;

        internal RevitDataProvider(IRevitDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Swapping the document here changes which views later GetExchangeNameAsync calls inspect.
        /// </summary>
        internal IRevitDocument CurrentDocument { get => document; set => document = value; }

        public Task<ConnectorVersionInfo> GetLatestConnectorVersionAsync()
        {
            return Task.FromResult<ConnectorVersionInfo>(null);
        }

        public Task ExchangeSelectionChangedEventAsync(System.Collections.Generic.IEnumerable<string> exchangeIds)
        {
            return Task.CompletedTask;
        }

        public Task<string> GetExchangeNameAsync()
        {
            // The name is chosen in this order. An active 3D view gives "Name (Current View)".
            // Otherwise the first non-template 3D view sorted by name is used, so views "West" and
            // "East" yield "East". With no document or no such view, the result is "Untitled
            // exchange".
            var activeView = document?.GetActiveGraphicalView();
            if (activeView?.ViewType == RevitViewType.ThreeD)
            {
                return Task.FromResult($"{activeView.Name} (Current View)");
            }

            if (document != null)
            {
                var view3D = document.Get3DViews().Where(view => !view.IsTemplate).OrderBy(x => x.Name).FirstOrDefault();
                if (view3D != null)
                {
                    return Task.FromResult(view3D.Name);
                }
            }

            return Task.FromResult("Untitled exchange");
        }

        public Task<bool> CancelOperationAsync()
        {
            return Task.FromResult(true);
        }
    }
}
