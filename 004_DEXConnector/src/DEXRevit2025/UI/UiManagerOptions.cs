/*
 * Holds the Revit application, the controlled application and the API, all set through the
 * constructor; ConnectorUiManager.Initialize copies all three into its fields.
 */
using RevitConnector.RevitAPI.Interfaces;

namespace RevitConnector.UI
{
    internal class UiManagerOptions
    {
        internal IRevitApplication UiApp { get; set; }
        internal IRevitControlledApplication UiControlledApp { get; set; }
        internal IRevitAPI RevitAPI { get; set; }
        public UiManagerOptions(IRevitApplication uiApp, IRevitControlledApplication uiControlledApp, IRevitAPI revitAPI)
        {
            UiApp = uiApp;
            UiControlledApp = uiControlledApp;
            RevitAPI = revitAPI;
        }
    }
}
