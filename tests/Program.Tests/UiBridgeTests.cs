/*
 * Integration tests that start the interop bridge the way a connector does and then drive it over
 * its WebSocket as the UI would. StartBridgeAsync builds the options and creates the bridge, and
 * it captures the connection string from ServerStateChanged. ConnectAsync opens a UiClient on that
 * string, so it must run after StartBridgeAsync. Each test sends JSON requests and checks the
 * answers, the host events, and the calls that ConnectorModel, CreateForm and Invoker record.
 * DisposeAsync destroys the bridge while the UiClient answers the close, then deletes the logged
 * config files and the temp root.
 */
using System.Net.WebSockets;
using System.Text;
using Autodesk.DataExchange;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Interface;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using Autodesk.DataExchange.UI.Core;
using Autodesk.DataExchange.UI.Core.Enums;
using Autodesk.DataExchange.UI.Core.Interfaces;
using Autodesk.DataExchange.UI.CustomForm;
using Autodesk.DataExchange.UI.CustomForm.Descriptors;
using Autodesk.DataExchange.UI.CustomForm.Enums;
using Autodesk.DataExchange.UI.CustomForm.Interfaces;
using Autodesk.DataExchange.UI.TestHarness;
using Newtonsoft.Json.Linq;

namespace Program.Tests;

// The UI bridge (011) as a connector sets it up, with a UI connected to its WebSocket as the UI process connects.
[Collection("Data Exchange service")]
public class UiBridgeTests : IAsyncLifetime
{
    /// <summary>
    /// Two elements in the service's JSON form, with ids w1 and d1. Uploads and the tests' direct
    /// puts write them, and an import of them is recorded as "import Wall 1,Door 1".
    /// </summary>
    private const string Elements = "{\"elements\":[{\"id\":\"w1\",\"name\":\"Wall 1\",\"category\":\"Walls\"},{\"id\":\"d1\",\"name\":\"Door 1\",\"category\":\"Doors\"}]}";

    private readonly DataExchangeServiceFixture service;
    /// <summary>
    /// A fresh GUID gives every test instance its own connector root. The HostRequests test expects
    /// the log folder under it, and DisposeAsync deletes the whole tree.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "dx-bridge-" + Guid.NewGuid().ToString("N"));
    private readonly Client client;
    private readonly ConnectorModel model;
    private readonly Invoker invoker = new();
    private readonly RecordingLogger logger = new();
    /// <summary>
    /// Filled from ClientStateChanged under a lock, because the event can be raised off the test's
    /// thread. A full connect-then-close cycle leaves it as [true, false].
    /// </summary>
    private readonly List<bool> clientStates = new();
    /// <summary>
    /// Stays null until StartBridgeAsync runs. A test that destroys the bridge itself sets it back
    /// to null, so DisposeAsync does not destroy it a second time.
    /// </summary>
    private IInteropBridge bridge;
    private string connectionString;
    private UiClient ui;

    public UiBridgeTests(DataExchangeServiceFixture service)
    {
        this.service = service;
        // The connector name and version given here reach the bridge through
        // InteropBridgeOptions.FromClient. Version 1.0.0 is what the update check compares against
        // the host's 1.2.0.
        client = new Client(new SDKOptionsDefaultSetup
        {
            ConnectorRootPath = root, ConnectorName = "Test Connector", ConnectorVersion = "1.0.0", HostApplicationName = "Test Host", HostApplicationVersion = "1"
        });
        // The model gets the service fixture so that UpdateExchangeAsync can write elements
        // straight into the service.
        model = new ConnectorModel(client, service);
    }

    /// <summary>
    /// Nothing starts here, because some tests change PATH or environment variables before the
    /// bridge starts.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (bridge != null)
        {
            // The UI answers the bridge's closing of the connection.
            var destroying = bridge.DestroyAsync();
            // ui stays null in tests that never open a UiClient, such as the launched-UI and
            // ConnectorAPI tests. In those tests only the destroy is awaited.
            if (ui != null) await ui.AnswerCloseAsync();
            await destroying;
        }
        // InitializeAsync logs each config file it uses under its own method name as the source.
        // Every path after the prefix is deleted, and those paths need not lie under root.
        foreach (var line in logger.Lines(nameof(IInteropBridge.InitializeAsync)).Where(l => l.StartsWith("Config file path: ")))
        {
            File.Delete(line.Substring("Config file path: ".Length));
        }
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

    // What a connector does: options from its client, its exchange model, invoker, forms and host data.
    private async Task StartBridgeAsync(double updateCheckFrequency = 0)
    {
        // The options start from the client's connector settings. The test's own model, invoker,
        // logger, form factory and host data provider are then set on top.
        var options = InteropBridgeOptions.FromClient(client);
        options.Exchange = model;
        options.Invoker = invoker;
        options.Logger = logger;
        options.CustomFormFactory = new Forms(model.Calls);
        options.HostDataProvider = new HostData();
        // A value of 0 is passed through as given. The poller test passes 0.005 to get frequent
        // update checks.
        options.UpdateCheckFrequency = updateCheckFrequency;
        bridge = InteropBridgeFactory.Create(options);
        // ConnectAsync reads the connection string captured here.
        bridge.ServerStateChanged += (s, e) => connectionString = e.ConnectionString;
        bridge.ClientStateChanged += (s, e) => { lock (clientStates) clientStates.Add(e.IsConnected); };
        await bridge.InitializeAsync();
    }

    /// <summary>
    /// The client is also stored in ui, so that DisposeAsync can answer the bridge's close on it.
    /// </summary>
    private async Task<UiClient> ConnectAsync() => ui = await UiClient.ConnectAsync(connectionString);

    /// <summary>
    /// Polls the condition every 100 ms and fails once 300 delays have been waited. For example, a
    /// condition that stays false through the 300th delay makes waited reach 30000, and the next
    /// check asserts. The limit counts delays, not time spent inside condition.
    /// </summary>
    private static async Task WaitUntilAsync(Func<bool> condition, string what)
    {
        for (var waited = 0; !condition(); waited += 100)
        {
            Assert.True(waited < 30000, "timed out waiting for " + what);
            await Task.Delay(100);
        }
    }

    [Fact]
    public async Task LaunchedUi_Connects_GetsTheHostEvents_AndDestroyClosesIt()
    {
        // This test uses the real UI process started by LaunchConnectorUiAsync rather than a
        // UiClient.
        await StartBridgeAsync();

        await bridge.LaunchConnectorUiAsync();
        await WaitUntilAsync(() => bridge.ClientConnected, "the UI to connect");
        bridge.SetDocumentName("Tower.rvt");
        bridge.SendNotification("Saved", Severity.Success);

        // The UI's standard output goes to the connector's log: it shows what the UI received.
        await WaitUntilAsync(() => logger.Lines("adskdxui").Any(l => l.Contains("event SetDocumentName {\"documentName\":\"Tower.rvt\"}")), "SetDocumentName");
        await WaitUntilAsync(() => logger.Lines("adskdxui").Any(l => l.Contains("event SendNotification") && l.Contains("\"severity\":\"Success\"")), "SendNotification");
        // The UI process logs the mode it was started in, and readwrite matches the model's
        // BaseReadWriteExchangeModel base.
        Assert.Contains(logger.Lines("adskdxui"), l => l.StartsWith("mode readwrite"));
        await bridge.DestroyAsync();
        // The bridge is cleared, so DisposeAsync skips a second destroy.
        bridge = null;
        // The sequence must be exactly connected, then disconnected. A repeat or a missing state
        // fails the check.
        await WaitUntilAsync(() => { lock (clientStates) return clientStates.SequenceEqual(new[] { true, false }); }, "the UI to close");
    }

    [Fact]
    public async Task ExchangeRequests_CreateListUpdateAndDelete_GoThroughTheExchangeModel()
    {
        await StartBridgeAsync();
        await ConnectAsync();

        // params is a C# keyword, so @params serialises to the JSON property "params".
        var created = await ui.RequestAsync("CreateExchangeRequest", new
        {
            @params = new { exchangeName = "Walls", hubId = "local-hub", projectId = "b.local-project", folderId = "urn:adsk.wipprod:fs.folder:co.local-project-files" }
        });
        var exchange = (JObject)created["exchange"];
        Assert.Equal("CreateExchangeResponse", (string)created["messageType"]);
        Assert.Equal("Local Project", (string)exchange["projectName"]);
        // Creating through the UI reaches the model's UpdateExchangeAsync, which is the only place
        // that records "upload".
        Assert.Contains("upload Walls", model.Calls);
        await ui.WaitForNotificationAsync("Created exchange \"Walls\".");

        var listed = await ui.RequestAsync("GetExchangesRequest", new { filter = new { } });
        // GetExchangesAsync ignores the filter and returns the held exchanges. Only the one just
        // created is listed.
        Assert.Equal(new[] { "Walls" }, listed["exchanges"].Select(e => (string)e["exchangeTitle"]));
        var identifier = new { exchangeId = (string)exchange["exchangeID"], collectionId = (string)exchange["collectionID"] };
        var read = await ui.RequestAsync("GetExchangesRequest", new { identifier });
        // GetExchangeVersion reads the version from the file version id. Create plus the one
        // upload gives 2, and the update's further put gives 3.
        Assert.Equal(2, new DataExchange { FileVersionId = (string)read["exchanges"][0]["fileVersionId"] }.GetExchangeVersion());

        var updated = await ui.RequestAsync("UpdateExchangeRequest", new { @params = read["exchanges"][0] });
        Assert.Equal(3, new DataExchange { FileVersionId = (string)updated["exchange"]["fileVersionId"] }.GetExchangeVersion());

        var deleted = await ui.RequestAsync("DeleteExchangesRequest", new { @params = new[] { updated["exchange"] } });
        Assert.True((bool)deleted["value"]);
        Assert.Empty(model.GetCachedExchanges());
        // After the delete, reading the same identifier is answered with an error response rather
        // than an empty list.
        var gone = await ui.RequestAsync("GetExchangesRequest", new { identifier });
        Assert.Equal("ExceptionThrownResponse", (string)gone["messageType"]);
    }

    [Fact]
    public async Task ReadRequests_LoadGetLatestSelectHideAndUnload_GoThroughTheExchangeModel()
    {
        await StartBridgeAsync();
        await ConnectAsync();
        // The exchange is created through the model, not the UI. AfterCreateExchange puts it in
        // held, and the put that follows gives it elements.
        var exchange = await model.CreateExchangeAsync(new ExchangeInput
        {
            ExchangeTitle = "Stairs", HubId = "local-hub", ProjectID = "b.local-project", FolderID = "urn:adsk.wipprod:fs.folder:co.local-project-files"
        });
        await service.PutElementsAsync(exchange.CollectionID, exchange.ExchangeID, Elements);
        var identifier = new { exchangeId = exchange.ExchangeID, collectionId = exchange.CollectionID };

        // Loading runs the GetLatestExchangeDetails handler, which records the imported element
        // names.
        var loaded = await ui.RequestAsync("LoadExchangeRequest", new { identifier });
        Assert.Equal("LoadExchangeResponse", (string)loaded["messageType"]);
        Assert.Equal("import Wall 1,Door 1", model.Calls.Last());
        var categories = await ui.RequestAsync("GetExchangeCategoriesRequest", new { identifier });
        Assert.Equal(new[] { "Walls", "Doors" }, categories["categories"].Select(c => (string)c));

        // This snapshot carries the file version at load time. It is sent twice, so the second
        // request sees it as outdated once new elements are put.
        var held = JObject.FromObject(model.GetCachedExchanges().Single());
        await ui.RequestAsync("GetLatestExchangeRequest", new { @params = held });
        // Right after the load, the held version matches the service's version, so no import runs
        // and the UI is only notified.
        await ui.WaitForNotificationAsync("No changes found in exchange \"Stairs\".");
        await service.PutElementsAsync(exchange.CollectionID, exchange.ExchangeID, "{\"elements\":[{\"id\":\"s1\",\"name\":\"Stair 1\"}]}");
        // The stale snapshot now triggers a fresh import of the single new element, and the
        // version rises to 3.
        var latest = await ui.RequestAsync("GetLatestExchangeRequest", new { @params = held });
        Assert.Equal("import Stair 1", model.Calls.Last());
        Assert.Equal(3, new DataExchange { FileVersionId = (string)latest["exchange"]["fileVersionId"] }.GetExchangeVersion());

        await ui.RequestAsync("SelectElementsRequest", new { exchangeIds = new[] { exchange.ExchangeID } });
        await ui.RequestAsync("SetExchangeVisibilityRequest", new { exchangeIds = new[] { exchange.ExchangeID }, visible = false });
        Assert.Equal(new[] { "select " + exchange.ExchangeID, "visible False " + exchange.ExchangeID }, model.Calls.TakeLast(2));
        // The unload sends the held exchange again, so the handler removes it by id and returns
        // its name.
        var unloaded = await ui.RequestAsync("UnloadExchangesRequest", new { @params = new[] { JObject.FromObject(model.GetCachedExchanges().Single()) } });
        Assert.Equal(new[] { "Stairs" }, unloaded["exchangeNames"].Select(n => (string)n));
        Assert.Empty(model.GetCachedExchanges());
    }

    [Fact]
    public async Task HostRequests_AreAnswered_AndTheUiReportsBack()
    {
        var opened = Path.Combine(root, "opened.txt");
        var bin = Path.Combine(root, "bin");
        Directory.CreateDirectory(bin);
        // The desktop's opener: records what it is asked to open.
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> '{opened}'\n");
        // Without the execute bit the script could not run. SetUnixFileMode works only on
        // Unix-like systems.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        var operations = new List<ExchangeOperationType>();
        try
        {
            await StartBridgeAsync();
            bridge.ExchangeOperationCompleted += (s, e) => operations.Add(e.OperationType);
            await ConnectAsync();
            var exchange = JObject.FromObject(new DataExchange
            {
                ExchangeID = "e1", ProjectURN = "b.local-project", FolderURN = "urn:folder", FileURN = "urn:adsk.wipprod:dm.lineage:e1"
            });

            Assert.Equal("local-user-" + Environment.UserName, (string)(await ui.RequestAsync("GetAccessTokenRequest"))["accessToken"]);
            Assert.Equal("Level 1 (Current View)", (string)(await ui.RequestAsync("GetExchangeNameRequest"))["exchangeName"]);
            // The host reports 1.2.0 and the client was set up as 1.0.0, so the connector counts
            // as outdated.
            var updates = await ui.RequestAsync("CheckConnectorUpdatesRequest");
            Assert.Equal("1.2.0", (string)updates["latestVersion"]["version"]);
            Assert.True((bool)updates["isVersionOutdated"]);
            var steps = await ui.RequestAsync("GetProgressStepsRequest", new { operation = "createExchange" });
            Assert.Equal(new[] { "TranslateModel", "UploadModelData", "FinalizeExchange" }, steps["progressSteps"].Select(s => (string)s["id"]));
            var link = (string)(await ui.RequestAsync("GetExchangeLinkRequest", new { @params = exchange }))["url"];
            // The project id is used without its "b." prefix, and the folder and file URNs are
            // percent-encoded, with ':' written as %3A.
            Assert.Equal("https://acc.autodesk.com/docs/files/projects/local-project?folderUrn=urn%3Afolder&entityId=urn%3Aadsk.wipprod%3Adm.lineage%3Ae1", link);
            Assert.True((bool)(await ui.RequestAsync("ViewExchangeOnWebRequest", new { @params = exchange }))["value"]);
            Assert.True((bool)(await ui.RequestAsync("ShowLogFileRequest"))["value"]);
            // Two lines are expected: the exchange link from ViewExchangeOnWeb, then the logs
            // folder from ShowLogFile, in that order.
            await WaitUntilAsync(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2, "the opener");
            Assert.Equal(new[] { link, Path.Combine(root, "logs") }, File.ReadAllLines(opened));
            Assert.Equal("", (string)(await ui.RequestAsync("GetExchangeThumbnailUrlRequest", new { projectId = "b.local-project", exchangeId = "e1" }))["url"]);

            await ui.RequestAsync("SetUiWindowHandleRequest", new { windowHandle = 4242 });
            Assert.Equal((nint)4242, bridge.UiWindowHandle);
            // The token is taken before the cancel request, so the check shows that the request
            // cancels a token already handed out.
            var token = model.GetCancellationToken();
            await ui.RequestAsync("CancelOperationRequest");
            Assert.True(token.IsCancellationRequested);
            // A completion for LoadExchangeRequest is raised on the bridge as an
            // ExchangeOperationCompleted event of type Load.
            await ui.RequestAsync("ExchangeOperationCompletedRequest", new { requestMessageType = "LoadExchangeRequest", succeeded = true });
            await WaitUntilAsync(() => operations.Count == 1, "ExchangeOperationCompleted");
            Assert.Equal(ExchangeOperationType.Load, operations[0]);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public async Task CustomForm_IsBuilt_TakesInputs_ServesContent_AndIsSubmitted()
    {
        await StartBridgeAsync();
        await ConnectAsync();
        var formId = CustomFormId.AdvancedCreateOptions;

        // The form starts with no view chosen, so CreateForm.IsReadyToCommit is false.
        var form = await ui.RequestAsync("GetCustomFormRequest", new { formId });
        Assert.False((bool)form["isReadyToCommit"]);
        var view = (JObject)form["inputs"].Single(i => (string)i["id"] == "view-selector");
        Assert.Equal("selector", (string)view["type"]);
        view["selected"] = new JArray("v2");
        // Validating runs HandleInputUpdatedCoreAsync, which stores "v2" as the view. The returned
        // inputs are rebuilt from that state, so the form becomes ready.
        var validated = await ui.RequestAsync("ValidateInputRequest", new { formId, input = view });
        Assert.True((bool)validated["accepted"]);
        Assert.True((bool)validated["isReadyToCommit"]);
        Assert.Equal("v2", (string)validated["inputs"][0]["selected"][0]);
        // checked is a C# keyword, so @checked serialises as "checked". The checkbox sets rooms to
        // true.
        var rooms = new { id = "export-selector", type = "checkbox", @checked = true };
        await ui.RequestAsync("ValidateInputRequest", new { formId, input = rooms });
        var content = await ui.RequestAsync("GetCustomInputContentRequest", new { formId, inputId = "thumbnail-viewer" });
        Assert.Equal("Png", (string)content["mimeType"]);
        Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, Convert.FromBase64String((string)content["content"]));
        var invalidated = await ui.RequestAsync("InvalidateFormRequest", new { formId });
        // Index 1 is the export-selector checkbox, because GetInputFieldsCoreAsync lists the view
        // selector first.
        Assert.True((bool)invalidated["inputs"][1]["checked"]);

        await ui.RequestAsync("HandleFormSubmissionRequest", new { formId, commit = true });
        Assert.Equal("submitted v2 rooms True", model.Calls.Last());
        await ui.RequestAsync("DestroyCustomFormRequest", new { formId });
        // Once the form is destroyed, its id is unknown and any further request for it gets an
        // error response.
        Assert.Equal("ExceptionThrownResponse", (string)(await ui.RequestAsync("InvalidateFormRequest", new { formId }))["messageType"]);
    }

    [Fact]
    public async Task FailedRequests_AreAnsweredWithExceptionThrownResponse()
    {
        await StartBridgeAsync();
        await ConnectAsync();

        var unknown = await ui.RequestAsync("NoSuchRequest", new { x = 1 });
        Assert.Equal("ExceptionThrownResponse", (string)unknown["messageType"]);
        Assert.Equal("No handler found for message type: NoSuchRequest", (string)unknown["message"]);

        // The exchange id "none" does not exist in the service, so the load fails with the SDK's
        // exchange operation exception.
        var missing = await ui.RequestAsync("LoadExchangeRequest", new { identifier = new { exchangeId = "none", collectionId = "co.b.local-project" } });
        Assert.Equal(typeof(ExchangeOperationException).FullName, (string)missing["exceptionFullName"]);

        // A command while the host's main thread does not answer.
        invoker.Busy = true;
        var busy = await ui.RequestAsync("SelectElementsRequest", new { exchangeIds = new[] { "e1" } });
        Assert.Equal("Autodesk.DataExchange.Exceptions.HostBusyException", (string)busy["exceptionFullName"]);
        // The select never reached the model, so no call was recorded.
        Assert.Empty(model.Calls);
    }

    [Fact]
    public async Task Poller_TellsTheUi_WhenAHeldExchangeGetsANewerVersion()
    {
        // The feature flag is set before the bridge starts and is cleared in finally, so later
        // tests run without it.
        Environment.SetEnvironmentVariable("DATAEXCHANGE_FEATURE_FLAGS", "enable-exchange-updates-background-refresh");
        try
        {
            // The exchange is created before the bridge starts, so the bridge's poller finds it
            // already held.
            var exchange = await model.CreateExchangeAsync(new ExchangeInput
            {
                ExchangeTitle = "Facade", HubId = "local-hub", HubRegion = "US", ProjectID = "b.local-project", FolderID = "urn:adsk.wipprod:fs.folder:co.local-project-files"
            });
            await StartBridgeAsync(updateCheckFrequency: 0.005);
            await ConnectAsync();
            await bridge.LaunchConnectorUiAsync();

            // This put gives the held exchange a newer version than the one recorded at creation,
            // which the poller reports to the UI.
            await service.PutElementsAsync(exchange.CollectionID, exchange.ExchangeID, Elements);

            var marked = await ui.WaitForEventAsync("MarkExchangesAsUpdated");
            Assert.Equal(new[] { exchange.ExchangeID }, marked["exchangeIds"].Select(id => (string)id));
            await ui.WaitForNotificationAsync("Exchange \"Facade\" has a newer version.");
        }
        finally
        {
            Environment.SetEnvironmentVariable("DATAEXCHANGE_FEATURE_FLAGS", null);
        }
    }

    [Fact]
    public async Task ConnectorApi_CreatesAndLoadsExchanges_ThroughTheHandlers()
    {
        await StartBridgeAsync();
        // ConnectorAPI sends requests through the bridge's own handlers, with no WebSocket client
        // involved.
        var api = new ConnectorAPI(bridge);

        var created = await api.CreateExchangeAsync("Harness", "urn:adsk.wipprod:fs.folder:co.local-project-files", "b.local-project", "local-hub");
        var loaded = await api.LoadExchangeAsync(new DataExchangeIdentifier { ExchangeId = created.ExchangeID, CollectionId = created.ContainerID });

        // The fixture's service stores each exchange under its container and exchange ids.
        Assert.True(File.Exists(Path.Combine(service.Service.DataFolder, created.ContainerID, created.ExchangeID, "exchange.json")));
        Assert.Equal("Harness", loaded.Name);
        // Create records the upload and load records the import, and nothing else reaches the
        // model.
        Assert.Equal(new[] { "upload Harness", "import Wall 1,Door 1" }, model.Calls);
        await Assert.ThrowsAsync<ExchangeOperationException>(() => api.LoadExchangeAsync(new DataExchangeIdentifier { ExchangeId = "none", CollectionId = created.ContainerID }));
    }

    // A connector's exchange model: the host's document holds the exchanges it created or loaded; an upload writes
    // two elements, an import reads the elements.
    private class ConnectorModel : BaseReadWriteExchangeModel
    {
        /// <summary>
        /// The exchanges "in the host's document". Every access locks the list, because handlers
        /// can run on other threads.
        /// </summary>
        private readonly List<DataExchange> held = new();
        private readonly DataExchangeServiceFixture service;

        public ConnectorModel(Client client, DataExchangeServiceFixture service) : base(client)
        {
            this.service = service;
            // Exchanges created through the SDK are held as soon as they are created.
            AfterCreateExchange += (s, e) => { lock (held) held.Add(e.DataExchange); };
            // Loads and get-latest requests both reach this handler. It reads the current
            // elements, records their names, takes the service's current file version, and marks
            // the held exchange as one that was read.
            GetLatestExchangeDetails += async args =>
            {
                var item = args.ExchangeItem;
                var id = new DataExchangeIdentifier { CollectionId = item.ContainerID, ExchangeId = item.ExchangeID };
                var data = await client.GetElementDataModelAsync(id, args.CancellationToken);
                Calls.Add("import " + string.Join(",", data.Value.Elements.Select(e => e.Name)));
                item.FileVersion = (await client.GetExchangeDetailsAsync(id)).Value.FileVersionUrn;
                Hold(item).IsExchangeFromRead = true;
            };
        }

        public List<string> Calls { get; } = new();

        /// <summary>
        /// Finds the held exchange with the same id, or adds a new one. It then updates that
        /// exchange from the item with FromExchangeItem and returns the result.
        /// </summary>
        private DataExchange Hold(ExchangeItem item)
        {
            lock (held)
            {
                var exchange = held.Find(e => e.ExchangeID == item.ExchangeID);
                if (exchange == null) held.Add(exchange = new DataExchange());
                return exchange.FromExchangeItem(item);
            }
        }

        public override List<DataExchange> GetCachedExchanges()
        {
            // Returns a copy, so callers can enumerate it while handlers change held.
            lock (held) return held.ToList();
        }

        public override Task<List<DataExchange>> GetExchangesAsync(ExchangeSearchFilter exchangeSearchFilter) => Task.FromResult(GetCachedExchanges());

        public override async Task UpdateExchangeAsync(ExchangeItem exchangeItem, CancellationToken cancellationToken = default)
        {
            // The same two elements are always written, whatever the item contains. Each call
            // therefore adds a version.
            await service.PutElementsAsync(exchangeItem.ContainerID, exchangeItem.ExchangeID, Elements);
            // After the put, the item's file version is refreshed from the service before the item
            // is held.
            var details = await Client.GetExchangeDetailsAsync(new DataExchangeIdentifier { CollectionId = exchangeItem.ContainerID, ExchangeId = exchangeItem.ExchangeID });
            exchangeItem.FileVersion = details.Value.FileVersionUrn;
            Hold(exchangeItem);
            Calls.Add("upload " + exchangeItem.Name);
        }

        public override Task<bool> DeleteExchangeAsync(ExchangeItem exchangeItem)
        {
            // Removes by id and always reports success, even when no exchange with that id is
            // held.
            lock (held) held.RemoveAll(e => e.ExchangeID == exchangeItem.ExchangeID);
            return Task.FromResult(true);
        }

        public override Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges)
        {
            lock (held) held.RemoveAll(e => exchanges.Any(x => x.ExchangeID == e.ExchangeID));
            // The names come from the request list, not from held, so items that were never held
            // are named too.
            return Task.FromResult(exchanges.Select(e => e.Name));
        }

        /// <summary>
        /// Selection and visibility only record the call, with the ids joined by commas.
        /// </summary>
        public override Task<bool> SelectElementsAsync(List<string> exchangeIds)
        {
            Calls.Add("select " + string.Join(",", exchangeIds));
            return Task.FromResult(true);
        }

        public override Task<bool> SetExchangeVisibilityAsync(List<string> exchangeIds, bool visible)
        {
            Calls.Add($"visible {visible} " + string.Join(",", exchangeIds));
            return Task.FromResult(true);
        }
    }

    // The host's main thread; a busy one never gets to the work it is given.
    private class Invoker : IMainThreadInvoker
    {
        public bool Busy { get; set; }

        /// <summary>
        /// A new TaskCompletionSource's task never completes, so func is never called while Busy is
        /// set.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<Task<T>> func) => Busy ? new TaskCompletionSource<T>().Task : func();
    }

    private class HostData : BaseHostDataProvider
    {
        public override Task<string> GetExchangeNameAsync() => Task.FromResult("Level 1 (Current View)");

        public override Task<ConnectorVersionInfo> GetLatestConnectorVersionAsync() => Task.FromResult(new ConnectorVersionInfo
        {
            Name = "Test Connector", Version = "1.2.0", DownloadUrl = "https://example.invalid/connector-1.2.0"
        });
    }

    private class Forms(List<string> calls) : BaseCustomFormFactory
    {
        /// <summary>
        /// Only the advanced create options form exists. Any other id gives a null form.
        /// </summary>
        protected override Task<ICustomForm> CreateCore(string formId) =>
            Task.FromResult<ICustomForm>(formId == CustomFormId.AdvancedCreateOptions ? new CreateForm(formId, calls) : null);
    }

    // A create form: a view to choose (required) and a rooms checkbox; its thumbnail is PNG bytes.
    private class CreateForm(string formId, List<string> calls) : BaseCustomForm(formId)
    {
        /// <summary>
        /// The empty string means no view has been chosen yet. It is the state that IsReadyToCommit
        /// checks.
        /// </summary>
        private string view = string.Empty;
        private bool rooms;

        public override bool IsReadyToCommit => view.Length > 0;

        /// <summary>
        /// The descriptors are rebuilt from view and rooms on each call, so every answer reflects
        /// the latest validated input.
        /// </summary>
        protected override Task<IEnumerable<IInputDescriptor>> GetInputFieldsCoreAsync() => Task.FromResult<IEnumerable<IInputDescriptor>>(new IInputDescriptor[]
        {
            new SelectorDescriptor("view-selector") { Title = "View", Required = true, Selected = view.Length > 0 ? new() { view } : new(), Options = new() { new("v1", "{3D}"), new("v2", "Level 1") } },
            new CheckboxDescriptor("export-selector") { Title = "Export rooms", Checked = rooms }
        });

        /// <summary>
        /// Returns the same four bytes for any input id.
        /// </summary>
        protected override Task<CustomInputContent> GetInputContentCoreAsync(string inputId) =>
            Task.FromResult(new CustomInputContent(MimeType.Png, new byte[] { 0x89, 0x50, 0x4E, 0x47 }));

        protected override Task<bool> HandleInputUpdatedCoreAsync(IInputDescriptor descriptor)
        {
            // When the selection is empty, the view goes back to the empty string and the form
            // stops being ready.
            if (descriptor is SelectorDescriptor selector) view = selector.Selected.FirstOrDefault() ?? string.Empty;
            if (descriptor is CheckboxDescriptor checkbox) rooms = checkbox.Checked;
            return Task.FromResult(true);
        }

        protected override Task HandleFormSubmissionCoreAsync(bool commit)
        {
            calls.Add($"submitted {view} rooms {rooms}");
            return Task.CompletedTask;
        }
    }

    private class RecordingLogger : ILogger
    {
        private readonly List<(string Source, string Message)> lines = new();

        /// <summary>
        /// Returns a copy taken under the lock, so a test can poll it while the bridge keeps
        /// logging.
        /// </summary>
        public IEnumerable<string> Lines(string source)
        {
            lock (lines) return lines.Where(l => l.Source == source).Select(l => l.Message).ToList();
        }

        private void Add(string message, string source)
        {
            lock (lines) lines.Add((source, message));
        }

        public void Debug(string message, string source = null) => Add(message, source);
        public void Information(string message, string source = null) => Add(message, source);
        public void Warning(string message, string source = null) => Add(message, source);
        public void Error(string message, string source = null) => Add(message, source);
        /// <summary>
        /// Exceptions are stored with a null source, so Lines finds them only when asked for a null
        /// source.
        /// </summary>
        public void Error(Exception exception) => Add(exception.ToString(), null);
        public void SetDebugLogLevel() { }
    }

    // The UI's end of the WebSocket: JSON requests in binary frames; answers are matched by messageId, the rest
    // are host events.
    private sealed class UiClient
    {
        private readonly ClientWebSocket socket = new();
        private readonly List<JObject> events = new();
        /// <summary>
        /// Numbers the requests t1, t2, and so on, so that each answer can be matched to its
        /// request.
        /// </summary>
        private int lastId;

        public static async Task<UiClient> ConnectAsync(string connectionString)
        {
            var client = new UiClient();
            await client.socket.ConnectAsync(new Uri("ws" + connectionString.Substring(4)), CancellationToken.None);
            return client;
        }

        public async Task<JObject> RequestAsync(string messageType, object properties = null)
        {
            var request = properties == null ? new JObject() : JObject.FromObject(properties);
            request["messageType"] = messageType;
            var id = "t" + ++lastId;
            request["messageId"] = id;
            // Each request goes out as a single binary frame with EndOfMessage set.
            await socket.SendAsync(Encoding.UTF8.GetBytes(request.ToString()), WebSocketMessageType.Binary, true, CancellationToken.None);
            // Messages that arrive before the answer are kept for later event and notification
            // waits.
            return await NextAsync(message => (string)message["messageId"] == id);
        }

        public Task<JObject> WaitForEventAsync(string messageType, Func<JObject, bool> match = null) =>
            NextAsync(message => (string)message["messageType"] == messageType && (match == null || match(message)));

        public Task<JObject> WaitForNotificationAsync(string text) => WaitForEventAsync("SendNotification", n => (string)n["message"] == text);

        /// <summary>
        /// Reads and discards messages until the close arrives and ReceiveAsync has answered it.
        /// </summary>
        public async Task AnswerCloseAsync()
        {
            while (await ReceiveAsync() != null)
            {
            }
        }

        // The first message (kept or coming) that matches; the others are kept.
        private async Task<JObject> NextAsync(Func<JObject, bool> match)
        {
            // A message kept earlier is served first. It is removed from the list, so the next
            // wait cannot return it again.
            var found = events.FirstOrDefault(match);
            while (found == null)
            {
                // A close while waiting fails the wait instead of leaving it hanging.
                var message = await ReceiveAsync() ?? throw new WebSocketException("The bridge closed the connection");
                // A new message that matches is returned without being stored, and one that does
                // not match is kept.
                if (match(message)) return message;
                events.Add(message);
            }
            events.Remove(found);
            return found;
        }

        // The next message; null when the bridge closes the connection (the close is answered).
        private async Task<JObject> ReceiveAsync()
        {
            // Each message gets its own 30-second limit, and the limit covers all of that
            // message's fragments.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            using var data = new MemoryStream();
            var buffer = new byte[64 * 1024];
            WebSocketReceiveResult result;
            // Fragments are appended until EndOfMessage is set, so messages larger than the 64 KiB
            // buffer come out whole.
            do
            {
                result = await socket.ReceiveAsync(buffer, timeout.Token);
                data.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage && result.MessageType != WebSocketMessageType.Close);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                // Answering the close lets the bridge's DestroyAsync complete its closing
                // handshake.
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "closed by the bridge", CancellationToken.None);
                return null;
            }
            return JObject.Parse(Encoding.UTF8.GetString(data.ToArray()));
        }
    }
}
