/*
 * Runs GeometryUtilitiesService as a separate program and drives it through a gRPC client. The
 * constructor hands the base class the program's DLL and an environment map that carries the local
 * service URL. It then builds the client on the inherited channel and waits until Ping reports
 * healthy. EveryRpcAnswers first puts an exchange with an OBJ file on the local service over HTTP.
 * It then calls the queries, the conversions, the exchange downloads and finally Shutdown, and
 * waits for the program to exit. The second test checks that a missing source file is reported
 * inside a normal answer.
 */
using System.Runtime.InteropServices;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilitiesService.Grpc;

namespace Program.Tests;

// Starts GeometryUtilitiesService (013) as its own program on a free loopback port and calls it through a gRPC client;
// the program's translator stand-in reaches the local Data Exchange service through DATAEXCHANGE_SERVICE_URL.
[Collection("Data Exchange service")]
public class GeometryUtilitiesServiceTests : GrpcProgramTests
{
    private readonly DataExchangeServiceFixture _service;
    private readonly GeometryUtilitiesService.GeometryUtilitiesServiceClient _client;
    /// <summary>
    /// Every file a test writes or receives goes under this folder; Folder(name) makes subfolders
    /// in it.
    /// </summary>
    private readonly string _folder = TranslatorTests.NewFolder();

    public GeometryUtilitiesServiceTests(DataExchangeServiceFixture service)
        : base("Autodesk.GeometryUtilitiesService.dll", new Dictionary<string, string> { ["DATAEXCHANGE_SERVICE_URL"] = service.Service.Url })
    {
        _service = service;
        _client = new GeometryUtilitiesService.GeometryUtilitiesServiceClient(_channel);
        // Each Ping carries a 5-second deadline, so a single attempt cannot block longer than that
        // while the program is still starting.
        WaitUntilStarted(() => Assert.True(_client.Ping(new PingRequest(), deadline: DateTime.UtcNow.AddSeconds(5)).Healthy));
    }

    /// <summary>
    /// CreateDirectory also returns an existing directory, so calling Folder twice with the same
    /// name is harmless.
    /// </summary>
    private string Folder(string name) => Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;

    [Fact]
    public async Task EveryRpcAnswers()
    {
        // A random exchange id keeps this exchange apart from any other exchange in collection
        // "co1".
        string obj = TranslatorTests.WriteObj(_folder), step = ConversionApiTests.WriteStep(_folder), exchangeId = "ex" + Guid.NewGuid().ToString("N");
        // The exchange is created by POST with that id, and part.obj is uploaded as its file.
        using (var http = _service.Exchanges("co1"))
        {
            (await http.PostAsync("", new StringContent($"{{\"id\":\"{exchangeId}\"}}"))).EnsureSuccessStatusCode();
            (await http.PutAsync($"{exchangeId}/file?name=part.obj", new ByteArrayContent(File.ReadAllBytes(obj)))).EnsureSuccessStatusCode();
        }
        // The queries first, before any request has named an output folder.
        Assert.Equal(2, _client.GetSourceBodyCount(new SourceBodyCountRequest { FilePath = step }).BodyCount);
        Assert.Equal(new[] { "Bracket", "#7" }, _client.GetSourceBodyInfo(new SourceBodyInfoRequest { FilePath = step }).BodyInfoList.Select(b => b.Id));
        var styles = _client.GetStylesInfo(new StylesInfoRequest { FilePath = obj }).Styles;
        Assert.Equal(new[] { "red", "blue" }, styles.Select(s => s.RenderStyleId));
        Assert.Equal(128, styles[1].DiffuseColorAlpha);
        // One request covers two files; SourceInfos come back in the same order as FilePaths.
        var infos = _client.GetSourceInfo(new SourceInfoRequest { FilePaths = { obj, step } }).SourceInfos;
        Assert.Equal(new[] { 2, 2 }, infos.Select(i => i.BodyInfoList.Count));
        Assert.Equal(2, infos[0].Styles.Count);

        var exchange = new ExchangeInfo { CollectionId = "co1", ExchangeId = exchangeId, AccessToken = "token" };
        var context = new ConversionContext { OutputDirectory = _folder };

        // A single request mixes an asset spec and an exchange spec; Results follow the order of
        // Specs.
        var converted = _client.ConvertSources(new ConvertSourcesRequest
        {
            Context = context,
            Specs =
            {
                new ConversionSpecItem { AssetSpec = new AssetSpec { Assets = { new AssetInfoMsg { Id = "part", FilePath = obj } } } },
                new ConversionSpecItem { ExchangeSpec = new ExchangeSpec { Exchange = exchange, TargetFormat = DataFormat.Step } }
            }
        });
        Assert.True(converted.Success, converted.ErrorMessage);
        Assert.EndsWith("part.ttmesh", converted.Results[0].OutputPath);
        Assert.Equal(ConversionStatus.Succeeded, converted.Results[1].Status);
        // The exchange's output is named after the exchange id, with .stp for the Step target, in
        // the context's OutputDirectory.
        Assert.Equal(Path.Combine(_folder, exchangeId + ".stp"), converted.Results[1].OutputPath);

        // A triangle sent as mesh data comes back as TTMESH wrapped in a PolygonMesh, and back again as an OBJ with the mesh.
        var mesh = new MeshDataMsg { Vertices = { 0, 0, 0, 1, 0, 0, 0, 1, 0 }, FaceCornerCounts = { 3 }, FaceCorners = { 0, 1, 2 }, WantOutputColorInfo = true };
        var internalMesh = Assert.Single(_client.GeometriesToInternal(new GeometriesToInternalRequest
        {
            Context = context, Assets = { new AssetInfoMsg { Id = "tri", MeshData = mesh } }
        }).Results);
        Assert.True(internalMesh.Success, internalMesh.ErrorMessage);
        Assert.False(internalMesh.WrappedGeometryBytes.IsEmpty);
        // The TTMESH written by the previous call is sent back inline as bytes; WantInMemoryMesh
        // asks for the mesh in ResultMeshData as well.
        var back = Assert.Single(_client.InternalToGeometries(new InternalToGeometriesRequest
        {
            Context = new ConversionContext { WantInMemoryMesh = true },
            Assets = { new AssetInfoMsg { Id = "tri", TtmeshBytes = Google.Protobuf.ByteString.CopyFrom(File.ReadAllBytes(internalMesh.OutputPath)) } }
        }).Results);
        Assert.True(back.Success, back.ErrorMessage);
        Assert.EndsWith("tri.obj", back.OutputPath);
        Assert.Equal(1, back.ResultMeshData.FaceCount);
        Assert.True(back.ResultMeshData.WantOutputColorInfo);
        // A face without normals, then one with them: the normals come back on the second face's corners.
        var mixed = new Mesh { ID = "mixed" };
        mixed.Vertices.AddRange(new[] { new Vertex(0, 0, 0), new Vertex(1, 0, 0), new Vertex(0, 1, 0), new Vertex(0, 0, 1) });
        mixed.Faces.Add(new Face { Corners = { 0, 1, 2 } });
        // Only the second face has normals, one per corner.
        mixed.Faces.Add(new Face { Corners = { 0, 1, 3 }, Normals = { new Normal(0, -1, 0), new Normal(0, -1, 0), new Normal(0, -1, 0) } });
        MeshIO.WriteTo(mixed, Path.Combine(_folder, "mixed.ttmesh"));
        var mixedBack = Assert.Single(_client.InternalToGeometries(new InternalToGeometriesRequest
        {
            Context = new ConversionContext { WantInMemoryMesh = true },
            Assets = { new AssetInfoMsg { Id = "mixed", TtmeshBytes = Google.Protobuf.ByteString.CopyFrom(File.ReadAllBytes(Path.Combine(_folder, "mixed.ttmesh"))) } }
        }).Results);
        // PackedNormals holds raw doubles; with three doubles per corner and three corners on the
        // first face, doubles 9 to 11 are the second face's first corner.
        Assert.Equal(new double[] { 0, -1, 0 }, MemoryMarshal.Cast<byte, double>(mixedBack.ResultMeshData.PackedNormals.Span)[9..12].ToArray());

        var stepOut = _client.DownloadExchangeAsSTEP(new DownloadExchangeAsSTEPRequest
        {
            CollectionId = "co1", ExchangeId = exchangeId, AccessToken = "token", OutputPath = Folder("step"), Config = new STEPConfig { StepProtocol = STEPProtocol.Ap242 }
        });
        Assert.Equal(Path.Combine(_folder, "step", exchangeId + ".stp"), stepOut.OutputFilePath);
        var ifcOut = _client.DownloadExchangeAsIFC(new DownloadExchangeAsIFCRequest { CollectionId = "co1", ExchangeId = exchangeId, AccessToken = "token", OutputPath = Folder("ifc") });
        Assert.Equal(Path.Combine(_folder, "ifc", exchangeId + ".ifc"), ifcOut.OutputFilePath);
        Assert.True(_client.DownloadExchangeAsOBJ(new DownloadExchangeAsOBJRequest { CollectionId = "co1", ExchangeId = exchangeId, AccessToken = "token", OutputPath = Folder("obj") }).Success);
        // The downloaded OBJ must contain three face lines.
        Assert.Equal(3, File.ReadLines(Path.Combine(_folder, "obj", exchangeId + ".obj")).Count(l => l.StartsWith("f ")));
        Assert.True(_client.GenerateSVFViewable(new GenerateSVFViewableRequest
        {
            CollectionId = "co1", ExchangeId = exchangeId, AccessToken = "token", OutputPath = Folder("svf"), ViewData = new ViewData { WorldUpZ = 1, WorldFrontY = -1 }
        }).Success);
        // The SVF viewable is written under OutputPath/exchangeId/1/.
        Assert.True(File.Exists(Path.Combine(_folder, "svf", exchangeId, "1", exchangeId + ".svf")));

        // A TTMESH target stays TTMESH.
        var meshOut = _client.ConvertSerializedMeshFile(new ConvertSerializedMeshRequest
        {
            MeshFilePath = obj, TargetFormat = DataFormat.Ttmesh, Context = new ConversionContext { OutputDirectory = Folder("mesh") }
        });
        // An OBJ input with a TTMESH target lands as part.ttmesh in the context's OutputDirectory.
        Assert.Equal(Path.Combine(_folder, "mesh", "part.ttmesh"), meshOut.OutputFilePath);

        Assert.True(_client.CancelTranslation(new CancelTranslationRequest()).Acknowledged);
        Assert.True(_client.Shutdown(new ShutdownRequest()).Acknowledged);
        // After Shutdown is acknowledged, the program must exit within 10 seconds.
        Assert.True(_program.WaitForExit(10000));
    }

    [Fact]
    public void MissingSourceFileIsAnsweredAsAFailure()
    {
        string missing = Path.Combine(_folder, "missing.stp");

        var count = _client.GetSourceBodyCount(new SourceBodyCountRequest { FilePath = missing });
        var mesh = _client.ConvertSerializedMeshFile(new ConvertSerializedMeshRequest { MeshFilePath = missing, TargetFormat = DataFormat.Ttmesh });

        // Both calls answer normally with Success false and a message, not with an RPC error.
        Assert.False(count.Success);
        Assert.Equal("File not found.", count.ErrorMessage);
        Assert.False(mesh.Success);
        Assert.Equal("Mesh file not found: " + missing, mesh.ErrorMessage);
    }
}
