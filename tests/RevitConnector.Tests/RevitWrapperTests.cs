/*
 * Tests the connector's Revit wrapper layer against a small model written as JSON. xUnit builds a
 * new class instance for each test, so each test writes the model to its own temp file, opens and
 * activates it, and builds a fresh RevitApi on it. The PluginEntry static is replaced at the same
 * time and given the same MonitorProbe the RevitApi gets, so the probe records when
 * document-changed handling is switched off and on. The tests cover views and categories, element
 * queries, hiding and isolating, groups, transactions and units. Two further tests export and
 * import through a local data-exchange service, which each of them starts for itself.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using DataExchangeService;
using RevitConnector;
using RevitConnector.RevitAPI.Enums;
using RevitConnector.RevitAPI.Interfaces;
using RevitConnector.RevitAPI.Models;
using RevitConnector.Helpers;
using Native = Autodesk.Revit.DB;
using RevitApi = RevitConnector.RevitAPI.RevitAPI;

namespace RevitConnector.Tests;

/// <summary>
/// The jobs of 004's Revit wrapper layer, run through RevitAPI on a small model opened in the Revit stand-in.
/// </summary>
public class RevitWrapperTests
{
    // Walls, a door, two chairs and a room on one level; a {3D} view and a plan; lengths shown in millimetres.
    private const string Model = """
        {"lengthUnit":"unit:millimeters","elements":[
          {"class":"Level","id":1001,"name":"Level 1","category":"OST_Levels"},
          {"class":"ViewFamilyType","id":1002,"name":"3D View","viewFamily":"ThreeDimensional"},
          {"class":"View3D","id":1003,"name":"{3D}","category":"OST_Views","viewType":"ThreeD","typeId":1002},
          {"class":"ViewPlan","id":1004,"name":"Level 1","category":"OST_Views","viewType":"FloorPlan","levelId":1001},
          {"class":"Wall","id":1010,"name":"Wall A","category":"OST_Walls","min":[0,0,0],"max":[20,0.5,10],
           "parameters":[{"name":"Comments","storage":"String","value":"north"}]},
          {"class":"Wall","id":1011,"name":"Wall B","category":"OST_Walls","min":[0,0,0],"max":[0.5,15,10]},
          {"class":"FamilyInstance","id":1020,"name":"Door 1","category":"OST_Doors","min":[5,0,0],"max":[8,0.5,7],"instanced":true},
          {"class":"FamilyInstance","id":1021,"name":"Chair 1","category":"OST_Furniture","min":[2,2,0],"max":[4,4,3],"instanced":true},
          {"class":"FamilyInstance","id":1022,"name":"Chair 2","category":"OST_Furniture","min":[6,6,0],"max":[8,8,3],"instanced":true},
          {"class":"Room","id":1030,"name":"Living","category":"OST_Rooms","min":[0,0,0],"max":[20,15,10]}
        ]}
        """;

    /// <summary>
    /// Category ids built from BuiltInCategory values, compared by equality or by value with the
    /// categories the wrapper returns.
    /// </summary>
    private static readonly IRevitElementId Walls = new RevitElementId(new Native.ElementId(Native.BuiltInCategory.OST_Walls));
    private static readonly IRevitElementId Doors = new RevitElementId(new Native.ElementId(Native.BuiltInCategory.OST_Doors));
    private static readonly IRevitElementId Furniture = new RevitElementId(new Native.ElementId(Native.BuiltInCategory.OST_Furniture));

    /// <summary>
    /// The same probe goes to both PluginEntry and RevitApi, so every toggle is recorded in one
    /// list.
    /// </summary>
    private readonly MonitorProbe _monitor = new();
    private readonly Application _application = new();
    private readonly RevitApi _revit;

    public RevitWrapperTests()
    {
        // A new file name per instance keeps tests from sharing a document. The title check relies
        // on the "small-house-" prefix.
        var path = Path.Combine(Path.GetTempPath(), "small-house-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, Model);
        var uiApplication = new UIApplication(_application);
        uiApplication.OpenAndActivateDocument(path);
        // Replaces a static on every construction. The assembly-wide setting that turns off
        // parallel runs keeps tests from racing on it.
        PluginEntry._thisApp = new PluginEntry { ExchangeUpdateMonitor = _monitor };
        _revit = new RevitApi(uiApplication, null, _monitor, null);
    }

    private IRevitDocument Document => _revit.ActiveDocument;

    /// <summary>
    /// The ids are sorted so comparisons ignore the order the wrapper returns them in.
    /// </summary>
    private static long[] Values(IEnumerable<IRevitElementId> ids) => ids.Select(i => i.Value).Order().ToArray();

    /// <summary>
    /// Starts the transaction, applies the change and asserts that the commit succeeded. The using
    /// statement disposes the transaction afterwards.
    /// </summary>
    private void InTransaction(string name, Action<IRevitDocument> change)
    {
        using var transaction = _revit.Factory.CreateTransaction(Document, name);
        transaction.Start();
        change(Document);
        Assert.Equal(RevitTransactionStatus.Committed, transaction.Commit());
    }

    [Fact]
    public void DocumentAndViewsAreReachedThroughRevitApi()
    {
        Assert.StartsWith("small-house-", Document.Title);
        Assert.Equal(new[] { "{3D}", "Level 1" }, Document.GetAllViews().Select(v => v.Name));
        Assert.Equal("{3D}", _revit.Application.ActiveUIDocument.ActiveGraphicalView.Name);

        var view = _revit.GetViewFromId(Document, "1003");
        Assert.IsAssignableFrom<IRevitView3D>(view);
        Assert.Equal(RevitViewType.ThreeD, view.ViewType);
        // An id that is in no view gives null instead of throwing.
        Assert.Null(_revit.GetViewFromId(Document, "4242"));

        // Levels and Rooms are listed as well, because the level and the room carry categories and
        // show in the {3D} view.
        Assert.Equal(new[] { "Doors", "Furniture", "Levels", "Rooms", "Walls" }, _revit.GetCategoriesInView(Document, "1003", false).Select(c => c.Name));
        var others = _revit.GetNonSelectedCategoriesId(Document, view, new[] { new RevitElementId((long)Native.BuiltInCategory.OST_Walls) }, false);
        // Five categories minus the selected Walls leaves four.
        Assert.Equal(4, others.Count);
        Assert.DoesNotContain(Walls, others);
    }

    [Fact]
    public void ElementsOfAViewAreFoundByCategorySelectionAndVisibilityFilter()
    {
        var view = Document.GetDefault3DView();

        var wallCategories = view.GetSelectedCategoriesFromView(new[] { Walls.ToString() }, false);
        Assert.Equal(new long[] { 1010, 1011 }, Values(view.GetElementsFromViewByCategories(wallCategories, true, out var categories)));
        Assert.Equal(new[] { Walls }, categories);

        // Selects the door and one chair. The categories returned below are those of the selected
        // elements only.
        _revit.Application.ActiveUIDocument.Selection.SetElementIds(new List<IRevitElementId> { new RevitElementId(1020L), new RevitElementId(1021L) });
        Assert.Equal(new long[] { 1020, 1021 }, Values(view.GetCurrentSelectedElements(true, out categories)));
        Assert.Equal(Values(new[] { Doors, Furniture }), Values(categories));

        IRevitParameterFilterElement filter = null;
        InTransaction("Furniture filter", document =>
        {
            // Creating the filter and setting its visibility both change the document, so they run
            // inside a transaction.
            filter = RevitParameterFilterElement.Create(document, "Furniture only", new List<IRevitElementId> { Furniture });
            view.SetFilterVisibility(filter.Id, true);
        });
        Assert.Equal("Furniture only", Assert.Single(view.GetVisibilityFilters()).Name);
        // The furniture filter matches both chairs; the walls, the door and the room are left out.
        Assert.Equal(new long[] { 1021, 1022 }, Values(view.GetElementsMatchingVisibilityFilters(new[] { filter.Id.Value }, true, out categories)));
        Assert.Equal(new[] { Furniture }, categories);
    }

    [Fact]
    public void HideAndIsolateAreRestored()
    {
        var view = Document.GetDefault3DView();
        var all = Values(view.GetElements());
        // The view shows the level, both walls, the door, both chairs and the room; the view
        // family type and the two views are not counted.
        Assert.Equal(new long[] { 1001, 1010, 1011, 1020, 1021, 1022, 1030 }, all);

        // The temporary isolate is done without a transaction and is undone by disabling the
        // temporary mode.
        view.IsolateCategoriesTemporary(new List<IRevitElementId> { Walls });
        Assert.Equal(new long[] { 1010, 1011 }, Values(view.GetElements()));
        view.DisableTemporaryViewMode(RevitTemporaryViewMode.TemporaryHideIsolate);
        Assert.Equal(all, Values(view.GetElements()));

        IRevitElementId filterId = null;
        // ApplyElementFilter changes the document, so it needs a transaction. The filter id it
        // returns is what RemoveFilter takes later.
        InTransaction("Isolate the door", _ => filterId = view.ApplyElementFilter(new List<IRevitElementId> { new RevitElementId(1020L) }));
        Assert.Equal(new long[] { 1020 }, Values(view.GetElements()));
        InTransaction("Remove the filter", _ => view.RemoveFilter(filterId));
        Assert.Equal(all, Values(view.GetElements()));

        // Hides both chairs in every view, the plan included. Each call switches document-changed
        // handling off and then on, so two calls record false, true, false, true.
        Assert.True(Document.ToggleVisibilityExchangeElements(new[] { new RevitElementId(1021L), new RevitElementId(1022L) }, true));
        Assert.Equal(new long[] { 1001, 1010, 1011, 1020, 1030 }, Values(view.GetElements()));
        Assert.Equal(new long[] { 1001, 1010, 1011, 1020, 1030 }, Values(Document.GetView(1004).GetElements()));
        Assert.True(Document.ToggleVisibilityExchangeElements(new[] { new RevitElementId(1021L), new RevitElementId(1022L) }, false));
        Assert.Equal(all, Values(view.GetElements()));
        Assert.Equal(new[] { false, true, false, true }, _monitor.Switches);
    }

    [Fact]
    public void GroupsAreCreatedMappedToAnExchangeAndPlaced()
    {
        IRevitGroup group = null;
        InTransaction("Group the chairs", document =>
        {
            group = document.CreateGroup(new List<IRevitElementId> { new RevitElementId(1021L), new RevitElementId(1022L) });
            document.MapExchangeGroup("exchange-1", group.Id);
        });

        Assert.Equal(group.Id.Value, Document.GetExchangeMappedGroup("exchange-1").Id.Value);
        Assert.True(Document.GroupNameExists(group.Name));
        Assert.Single(Document.GetGroupsByType(group.GroupType));
        Assert.True(Document.GetElement(1021L).IsInGroup());

        InTransaction("Place the group", document =>
        {
            // Moves the group 10 along X, then turns it 90 degrees about Z through the origin.
            // Chair 1's box goes from (2,2) to (4,4), to (12,2) to (14,4), and rotating (x,y) to
            // (-y,x) gives corners (-2,12) and (-4,14), so the new min is (-4,12,0). The origin
            // (10,0) moves to (0,10), and basis X (1,0) turns to (0,1).
            document.TransformElements(new List<IRevitElementId> { group.Id }, new XYZProxy(0, 0, 0), new XYZProxy(10, 0, 0));
            document.RotateElements(new List<IRevitElementId> { group.Id }, new XYZProxy(0, 0, 0), new XYZProxy(0, 0, 1), Math.PI / 2);
        });
        var min = Document.GetElement(1021L).GetBoundingBoxMin();
        // Rounded to nine places to absorb the floating-point error from rotating by pi/2.
        Assert.Equal((-4.0, 12.0, 0.0), (Math.Round(min.X, 9), Math.Round(min.Y, 9), Math.Round(min.Z, 9)));
        var transform = Document.GetElement(1021L).GetFirstGeometryInstanceTransform().Value;
        Assert.Equal((0.0, 10.0), (Math.Round(transform.origin.X, 9), Math.Round(transform.origin.Y, 9)));
        Assert.Equal((0.0, 1.0), (Math.Round(transform.basisX.X, 9), Math.Round(transform.basisX.Y, 9)));

        InTransaction("Unmap", document => document.UnMapExchangeGroup("exchange-1"));
        Assert.Null(Document.GetExchangeMappedGroup("exchange-1"));
    }

    [Fact]
    public void TransactionsCommitAndRollBack()
    {
        var door = new RevitElementId(1020L);
        var chair = new RevitElementId(1021L);
        // Deleting outside a transaction must throw.
        Assert.Throws<Autodesk.Revit.Exceptions.ModificationOutsideTransactionException>(() => Document.Delete(door));

        using (var transaction = _revit.Factory.CreateTransaction(Document, "Delete the door"))
        {
            transaction.Start();
            Document.Delete(door);
            Assert.Null(Document.GetElement(door));
            // Rolling back undoes the deletion, so the door is back afterwards.
            transaction.RollBack();
        }

        Assert.NotNull(Document.GetElement(door));

        // Inside the group, the sub-transaction's rollback brings the door back while the chair's
        // deletion commits with the outer transaction. Rolling back the group then undoes that
        // commit too.
        using (var group = _revit.Factory.CreateTransactionGroup(Document, "Several steps"))
        {
            group.Start();
            InTransaction("Delete the chair", document =>
            {
                using var step = _revit.Factory.CreateSubTransaction(document);
                step.Start();
                document.Delete(door);
                step.RollBack();
                document.Delete(chair);
            });
            Assert.NotNull(Document.GetElement(door));
            Assert.Null(Document.GetElement(chair));
            group.RollBack();
            Assert.True(group.HasEnded());
        }

        Assert.NotNull(Document.GetElement(chair));
        InTransaction("Delete the door", document => document.Delete(door));
        Assert.Null(Document.GetElement(door));
        // A committed deletion leaves the document marked as modified.
        Assert.True(Document.IsModified);
    }

    [Fact]
    public void LengthsAreConvertedFromTheDocumentUnit()
    {
        Assert.Equal("Millimeters", Document.GetCurrentLengthUnit());
        // 304.8 millimetres is one foot, Revit's internal length unit, so the conversion gives
        // 1.0.
        Assert.Equal(1.0, Document.ConvertToLengthUnit(304.8), 9);
        Assert.Equal(Native.UnitTypeId.Millimeters.TypeId, Document.GetLengthUnit().TypeId);
    }

    [Fact]
    public async Task ViewElementsAreExportedToAnExchangeAndImportedIntoAnotherDocument()
    {
        // Each export test starts its own service in a new temp folder and points the environment
        // variable at it before exporting. The await using statement stops the service at the end
        // of the test.
        await using var service = await LocalDataExchangeService.StartAsync(Path.Combine(Path.GetTempPath(), "dx-revit-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL", service.Url);
        using var http = new HttpClient { BaseAddress = new Uri(service.Url) };
        http.DefaultRequestHeaders.Authorization = new("Bearer", "test");
        // Creates an exchange in collection c1 with an exchangeFileUrn attribute; the URL below
        // finds it by that attribute's value.
        var created = await http.PostAsJsonAsync("/v1/collections/c1/exchanges", JsonNode.Parse(
            """{"name":"House","attributes":{"data":[{"name":"exchangeFileUrn","value":"urn:file:house"}]}}"""));
        created.EnsureSuccessStatusCode();
        var url = "https://developer.api.autodesk.com/exchange/v1/collections/c1/exchanges?filters=attribute.exchangeFileUrn==urn:file:house";

        var options = _revit.Factory.CreateFDXExportOptions();
        options.ViewId = _revit.Factory.CreateElementId(1003);
        // Only walls and doors from the {3D} view are exported, so the chairs and the room stay
        // out.
        options.CategoryFilter = _revit.Factory.CreateElementMulticategoryFilter(new List<IRevitElementId> { Walls, Doors });
        Assert.True(Document.Export(url, options));

        IRevitDocument target = new RevitDocument(_application.NewProjectDocument(null));
        IList<IRevitElementId> imported = null;
        using (var transaction = _revit.Factory.CreateTransaction(target, "Load exchange"))
        {
            transaction.Start();
            var importOptions = target.CreateFDXImportOptions();
            // The import runs in a transaction on a fresh project and names the exchange by its
            // id.
            importOptions.ExchangeId = "house";
            imported = target.Import(url, importOptions);
            transaction.Commit();
        }

        var elements = imported.Select(id => target.GetElement(id).GetNativeElement<Native.Element>()).ToList();
        Assert.Equal(new[] { "Door 1", "Wall A", "Wall B" }, elements.Select(e => e.Name).Order());
        var wall = elements.Single(e => e.Name == "Wall A");
        Assert.Equal("north", wall.LookupParameter("Comments").AsString());
        Assert.Equal(20.0, wall.get_BoundingBox(null).Max.X);
        // ALL_MODEL_URL holds the source element's UniqueId, which ties the imported wall back to
        // its source.
        Assert.Equal(Document.GetElement(1010L).UniqueId, wall.get_Parameter(Native.BuiltInParameter.ALL_MODEL_URL).AsString());

        InTransaction("Comment", document => document.GetElement(1010L).GetNativeElement<Native.Element>().LookupParameter("Comments").Set("south"));
        // After the comment changes, an incremental export and an Update must return the same ids.
        // The change shows on the wall object already read above.
        options.IsIncrementalExport = true;
        Assert.True(Document.Export(url, options));
        using (var transaction = _revit.Factory.CreateTransaction(target, "Update exchange"))
        {
            transaction.Start();
            var importOptions = target.CreateFDXImportOptions();
            importOptions.ExchangeId = "house";
            Assert.Equal(Values(imported), Values(target.Update(url, importOptions)));
            transaction.Commit();
        }

        Assert.Equal("south", wall.LookupParameter("Comments").AsString());
    }

    [Fact]
    public async Task ExportToAnUnknownExchangeFailsAndImportGivesNothing()
    {
        await using var service = await LocalDataExchangeService.StartAsync(Path.Combine(Path.GetTempPath(), "dx-revit-" + Guid.NewGuid().ToString("N")));
        Environment.SetEnvironmentVariable("DATAEXCHANGE_SERVICE_URL", service.Url);
        // No exchange has this attribute value, so the export returns false and the import returns
        // an empty list. The transaction is rolled back because nothing is kept.
        var url = "https://developer.api.autodesk.com/exchange/v1/collections/c1/exchanges?filters=attribute.exchangeFileUrn==urn:none";

        var options = _revit.Factory.CreateFDXExportOptions();
        options.ViewId = _revit.Factory.CreateElementId(1003);
        Assert.False(Document.Export(url, options));

        using var transaction = _revit.Factory.CreateTransaction(Document, "Load exchange");
        transaction.Start();
        Assert.Empty(Document.Import(url, Document.CreateFDXImportOptions()));
        transaction.RollBack();
    }

    /// <summary>Records when the connector mutes and unmutes its document-changed handling.</summary>
    private sealed class MonitorProbe : IExchangeUpdateMonitor
    {
        /// <summary>
        /// One entry per switch, in order: false when handling is muted, true when it is restored.
        /// </summary>
        public List<bool> Switches { get; } = new();
        public void AddModifiedExchangesForModifiedView(List<string> transactions, IRevitView modifiedView) { }
        public void RemoveExchangeAsModified(string exchangeId) { }
        /// <summary>
        /// Always false, so the connector never sees an exchange as ready for update while this
        /// probe is in use.
        /// </summary>
        public bool IsExchangeReadyForUpdate(string exchangeId) => false;
        public void SetRevitDocumentChangedEvent(bool enable) => Switches.Add(enable);
    }
}
