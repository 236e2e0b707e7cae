/*
 * Runs a gRPC program from the build output as a child process and drives it through a generated
 * client. GrpcProgramTests picks a free loopback port, starts the program on it and opens a
 * channel. Subclasses call WaitUntilStarted to poll until the server answers, and Dispose closes
 * the channel and kills the process if it is still running. ParameterServiceTests builds its
 * client and waits for a ping in its constructor, so each test starts on a fresh process with
 * nothing registered. The tests register taxons, a dimension, units, specs and parameters, then
 * check schemas, batch results, refusals and shutdown.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Autodesk.ParameterService.Grpc;
using Grpc.Core;
using Grpc.Net.Client;

namespace Program.Tests;

// A gRPC program of the build output, started as its own process on a free loopback port for each test and stopped after it.
public abstract class GrpcProgramTests : IDisposable
{
    /// <summary>
    /// Protected so tests can check that the program exits after a shutdown request.
    /// </summary>
    protected readonly Process _program;
    protected readonly GrpcChannel _channel;

    /// <summary>
    /// dll is resolved against the test output folder, and any environment entries are added to the
    /// child's environment.
    /// </summary>
    protected GrpcProgramTests(string dll, IDictionary<string, string> environment = null)
    {
        // Binding to port 0 lets the operating system pick a free port. The listener is stopped at
        // once so the program can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // Output and error are redirected and then read asynchronously below, so the child never
        // blocks on a full pipe. No handler uses the lines that are read.
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
        start.ArgumentList.Add("--urls");
        start.ArgumentList.Add($"http://127.0.0.1:{port}");
        foreach (var (name, value) in environment ?? new Dictionary<string, string>())
        {
            start.Environment[name] = value;
        }
        _program = Process.Start(start);
        _program.BeginOutputReadLine();
        _program.BeginErrorReadLine();
        // The channel is created before the server listens. Calls on it fail with RpcException
        // until then, and WaitUntilStarted relies on that.
        _channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
    }

    // Calls ping until the program answers.
    protected void WaitUntilStarted(Action ping)
    {
        // Retries every 200 ms for up to 60 s. Once the deadline passes or the process has exited,
        // the filter stops matching and the RpcException propagates, failing the setup instead of
        // waiting on a dead program.
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (true)
        {
            try
            {
                ping();
                break;
            }
            catch (RpcException) when (DateTime.UtcNow < deadline && !_program.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public void Dispose()
    {
        // If the test already shut the program down, HasExited is true and only the handles are
        // released. Otherwise the whole process tree is killed.
        _channel.Dispose();
        if (!_program.HasExited)
        {
            _program.Kill(true);
        }
        _program.Dispose();
    }
}

// Starts ParameterService (012) as its own program on a free loopback port and calls it through a gRPC client.
public class ParameterServiceTests : GrpcProgramTests
{
    private readonly ParameterService.ParameterServiceClient _client;

    /// <summary>
    /// These are shared as static fixtures but must be registered again by each test, because each
    /// test talks to its own new process.
    /// </summary>
    private static readonly Taxon Group = new() { TypeId = "test.group:dimensions-1.0.0", Name = "Dimensions" };
    private static readonly Unit Meters = new()
    {
        TypeId = "test.unit:meters-1.0.0", Name = "Meters", UnitSystem = UnitSystem.Metric, DimensionTypeId = "test.dimension:length-1.0.0"
    };
    private static readonly Spec YesNo = new() { TypeId = "test.spec:bool-1.0.0", Name = "Yes/No", PrimitiveType = LegacyPrimitiveType.Boolean };

    public ParameterServiceTests() : base("Autodesk.ParameterService.dll")
    {
        _client = new ParameterService.ParameterServiceClient(_channel);
        // The 5 s deadline stops a ping to a server that accepts a call but does not answer from
        // stalling the 60 s polling loop.
        WaitUntilStarted(() => _client.Ping(new PingRequest(), deadline: DateTime.UtcNow.AddSeconds(5)));
    }

    [Fact]
    public void EveryRpcAnswersAndTheEngineKeepsWhatWasRegistered()
    {
        var length = new Spec
        {
            TypeId = "test.spec:length-1.0.0", Name = "Length", PrimitiveType = LegacyPrimitiveType.Measurable,
            Measurable = new Measurable { StorageUnit = Meters, ApplicableUnits = { Meters } },
            Discipline = new Taxon { TypeId = "test.discipline:structural-1.0.0", Name = "Structural" }
        };
        var text = new Spec { TypeId = "test.spec:string-1.0.0", Name = "Text", PrimitiveType = LegacyPrimitiveType.String };
        var count = new Spec { TypeId = "test.spec:int-1.0.0", Name = "Integer", PrimitiveType = LegacyPrimitiveType.Integer };

        // The discipline, the group, the dimension and the unit are registered before the specs
        // that refer to them.
        Assert.True(_client.RegisterDiscipline(new RegisterTaxonRequest { Taxon = length.Discipline }).Success);
        Assert.True(_client.RegisterGroup(new RegisterTaxonRequest { Taxon = Group }).Success);
        Assert.True(_client.RegisterDimension(new RegisterDimensionRequest { Dimension = new Dimension { TypeId = Meters.DimensionTypeId } }).Success);
        Assert.True(_client.RegisterUnit(new RegisterUnitRequest { Unit = Meters }).Success);
        foreach (var spec in new[] { length, text, count, YesNo })
        {
            Assert.True(_client.RegisterSpec(new RegisterSpecRequest { Spec = spec }).Success);
        }
        // One known spec id and one that was never registered, so IsRegistered is checked in both
        // directions.
        Assert.True(_client.IsRegistered(new IsRegisteredRequest { TypeId = length.TypeId }).IsRegistered);
        Assert.False(_client.IsRegistered(new IsRegisteredRequest { TypeId = "test.spec:none" }).IsRegistered);

        Assert.True(_client.RegisterBooleanParameter(new RegisterBooleanParameterRequest { SchemaId = "test.param:external", Name = "External", Spec = YesNo, Group = Group }).Success);
        Assert.True(_client.RegisterStringParameter(new RegisterStringParameterRequest { SchemaId = "test.param:mark", Name = "Mark", Spec = text, Group = Group }).Success);
        // The range 1..12 appears in this parameter's schema as "maximum": 12, which is checked
        // below.
        Assert.True(_client.RegisterInt64Parameter(new RegisterInt64ParameterRequest { SchemaId = "test.param:layers", Name = "Layers", Spec = count, Range = new IntRange { HasMin = true, Min = 1, HasMax = true, Max = 12 } }).Success);
        var width = _client.RegisterFloat64Parameter(new RegisterFloat64ParameterRequest
        {
            SchemaId = "test.param:width", Name = "Width", Spec = length, Group = Group, Description = "Wall width", ReadOnly = true
        });
        // The error message is passed as the assertion text, so a refusal shows its reason.
        Assert.True(width.Success, width.ErrorMessage);

        var schema = _client.GetSchema(new GetSchemaRequest { SchemaId = "test.param:width" });
        Assert.True(schema.Success);
        // The width schema carries its name, its description and its read-only flag, plus the type
        // ids of the unit, the group and the discipline reached through its spec.
        foreach (var part in new[] { "\"Width\"", "\"Wall width\"", "\"readOnly\": true", Meters.TypeId, Group.TypeId, length.Discipline.TypeId })
        {
            Assert.Contains(part, schema.SchemaJson);
        }
        Assert.Contains("\"maximum\": 12", _client.GetSchema(new GetSchemaRequest { SchemaId = "test.param:layers" }).SchemaJson);

        // The batch registers the spec, its units and dimension, its discipline and the group itself.
        var area = new Unit { TypeId = "test.unit:squareMeters-1.0.0", Name = "Square meters", UnitSystem = UnitSystem.Metric, DimensionTypeId = "test.dimension:area-1.0.0" };
        var batch = new RegisterParametersBatchRequest
        {
            Parameters =
            {
                new RegisterParameterItem { Float64Parameter = new RegisterFloat64ParameterRequest
                {
                    SchemaId = "test.param:area", Name = "Area", Group = new Taxon { TypeId = "test.group:areas-1.0.0", Name = "Areas" },
                    Spec = new Spec { TypeId = "test.spec:area-1.0.0", Name = "Area", PrimitiveType = LegacyPrimitiveType.Measurable, Measurable = new Measurable { StorageUnit = area } }
                } },
                new RegisterParameterItem { BooleanParameter = new RegisterBooleanParameterRequest { SchemaId = "test.param:external", Name = "External", Spec = YesNo } }
            }
        };
        // Results come back in request order. The area item succeeds and returns its schema. The
        // second item repeats test.param:external, which was registered above, so it fails without
        // undoing the first.
        var results = _client.RegisterParametersBatch(batch).Results;
        Assert.True(results[0].Success, results[0].ErrorMessage);
        Assert.Contains(area.TypeId, results[0].SchemaJson);
        Assert.False(results[1].Success);
        Assert.True(_client.IsRegistered(new IsRegisteredRequest { TypeId = area.TypeId }).IsRegistered);

        // Shutdown ends the program, so the process must exit within 10 s. Dispose then finds it
        // already exited and does not kill it.
        Assert.True(_client.Ping(new PingRequest()).Healthy);
        Assert.True(_client.Shutdown(new ShutdownRequest()).Acknowledged);
        Assert.True(_program.WaitForExit(10000));
    }

    [Fact]
    public void ParameterRegisteredTwiceOrWithAnUnregisteredSpecIsRefused()
    {
        // This test runs on a fresh process, so the spec is registered here again before the
        // parameter that uses it.
        Assert.True(_client.RegisterSpec(new RegisterSpecRequest { Spec = YesNo }).Success);
        var parameter = new RegisterBooleanParameterRequest { SchemaId = "test.param:external", Name = "External", Spec = YesNo };
        Assert.True(_client.RegisterBooleanParameter(parameter).Success);

        // Registering the same schema id a second time is refused, with a message that contains
        // "registered".
        var twice = _client.RegisterBooleanParameter(parameter);
        Assert.False(twice.Success);
        Assert.Contains("registered", twice.ErrorMessage);

        // test.spec:none was never registered. The parameter is refused, the message names that
        // spec id, and nothing is stored under test.param:other.
        var unregisteredSpec = _client.RegisterBooleanParameter(new RegisterBooleanParameterRequest
        {
            SchemaId = "test.param:other", Name = "Other", Spec = new Spec { TypeId = "test.spec:none", PrimitiveType = LegacyPrimitiveType.Boolean }
        });
        Assert.False(unregisteredSpec.Success);
        Assert.Contains("test.spec:none", unregisteredSpec.ErrorMessage);
        Assert.False(_client.IsRegistered(new IsRegisteredRequest { TypeId = "test.param:other" }).IsRegistered);
    }
}
