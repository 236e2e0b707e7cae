// Stands in for the test harness server that drives the 004 connector's test harness (the in-house harness that runs
// scenarios on connectors), which can't be had here. A plain ASP.NET Core SignalR hub on 127.0.0.1 ("/testharness"),
// speaking the protocol of the TestHarness.SignalR client stand-in (stubs/TestHarnessSignalR/SignalRClient.cs):
// - a connector calls the hub's "RegisterConnector"(name, metadata) when it connects;
// - the server sends a scenario by invoking the client method of its name ("CreateDataExchange", "UpdateExchange",
//   "LoadDataExchange") with the request and takes the client's answer as the invocation's result;
// - the connector's progress lines and errors come to the hub's "ReceiveMessage"/"ReceiveError" as a HarnessMessage.
// The requests carry the fields of the connector's harness requests (HarnessRequest and its CreateDataExchangeRequest,
// UpdateExchangeRequest, LoadDataExchangeRequest); the server prints the answers and the messages.
// It also sends the connector's named-pipe commands ("TriggerCommand", "FlushReportCommand" on the pipe "RevitPipe").
using System.IO.Pipes;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace TestHarnessServer;

/// <summary>A progress line or error a connector sent.</summary>
public record HarnessMessage(string ExecutionId, string Message, string ConnectorName, string TabName, string ScenarioName,
    string StackTrace, int SequenceNumber);

/// <summary>A scenario's answer and what the connector sent while it ran (by the request's execution id).</summary>
public record ScenarioRun(JsonElement Answer, HarnessMessage[] Messages)
{
    public string Status => Answer.TryGetProperty("status", out var status) ? status.GetString() : null;
}

public sealed class HarnessServer : IAsyncDisposable
{
    /// <summary>The local hub, project and folder of the Data Exchange stand-ins, where exchanges are created.</summary>
    public const string HubId = "local-hub", ProjectId = "b.local-project", FolderId = "urn:adsk.wipprod:fs.folder:co.local-project-files";

    /// <summary>The kinds of model change an UpdateExchange scenario makes, in the connector's order.</summary>
    public static readonly string[] UpdateKinds = { "Element", "InstanceParameter", "TypeParameter", "Generic" };

    private WebApplication app;
    private TaskCompletionSource registered = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private int sequence;

    private HarnessServer(TextWriter log)
    {
        Log = log ?? TextWriter.Null;
    }

    /// <summary>The hub's URL, the connector's TestHarnessServerURL: "http://127.0.0.1:port/testharness".</summary>
    public string Url { get; private set; }

    // The connection of the connector that registered last, and its name.
    private string ConnectionId { get; set; }

    private string ConnectorName { get; set; }

    // What the connectors sent, in order (errors too).
    private List<HarnessMessage> Messages { get; } = new();

    private TextWriter Log { get; }

    /// <summary>Starts the hub on 127.0.0.1 (port 0: a free one); progress and answers are written to the log.</summary>
    public static async Task<HarnessServer> StartAsync(int port = 0, TextWriter log = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        builder.Services.AddSignalR();
        var server = new HarnessServer(log);
        builder.Services.AddSingleton(server);
        server.app = builder.Build();
        server.app.MapHub<HarnessHub>("/testharness");
        await server.app.StartAsync();
        server.Url = server.app.Urls.First() + "/testharness";
        return server;
    }

    /// <summary>Waits until a connector is registered.</summary>
    public Task WaitForConnectorAsync() => registered.Task;

    internal void Disconnected(string connectionId)
    {
        if (connectionId == ConnectionId)
        {
            Log.WriteLine($"harness: connector {ConnectorName} disconnected");
            registered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }
    }

    internal void Registered(string connectionId, string name, IDictionary<string, string> metadata)
    {
        ConnectionId = connectionId;
        ConnectorName = name;
        Log.WriteLine($"harness: connector {name} registered ({string.Join(", ", metadata.Select(m => $"{m.Key}={m.Value}"))})");
        registered.TrySetResult();
    }

    internal void Received(HarnessMessage message, bool error)
    {
        lock (Messages)
        {
            Messages.Add(message);
        }

        Log.WriteLine($"harness: {message.ScenarioName}{(error ? " ERROR" : string.Empty)}: {message.Message}");
        if (error && !string.IsNullOrWhiteSpace(message.StackTrace))
        {
            Log.WriteLine(message.StackTrace);
        }
    }

    // A request with the fields every scenario carries (Model: a model file, or "Empty model").
    private JsonObject Request(string testName, string model = null) => new()
    {
        ["executionId"] = Guid.NewGuid().ToString(),
        ["testId"] = testName + "-" + Interlocked.Increment(ref sequence),
        ["connectorName"] = ConnectorName,
        ["sequenceNumber"] = sequence,
        ["testName"] = testName,
        ["model"] = model
    };

    /// <summary>CreateDataExchange: an exchange of the model (none: the open document) in the local folder, then checked.</summary>
    public Task<ScenarioRun> CreateDataExchangeAsync(string model = null, params string[] verifications)
    {
        var request = Request("CreateDataExchange", model);
        request["hubID"] = HubId;
        request["projectID"] = ProjectId;
        request["folderID"] = FolderId;
        request["verifications"] = Array(verifications);
        return RunAsync("CreateDataExchange", request);
    }

    /// <summary>
    /// UpdateExchange: the connector makes each kind of change in the open document, updates the exchange and checks it.
    /// The exchange is the document's exchange of that name; without a name the connector creates one first.
    /// </summary>
    public Task<ScenarioRun> UpdateExchangeAsync(string[] kinds, string name = null, string model = null, params string[] verifications)
    {
        var request = Request("UpdateExchange", model);
        request["name"] = name;
        request["update"] = Array(kinds);
        request["verifications"] = Array(verifications);
        return RunAsync("UpdateExchange", request);
    }

    /// <summary>LoadDataExchange: the exchange loaded into the model (none: a new project), then checked.</summary>
    public Task<ScenarioRun> LoadDataExchangeAsync(string exchangeId, string collectionId, string model = null, params string[] verifications)
    {
        var request = Request("LoadDataExchange", model ?? "Empty model");
        request["exchangeID"] = exchangeId;
        request["collectionID"] = collectionId;
        request["verifications"] = Array(verifications);
        return RunAsync("LoadDataExchange", request);
    }

    // Sends the scenario to the connector and answers what it answered.
    private async Task<ScenarioRun> RunAsync(string scenario, JsonObject request)
    {
        await WaitForConnectorAsync();
        Log.WriteLine($"harness: sending {scenario} {request.ToJsonString()}");
        var hub = app.Services.GetRequiredService<IHubContext<HarnessHub>>();
        var answer = await hub.Clients.Client(ConnectionId).InvokeAsync<JsonElement>(scenario, request, CancellationToken.None);
        Log.WriteLine($"harness: {scenario} answered {answer}");
        lock (Messages)
        {
            return new ScenarioRun(answer, Messages.Where(m => m.ExecutionId == (string)request["executionId"]).ToArray());
        }
    }

    /// <summary>Writes a command to the connector's named pipe "RevitPipe" on this machine.</summary>
    public static async Task SendPipeCommandAsync(string command)
    {
        using var pipe = new NamedPipeClientStream(".", "RevitPipe", PipeDirection.InOut);
        await pipe.ConnectAsync(5000);
        await pipe.WriteAsync(Encoding.UTF8.GetBytes(command));
        await pipe.FlushAsync();
    }

    private static JsonArray Array(string[] values) => new(values.Select(v => (JsonNode)v).ToArray());

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}

/// <summary>The hub the connectors connect to.</summary>
public class HarnessHub(HarnessServer server) : Hub
{
    public void RegisterConnector(string connectorName, Dictionary<string, string> metadata) =>
        server.Registered(Context.ConnectionId, connectorName, metadata ?? new Dictionary<string, string>());

    public void ReceiveMessage(HarnessMessage message) => server.Received(message, false);

    public void ReceiveError(HarnessMessage message) => server.Received(message, true);

    public override Task OnDisconnectedAsync(Exception exception)
    {
        server.Disconnected(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }
}
