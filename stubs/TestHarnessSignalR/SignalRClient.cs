// Stand-in for the in-house TestHarness.SignalR client libraries (Client, ClientInitializer, Contracts), through which
// the 004 connector's test harness takes scenarios from a harness server and reports back, written on the served
// Microsoft.AspNetCore.SignalR.Client. Only the members 004 calls are here. The hub protocol is this stand-in's own:
// - on start the client connects (trying again every 2 s until the server is there) and calls the hub's
//   "RegisterConnector"(connector name, metadata);
// - a registered handler answers the hub method of its scenario name (e.g. "CreateDataExchange"): the server invokes
//   it on the client with the request and gets the response back as the invocation's result;
// - messages and errors go to the hub's "ReceiveMessage" / "ReceiveError" with a HarnessMessage.
using System.Reflection;
using Microsoft.AspNetCore.SignalR.Client;
using TestHarness.SignalR.Contracts.Models;

namespace TestHarness.SignalR.Contracts.Models
{
    /// <summary>What every scenario request of the harness carries.</summary>
    public class HarnessRequest
    {
        public Guid ExecutionId { get; set; }
        public string TestId { get; set; }
        public string ConnectorName { get; set; }
        public int SequenceNumber { get; set; }
        public string TestName { get; set; }
        /// <summary>The model file the scenario runs on ("Empty model" or none: the open document).</summary>
        public string Model { get; set; }
    }

    /// <summary>What every scenario answer carries.</summary>
    public class HarnessResponse
    {
        public string Status { get; set; }
        public bool StepResult { get; set; }
    }

    /// <summary>A progress or error line sent to the harness.</summary>
    public class HarnessMessage
    {
        public string ExecutionId { get; set; }
        public string Message { get; set; }
        public string ConnectorName { get; set; }
        public string TabName { get; set; }
        public string ScenarioName { get; set; }
        public string StackTrace { get; set; }
        public int SequenceNumber { get; set; }
    }
}

namespace TestHarness.SignalR.Contracts.Interfaces
{
    /// <summary>Marks the connector's side that creates and updates exchanges for the harness.</summary>
    public interface ITestHarnessSource
    {
    }

    /// <summary>Marks the connector's side that loads exchanges for the harness.</summary>
    public interface ITestHarnessTarget
    {
    }

    /// <summary>Marks a class whose public scenario methods the harness calls.</summary>
    public interface ITestHarnessContract
    {
    }
}

namespace TestHarness.SignalR.Client
{
    /// <summary>The connection to the harness server's hub.</summary>
    public class SignalRConnectionManager
    {
        private readonly HubConnection connection;
        private readonly IDictionary<string, string> metadata;

        internal SignalRConnectionManager(string serverUrl, string applicationName, IDictionary<string, string> metadata)
        {
            ConnectorName = applicationName;
            this.metadata = metadata ?? new Dictionary<string, string>();
            connection = new HubConnectionBuilder().WithUrl(serverUrl).WithAutomaticReconnect().Build();
        }

        public string ConnectorName { get; set; }

        /// <summary>Answers the hub method <paramref name="method"/> of the tab <paramref name="tab"/> with the handler.</summary>
        public void RegisterHandler<TRequest, TResponse>(string tab, string method, Func<TRequest, Task<TResponse>> handler)
        {
            connection.On<TRequest, TResponse>(method, handler);
        }

        /// <summary>Connects (waiting for the harness server until it is there) and registers the connector.</summary>
        public async Task StartAsync()
        {
            while (true)
            {
                try
                {
                    await connection.StartAsync().ConfigureAwait(false);
                    break;
                }
                catch (HttpRequestException)
                {
                    await Task.Delay(2000).ConfigureAwait(false);
                }
            }

            await connection.InvokeAsync("RegisterConnector", ConnectorName, metadata).ConfigureAwait(false);
        }

        public Task SendMessageToHarness(string executionId, string message, string connectorName, string tabName,
            string scenarioName, string stackTrace, int sequenceNumber = 0) =>
            Send("ReceiveMessage", executionId, message, connectorName, tabName, scenarioName, stackTrace, sequenceNumber);

        public Task SendErrorToHarness(string executionId, string message, string connectorName, string tabName,
            string scenarioName, string stackTrace, int sequenceNumber = 0) =>
            Send("ReceiveError", executionId, message, connectorName, tabName, scenarioName, stackTrace, sequenceNumber);

        private Task Send(string hubMethod, string executionId, string message, string connectorName, string tabName,
            string scenarioName, string stackTrace, int sequenceNumber) =>
            connection.InvokeAsync(hubMethod, new HarnessMessage
            {
                ExecutionId = executionId,
                Message = message,
                ConnectorName = connectorName,
                TabName = tabName,
                ScenarioName = scenarioName,
                StackTrace = stackTrace,
                SequenceNumber = sequenceNumber
            });
    }
}

namespace TestHarness.SignalR.ClientInitializer
{
    using TestHarness.SignalR.Client;

    public static class ClientInitializer
    {
        /// <summary>Makes the connection to the harness hub at <paramref name="serverUrl"/> (started by StartAsync).</summary>
        public static SignalRConnectionManager Initialize(string serverUrl, string applicationName, Assembly connectorAssembly,
            Dictionary<string, string> metadata)
        {
            var all = new Dictionary<string, string>(metadata ?? new Dictionary<string, string>())
            {
                ["ConnectorAssembly"] = connectorAssembly?.GetName().Name,
                ["ConnectorAssemblyVersion"] = connectorAssembly?.GetName().Version?.ToString()
            };
            return new SignalRConnectionManager(serverUrl, applicationName, all);
        }
    }
}
