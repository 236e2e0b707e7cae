/*
 * Runs the connector's end-to-end jobs against one shared setup. ConnectorFixture starts a local
 * data-exchange service and a harness server, then rewrites the plug-in's config to enable the
 * test harness. It then starts the host, runs the Data Exchange command and reads the bridge's log
 * to find the UI config and its connection string. With that string it connects the Ui client.
 * Each test opens its own copy of the sample model, so the active document changes from test to
 * test, and then drives the connector by sending requests through Ui.RequestAsync. Replies are
 * matched to requests by messageId, and every other message lands in Ui.Events for EventAsync to
 * find. The fixture, the plug-in's statics and the process environment are shared by all tests,
 * which is why parallel runs are turned off for the assembly.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using BaseRevitConnector.TestHarness;
using ConnectorUIStandIn;
using DataExchangeService;
using RevitHost;
using TestHarnessServer;

// The connector's jobs share one plug-in (Revit starts it once), its statics and the service's environment variable.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RevitConnector.Tests;

/// <summary>
/// Revit's stand-in host starts the plug-in, with its test harness enabled and pointed at the harness server stand-in,
/// and runs the Data Exchange command; the tests act as the connector UI on the bridge's WebSocket (beside the UI
/// stand-in the bridge launches), as the person at Revit and as the test harness.
/// </summary>
public sealed class ConnectorFixture : IAsyncLifetime
{
    /// <summary>
    /// The config file sits beside the plug-in assembly. InitializeAsync overwrites it, and
    /// DisposeAsync writes the original text from pluginSettings back.
    /// </summary>
    private static readonly string PluginConfig = typeof(PluginEntry).Assembly.Location + ".config";
    /// <summary>
    /// The config text as it was before the rewrite; DisposeAsync needs it to restore the file.
    /// </summary>
    private string pluginSettings;
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "revit-connector-" + Guid.NewGuid().ToString("N"));
    public LocalDataExchangeService Service { get; private set; }
    public Host Host { get; private set; }
    public HarnessServer Harness { get; private set; }
    public Ui Ui { get; private set; }
    /// <summary>
    /// Every payload the host reports through AdpDataSent, in arrival order. It is never cleared by
    /// the fixture, so a test that counts payloads has to drain it first.
    /// </summary>
    public ConcurrentQueue<string> AdpData { get; } = new();
    /// <summary>
    /// Path of the UI config file named in the bridge log. It may lie outside Folder, so
    /// DisposeAsync deletes it on its own.
    /// </summary>
    private string uiConfig;

    public async Task InitializeAsync()
    {
        // This must be set before the host starts: the log path built below assumes the connector
        // writes under Folder/config.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Folder, "config")).FullName);
        Service = await LocalDataExchangeService.StartAsync(Path.Combine(Folder, "service"));
        // Set before the host starts, so everything started after this point sees the local
        // service's URL.
        Environment.SetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL", Service.Url);
        Harness = await HarnessServer.StartAsync();
        pluginSettings = File.ReadAllText(PluginConfig);
        // The pattern matches an EnableTestHarness or TestHarnessServerURL key followed by its
        // quoted value. Group 1 keeps the key and group 2 keeps the '" value=' text, so only the
        // quoted value is swapped. For example, EnableTestHarness" value="false" becomes
        // EnableTestHarness" value="true", and the URL key gets the harness URL. If a key is
        // missing from the file, that setting is left as it is.
        File.WriteAllText(PluginConfig, Regex.Replace(pluginSettings, "(EnableTestHarness|TestHarnessServerURL)(\" value=)\"[^\"]*\"",
            m => m.Groups[1].Value + m.Groups[2].Value + (m.Groups[1].Value == "EnableTestHarness" ? "\"true\"" : $"\"{Harness.Url}\"")));
        // The config is already rewritten at this point, so the plug-in the host starts sees the
        // harness settings.
        Host = await Host.StartAsync(Folder);
        // Subscribed before the document opens and the command runs, so no payload from those
        // steps is missed.
        Host.Application.AdpDataSent += (_, data) => AdpData.Enqueue(data);
        await Host.OpenAsync();
        await Host.RunDataExchangeCommandAsync();
        var log = Path.Combine(Folder, "config", "Revit-Connector", "1.0.0", "logs", "DataExchangeSDK.log");
        // Polls every 100 ms and fails after 30 s. Each pass rereads the whole log and takes the
        // text after the first line that splits on the marker into exactly two parts. A line
        // holding the marker twice splits into three parts and is skipped.
        for (int waited = 0; uiConfig == null; waited += 100)
        {
            Assert.True(waited < 30000, "the bridge did not start");
            await Task.Delay(100);
            uiConfig = File.Exists(log) ? File.ReadLines(log).Select(l => l.Split("Config file path: ")).FirstOrDefault(p => p.Length == 2)?[1] : null;
        }
        // The connection string is read from the JSON file whose path the log gave.
        Ui = await Ui.ConnectAsync((string)JsonNode.Parse(File.ReadAllText(uiConfig))["connectionString"]);
    }

    /// <summary>
    /// Teardown roughly reverses startup: the host goes first, then the config is restored. The
    /// folder is deleted last because the service kept its data under it.
    /// </summary>
    public async Task DisposeAsync()
    {
        await Host.DisposeAsync();
        File.WriteAllText(PluginConfig, pluginSettings);
        await Harness.DisposeAsync();
        await Service.DisposeAsync();
        File.Delete(uiConfig);
        Directory.Delete(Folder, true);
    }
}

/// <summary>
/// Every class marked with this collection shares one ConnectorFixture instance, created once
/// before the first test and disposed after the last.
/// </summary>
[CollectionDefinition("Connector")]
public class ConnectorCollection : ICollectionFixture<ConnectorFixture>
{
}

[Collection("Connector")]
public class ConnectorJobTests(ConnectorFixture fixture)
{
    private const string CreateForm = "advanced-create-options", LoadForm = "advanced-load-options";
    private Host Host => fixture.Host;
    private Ui Ui => fixture.Ui;

    // A copy of the sample model (walls, doors, windows, {3D} and a plan), opened and made active.
    private async Task<Document> OpenCopyAsync(string name)
    {
        // Tests pass distinct names because all copies share the fixture's folder, and two tests
        // using one name would overwrite each other's file.
        var path = Path.Combine(fixture.Folder, name + ".rvt");
        File.WriteAllText(path, Host.SampleModel);
        return await Host.OpenAsync(path);
    }

    /// <summary>
    /// Wraps one form input in a ValidateInputRequest. The value's property name depends on the
    /// input kind: tests send "selected" for selectors and "checked" for the checkbox.
    /// </summary>
    private Task<JsonObject> InputAsync(string form, string id, string type, string property, JsonNode value) =>
        Ui.RequestAsync("ValidateInputRequest", new() { ["formId"] = form, ["input"] = new JsonObject { ["type"] = type, ["id"] = id, [property] = value } });

    /// <summary>
    /// Sets the create form's filter mode; the category and selection modes need further input or a
    /// selection before CreateAsync.
    /// </summary>
    private Task<JsonObject> FilterAsync(string filter) => InputAsync(CreateForm, "filter-selector", "selector", "selected", new JsonArray(filter));

    /// <summary>
    /// The hub, project and folder ids are fixed. The whole reply is returned, so callers read
    /// "exchange" when it succeeds and "message" when it is refused.
    /// </summary>
    private Task<JsonObject> CreateAsync(string name) => Ui.RequestAsync("CreateExchangeRequest", new()
    {
        ["params"] = new JsonObject
        {
            ["exchangeName"] = name, ["hubId"] = "local-hub", ["hubRegion"] = "US", ["projectId"] = "b.local-project",
            ["folderId"] = "urn:adsk.wipprod:fs.folder:co.local-project-files"
        }
    });

    // A new exchange of the active document's {3D} view (the form is fetched again for that document).
    private async Task<JsonObject> CreateFromViewAsync(string name)
    {
        await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = CreateForm });
        await FilterAsync("filter-by-none");
        return (JsonObject)(await CreateAsync(name))["exchange"];
    }

    /// <summary>
    /// Copies the exchange and collection ids from a create reply. DeepClone is needed because a
    /// JsonNode that already has a parent cannot be added to another object.
    /// </summary>
    private Task<JsonObject> LoadAsync(JsonObject exchange) => Ui.RequestAsync("LoadExchangeRequest", new()
    {
        ["identifier"] = new JsonObject { ["exchangeId"] = exchange["exchangeID"]?.DeepClone(), ["collectionId"] = exchange["collectionID"]?.DeepClone(), ["hubId"] = "local-hub" }
    });

    /// <summary>
    /// An empty filter object asks for the whole list for the active document.
    /// </summary>
    private async Task<JsonArray> ListAsync() => (JsonArray)(await Ui.RequestAsync("GetExchangesRequest", new() { ["filter"] = new JsonObject() }))["exchanges"];

    // The names of the elements the exchange holds on the service.
    private async Task<string[]> ExchangedAsync(JsonObject exchange)
    {
        // Reads the exchange straight from the service's REST endpoint instead of through the
        // connector, so the assertions see what was actually stored.
        using var http = new HttpClient { BaseAddress = new Uri(fixture.Service.Url) };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "test");
        var elements = JsonNode.Parse(await http.GetStringAsync($"/v1/collections/{exchange["collectionID"]}/exchanges/{exchange["exchangeID"]}/elements"));
        // The names are sorted so they can be compared with sorted expected arrays.
        return ((JsonArray)elements["elements"]).Select(e => (string)e["name"]).Order().ToArray();
    }

    /// <summary>
    /// Runs on the host's main thread. It keeps only instances that have a category and are not
    /// views, and returns their names sorted.
    /// </summary>
    private Task<string[]> ElementsAsync() => Host.OnMainThreadAsync(() => new FilteredElementCollector(Host.ActiveDocument)
        .WhereElementIsNotElementType().Where(e => e.Category != null && e is not Autodesk.Revit.DB.View).Select(e => e.Name).Order().ToArray());

    private static string[] Names(JsonArray exchanges) => exchanges.Select(e => (string)e["exchangeTitle"]).Order().ToArray();

    [Fact]
    public async Task TheDataExchangeCommand_OpensTheConnectorUi_ForTheActiveProject()
    {
        // Checks the statics the command sets up: the ribbon panel exists but is hidden, the
        // interop bridge is initialized and the connector API is set.
        Assert.NotNull(PluginEntry._ribbonPanel);
        Assert.False(PluginEntry._ribbonPanel.Visible);
        Assert.True(((RevitAPI.RevitAPI)PluginEntry.RevitAPI).InteropBridge.Initialized);
        Assert.NotNull(((ConnectorDefaults)((Autodesk.DataExchange.Client)PluginEntry._connectorRevitModel.Client).SDKOptions).ConnectorAPI);

        // Cleared so that the awaited SetDocumentName and SetApplicationMode events come from this
        // open, not from earlier tests.
        Ui.Events.Clear();
        await OpenCopyAsync("Opened");
        await Ui.EventAsync("SetDocumentName", e => (string)e["documentName"] == "Opened");
        Assert.Equal("Project", (string)(await Ui.EventAsync("SetApplicationMode"))["applicationMode"]);
        // Running the command again while the UI is open must bring its window back to Normal.
        await Host.RunDataExchangeCommandAsync();
        await Ui.EventAsync("SetWindowState", e => (string)e["windowState"] == "Normal");
    }

    [Fact]
    public async Task Create_FromTheAdvancedCreateForm_ByView_ByCategory_AndBySelection_AndList()
    {
        await OpenCopyAsync("Created");
        var form = await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = CreateForm });
        // The form's element count for the {3D} view matches the ten elements the view exchange
        // holds further down.
        Assert.Equal("10 elements", (string)((JsonArray)form["inputs"]).First(i => (string)i["id"] == "number-of-elements")["text"]);
        await FilterAsync("filter-by-none");
        var byView = (JsonObject)(await CreateAsync("By view"))["exchange"];

        await FilterAsync("filter-by-category");
        // The category is sent as the decimal text of the BuiltInCategory value cast to long.
        var walls = ((long)BuiltInCategory.OST_Walls).ToString();
        await InputAsync(CreateForm, "category-selector", "selector", "selected", new JsonArray(walls));
        // Cleared just before the create, so the check below covers only the events this create
        // raised.
        Ui.Events.Clear();
        var byCategory = (JsonObject)(await CreateAsync("By category"))["exchange"];
        // The form's isolation of the walls was rolled back: the saved copy is unchanged, so nothing asks to save it.
        Assert.DoesNotContain(Ui.Events, e => (string)e["windowState"] == "Hidden");

        // Selects two elements in Revit, so the by-selection exchange below must hold just those
        // two.
        await Host.DoAsync("select Door 1, Window 2");
        await FilterAsync("filter-by-selection");
        var bySelection = (JsonObject)(await CreateAsync("By selection"))["exchange"];

        // The view export holds all ten elements the form counted; the category and selection
        // exports hold only their subsets.
        Assert.Equal(10, (await ExchangedAsync(byView)).Length);
        Assert.Equal(new[] { "Wall 1", "Wall 2", "Wall 3", "Wall 4" }, await ExchangedAsync(byCategory));
        Assert.Equal(new[] { "Door 1", "Window 2" }, await ExchangedAsync(bySelection));
        Assert.Equal(new[] { "By category", "By selection", "By view" }, Names(await ListAsync()));
    }

    // Links left out of an exchange of the plan, filtered by category: the view filters made for the export are all deleted.
    [Fact]
    public async Task Create_OfAPlanWithoutLinks_ByCategory_LeavesNoViewFilterInTheModel()
    {
        var linked = Path.Combine(fixture.Folder, "Linked.rvt");
        File.WriteAllText(linked, Host.SampleModel);
        var path = Path.Combine(fixture.Folder, "WithLink.rvt");
        // The path is written through JsonValue so backslashes and quotes in it are escaped. The
        // link type and instance are added as two more elements.
        var link = $",{{\"class\":\"RevitLinkType\",\"id\":1040,\"name\":\"Linked.rvt\",\"path\":{JsonValue.Create(linked).ToJsonString()}}}"
            + ",{\"class\":\"RevitLinkInstance\",\"id\":1041,\"name\":\"Linked.rvt\",\"category\":\"OST_RvtLinks\",\"typeId\":1040}";
        // Inserts the link before the closing "\n]}" of the sample model's element array. If that
        // text is not found, Replace leaves the model unchanged and no link is added.
        File.WriteAllText(path, Host.SampleModel.Replace("\n]}", link + "\n]}"));
        var document = await Host.OpenAsync(path);
        await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = CreateForm });
        // The view is picked by its element id as text, and links are excluded before the category
        // filter is chosen.
        await InputAsync(CreateForm, "view-selector", "selector", "selected", new JsonArray("1004"));
        await InputAsync(CreateForm, "exclude-revit-link-elements", "checkbox", "checked", true);
        await FilterAsync("filter-by-category");
        await InputAsync(CreateForm, "category-selector", "selector", "selected", new JsonArray(((long)BuiltInCategory.OST_Walls).ToString()));
        var exchange = (JsonObject)(await CreateAsync("Plan walls"))["exchange"];

        Assert.Equal(new[] { "Wall 1", "Wall 2", "Wall 3", "Wall 4" }, await ExchangedAsync(exchange));
        // The document has to hold no SelectionFilterElement once the create has finished.
        Assert.Empty(await Host.OnMainThreadAsync(() => new FilteredElementCollector(document).OfClass(typeof(SelectionFilterElement)).ToElementIds()));
    }

    [Fact]
    public async Task Update_IsRefusedUntilTheModelChanges_ThenExportsTheChange()
    {
        await OpenCopyAsync("Updated");
        var exchange = await CreateFromViewAsync("Updated");
        // With nothing changed since the create, the update is refused with a message instead of a
        // response.
        var refused = await Ui.RequestAsync("UpdateExchangeRequest", new() { ["params"] = exchange.DeepClone() });
        Assert.Contains("Nothing in the exchange's view has changed", (string)refused["message"]);

        // The document is saved after the move so that the update runs on an unmodified file.
        await Host.DoAsync("move Door 1 0 0 5");
        await Host.DoAsync("save");
        var updated = await Ui.RequestAsync("UpdateExchangeRequest", new() { ["params"] = exchange.DeepClone() });
        Assert.Equal("UpdateExchangeResponse", (string)updated["messageType"]);
        // The new version must be higher; see GetExchangeVersion for how the number is read.
        Assert.True(((JsonObject)updated["exchange"]).GetExchangeVersion() > exchange.GetExchangeVersion());
    }

    [Fact]
    public async Task Load_IntoASecondDocument_ByFdxImport()
    {
        await OpenCopyAsync("Source");
        var exchange = await CreateFromViewAsync("To load");
        // Opens an empty project, which becomes the active document the load goes into.
        await Host.DoAsync("new Target");
        Assert.Equal("LoadExchangeResponse", (string)(await LoadAsync(exchange))["messageType"]);
        // A subset check, because the target can hold other elements beside the nine loaded ones.
        Assert.Subset((await ElementsAsync()).ToHashSet(), new HashSet<string> { "Door 1", "Door 2", "Wall 1", "Wall 2", "Wall 3", "Wall 4", "Window 1", "Window 2", "Window 3" });
        // In the new document, the single listed exchange is the one that was loaded, and it is
        // flagged as read.
        Assert.True((bool)(await ListAsync()).Single()["isExchangeFromRead"]);
    }

    [Fact]
    public async Task Load_AsFamily_SavesTheFamilyNextToTheProject_AndPlacesIt()
    {
        await OpenCopyAsync("FamilySource");
        var exchange = await CreateFromViewAsync("As family");
        await Host.DoAsync("new FamilyTarget");
        // The placement option is set on the load form and committed before the load, so the load
        // uses it.
        await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = LoadForm });
        await InputAsync(LoadForm, "placement-options-selector", "selector", "selected", new JsonArray("LoadAsFamily"));
        await Ui.RequestAsync("HandleFormSubmissionRequest", new() { ["formId"] = LoadForm, ["commit"] = true });
        Assert.Equal("LoadExchangeResponse", (string)(await LoadAsync(exchange))["messageType"]);
        // The family file is named after the exchange and saved in the folder that holds the
        // project copies.
        Assert.True(File.Exists(Path.Combine(fixture.Folder, "As family.rfa")));
        Assert.Contains("As family", await ElementsAsync());
        // The family holds each of the exchange's walls, doors and windows once: nine imports, each with its own box.
        var imports = ((JsonArray)JsonNode.Parse(File.ReadAllText(Path.Combine(fixture.Folder, "As family.rfa")))["elements"])
            .Where(e => (string)e["category"] == "OST_ImportObjectStyles").Select(e => e["min"].ToJsonString() + e["max"].ToJsonString()).ToList();
        Assert.Equal(9, imports.Count);
        Assert.Equal(9, imports.Distinct().Count());
    }

    [Fact]
    public async Task Delete_ForgetsTheExchange_AndKeepsTheModel()
    {
        await OpenCopyAsync("Deleting");
        var exchange = await CreateFromViewAsync("To delete");
        // The delete reply carries a boolean "value"; true means the exchange was deleted.
        Assert.True((bool)(await Ui.RequestAsync("DeleteExchangesRequest", new() { ["params"] = new JsonArray(exchange.DeepClone()) }))["value"]);
        Assert.Empty(await ListAsync());
        Assert.Contains("Wall 1", await ElementsAsync());
    }

    [Fact]
    public async Task AListedExchange_UpdatedFromAnotherDocument_IsMarkedAsUpdatedInTheUi()
    {
        // The source document is kept so it can be reopened by path after the load.
        var source = await OpenCopyAsync("Publishing");
        var exchange = await CreateFromViewAsync("Published");
        await Host.DoAsync("new Subscribing");
        // Loading and then listing make the exchange known to the UI. The event queue is cleared
        // afterwards, so the MarkExchangesAsUpdated event has to come from the update.
        await LoadAsync(exchange);
        await ListAsync();
        Ui.Events.Clear();

        // Reopening the source makes it the active document again, so the move and the update act
        // on it.
        await Host.OpenAsync(source.PathName);
        await Host.DoAsync("move Wall 1 0 2 0");
        await Host.DoAsync("save");
        Assert.Equal("UpdateExchangeResponse", (string)(await Ui.RequestAsync("UpdateExchangeRequest", new() { ["params"] = exchange.DeepClone() }))["messageType"]);
        // The event must name exactly this exchange's id and no other.
        await Ui.EventAsync("MarkExchangesAsUpdated", e => ((JsonArray)e["exchangeIds"]).Select(id => (string)id).SequenceEqual(new[] { (string)exchange["exchangeID"] }));
    }

    [Fact]
    public async Task SelectHideAndUnhide_ActOnTheLoadedElements_AndUnloadRemovesThem()
    {
        await OpenCopyAsync("Exchanging");
        var exchange = await CreateFromViewAsync("Loaded");
        await Host.DoAsync("new Loading");
        await LoadAsync(exchange);
        var ids = new JsonArray((string)exchange["exchangeID"]);
        // Counts the non-type elements visible in the active document's first 3D view.
        Task<int> ShownAsync() => Host.OnMainThreadAsync(() =>
        {
            var view = new FilteredElementCollector(Host.ActiveDocument).OfClass(typeof(View3D)).First();
            return new FilteredElementCollector(Host.ActiveDocument, view.Id).WhereElementIsNotElementType().Count();
        });

        // Selecting by exchange id selects the ten elements the load created.
        Assert.True((bool)(await Ui.RequestAsync("SelectElementsRequest", new() { ["exchangeIds"] = ids.DeepClone() }))["value"]);
        Assert.Equal(10, (await Host.OnMainThreadAsync(() => new Autodesk.Revit.UI.UIDocument(Host.ActiveDocument).Selection.GetElementIds())).Count);
        var shown = await ShownAsync();
        await Ui.RequestAsync("SetExchangeVisibilityRequest", new() { ["exchangeIds"] = ids.DeepClone(), ["visible"] = false });
        // Hiding removes exactly those ten from the view, and showing them again restores the
        // count.
        Assert.Equal(shown - 10, await ShownAsync());
        await Ui.RequestAsync("SetExchangeVisibilityRequest", new() { ["exchangeIds"] = ids.DeepClone(), ["visible"] = true });
        Assert.Equal(shown, await ShownAsync());

        var listed = (JsonObject)(await ListAsync()).Single();
        // The unload is sent with the listed entry, not with the create reply.
        await Ui.RequestAsync("UnloadExchangesRequest", new() { ["params"] = new JsonArray(listed.DeepClone()) });
        Assert.DoesNotContain("Wall 1", await ElementsAsync());
    }

    [Fact]
    public async Task AutoSavePrompt_TakesTheTestHarnessAnswer()
    {
        var document = await OpenCopyAsync("Unsaved");
        await Host.DoAsync("move Wall 2 1 0 0");
        // The connector API is reached through the plug-in's statics, the same way the first test
        // checks it.
        var connectorApi = ((ConnectorDefaults)((Autodesk.DataExchange.Client)PluginEntry._connectorRevitModel.Client).SDKOptions).ConnectorAPI;
        await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = CreateForm });
        await FilterAsync("filter-by-none");

        // Queues the answer the save dialog would give. SaveAs false refuses the save, so the
        // create fails and the document stays modified.
        connectorApi.AddSuppressUIArgs(new SaveRevitDocumentDialogUIArgs { SaveAs = false });
        Assert.Contains("the file was not saved", (string)(await CreateAsync("Not saved"))["message"]);
        Assert.True(document.IsModified);

        // SaveAs true saves the file: its text now holds the moved wall and the document is no
        // longer modified.
        connectorApi.AddSuppressUIArgs(new SaveRevitDocumentDialogUIArgs { SaveAs = true });
        Assert.Equal("CreateExchangeResponse", (string)(await CreateAsync("Saved"))["messageType"]);
        Assert.Contains("\"Wall 2\"", File.ReadAllText(document.PathName));
        Assert.False(document.IsModified);
    }

    [Fact]
    public async Task DocumentAndViewChanges_ReachTheUi()
    {
        await OpenCopyAsync("Tracked");
        // Waits for the name suggested when the copy opened in its {3D} view, before the view is
        // switched.
        await Ui.EventAsync("SetExchangeName", e => (string)e["exchangeName"] == "{3D} (Current View)");
        Ui.Events.Clear();
        // Switching the active view invalidates the create form and sends a new suggested name.
        await Host.DoAsync("view Level 1");
        Assert.Equal("advanced-create-options", (string)(await Ui.EventAsync("InvalidateCustomForm"))["formId"]);
        await Ui.EventAsync("SetExchangeName", e => (string)e["exchangeName"] == "{3D}");
        // A new document sends its name to the UI and makes it refresh the exchange list.
        await Host.DoAsync("new Tracked2");
        Assert.Equal("Tracked2", (string)(await Ui.EventAsync("SetDocumentName", e => (string)e["documentName"] == "Tracked2"))["documentName"]);
        await Ui.EventAsync("RefreshExchangeList");
    }

    [Fact]
    public async Task AnAdpEvent_OfEachOperation_ReachesTheHost()
    {
        await OpenCopyAsync("Measured");
        // Drains the payloads from earlier tests and from the open, so Assert.Single sees only the
        // create's payload.
        while (fixture.AdpData.TryDequeue(out _))
        {
        }

        var exchange = await CreateFromViewAsync("Measured");
        var create = Assert.Single(fixture.AdpData);
        Assert.Contains("\"name\":\"Create\"", create);
        Assert.Contains("\"Rvt.Attr.ProcessStatus\":\"Success\"", create);
        Assert.Contains((string)exchange["exchangeID"], create);
        Assert.DoesNotContain("Exchange.1.", create);
    }

    [Fact]
    public async Task AReadOnlyDocument_IsRefused()
    {
        var path = Path.Combine(fixture.Folder, "ReadOnly.rvt");
        File.WriteAllText(path, Host.SampleModel);
        // Leaves only user read permission. File.SetUnixFileMode works only on Unix-like systems.
        File.SetUnixFileMode(path, UnixFileMode.UserRead);
        await Host.OpenAsync(path);
        await Ui.RequestAsync("GetCustomFormRequest", new() { ["formId"] = CreateForm });
        Assert.Contains("read-only file", (string)(await CreateAsync("Refused"))["message"]);
        // The refused create must leave no exchange in the list.
        Assert.Empty(await ListAsync());
    }
}

/// <summary>The connector UI's end of the bridge's WebSocket: requests answered by messageId; host events kept in order.</summary>
public sealed class Ui
{
    /// <summary>
    /// Requests waiting for a reply, keyed by messageId. Receive removes an entry when its reply
    /// arrives.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonObject>> waiting = new();
    private readonly BridgeConnection bridge;
    /// <summary>
    /// Incremented with Interlocked so ids stay unique even when requests are sent from several
    /// threads: test-1, test-2 and so on.
    /// </summary>
    private int lastId;

    private Ui(string connectionString)
    {
        bridge = new BridgeConnection(connectionString);
    }

    public ConcurrentQueue<JsonObject> Events { get; } = new();

    public static async Task<Ui> ConnectAsync(string connectionString)
    {
        var ui = new Ui(connectionString);
        await ui.bridge.ConnectAsync();
        // The receive loop runs on the thread pool and is not awaited, so it keeps going for as
        // long as the connection lasts.
        _ = Task.Run(() => ui.bridge.ReceiveAsync(ui.Receive));
        return ui;
    }

    public async Task<JsonObject> RequestAsync(string messageType, JsonObject request)
    {
        var id = "test-" + Interlocked.Increment(ref lastId);
        request["messageType"] = messageType;
        request["messageId"] = id;
        // Registered before sending, so a quick reply always finds its entry instead of being
        // filed as an event. RunContinuationsAsynchronously keeps the test's continuation from
        // running inline on the receive loop.
        var answer = waiting[id] = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
        await bridge.SendAsync(request);
        // Throws TimeoutException after 60 s; the entry then stays in the waiting map.
        return await answer.Task.WaitAsync(TimeSpan.FromSeconds(60));
    }

    /// <summary>The first host event of that type (and match) received; waits for it.</summary>
    public async Task<JsonObject> EventAsync(string messageType, Func<JsonObject, bool> match = null)
    {
        // Polls every 50 ms and fails after 30 s. A matching event is not removed, so later calls
        // keep returning the same event until the queue is cleared.
        for (int waited = 0; ; waited += 50)
        {
            var found = Events.FirstOrDefault(e => (string)e["messageType"] == messageType && (match == null || match(e)));
            if (found != null)
            {
                return found;
            }

            Assert.True(waited < 30000, "no " + messageType);
            await Task.Delay(50);
        }
    }

    private void Receive(JsonObject message)
    {
        // A message with no messageId uses the empty key, which no request uses, so it becomes an
        // event. A reply whose id is not waiting also becomes an event.
        if (waiting.TryRemove((string)message["messageId"] ?? string.Empty, out var answer))
        {
            answer.TrySetResult(message);
        }
        else
        {
            Events.Enqueue(message);
        }
    }
}

internal static class ExchangeJson
{
    /// <summary>
    /// Parses the text after the last '=' in fileVersionId, so "...=3" gives 3. If there is no '=',
    /// the whole string is parsed.
    /// </summary>
    public static int GetExchangeVersion(this JsonObject exchange) => int.Parse(((string)exchange["fileVersionId"]).Split('=').Last());
}
