using RevitHost;
using TestHarnessServer;

namespace RevitConnector.Tests;

/// <summary>
/// The connector's test harness, enabled in the plug-in's settings: the harness server stand-in sends each scenario,
/// which the connector runs in the host, checks against the model and reports; and the commands of its named pipe.
/// </summary>
[Collection("Connector")]
public class TestHarnessTests(ConnectorFixture fixture)
{
    private HarnessServer Harness => fixture.Harness;

    private string Report => Path.Combine(fixture.Folder, "config", "TestResults", "RevitConnector_TestHarnes_TestReport.html");

    // An exchange of a copy of the sample model, made active, created by the harness: its id and collection.
    private async Task<(string Id, string Collection)> CreateAsync(string name)
    {
        var path = Path.Combine(fixture.Folder, name + ".rvt");
        File.WriteAllText(path, Host.SampleModel);
        await fixture.Host.OpenAsync(path);
        var created = (await Harness.CreateDataExchangeAsync()).Answer;
        return (created.GetProperty("exchangeID").GetString(), created.GetProperty("collectionID").GetString());
    }

    [Fact]
    public async Task CreateDataExchange_OfACopyOfTheModel_IsValidated_AndReported()
    {
        var model = Path.Combine(fixture.Folder, "Harnessed.rvt");
        File.WriteAllText(model, Host.SampleModel);
        var run = await Harness.CreateDataExchangeAsync(model, "All");
        Assert.Equal("Success", run.Status);
        Assert.Contains(run.Messages, m => m.Message == "FDXElement Count: 10");
        Assert.Contains("Validation : Pass", File.ReadAllText(Report));
    }

    [Fact]
    public async Task UpdateExchange_OfOneKindOfChange_IsExported_AndValidated()
    {
        var (id, _) = await CreateAsync("HarnessUpdated");
        var name = Globals.Exchanges.Single(e => e.ExchangeID == id).Name;
        var run = await Harness.UpdateExchangeAsync(new[] { "Generic" }, name, null, "All");
        Assert.Contains(run.Messages, m => m.Message == "V5 Update exchange validation completed");
        Assert.Contains(run.Messages, m => m.Message == "FDXElement Count: 9");
    }

    [Fact]
    public async Task UpdateExchange_WithoutAName_ChangesTheCopyOfTheModelItCreatedTheExchangeFrom()
    {
        var model = Path.Combine(fixture.Folder, "HarnessUnnamed.rvt");
        File.WriteAllText(model, Host.SampleModel);

        // (The exchange is created in the connector's built-in folder, a placeholder, where the local hub refuses its update.)
        await Assert.ThrowsAnyAsync<Exception>(() => Harness.UpdateExchangeAsync(new[] { "Generic" }, null, model, "All"));
        var copy = File.ReadAllText(Path.Combine(fixture.Folder, "HarnessUnnamed_copy.rvt"));
        Assert.Contains("\"Window 2\"", copy);
        Assert.DoesNotContain("\"Window 1\"", copy);
    }

    [Fact]
    public async Task LoadDataExchange_IntoANewProject_IsValidated()
    {
        var (id, collection) = await CreateAsync("HarnessLoaded");
        var run = await Harness.LoadDataExchangeAsync(id, collection, null, "All");
        Assert.Equal("Success", run.Status);
        Assert.Contains(run.Messages, m => m.Message == "FDXElement Count: 10");
        Assert.False(PluginEntry.IsLoadExchangeUsingTestHarness);
    }

    [Fact]
    public async Task PipeCommands_FlushTheReport_AndOpenTheConnectorOnANewProject()
    {
        await Harness.WaitForConnectorAsync();
        if (File.Exists(Report))
        {
            File.Delete(Report);
        }

        // (The plug-in makes its report just after it registered with the harness.)
        for (int waited = 0; !File.Exists(Report); waited += 500)
        {
            Assert.True(waited < 10000, "no report");
            await HarnessServer.SendPipeCommandAsync("FlushReportCommand");
            await Task.Delay(500);
        }

        fixture.Ui.Events.Clear();
        await HarnessServer.SendPipeCommandAsync("TriggerCommand");
        await fixture.Ui.EventAsync("SetDocumentName", e => (string)e["documentName"] == "NewDocumentStart");
        await fixture.Ui.EventAsync("SetWindowState", e => (string)e["windowState"] == "Normal");
    }
}
