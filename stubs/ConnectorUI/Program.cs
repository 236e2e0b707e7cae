// Stands in for adskdxui.exe, the connector's UI process (a window the connector starts; it is not in this code base).
// A plain console stand-in: it reads the configuration file the bridge wrote (--config <file>), connects to the
// bridge's WebSocket (the file's connectionString, http turned into ws), prints every host event it receives, and
// turns typed commands, one per request the bridge's handlers serve ("help" lists them), into the bridge's requests
// (JSON as 011's MessageSerializer reads it), printing each answer.
// The bridge starts it with its standard output redirected into the connector's log; so when its standard output is
// redirected, it prints each line to its standard error too, which is the terminal of the host program. It reads the
// commands from its standard input, which is the host program's. A command waits for its answer unless it ends in
// "&" (so that "cancel" can follow a long one). It ends when the bridge tells it to close (SetWindowState Close), when
// the connection closes, or on "quit".
// Exchanges are named by their number in the last list (or by id); "create" without a place uses the local hub,
// project and folder of the Data Exchange SDK stand-in. On the host event InvalidateCustomForm it fetches that form
// again, as the "form" command does.
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ConnectorUIStandIn;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        int at = Array.IndexOf(args, "--config");
        if (at < 0 || at + 1 >= args.Length)
        {
            Console.Error.WriteLine("usage: adskdxui.exe --config <file>");
            return 2;
        }

        var config = JsonNode.Parse(File.ReadAllText(args[at + 1])).AsObject();
        await new ConnectorUi(config).RunAsync();
        return 0;
    }
}

internal class ConnectorUi
{
    private const string LocalHub = "local-hub", LocalRegion = "US", LocalProject = "b.local-project",
        LocalFolder = "urn:adsk.wipprod:fs.folder:co.local-project-files", LocalFolderPath = "Project Files";

    private readonly JsonObject config;
    private readonly BridgeConnection bridge;
    private static readonly JsonSerializerOptions Readable = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private readonly Dictionary<string, (TaskCompletionSource<JsonObject> Answer, string Command)> pending = new();
    private readonly List<JsonObject> exchanges = new();
    private readonly Dictionary<string, JsonArray> formInputs = new();
    private readonly TaskCompletionSource closed = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly Dictionary<string, (string Usage, int Arguments, Func<string[], JsonObject> Build)> commands;
    private static readonly object Output = new();
    private int lastId;
    private string line = string.Empty;

    public ConnectorUi(JsonObject config)
    {
        this.config = config;
        bridge = new BridgeConnection((string)config["connectionString"]);
        commands = new()
        {
            ["token"] = ("token", 0, w => Request("GetAccessTokenRequest")),
            ["name"] = ("name", 0, w => Request("GetExchangeNameRequest")),
            ["log"] = ("log", 0, w => Request("ShowLogFileRequest")),
            ["updates"] = ("updates", 0, w => Request("CheckConnectorUpdatesRequest")),
            ["cancel"] = ("cancel", 0, w => Request("CancelOperationRequest")),
            ["window"] = ("window <handle>", 1, w => Request("SetUiWindowHandleRequest", ("windowHandle", long.Parse(w[1])))),
            ["steps"] = ("steps <createExchange|updateExchange|getLatestExchangeData|receiveWorkflow>", 1,
                w => Request("GetProgressStepsRequest", ("operation", w[1]))),
            ["list"] = ("list", 0, w => Request("GetExchangesRequest", ("filter", new JsonObject()))),
            ["get"] = ("get <exchange>", 1, w => Request("GetExchangesRequest", ("identifier", Identifier(Exchange(w[1]))))),
            ["link"] = ("link <exchange>", 1, w => Request("GetExchangeLinkRequest", ("params", Exchange(w[1]).DeepClone()))),
            ["web"] = ("web <exchange>", 1, w => Request("ViewExchangeOnWebRequest", ("params", Exchange(w[1]).DeepClone()))),
            ["thumbnail"] = ("thumbnail <exchange>", 1, w => Request("GetExchangeThumbnailUrlRequest",
                ("projectId", (string)Exchange(w[1])["projectURN"]), ("exchangeId", (string)Exchange(w[1])["exchangeID"]))),
            ["categories"] = ("categories <exchange>", 1, w => Request("GetExchangeCategoriesRequest", ("identifier", Identifier(Exchange(w[1]))))),
            ["create"] = ("create <name> [<hub id> <project id> <folder id>]", 1, w => Request("CreateExchangeRequest", ("params", w.Length >= 5
                ? new JsonObject { ["exchangeName"] = w[1], ["hubId"] = w[2], ["projectId"] = w[3], ["folderId"] = w[4] }
                : new JsonObject
                {
                    ["exchangeName"] = w[1], ["hubId"] = LocalHub, ["hubRegion"] = LocalRegion, ["projectId"] = LocalProject,
                    ["folderId"] = LocalFolder, ["folderPath"] = LocalFolderPath, ["folderName"] = LocalFolderPath
                }))),
            ["update"] = ("update <exchange>", 1, w => Request("UpdateExchangeRequest", ("params", Exchange(w[1]).DeepClone()))),
            ["load"] = ("load <exchange>", 1, w => Request("LoadExchangeRequest", ("identifier", Identifier(Exchange(w[1]))))),
            ["latest"] = ("latest <exchange>", 1, w => Request("GetLatestExchangeRequest", ("params", Exchange(w[1]).DeepClone()))),
            ["unload"] = ("unload <exchange>...", 1, w => Request("UnloadExchangesRequest", ("params", Exchanges(w, e => e.DeepClone())))),
            ["delete"] = ("delete <exchange>...", 1, w => Request("DeleteExchangesRequest", ("params", Exchanges(w, e => e.DeepClone())))),
            ["select"] = ("select <exchange>...", 1, w => Request("SelectElementsRequest", ("exchangeIds", Exchanges(w, e => e["exchangeID"]?.DeepClone())))),
            ["hide"] = ("hide <exchange>...", 1, w => Request("SetExchangeVisibilityRequest",
                ("exchangeIds", Exchanges(w, e => e["exchangeID"]?.DeepClone())), ("visible", false))),
            ["unhide"] = ("unhide <exchange>...", 1, w => Request("SetExchangeVisibilityRequest",
                ("exchangeIds", Exchanges(w, e => e["exchangeID"]?.DeepClone())), ("visible", true))),
            ["completed"] = ("completed <request message type> <true|false>", 2, w => Request("ExchangeOperationCompletedRequest",
                ("requestMessageType", w[1]), ("succeeded", bool.Parse(w[2])))),
            ["form"] = ("form <form id>", 1, w => Request("GetCustomFormRequest", ("formId", w[1]))),
            ["invalidate"] = ("invalidate <form id>", 1, w => Request("InvalidateFormRequest", ("formId", w[1]))),
            ["input"] = ("input <form id> <input id> <value: true|false, text, or option ids a,b>", 3,
                w => Request("ValidateInputRequest", ("formId", w[1]), ("input", Input(w[1], w[2], string.Join(' ', w.Skip(3)))))),
            ["content"] = ("content <form id> <input id>", 2, w => Request("GetCustomInputContentRequest", ("formId", w[1]), ("inputId", w[2]))),
            ["submit"] = ("submit <form id> [discard]", 1, w => Request("HandleFormSubmissionRequest", ("formId", w[1]),
                ("commit", !(w.Length > 2 && w[2] == "discard")))),
            ["destroy"] = ("destroy <form id>", 1, w => Request("DestroyCustomFormRequest", ("formId", w[1]))),
            ["send"] = ("send <message type> [<JSON object of its properties>]", 1, w =>
            {
                string json = Regex.Match(line, @"^\s*send\s+\S+\s*(.*)$").Groups[1].Value;
                var request = json.Length > 0 ? JsonNode.Parse(json).AsObject() : new JsonObject();
                request["messageType"] = w[1];
                return request;
            }),
        };
    }

    public async Task RunAsync()
    {
        Print($"Connector UI stand-in for {config["connectorName"]} {config["connectorVersion"]} in {config["hostApplicationName"]} {config["hostApplicationVersion"]}");
        Print($"mode {config["applicationMode"]}, environment {config["environment"]}, features {config["featureCapabilities"]?.ToJsonString()}");
        Print($"connecting to {bridge.Url}");
        await bridge.ConnectAsync();
        Print("connected; type \"help\" for the commands");

        _ = Task.Run(ReceiveAsync);
        _ = Task.Run(ReadCommandsAsync);
        await closed.Task;
    }

    private async Task ReceiveAsync()
    {
        try
        {
            await bridge.ReceiveAsync(Handle);
        }
        catch (Exception e)
        {
            Print($"connection failed: {e.Message}");
        }

        Print("connection closed");
        closed.TrySetResult();
    }

    private void Handle(JsonObject message)
    {
        string type = (string)message["messageType"];
        (TaskCompletionSource<JsonObject> Answer, string Command) waiting;
        lock (pending)
        {
            pending.Remove((string)message["messageId"] ?? string.Empty, out waiting);
        }

        if (waiting.Answer == null)
        {
            Print($"event {type} {Body(message)}");
            if (type == "InvalidateCustomForm")
            {
                // The form is stale (another view or document): fetch it again, as the "form" command does.
                _ = RunAsync(new[] { "form", (string)message["formId"] }, false);
            }
            if (type == "SetWindowState" && (string)message["windowState"] == "Close")
            {
                // The window closes: the bridge closes the connection next (else this process ends in a moment).
                Print("closing");
                _ = Task.Delay(2000).ContinueWith(_ => closed.TrySetResult());
            }
            return;
        }

        if (message["exchanges"] is JsonArray list)
        {
            if (waiting.Command == "list")
            {
                exchanges.Clear();
            }
            Print($"answer {type}: {list.Count} exchange(s)");
            list.OfType<JsonObject>().Select(Remember).ToList().ForEach(PrintExchange);
        }
        else if (message["exchange"] is JsonObject exchange)
        {
            Print($"answer {type}:");
            PrintExchange(Remember(exchange));
        }
        else if (type == "ExceptionThrownResponse")
        {
            Print($"answer {type}: {message["message"]} ({message["exceptionFullName"]})");
        }
        else
        {
            if (message["formId"] is JsonNode formId && message["inputs"] is JsonArray inputs)
            {
                formInputs[(string)formId] = inputs;
            }
            if (message["content"] is JsonNode content)
            {
                string file = Path.Combine(Path.GetTempPath(), $"adskdxui-content-{message["messageId"]}");
                File.WriteAllBytes(file, Convert.FromBase64String((string)content));
                message.Remove("content");
                message["contentFile"] = file;
            }
            Print($"answer {type} {Body(message)}");
        }

        waiting.Answer.TrySetResult(message);
    }

    private async Task ReadCommandsAsync()
    {
        while (!closed.Task.IsCompleted && (line = await Console.In.ReadLineAsync()) != null)
        {
            line = line.Trim();
            bool wait = !line.EndsWith('&');
            var words = Words(line.TrimEnd('&'));
            if (words.Length == 0)
            {
                continue;
            }

            try
            {
                await RunAsync(words, wait);
            }
            catch (Exception e)
            {
                Print($"error: {e.Message}");
            }
        }
    }

    private async Task RunAsync(string[] words, bool wait)
    {
        if (words[0] == "quit")
        {
            await bridge.CloseAsync("quit");
            closed.TrySetResult();
            return;
        }

        if (!commands.TryGetValue(words[0], out var command))
        {
            Print("commands (an <exchange> is its number in the last list, or its id):");
            commands.Values.Select(c => "  " + c.Usage).Append("  quit").ToList().ForEach(Print);
            return;
        }

        if (words.Length <= command.Arguments)
        {
            Print($"usage: {command.Usage}");
            return;
        }

        var request = command.Build(words);
        string id = "ui-" + Interlocked.Increment(ref lastId);
        request["messageId"] = id;
        var answer = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (pending)
        {
            pending[id] = (answer, words[0]);
        }

        Print($"request {request["messageType"]} {id}");
        await bridge.SendAsync(request);

        if (wait)
        {
            await Task.WhenAny(answer.Task, closed.Task);
        }
    }

    private static JsonObject Request(string messageType, params (string Name, JsonNode Value)[] properties)
    {
        var request = new JsonObject { ["messageType"] = messageType };
        foreach (var (name, value) in properties)
        {
            request[name] = value;
        }
        return request;
    }

    // Keeps the exchange (in place of the one of the same id) so that commands can name it.
    private JsonObject Remember(JsonObject exchange)
    {
        int known = exchanges.FindIndex(e => (string)e["exchangeID"] == (string)exchange["exchangeID"]);
        if (known < 0)
        {
            exchanges.Add(exchange);
        }
        else
        {
            exchanges[known] = exchange;
        }
        return exchange;
    }

    private JsonObject Exchange(string reference)
    {
        return int.TryParse(reference, out int number) && number >= 1 && number <= exchanges.Count
            ? exchanges[number - 1]
            : exchanges.FirstOrDefault(e => (string)e["exchangeID"] == reference)
              ?? throw new ArgumentException($"no exchange {reference} in the last list (type \"list\")");
    }

    private JsonArray Exchanges(string[] words, Func<JsonObject, JsonNode> select)
    {
        return new JsonArray(words.Skip(1).Select(w => select(Exchange(w))).ToArray());
    }

    private static JsonObject Identifier(JsonObject exchange) => new()
    {
        ["exchangeId"] = exchange["exchangeID"]?.DeepClone(),
        ["collectionId"] = exchange["collectionID"]?.DeepClone(),
        ["hubId"] = exchange["hubId"]?.DeepClone()
    };

    // The input as the last form answer showed it, with the new value.
    private JsonObject Input(string formId, string inputId, string value)
    {
        var input = (formInputs.TryGetValue(formId, out var inputs) ? inputs.OfType<JsonObject>().FirstOrDefault(i => (string)i["id"] == inputId) : null)
            ?? throw new ArgumentException($"form {formId} has no input {inputId} (type \"form {formId}\")");
        input = input.DeepClone().AsObject();
        switch ((string)input["type"])
        {
            case "checkbox":
                input["checked"] = bool.Parse(value);
                break;
            case "selector":
                input["selected"] = new JsonArray(value.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => (JsonNode)v).ToArray());
                break;
            default:
                input["value"] = value;
                break;
        }
        return input;
    }

    private void PrintExchange(JsonObject exchange)
    {
        int number = exchanges.IndexOf(exchange) + 1;
        Print($"  [{number}] \"{exchange["exchangeTitle"]}\" id {exchange["exchangeID"]} version {((string)exchange["fileVersionId"])?.Split('=').Last()}" +
              $" valid {exchange["isValid"]} updateAvailable {exchange["isUpdateAvailable"]} visible {exchange["isExchangeVisible"]} loaded {exchange["isExchangeFromRead"]}");
    }

    private static string Body(JsonObject message)
    {
        var body = message.DeepClone().AsObject();
        body.Remove("messageType");
        body.Remove("messageId");
        return body.ToJsonString(Readable);
    }

    private static string[] Words(string line)
    {
        return Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
    }

    private static void Print(string line)
    {
        lock (Output)
        {
            Console.Out.WriteLine(line);
            if (Console.IsOutputRedirected)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}

/// <summary>
/// The UI's end of the bridge's WebSocket (the connection string of the bridge's configuration file, http turned into
/// ws): JSON messages in binary frames, sent one at a time.
/// </summary>
public sealed class BridgeConnection
{
    private readonly ClientWebSocket socket = new();
    private readonly SemaphoreSlim sending = new(1, 1);

    public BridgeConnection(string connectionString)
    {
        Url = new Uri(Regex.Replace(connectionString, "^http", "ws"));
    }

    public Uri Url { get; }

    public Task ConnectAsync() => socket.ConnectAsync(Url, CancellationToken.None);

    public async Task SendAsync(JsonObject message)
    {
        await sending.WaitAsync();
        try
        {
            await socket.SendAsync(Encoding.UTF8.GetBytes(message.ToJsonString()), WebSocketMessageType.Binary, true, CancellationToken.None);
        }
        finally
        {
            sending.Release();
        }
    }

    /// <summary>Hands each message received to <paramref name="handle"/> until the bridge closes the connection (the close is answered).</summary>
    public async Task ReceiveAsync(Action<JsonObject> handle)
    {
        var buffer = new byte[64 * 1024];
        while (socket.State == WebSocketState.Open)
        {
            using var data = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                data.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);

            if (result.MessageType == WebSocketMessageType.Close)
            {
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed by the bridge", CancellationToken.None);
                return;
            }

            handle(JsonNode.Parse(data.ToArray()).AsObject());
        }
    }

    public Task CloseAsync(string reason) => socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, reason, CancellationToken.None);
}
