// Revit's stand-in with the connector plug-in (see Host.cs):
//   dotnet run --project stubs/RevitHost [-- --folder <work folder>]
// The work folder (default <temp>/RevitHost) holds the models and, when the Data Exchange service stand-in runs
// in-process (DATAEXCHANGE_SERVICE_URL not set), its exchanges under "service". The host opens Sample.rvt there and runs
// the Data Exchange command; the connector's UI stand-in then reads its commands from this program's standard input
// and prints on the standard error. What the person does in Revit's own window is written, one action a line, to the
// file <work folder>/revit.in (e.g. from a second terminal: echo "select Door 1, Window 2" >> <work folder>/revit.in).
// When the connector UI closes ("quit"), or on Ctrl+C, it calls the plug-in's OnShutdown and ends. The UI process is found among this program's child processes (/proc).
namespace RevitHost;

internal static class Program
{
    private static async Task<int> Main(string[] args)
    {
        int code = await RunAsync(args);

        // Revit's process ends with all of its threads, the add-ins' own too (such as the test harness's pipe listener).
        Environment.Exit(code);
        return code;
    }

    private static async Task<int> RunAsync(string[] args)
    {
        int at = Array.IndexOf(args, "--folder");
        string folder = at >= 0 && at + 1 < args.Length ? args[at + 1] : Path.Combine(Path.GetTempPath(), "RevitHost");
        var log = Console.Error;
        var stop = new CancellationTokenSource();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Cancel();
        };

        await using var host = await Host.StartAsync(folder, log);
        var document = await host.OpenAsync();
        log.WriteLine($"Revit: opened {document.PathName}");
        string actions = Path.Combine(host.Folder, "revit.in");
        File.WriteAllText(actions, string.Empty);
        log.WriteLine($"Revit: the user's actions in Revit are read from {actions}, one a line (\"help\" lists them)");
        log.WriteLine("Revit: running the Data Exchange command");
        await host.RunDataExchangeCommandAsync();

        var watch = new UiProcessWatch();
        long read = 0;
        while (!stop.IsCancellationRequested && watch.Running())
        {
            read = await DoActionsAsync(host, actions, read, log);
            await Task.Delay(200);
        }

        log.WriteLine(watch.Seen ? "Revit: the connector UI closed; shutting the plug-in down" : "Revit: shutting the plug-in down");
        return 0;
    }

    // Does the lines added to the actions file since the last call; answers the new end of what was read.
    private static async Task<long> DoActionsAsync(Host host, string file, long from, TextWriter log)
    {
        using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        if (stream.Length <= from)
        {
            return stream.Length < from ? 0 : from;
        }

        stream.Position = from;
        var text = new StreamReader(stream).ReadToEnd();
        int end = text.LastIndexOf('\n') + 1;
        foreach (var line in text[..end].Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
        {
            log.WriteLine($"Revit> {line}");
            try
            {
                log.WriteLine(await host.DoAsync(line));
            }
            catch (Exception e)
            {
                log.WriteLine($"Revit: {e.Message}");
            }
        }

        return from + System.Text.Encoding.UTF8.GetByteCount(text[..end]);
    }
}

/// <summary>Tells whether the connector UI's process (a child of this one) runs: before it first shows, for up to a minute.</summary>
internal sealed class UiProcessWatch
{
    private readonly DateTime started = DateTime.UtcNow;

    public bool Seen { get; private set; }

    public bool Running()
    {
        if (!Directory.Exists("/proc"))
        {
            return true;
        }

        bool running = Descendants().Any(pid => Read($"/proc/{pid}/cmdline").Contains("ConnectorUIStandIn", StringComparison.Ordinal));
        Seen |= running;
        return running || (!Seen && DateTime.UtcNow - started < TimeSpan.FromMinutes(1));
    }

    private static IEnumerable<int> Descendants()
    {
        var parents = new Dictionary<int, int>();
        foreach (var directory in Directory.EnumerateDirectories("/proc"))
        {
            string stat = int.TryParse(Path.GetFileName(directory), out _) ? Read(Path.Combine(directory, "stat")) : string.Empty;
            int close = stat.LastIndexOf(')');
            if (close > 0 && int.TryParse(stat[(close + 2)..].Split(' ')[1], out int parent))
            {
                parents[int.Parse(Path.GetFileName(directory))] = parent;
            }
        }

        var family = new HashSet<int> { Environment.ProcessId };
        for (bool grew = true; grew;)
        {
            grew = false;
            foreach (var (pid, parent) in parents)
            {
                grew |= family.Contains(parent) && family.Add(pid);
            }
        }

        family.Remove(Environment.ProcessId);
        return family;
    }

    private static string Read(string file)
    {
        try
        {
            return File.ReadAllText(file);
        }
        catch (IOException)
        {
            return string.Empty;
        }
        catch (UnauthorizedAccessException)
        {
            return string.Empty;
        }
    }
}
