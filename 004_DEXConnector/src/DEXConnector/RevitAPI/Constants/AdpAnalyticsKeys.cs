/*
 * Holds the attribute key strings used for connector analytics, such as import level, placement
 * option, selected filter, element totals and view type.
 */
namespace RevitConnector
{
    /// <summary>
    /// All keys except AdpAnalyticsError share the prefix Rvt.Attr.DXSDK.Connector. followed by the
    /// attribute name; changing a string changes the recorded key.
    /// </summary>
    internal static class AdpAnalyticsKeys
    {

        public const string ImportLevel = "Rvt.Attr.DXSDK.Connector.ImportLevel";

        public const string ExchangeGroup = "Rvt.Attr.DXSDK.Connector.ExchangeGroup";

        public const string ExchangePlacementOptions = "Rvt.Attr.DXSDK.Connector.ExchangePlacementOptions";

        public const string DocumentType = "Rvt.Attr.DXSDK.Connector.DocumentType";

        public const string SelectedFilter = "Rvt.Attr.DXSDK.Connector.SelectedFilter";

        public const string TotalElements = "Rvt.Attr.DXSDK.Connector.TotalElements";

        public const string ViewType = "Rvt.Attr.DXSDK.Connector.ViewType";

        public const string ExcludeRvtLink = "Rvt.Attr.DXSDK.Connector.ExcludeRvtLink";

        public const string ExportRooms = "Rvt.Attr.DXSDK.Connector.ExportRooms";

        public const string AdpAnalyticsError = "Rvt.Attr.DXSDK.ConnectorADPAnalyticsError";


    }
}
