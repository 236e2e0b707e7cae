/*
 * Tests a connector's exchange model against a local Data Exchange service that runs once for the
 * whole test collection. The fixture starts the service in a fresh temp folder and publishes its
 * URL in the process-wide DATAEXCHANGE_SERVICE_URL variable. It also hands out bearer-token HTTP
 * clients for a collection's exchanges and deletes the folder on disposal. Each test gets its own
 * Client, rooted in its own temp folder, and a ConnectorModel over that client. Tests create
 * exchanges through the model, change them directly over HTTP, and check what the model reports
 * and the order in which it raises its events.
 */
using System.Net.Http.Headers;
using Autodesk.DataExchange;
using Autodesk.DataExchange.BaseModels;
using Autodesk.DataExchange.Core;
using Autodesk.DataExchange.Core.Models;
using Autodesk.DataExchange.Exceptions;
using DataExchangeService;

namespace Program.Tests;

// Starts the local Data Exchange service once and points the Data Exchange SDK stand-in at it
// (DATAEXCHANGE_SERVICE_URL is process-wide: tests that use it belong to this collection).
public sealed class DataExchangeServiceFixture : IAsyncLifetime
{
    /// <summary>
    /// Null until InitializeAsync runs; xUnit awaits that before it constructs any test class that
    /// takes this fixture.
    /// </summary>
    public LocalDataExchangeService Service { get; private set; }

    public async Task InitializeAsync()
    {
        // A GUID-named folder under the temp path keeps runs apart, and DisposeAsync deletes this
        // same folder through Service.DataFolder.
        Service = await LocalDataExchangeService.StartAsync(Path.Combine(Path.GetTempPath(), "dx-tests-" + Guid.NewGuid().ToString("N")));
        // Set only after the service has started, because the URL is known only then; the variable
        // is process-wide, so every test in the process sees it.
        Environment.SetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL", Service.Url);
    }

    // A client of the exchanges of a collection on the service, with a bearer token.
    public HttpClient Exchanges(string collection)
    {
        // The trailing slash matters: relative paths such as "{id}/elements" or "" are then
        // resolved under exchanges/ instead of replacing its last segment.
        var http = new HttpClient { BaseAddress = new Uri(Service.Url + $"/v1/collections/{collection}/exchanges/") };
        // Every client uses the fixed token "token", the same string the tests pass as
        // AccessToken.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "token");
        // The caller owns the returned client and must dispose it.
        return http;
    }

    public async Task DisposeAsync()
    {
        await Service.DisposeAsync();
        // The folder is deleted only after the service is disposed, and recursively, because the
        // service keeps one subfolder per collection and exchange.
        Directory.Delete(Service.DataFolder, true);
    }

    // What the host's exporter does: puts element data on the exchange, which makes a new version.
    public async Task PutElementsAsync(string collectionId, string exchangeId, string json)
    {
        // EnsureSuccessStatusCode throws on a non-2xx answer, so a rejected put fails the calling
        // test; the using disposes the client afterwards.
        using var http = Exchanges(collectionId);
        (await http.PutAsync($"{exchangeId}/elements", new StringContent(json))).EnsureSuccessStatusCode();
    }
}

/// <summary>
/// xUnit shares one fixture instance across every class marked [Collection("Data Exchange
/// service")] and does not run those classes in parallel with each other.
/// </summary>
[CollectionDefinition("Data Exchange service")]
public class DataExchangeServiceCollection : ICollectionFixture<DataExchangeServiceFixture>
{
}

// 003's exchange jobs, through a connector's model (a small BaseReadWriteExchangeModel) on the SDK stand-in.
[Collection("Data Exchange service")]
public class ExchangeModelTests : IDisposable
{
    /// <summary>
    /// Every exchange is created in this project and folder; the GetExchange test checks FolderId
    /// back as FolderURN.
    /// </summary>
    private const string ProjectId = "b.local-project", FolderId = "urn:adsk.wipprod:fs.folder:co.local-project-files";

    /// <summary>
    /// The two overrides do nothing, so the tests exercise only the base class's behaviour.
    /// </summary>
    private class ConnectorModel : BaseReadWriteExchangeModel
    {
        public ConnectorModel(Client client) : base(client) { }

        public override Task UpdateExchangeAsync(ExchangeItem exchangeItem, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public override Task<IEnumerable<string>> UnloadExchangesAsync(List<ExchangeItem> exchanges) => Task.FromResult(Enumerable.Empty<string>());
    }

    private readonly DataExchangeServiceFixture service;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own connector root, which
    /// Dispose removes.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "dx-connector-" + Guid.NewGuid().ToString("N"));
    private readonly Client client;
    private readonly ConnectorModel model;

    public ExchangeModelTests(DataExchangeServiceFixture service)
    {
        this.service = service;
        // The model is built over this same client, so settings on the client, such as
        // PlatformAttributes, reach exchanges that the model creates.
        client = new Client(new SDKOptionsDefaultSetup { ConnectorRootPath = root });
        model = new ConnectorModel(client);
    }

    public void Dispose()
    {
        // Guarded because a test may finish before the client has written anything under the root.
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

    /// <summary>
    /// Only the title varies between the exchanges the tests create.
    /// </summary>
    private Task<DataExchange> CreateAsync(string title) => model.CreateExchangeAsync(new ExchangeInput
    {
        ExchangeTitle = title, HubId = "local-hub", HubRegion = "US", ProjectID = ProjectId, FolderID = FolderId, FolderPath = "Project Files"
    });

    private static DataExchangeIdentifier IdOf(DataExchange exchange) =>
        new() { CollectionId = exchange.CollectionID, ExchangeId = exchange.ExchangeID, HubId = exchange.HubId };

    private Task PutElementsAsync(DataExchange exchange, string json) => service.PutElementsAsync(exchange.CollectionID, exchange.ExchangeID, json);

    [Fact]
    public async Task CreateExchange_RaisesBeforeThenAfter_AndKeepsTheExchangeOnTheService()
    {
        // This first creation runs before any handler is attached, so its events stay out of the
        // list.
        await CreateAsync("Warm-up");
        // The list is locked in every handler because the handlers may run on threads other than
        // the test's.
        var events = new List<string>();
        // A slow subscriber: the creation must wait for it, and the After subscribers must have run when it returns.
        model.BeforeCreateExchange += (s, e) => { Thread.Sleep(500); lock (events) events.Add("before " + e.ExchangeInput.ExchangeTitle); };
        model.AfterCreateExchange += (s, e) => { lock (events) events.Add("after " + e.DataExchange.ExchangeTitle); };
        // Set before creation; the test then finds "host" = "test" in the created exchange's
        // Attributes.
        client.PlatformAttributes = () => new Dictionary<string, string> { ["host"] = "test" };

        var created = await CreateAsync("Walls");

        // The Before handler sleeps 500 ms, yet both entries are present in order once CreateAsync
        // returns, so creation waits for its subscribers.
        Assert.Equal(new[] { "before Walls", "after Walls" }, events);
        // The input carries no ProjectName; this value comes back from the service for ProjectId.
        Assert.Equal("Local Project", created.ProjectName);
        Assert.Equal("test", created.Attributes["host"]);
        // The service stores each exchange as DataFolder/collection/exchange/exchange.json.
        Assert.True(File.Exists(Path.Combine(service.Service.DataFolder, created.CollectionID, created.ExchangeID, "exchange.json")));
    }

    [Fact]
    public async Task GetExchange_ReadsTheExchangeBack_AndAnUnknownIdFails()
    {
        var created = await CreateAsync("Doors");

        var read = await model.GetExchangeAsync(IdOf(created));

        Assert.Equal("Doors", read.ExchangeTitle);
        Assert.Equal(FolderId, read.FolderURN);
        // A freshly created exchange is at version 1.
        Assert.Equal(1, read.GetExchangeVersion());
        var unknown = IdOf(created);
        // A random GUID names no exchange on the service, so the read must throw
        // DataSyncException.
        unknown.ExchangeId = Guid.NewGuid().ToString();
        await Assert.ThrowsAsync<DataSyncException>(() => model.GetExchangeAsync(unknown));
    }

    [Fact]
    public async Task GetLatestUpdates_ReturnsOnlyTheExchangesWithANewerVersion()
    {
        var changed = await CreateAsync("Roof");
        var unchanged = await CreateAsync("Floor");
        // Only "changed" gets elements, which gives it a newer version than the model holds.
        await PutElementsAsync(changed, "{\"elements\":[]}");

        // The result lists only the updated exchanges, and IsUpdateAvailable is set on the passed
        // objects themselves.
        var updated = await model.GetLatestUpdatesForExchangesAsync(new List<DataExchange> { changed, unchanged });

        Assert.Equal(new[] { changed.ExchangeID }, updated.Select(e => e.ExchangeID));
        Assert.True(changed.IsUpdateAvailable);
        Assert.False(unchanged.IsUpdateAvailable);
    }

    [Fact]
    public async Task GetValidExchanges_MarksADeletedExchangeInvalid()
    {
        var kept = await CreateAsync("Kept");
        var deleted = await CreateAsync("Deleted");
        // The exchange is deleted through the hosting provider, so the list passed to the model
        // still contains it.
        Assert.True(await client.SDKOptions.HostingProvider.DeleteExchangeAsync(deleted.ProjectURN, deleted.FileURN));

        var valid = await model.GetValidExchangesAsync(new ExchangeSearchFilter(), new List<DataExchange> { kept, deleted });

        // Invalid exchanges stay in the result and are only flagged, with status 200 for the kept
        // exchange and 404 for the deleted one.
        Assert.Equal(2, valid.Count);
        Assert.True(kept.IsValid);
        Assert.Equal(200, kept.ValidationStatus.StatusCode);
        Assert.False(deleted.IsValid);
        Assert.Equal(404, deleted.ValidationStatus.StatusCode);
        // The model caches the very list it returned.
        Assert.Same(valid, model.GetCachedExchanges());
    }

    [Fact]
    public async Task GetLatestExchangeData_RaisesItsEventsInOrder_AndTheSubscriberReadsTheElements()
    {
        var exchange = await CreateAsync("Stairs");
        await PutElementsAsync(exchange, "{\"elements\":[{\"id\":\"e1\",\"name\":\"Stair 1\",\"category\":\"Stairs\"}]}");
        var item = new ExchangeItem();
        // The item takes its fields from the created exchange, including ContainerID, which the
        // handler uses as the collection id.
        item.FromDataExchange(exchange);
        var events = new List<string>();
        model.BeforeGetLatestExchangeDetails += (s, e) => { lock (events) events.Add("before"); };
        // This event takes an async delegate with a single args parameter; the handler reads the
        // exchange's elements back through the client.
        model.GetLatestExchangeDetails += async args =>
        {
            var data = await client.GetElementDataModelAsync(new DataExchangeIdentifier
            {
                CollectionId = args.ExchangeItem.ContainerID, ExchangeId = args.ExchangeItem.ExchangeID
            }, args.CancellationToken);
            lock (events) events.Add("import " + string.Join(",", data.Value.Elements.Select(e => e.Name)));
        };
        model.AfterGetLatestExchangeDetails += (s, e) => { lock (events) events.Add("after " + e.ExchangeItem.Name); };

        // Awaiting the action runs the Before event, the awaited handler and the After event, in
        // that order.
        await model.OnGetLatestExchangeDataAction(item);

        // "after Stairs" shows that the item's Name is the exchange title.
        Assert.Equal(new[] { "before", "import Stair 1", "after Stairs" }, events);
    }
}
