// Stand-in for the analytics contract of Autodesk's Data Exchange SDK (Autodesk.DataExchange.ADPAnalytics): the
// connector implements IAdpAnalytics; the session manager hands it an event per finished operation.
namespace Autodesk.DataExchange.ADPAnalytics
{
    public enum ExchangeProcessType { Create, Update, Delete, Load, GetLatest, StartupFailure }

    public enum ExchangeProcessStatus { Success, Error, Cancelled, Aborted }

    public enum StartupFailureType { Unknown, Permission, Dependency, Configuration, Timeout, Network, Other }

    public class AdpEvent
    {
        public ExchangeProcessType ExchangeProcessType { get; set; }
        public ExchangeProcessStatus ExchangeProcessStatus { get; set; }
        public IEnumerable<KeyValuePair<string, string>> EventAttributes { get; set; } = new Dictionary<string, string>();
    }

    public class ConnectorContext
    {
        public string ConnectorName { get; set; }
        public string ConnectorVersion { get; set; }
        public string HostAppName { get; set; }
        public string HostAppVersion { get; set; }
        public string HostAppId { get; set; }
        public string SdkVersion { get; set; }
        public string DotNetVersion { get; set; }
    }

    public interface IAdpAnalytics
    {
        bool SendEvent(AdpEvent adpEvent);
        bool ReportStartupFailure(ConnectorContext connectorContext, StartupFailureType failureType, Exception exception,
            string failureMessage, string additionalContext);
    }
}
