// Stands in for Autodesk's Data Exchange cloud service (https://developer.api.autodesk.com/exchange), which can't be
// had here. A small working replacement on 127.0.0.1 that answers the REST calls of 005's DataExchangeApiClient and
// Fulfillment and of the other stand-ins. Paths are taken with or without the leading "/exchange" base.
// Every request needs "Authorization: Bearer <token>" (any non-empty token), else 401.
// Kept as plain files under the data folder:
//   <data>/<collection>/<exchange>/exchange.json          the exchange as GET answers it
//   <data>/<collection>/<exchange>/file/<name>            its geometry file
//   <data>/<collection>/<exchange>/elements.json          its element data (any JSON, as it was put)
//   <data>/<collection>/<exchange>/fulfillments/<id>/     an open fulfillment, holding the file uploaded in it
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace DataExchangeService;

public sealed class LocalDataExchangeService : IAsyncDisposable
{
    private readonly WebApplication app;
    private readonly object gate = new();

    /// <summary>Base URL of the running service, "http://127.0.0.1:port".</summary>
    public string Url { get; private set; }

    /// <summary>Folder holding the collections and exchanges.</summary>
    public string DataFolder { get; }

    private LocalDataExchangeService(WebApplication app, string dataFolder)
    {
        this.app = app;
        DataFolder = dataFolder;
    }

    /// <summary>
    /// Starts the service on 127.0.0.1. Port 0 takes a free port; a null data folder means
    /// "&lt;temp&gt;/DataExchangeService".
    /// </summary>
    public static async Task<LocalDataExchangeService> StartAsync(string dataFolder = null, int port = 0)
    {
        dataFolder = Path.GetFullPath(string.IsNullOrEmpty(dataFolder)
            ? Path.Combine(Path.GetTempPath(), "DataExchangeService") : dataFolder);
        Directory.CreateDirectory(dataFolder);

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            // Listens on plain HTTP on the loopback address only, so it is reachable from this
            // machine alone. The cloud service it stands in for is reached over HTTPS.
            kestrel.Listen(IPAddress.Loopback, port);
            kestrel.Limits.MaxRequestBodySize = null;
            kestrel.ResponseHeaderEncodingSelector = _ => Encoding.UTF8;
        });
        var service = new LocalDataExchangeService(builder.Build(), dataFolder);
        service.MapRoutes();
        await service.app.StartAsync();
        service.Url = service.app.Urls.First();
        return service;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    private void MapRoutes()
    {
        app.UsePathBase("/exchange");
        app.UseRouting();
        app.Use(async (context, next) =>
        {
            string authorization = context.Request.Headers.Authorization;
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                || authorization.Substring(7).Trim().Length == 0)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        var exchanges = app.MapGroup("/v1/collections/{c}/exchanges");
        exchanges.MapPost("", CreateExchange);
        exchanges.MapGet("", ListExchanges);
        exchanges.MapGet("/{e}", (string c, string e) =>
            ExchangeFolder(c, e) is string folder ? Results.Json(Load(folder)) : Results.NotFound());
        exchanges.MapDelete("/{e}", (string c, string e) =>
        {
            if (ExchangeFolder(c, e) is not string folder) return Results.NotFound();
            lock (gate) Directory.Delete(folder, true);
            return Results.NoContent();
        });
        exchanges.MapPut("/{e}/file", PutFile);
        exchanges.MapGet("/{e}/file", (string c, string e, HttpResponse response) =>
        {
            string path = ExchangeFolder(c, e) is string folder ? SingleFile(Path.Combine(folder, "file")) : null;
            if (path == null) return Results.NotFound();
            response.Headers["X-File-Name"] = Path.GetFileName(path);
            return Results.File(path, "application/octet-stream");
        });
        exchanges.MapPut("/{e}/elements", async (string c, string e, HttpRequest request) =>
        {
            if (ExchangeFolder(c, e) is not string folder) return Results.NotFound();
            string upload = await Receive(folder, request);
            lock (gate)
            {
                File.Move(upload, Path.Combine(folder, "elements.json"), true);
                return Results.Json(Bump(folder));
            }
        });
        exchanges.MapGet("/{e}/elements", (string c, string e) =>
            ExchangeFolder(c, e) is string folder && File.Exists(Path.Combine(folder, "elements.json"))
                ? Results.File(Path.Combine(folder, "elements.json"), "application/json") : Results.NotFound());
        exchanges.MapPost("/{e}/fulfillments:start", (string c, string e) =>
        {
            if (ExchangeFolder(c, e) is not string folder) return Results.NotFound();
            string id = Guid.NewGuid().ToString();
            Directory.CreateDirectory(Path.Combine(folder, "fulfillments", id));
            return Results.Json(new JsonObject { ["id"] = id });
        });
        exchanges.MapPost("/{e}/fulfillments/{f}:finish", (string c, string e, string f) =>
        {
            if (ExchangeFolder(c, e) is not string folder || FulfillmentFolder(folder, f) is not string open)
                return Results.NotFound();
            lock (gate)
            {
                if (SingleFile(open) is string uploaded)
                    Replace(Path.Combine(folder, "file"), uploaded, Path.GetFileName(uploaded));
                Directory.Delete(open, true);
                Bump(folder);
            }
            return Results.Json(new JsonObject { ["id"] = f });
        });
        exchanges.MapDelete("/{e}/fulfillments/{f}:discard", (string c, string e, string f) =>
        {
            if (ExchangeFolder(c, e) is not string folder || FulfillmentFolder(folder, f) is not string open)
                return Results.NotFound();
            Directory.Delete(open, true);
            return Results.NoContent();
        });
    }

    // POST /exchanges {"id"?, "name"?, "attributes"?: {"data": [{name, value}]}} -> 201 + the exchange.
    private async Task<IResult> CreateExchange(string c, HttpRequest request)
    {
        string text = await new StreamReader(request.Body).ReadToEndAsync();
        JsonNode body = string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
        string e = (string)body["id"] ?? Guid.NewGuid().ToString();
        if (!IsName(c) || !IsName(e)) return Results.BadRequest();
        string folder = Path.Combine(DataFolder, c, e);
        lock (gate)
        {
            if (Directory.Exists(folder)) return Results.Conflict();
            string now = DateTime.UtcNow.ToString("o");
            var exchange = new JsonObject
            {
                ["id"] = e,
                ["collection"] = new JsonObject { ["id"] = c },
                ["name"] = body["name"]?.DeepClone(),
                ["version"] = 1,
                ["createdTime"] = now,
                ["lastModifiedTime"] = now,
                ["attributes"] = new JsonObject { ["data"] = body["attributes"]?["data"]?.DeepClone() ?? new JsonArray() },
            };
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "exchange.json"), exchange.ToJsonString());
            return Results.Created($"{request.PathBase}{request.Path}/{e}", exchange);
        }
    }

    // GET /exchanges[?filters=attribute.<name>==<value>] -> {"results": [exchange, ...]}.
    private IResult ListExchanges(string c, string filters)
    {
        string collection = IsName(c) ? Path.Combine(DataFolder, c) : null;
        if (collection == null || !Directory.Exists(collection)) return Results.NotFound();
        string name = null, value = null;
        if (!string.IsNullOrEmpty(filters))
        {
            int equals = filters.IndexOf("==", StringComparison.Ordinal);
            if (!filters.StartsWith("attribute.", StringComparison.Ordinal) || equals < 0) return Results.BadRequest();
            name = filters.Substring("attribute.".Length, equals - "attribute.".Length);
            value = filters.Substring(equals + 2);
        }
        var results = new JsonArray();
        foreach (string folder in Directory.GetDirectories(collection).Order())
        {
            JsonNode exchange = File.Exists(Path.Combine(folder, "exchange.json")) ? Load(folder) : null;
            if (exchange == null || (name != null && !exchange["attributes"]["data"].AsArray()
                    .Any(a => (string)a?["name"] == name && a?["value"]?.ToString() == value)))
                continue;
            results.Add(exchange);
        }
        return Results.Json(new JsonObject { ["results"] = results });
    }

    // PUT /exchanges/{e}/file?name=<file name>[&fulfillment=<id>] raw bytes: the exchange's geometry file, or the
    // file of an open fulfillment (it becomes the exchange's file when the fulfillment finishes).
    private async Task<IResult> PutFile(string c, string e, string name, string fulfillment, HttpRequest request)
    {
        if (ExchangeFolder(c, e) is not string folder) return Results.NotFound();
        string fileName = Path.GetFileName(name ?? "");
        if (!IsName(fileName)) return Results.BadRequest();
        string target = Path.Combine(folder, "file");
        if (fulfillment != null && (target = FulfillmentFolder(folder, fulfillment)) == null) return Results.NotFound();
        string upload = await Receive(folder, request);
        lock (gate)
        {
            Replace(target, upload, fileName);
            return Results.Json(fulfillment == null ? Bump(folder) : Load(folder));
        }
    }

    private static bool IsName(string name) =>
        !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;

    private string ExchangeFolder(string c, string e)
    {
        string folder = IsName(c) && IsName(e) ? Path.Combine(DataFolder, c, e) : null;
        return folder != null && File.Exists(Path.Combine(folder, "exchange.json")) ? folder : null;
    }

    private static string FulfillmentFolder(string exchangeFolder, string f)
    {
        string folder = IsName(f) ? Path.Combine(exchangeFolder, "fulfillments", f) : null;
        return folder != null && Directory.Exists(folder) ? folder : null;
    }

    private static string SingleFile(string folder) =>
        Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;

    // Writes the request body to a temporary file in the exchange's folder and gives back its path.
    private static async Task<string> Receive(string exchangeFolder, HttpRequest request)
    {
        string path = Path.Combine(exchangeFolder, Guid.NewGuid().ToString("N") + ".upload");
        await using (var stream = File.Create(path))
            await request.Body.CopyToAsync(stream);
        return path;
    }

    // Makes the file the only one in the folder, under the given name.
    private static void Replace(string folder, string file, string fileName)
    {
        Directory.CreateDirectory(folder);
        foreach (string old in Directory.GetFiles(folder))
            if (old != file) File.Delete(old);
        File.Move(file, Path.Combine(folder, fileName), true);
    }

    private JsonNode Load(string exchangeFolder)
    {
        lock (gate) return JsonNode.Parse(File.ReadAllText(Path.Combine(exchangeFolder, "exchange.json")));
    }

    // Raises the exchange's version after its content changed.
    private JsonNode Bump(string exchangeFolder)
    {
        lock (gate)
        {
            JsonNode exchange = Load(exchangeFolder);
            exchange["version"] = (int)exchange["version"] + 1;
            exchange["lastModifiedTime"] = DateTime.UtcNow.ToString("o");
            File.WriteAllText(Path.Combine(exchangeFolder, "exchange.json"), exchange.ToJsonString());
            return exchange;
        }
    }
}
