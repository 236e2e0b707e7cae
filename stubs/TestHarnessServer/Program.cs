// Stands in for the test harness server of the 004 connector (see HarnessServer.cs), run from the command line:
//   dotnet run --project stubs/TestHarnessServer [-- --urls http://127.0.0.1:<port>]
// Default port 5090 (always bound to 127.0.0.1); the hub is at /testharness. Scenarios are typed, one a line, and go
// to the connector that registered last (they wait for one); "help" lists them. End of input or Ctrl+C stops it.
namespace TestHarnessServer;

internal static class Program
{
    private const string Help = """
        create [model=<file>] [verify=<kind>,...]                        CreateDataExchange (no model: the open document)
        update [kinds=<kind>,...] [name=<exchange>] [verify=<kind>,...] UpdateExchange of the open document's exchange (no name: a new one);
                                                                         kinds: Element,InstanceParameter,TypeParameter,Generic (default: all)
        load [exchange=<id> collection=<id>] [model=<file>] [verify=...] LoadDataExchange (default: the last exchange answered; no model: a new project)
        pipe TriggerCommand|FlushReportCommand                           a command on the connector's named pipe
        verify kinds: All (default), Elements, Transformation, Geometry, RenderStyle, Parameters
        quit
        """;

    private static async Task Main(string[] args)
    {
        var settings = new ConfigurationBuilder().AddCommandLine(args).Build();
        int port = settings["urls"] is { } url ? new Uri(url.Split(';')[0]).Port : 5090;
        await using var server = await HarnessServer.StartAsync(port, Console.Out);
        Console.WriteLine($"Test harness server stand-in: hub at {server.Url}; waiting for a connector. \"help\" lists the scenarios.");
        string exchange = null, collection = null;
        while (await Console.In.ReadLineAsync() is { } line && line.Trim() != "quit")
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var options = words.Skip(1).Select(w => w.Split('=', 2)).Where(o => o.Length == 2).ToDictionary(o => o[0], o => o[1]);
            string model = options.GetValueOrDefault("model");
            string[] verify = options.GetValueOrDefault("verify", "All").Split(',');
            try
            {
                ScenarioRun run = null;
                switch (words.FirstOrDefault())
                {
                    case null:
                        break;
                    case "create":
                        run = await server.CreateDataExchangeAsync(model, verify);
                        break;
                    case "update":
                        run = await server.UpdateExchangeAsync(options.GetValueOrDefault("kinds", string.Join(',', HarnessServer.UpdateKinds)).Split(','), options.GetValueOrDefault("name"), model, verify);
                        break;
                    case "load":
                        run = await server.LoadDataExchangeAsync(options.GetValueOrDefault("exchange", exchange), options.GetValueOrDefault("collection", collection), model, verify);
                        break;
                    case "pipe" when words.Length > 1:
                        await HarnessServer.SendPipeCommandAsync(words[1]);
                        Console.WriteLine($"harness: {words[1]} sent on the pipe RevitPipe");
                        break;
                    default:
                        Console.WriteLine(Help);
                        break;
                }

                if (run != null)
                {
                    Console.WriteLine($"harness: status {run.Status}, {run.Messages.Length} message(s) from the connector");
                    exchange = Find(run, "exchangeID") ?? exchange;
                    collection = Find(run, "collectionID") ?? Find(run, "containerID") ?? collection;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"harness: failed: {e.Message}");
            }
        }
    }

    // The id the answer names, at its top or in its exchange item.
    private static string Find(ScenarioRun run, string name)
    {
        foreach (var holder in new[] { run.Answer, run.Answer.TryGetProperty("exchangeItem", out var item) ? item : default })
        {
            if (holder.ValueKind == System.Text.Json.JsonValueKind.Object && holder.TryGetProperty(name, out var id) && id.ValueKind == System.Text.Json.JsonValueKind.String)
            {
                return id.GetString();
            }
        }

        return null;
    }
}
