// Stand-in for the usage insights of Autodesk's Data Exchange SDK (Autodesk.DataExchange.Insights.*): metrics timers
// and the session manager record what they are given; a session that stops is handed, as an ADP event, to the
// connector's analytics (SDKOptions.AdpAnalytics of the last Client made). Nothing is sent anywhere else.
using System.Collections.Concurrent;
using System.Diagnostics;
using Autodesk.DataExchange.ADPAnalytics;

namespace Autodesk.DataExchange.Insights
{
    public static class Metrics
    {
        private static readonly ConcurrentDictionary<string, Stopwatch> running = new ConcurrentDictionary<string, Stopwatch>();
        private static readonly ConcurrentDictionary<string, TimeSpan> recorded = new ConcurrentDictionary<string, TimeSpan>();
        private static bool enabled;

        public static void EnableMetrics(bool enable)
        {
            enabled = enable;
        }

        public static void StartTracking(string name)
        {
            if (enabled)
            {
                running[name] = Stopwatch.StartNew();
            }
        }

        public static void StopTracking(string name)
        {
            if (running.TryRemove(name, out var watch))
            {
                recorded[name] = watch.Elapsed;
            }
        }
    }
}

namespace Autodesk.DataExchange.Insights.SessionManager
{
    public enum OperationType { Create, Update, Delete, Load, GetLatest }

    public class ExchangeInfo
    {
        public string ExchangeId { get; set; }
        public string ExchangeName { get; set; }
        public string CollectionId { get; set; }
        public string HubId { get; set; }
        public string HubRegion { get; set; }
        public string FolderId { get; set; }
        public string FolderName { get; set; }
        public string UpdatedBy { get; set; }
    }

    public interface ISessionManager
    {
        bool IsCurrentSessionCancelled { get; }
        string StartSession(OperationType operationType, IEnumerable<ExchangeInfo> exchangeInfos = null);
        void StopSession(string sessionId);
        void SetCurrentSessionExchangeInfos(IEnumerable<ExchangeInfo> exchangeInfos);
        void ClearCurrentSessionInfos();
        void SetCurrentSessionAsFailed(Exception exception);
        void SetCurrentSessionAsCancelled();
        void SetCurrentSessionAsAbortedByConnector(string reason);
        void AddExchangeWorkflowAttribute(string exchangeId, string key, string value);
        /// <summary>Path of the report of elements the operation skipped; empty when none were reported.</summary>
        string GetSkippedElementReportPath();
    }

    public class SessionManager : ISessionManager
    {
        private static readonly SessionManager instance = new SessionManager();
        private readonly object sync = new object();
        private Session current;

        private class Session
        {
            public string Id;
            public OperationType Type;
            public List<ExchangeInfo> Exchanges = new List<ExchangeInfo>();
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
            public ExchangeProcessStatus Status = ExchangeProcessStatus.Success;
        }

        public static SessionManager GetInstance() => instance;

        /// <summary>Where a stopped session is sent; set by the Client from its SDKOptions.</summary>
        internal IAdpAnalytics Analytics { get; set; }

        public bool IsCurrentSessionCancelled => current?.Status == ExchangeProcessStatus.Cancelled;

        public string StartSession(OperationType operationType, IEnumerable<ExchangeInfo> exchangeInfos = null)
        {
            lock (sync)
            {
                current = new Session { Id = Guid.NewGuid().ToString(), Type = operationType };
                current.Exchanges.AddRange(exchangeInfos ?? Enumerable.Empty<ExchangeInfo>());
                return current.Id;
            }
        }

        public void StopSession(string sessionId)
        {
            Session stopped;
            lock (sync)
            {
                if (sessionId == null || current?.Id != sessionId)
                {
                    return;
                }
                stopped = current;
                current = null;
            }

            var attributes = new Dictionary<string, string>(stopped.Attributes);
            for (int i = 0; i < stopped.Exchanges.Count; i++)
            {
                attributes[$"Exchange.{i}.Id"] = stopped.Exchanges[i].ExchangeId ?? string.Empty;
                attributes[$"Exchange.{i}.Name"] = stopped.Exchanges[i].ExchangeName ?? string.Empty;
            }
            Analytics?.SendEvent(new AdpEvent
            {
                ExchangeProcessType = Enum.Parse<ExchangeProcessType>(stopped.Type.ToString()),
                ExchangeProcessStatus = stopped.Status,
                EventAttributes = attributes
            });
        }

        public void SetCurrentSessionExchangeInfos(IEnumerable<ExchangeInfo> exchangeInfos)
        {
            lock (sync)
            {
                current?.Exchanges.Clear();
                current?.Exchanges.AddRange(exchangeInfos);
            }
        }

        public void ClearCurrentSessionInfos()
        {
            lock (sync)
            {
                current?.Exchanges.Clear();
            }
        }

        public void SetCurrentSessionAsFailed(Exception exception) => SetStatus(ExchangeProcessStatus.Error, "Error", exception?.Message);

        public void SetCurrentSessionAsCancelled() => SetStatus(ExchangeProcessStatus.Cancelled, null, null);

        public void SetCurrentSessionAsAbortedByConnector(string reason) => SetStatus(ExchangeProcessStatus.Aborted, "AbortReason", reason);

        public void AddExchangeWorkflowAttribute(string exchangeId, string key, string value)
        {
            lock (sync)
            {
                if (current != null)
                {
                    // exchangeId is ignored here, so attributes are stored per session by key
                    // alone; the same key given for two exchanges keeps only the last value,
                    // whereas the SDK files each attribute under its exchange.
                    current.Attributes[key] = value;
                }
            }
        }

        /// <summary>
        /// This stub writes no report of skipped elements, so the path is always empty.
        /// </summary>
        public string GetSkippedElementReportPath() => string.Empty;

        private void SetStatus(ExchangeProcessStatus status, string key, string value)
        {
            lock (sync)
            {
                if (current != null)
                {
                    current.Status = status;
                    if (key != null)
                    {
                        current.Attributes[key] = value ?? string.Empty;
                    }
                }
            }
        }
    }
}
