// Stand-in for Autodesk Revit itself, the program that loads the 004 connector plug-in (RevitConnector.PluginEntry).
// The short example that does Revit's part and no more: it makes the application and the UIControlledApplication,
// calls PluginEntry.OnStartup, opens a model, runs Revit's Data Exchange command (ID_CLOUD_DATA_EXCHANGE, which the
// plug-in binds) and, at the end, calls PluginEntry.OnShutdown. What a person does in Revit's own window (activate a
// view, select, move an element, save, open or start a project) is Do(action). Analytics the plug-in sends through
// the host (SendAdpData) are shown on the standard error. The Data Exchange service stand-in runs in-process unless
// DATAEXCHANGE_SERVICE_URL names one.
using System.Globalization;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DataExchangeService;
using RevitConnector;

namespace RevitHost;

public sealed class Host : IAsyncDisposable
{
    /// <summary>The sample model: walls, doors and windows of their types on a level, a default {3D} view and a plan (lengths in feet).</summary>
    public const string SampleModel = """
        {"title":"Sample","elements":[
          {"class":"Level","id":1001,"name":"Level 1","category":"OST_Levels"},
          {"class":"ViewFamilyType","id":1002,"name":"3D View","viewFamily":"ThreeDimensional"},
          {"class":"View3D","id":1003,"name":"{3D}","category":"OST_Views","viewType":"ThreeD","typeId":1002},
          {"class":"ViewPlan","id":1004,"name":"Level 1","category":"OST_Views","viewType":"FloorPlan","levelId":1001},
          {"class":"WallType","id":1005,"name":"Generic - 8\"","category":"OST_Walls","kind":"Basic"},
          {"class":"Family","id":1006,"name":"Single-Flush"},
          {"class":"FamilySymbol","id":1007,"name":"36\" x 84\"","category":"OST_Doors","familyId":1006},
          {"class":"Family","id":1008,"name":"Fixed"},
          {"class":"FamilySymbol","id":1009,"name":"36\" x 48\"","category":"OST_Windows","familyId":1008},
          {"class":"Wall","id":1010,"name":"Wall 1","category":"OST_Walls","typeId":1005,"levelId":1001,"min":[0,0,0],"max":[30,0.5,10]},
          {"class":"Wall","id":1011,"name":"Wall 2","category":"OST_Walls","typeId":1005,"levelId":1001,"min":[29.5,0,0],"max":[30,20,10]},
          {"class":"Wall","id":1012,"name":"Wall 3","category":"OST_Walls","typeId":1005,"levelId":1001,"min":[0,19.5,0],"max":[30,20,10]},
          {"class":"Wall","id":1013,"name":"Wall 4","category":"OST_Walls","typeId":1005,"levelId":1001,"min":[0,0,0],"max":[0.5,20,10]},
          {"class":"FamilyInstance","id":1020,"name":"Door 1","category":"OST_Doors","typeId":1007,"levelId":1001,"min":[12,0,0],"max":[15,0.5,7],"instanced":true},
          {"class":"FamilyInstance","id":1021,"name":"Door 2","category":"OST_Doors","typeId":1007,"levelId":1001,"min":[29.5,8,0],"max":[30,11,7],"instanced":true},
          {"class":"FamilyInstance","id":1030,"name":"Window 1","category":"OST_Windows","typeId":1009,"levelId":1001,"min":[4,0,3],"max":[8,0.5,7],"instanced":true},
          {"class":"FamilyInstance","id":1031,"name":"Window 2","category":"OST_Windows","typeId":1009,"levelId":1001,"min":[20,19.5,3],"max":[24,20,7],"instanced":true},
          {"class":"FamilyInstance","id":1032,"name":"Window 3","category":"OST_Windows","typeId":1009,"levelId":1001,"min":[0,8,3],"max":[0.5,12,7],"instanced":true}
        ]}
        """;

    /// <summary>The default project template that Revit's installation ships: a level, its plan and a {3D} view.</summary>
    public const string DefaultTemplate = """
        {"title":"Default","elements":[
          {"class":"Level","id":1001,"name":"Level 1","category":"OST_Levels"},
          {"class":"ViewFamilyType","id":1002,"name":"3D View","viewFamily":"ThreeDimensional"},
          {"class":"View3D","id":1003,"name":"{3D}","category":"OST_Views","viewType":"ThreeD","typeId":1002},
          {"class":"ViewPlan","id":1004,"name":"Level 1","category":"OST_Views","viewType":"FloorPlan","levelId":1001}
        ]}
        """;

    private readonly CancellationTokenSource stopping = new();
    private LocalDataExchangeService service;
    private Thread mainThread;

    private Host(string folder)
    {
        Folder = folder;
        Application = new Application();
        UIApplication = new UIApplication(Application);
        UIControlledApplication = new UIControlledApplication(Application);
        Plugin = new PluginEntry();
    }

    /// <summary>Where the host keeps its models (and the service stand-in its exchanges).</summary>
    public string Folder { get; }

    public Application Application { get; }

    public UIApplication UIApplication { get; }

    public UIControlledApplication UIControlledApplication { get; }

    public PluginEntry Plugin { get; }

    public Document ActiveDocument => UIApplication.ActiveUIDocument?.Document;

    /// <summary>Starts the service stand-in (unless DATAEXCHANGE_SERVICE_URL is set), the main thread and the plug-in.</summary>
    public static async Task<Host> StartAsync(string folder, TextWriter log = null)
    {
        Directory.CreateDirectory(folder);
        var host = new Host(Path.GetFullPath(folder));
        host.Application.DefaultProjectTemplate = Path.Combine(host.Folder, "Default.rte");
        File.WriteAllText(host.Application.DefaultProjectTemplate, DefaultTemplate);
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL")))
        {
            host.service = await LocalDataExchangeService.StartAsync(Path.Combine(host.Folder, "service"));
            Environment.SetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL", host.service.Url);
        }

        log?.WriteLine($"Revit: Data Exchange service at {Environment.GetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL")}");
        if (log != null)
        {
            host.Application.AdpDataSent += (_, data) => log.WriteLine($"Revit: ADP event from add-in {data}");
        }

        var started = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        host.mainThread = new Thread(() => host.Run(started)) { Name = "Revit main thread", IsBackground = true };
        host.mainThread.Start();
        await started.Task;
        return host;
    }

    /// <summary>Runs the work on the host's main thread (where the plug-in's API calls belong).</summary>
    public Task<T> OnMainThreadAsync<T>(Func<T> work) => Revit.Async.RevitTask.RunAsync(work);

    public Task<Document> OpenAsync(string path = null) => OnMainThreadAsync(() => Open(path));

    public Task<string> DoAsync(string action) => OnMainThreadAsync(() => Do(action));

    /// <summary>Runs Revit's Data Exchange command, which opens the connector.</summary>
    public Task RunDataExchangeCommandAsync() => OnMainThreadAsync(() =>
    {
        UIApplication.PostCommand(RevitCommandId.LookupCommandId("ID_CLOUD_DATA_EXCHANGE"));
        return true;
    });

    // The main thread: starts the plug-in, then idles until stopped.
    private void Run(TaskCompletionSource started)
    {
        try
        {
            if (Plugin.OnStartup(UIControlledApplication) != Result.Succeeded)
            {
                throw new InvalidOperationException("The connector plug-in failed to start.");
            }

            started.SetResult();
        }
        catch (Exception e)
        {
            started.SetException(e);
            return;
        }

        while (!stopping.IsCancellationRequested)
        {
            UIApplication.RaiseIdling();
            stopping.Token.WaitHandle.WaitOne(20);
        }
    }

    /// <summary>Opens the model file (the sample model, written first when it is not there) and makes it active.</summary>
    private Document Open(string path)
    {
        path ??= Path.Combine(Folder, "Sample.rvt");
        if (!File.Exists(path) && Path.GetFileName(path) == "Sample.rvt")
        {
            File.WriteAllText(path, SampleModel);
        }

        return UIApplication.OpenAndActivateDocument(path).Document;
    }

    /// <summary>
    /// What a person does in Revit's window: "views", "elements", "view &lt;view&gt;", "select &lt;element&gt;, ...",
    /// "move &lt;element&gt; &lt;dx&gt; &lt;dy&gt; &lt;dz&gt;" (feet), "save", "new &lt;name&gt;" (a project saved as
    /// &lt;name&gt;.rvt in the folder), "open &lt;file&gt;". Elements and views are named by name or id.
    /// </summary>
    private string Do(string action)
    {
        var words = action.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var document = ActiveDocument;
        var uiDocument = UIApplication.ActiveUIDocument;
        switch (words.FirstOrDefault())
        {
            case "views":
                return string.Join(Environment.NewLine, Collect(document, typeof(View)).Cast<View>().Select(v => $"{v.Id} {v.Name} ({v.ViewType})"));
            case "elements":
                return string.Join(Environment.NewLine, new FilteredElementCollector(document).WhereElementIsNotElementType()
                    .Where(e => e.Category != null && e is not View).Select(e => $"{e.Id} {e.Name} ({e.Category.Name})"));
            case "view" when words.Length > 1:
                uiDocument.ActiveView = (View)Find(document, Rest(words, 1), typeof(View));
                return $"active view: {document.ActiveView.Name}";
            case "select" when words.Length > 1:
                var ids = Rest(words, 1).Split(',').Select(n => Find(document, n.Trim(), typeof(Element)).Id).ToList();
                uiDocument.Selection.SetElementIds(ids);
                return $"selected {ids.Count} element(s)";
            case "move" when words.Length > 4:
                var element = Find(document, string.Join(' ', words.Skip(1).SkipLast(3)), typeof(Element));
                var by = words.TakeLast(3).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                using (var transaction = new Transaction(document, "Move"))
                {
                    transaction.Start();
                    ElementTransformUtils.MoveElement(document, element.Id, new XYZ(by[0], by[1], by[2]));
                    transaction.Commit();
                }
                return $"moved {element.Name}";
            case "save":
                document.Save();
                return $"saved {document.PathName}";
            case "new" when words.Length > 1:
                var path = Path.Combine(Folder, Rest(words, 1) + ".rvt");
                Application.NewProjectDocument(string.Empty).SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
                return $"active document: {UIApplication.OpenAndActivateDocument(path).Document.Title}";
            case "open" when words.Length > 1:
                return $"active document: {Open(Path.GetFullPath(Rest(words, 1), Folder)).Title}";
            default:
                return "actions: views | elements | view <view> | select <element>, ... | move <element> <dx> <dy> <dz> | save | new <name> | open <file>";
        }
    }

    /// <summary>Closes the connector: PluginEntry.OnShutdown, then the main thread and the service stand-in if it runs here.</summary>
    public async ValueTask DisposeAsync()
    {
        await OnMainThreadAsync(() => Plugin.OnShutdown(UIControlledApplication));
        stopping.Cancel();
        mainThread.Join();
        if (service != null)
        {
            await service.DisposeAsync();
        }
    }

    private static string Rest(string[] words, int from) => string.Join(' ', words.Skip(from));

    private static IEnumerable<Element> Collect(Document document, Type type) =>
        new FilteredElementCollector(document).WhereElementIsNotElementType().Where(type.IsInstanceOfType);

    private static Element Find(Document document, string reference, Type type) =>
        (long.TryParse(reference, out var id) ? document.GetElement(new ElementId(id)) : null)
        ?? Collect(document, type).FirstOrDefault(e => e.Name == reference)
        ?? throw new ArgumentException($"no {type.Name.ToLowerInvariant()} '{reference}' in {document.Title}");
}
