/*
 * Bundles what the connector UI needs when it is shown; ConnectorUiManager.ShowConnectorUi reads
 * Logger, RevitExchangeModel and RevitAPI, taking the logger and exchange model only on its first
 * call.
 */
using System.Configuration;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.BaseModels;
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.UI
{
    internal class ShowUiOptions
    {
        internal string ProductName { get; set; }
        internal string InstalledVersion { get; set; }
        internal string ConnectorRootPath { get; set; }
        internal IAuth Auth { get; set; }
        internal ILogger Logger { get; set; }
        internal IStorage Storage { get; set; }
        internal IHostingProvider HostingProvider { get; set; }
        internal Configuration Config { get; set; }
        internal BaseExchangeModel RevitExchangeModel { get; set; }
        internal IRevitAPI RevitAPI { get; set; }
    }
}
