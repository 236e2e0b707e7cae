/*
 * Tests the geometry SDK client's source queries, its conversions of file and in-memory assets to
 * internal formats and back, and the style and index helpers behind them. They also cover
 * exchanges on a local Data Exchange service, and cancellation. WriteObj, WriteStep and NewClient
 * build every fixture in a folder from NewFolder, and each client writes under that folder's
 * "out". The exchange tests create exchanges and read their versions over HTTP before driving the
 * clients. The cancellation tests sit in their own collection because cancelling stops the running
 * translators.
 */
using System.Diagnostics;
using System.Net.Http.Headers;
using Autodesk.GeometryUtilities.DX;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.SDK;
using Google.Protobuf.Collections;
using Newtonsoft.Json.Linq;
using Color = Autodesk.GeometryUtilities.PrimitivesAPI.Color;
using Context = Autodesk.GeometryUtilities.Config.Context;

namespace Program.Tests;

// 005's SDK Client and its helpers, through the DesignTranslator stand-in.
public class GeometryUtilitiesTests
{
    /// <summary>
    /// Reuses the folder helper of TranslatorTests, so every test here makes its fixture files the
    /// same way.
    /// </summary>
    internal static string NewFolder() => TranslatorTests.NewFolder();

    // One body (the file's stem): a red quad and triangle, a half-transparent blue triangle.
    internal static string WriteObj(string folder)
    {
        // The material file is written under the name the OBJ's mtllib line asks for. Kd 0.8 gives
        // a red channel of 204 (0.8 × 255), and only blue has d 0.5.
        File.WriteAllText(Path.Combine(folder, "part.mtl"), "newmtl red\nKd 0.8 0.2 0.2\nnewmtl blue\nKd 0 0 1\nd 0.5\n");
        string obj = Path.Combine(folder, "part.obj");
        // The quad and the first triangle come after usemtl red and the last triangle after usemtl
        // blue, so the faces map to styles 0, 0, 1.
        File.WriteAllText(obj, "mtllib part.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nusemtl red\nf 1 2 3 4\nf 1 2 5\nusemtl blue\nf 2 3 5\n");
        return obj;
    }

    // A STEP file in millimetres: a red body "Bracket" whose face #3 is blue, and as many more bodies as asked.
    internal static string WriteStep(string folder, int moreBodies = 0)
    {
        string step = Path.Combine(folder, "bracket.stp");
        // #10 styles body #1 with colour #13, and #18 styles face #3 with colour #20. Extra bodies
        // numbered from #50 reuse shell #2, so the body count is 1 plus moreBodies. #35 sets
        // millimetres.
        File.WriteAllText(step, "ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('AUTOMOTIVE_DESIGN'));\nENDSEC;\nDATA;\n" +
            "#1=MANIFOLD_SOLID_BREP('Bracket',#2);\n#2=CLOSED_SHELL('',(#3));\n#3=ADVANCED_FACE('',(),#4,.T.);\n#4=PLANE('',$);\n" +
            "#10=STYLED_ITEM('',(#11),#1);\n#11=PRESENTATION_STYLE_ASSIGNMENT((#12));\n#12=FILL_AREA_STYLE_COLOUR('',#13);\n#13=COLOUR_RGB('',0.8,0.2,0.2);\n" +
            "#18=STYLED_ITEM('',(#19),#3);\n#19=FILL_AREA_STYLE_COLOUR('',#20);\n#20=COLOUR_RGB('',0.,0.,1.);\n" +
            string.Concat(Enumerable.Range(0, moreBodies).Select(i => $"#{50 + i}=MANIFOLD_SOLID_BREP('',#2);\n")) +
            "#35=(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.MILLI.,.METRE.));\nENDSEC;\nEND-ISO-10303-21;\n");
        return step;
    }

    internal static Client NewClient(string folder)
    {
        var client = new Client();
        // Output goes into a subfolder of the test's own folder, so converted files land beside
        // their sources.
        client.Context.OutputDirectory = Path.Combine(folder, "out");
        return client;
    }

    [Fact]
    public void SourceQueriesCountBodiesAndReadStyles()
    {
        // One extra body makes two solids in the STEP file, which the first assertion counts.
        string folder = NewFolder(), obj = WriteObj(folder), step = WriteStep(folder, moreBodies: 1);
        var client = NewClient(folder);

        Assert.Equal(2, client.GetBodyCount(step));
        Assert.Equal(1, client.GetObjMeshCount(obj));
        // The red channel is 204 from Kd 0.8 × 255, and blue's Kd red is 0.
        Assert.Equal(new[] { "red FACE_COLOR 204", "blue FACE_COLOR 0" },
            client.GetStylesInfo(obj).Select(s => $"{s.RenderStyleId} {s.UsedFor} {s.DiffuseColor.Red}"));
        var bodies = client.GetSourceFileInfo(obj);
        // One body named after the file's stem, with three colour entries for the file's three
        // faces.
        Assert.Equal("part MESH 3", $"{bodies[0].BodyId} {bodies[0].Type} {bodies[0].ColorInfoList.Count}");
        // A second query of the same path gives back the very same list object.
        Assert.Same(bodies, client.GetSourceFileInfo(obj));
        // Files the queries don't take give -1 (a mesh count of a STEP file, a missing file).
        Assert.Equal(-1, client.GetObjMeshCount(step));
        Assert.Equal(-1, client.GetBodyCount(Path.Combine(folder, "missing.stp")));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FileAssetsGoToInternalFormatsAndBack(bool runInParallel)
    {
        string folder = NewFolder();
        var client = NewClient(folder);
        // The same assets are converted once one after another and once in parallel.
        client.Context.RunInParallel = runInParallel;
        string output = client.Context.OutputDirectory;
        var assets = new[]
        {
            new AssetInfo { Id = "obj", Path = WriteObj(folder) },
            // Units given as "" (as 013 passes unset protobuf strings) are the source's.
            new AssetInfo { Id = "step", Path = WriteStep(folder), LengthUnits = "", DisplayLengthUnits = "" },
        };

        // Results are sorted by Id because parallel conversion may finish in any order; "obj"
        // sorts before "step".
        var done = client.GeometriesToInternal(assets).OrderBy(a => a.Id).ToList();

        Assert.Equal(2, done.Count);
        Assert.All(done, a => Assert.True(a.IsSuccessfullyTranslated, a.TranslationErrorMessage));
        Assert.Equal(Path.Combine(output, "part.ttmesh"), done[0].OutputPath);
        // Faces 0 and 1 point at style 0 (red) and face 2 at style 1 (blue).
        Assert.Equal(new ulong[] { 0, 0, 1 }, done[0].PolygonStyleIndex.Values);
        Assert.Equal(2, done[0].PolygonStySetSet.Idsets.Count);
        Assert.Equal(Path.Combine(output, "bracket.smb"), done[1].OutputPath);
        // The empty unit strings come back as the millimetre unit taken from the STEP file's unit
        // entity.
        Assert.Equal("autodesk.unit.unit:millimeters-1.0.1", done[1].LengthUnits);
        Assert.Equal("autodesk.unit.unit:millimeters-1.0.1", done[1].DisplayLengthUnits);
        // Style ids are the colour entities' names, #13 for the body and #20 for face #3. The
        // sub-entity map is keyed by that face number "3".
        Assert.Equal(new[] { "#13", "#20" }, done[1].Styles.Select(s => s.RenderStyleId));
        Assert.Equal("#20", done[1].SubEntStyles.SubEntityStylesMap["3"].StyleIds.Single());

        // Converting back goes by file type: .smb becomes .stp and .ttmesh becomes .obj, both in
        // the output folder.
        var back = client.InternalToGeometries(new[]
        {
            new AssetInfo { Id = "mesh", Path = done[0].OutputPath },
            new AssetInfo { Id = "brep", Path = done[1].OutputPath },
        }).OrderBy(a => a.Id).ToList();

        // Sorted by Id, "brep" comes before "mesh", so back[0] is the STEP result.
        Assert.Equal(Path.Combine(output, "bracket.stp"), back[0].OutputPath);
        Assert.Equal(Path.Combine(output, "part.obj"), back[1].OutputPath);
        Assert.All(back, a => Assert.True(File.Exists(a.OutputPath)));
        // The TTMESH source's styles are read before it is translated, with its polygon style set.
        Assert.Equal(2, back[1].Styles.Count);
        Assert.Equal(2, back[1].PolygonStySetSet.Idsets.Count);
    }

    [Fact]
    public void InMemoryMeshGoesToTtmeshAndBack()
    {
        string folder = NewFolder();
        var client = NewClient(folder);
        // A mesh colour plus a colour on the first face; the second face has none and takes the
        // mesh colour.
        var mesh = new Mesh { ID = "m1", MeshColor = new Color(10, 20, 30, 255) };
        mesh.Vertices.AddRange(new[] { new Vertex(0, 0, 0), new Vertex(1, 0, 0), new Vertex(0, 1, 0), new Vertex(0, 0, 1) });
        mesh.Faces.Add(new Face { Corners = { 0, 1, 2 }, FaceColor = new Color(255, 0, 0, 255) });
        mesh.Faces.Add(new Face { Corners = { 0, 1, 3 } });

        // With no Path but a Geometry, the output file is named after the asset Id.
        var stored = client.GeometriesToInternal(new[] { new AssetInfo { Id = "asset7", Geometry = mesh } }).Single();

        Assert.True(stored.IsSuccessfullyTranslated);
        Assert.Equal(Path.Combine(client.Context.OutputDirectory, "asset7.ttmesh"), stored.OutputPath);
        // The face colour's style comes first, then the body style used by the uncoloured face.
        Assert.Equal(new[] { ColorSourceType.FACE_COLOR, ColorSourceType.BODY_COLOR }, stored.Styles.Select(s => s.UsedFor));
        Assert.Equal(2, stored.PolygonStySetSet.Idsets.Count);

        var read = new Mesh();
        // Passing an empty Mesh as Geometry makes the loader fill that same instance, which
        // Assert.Same checks.
        var loaded = client.InternalToGeometries(new[] { new AssetInfo { Id = "asset7", Path = stored.OutputPath, Geometry = read } }).Single();

        Assert.True(loaded.IsSuccessfullyTranslated);
        Assert.Same(read, loaded.Geometry);
        Assert.Equal("m1", read.ID);
        Assert.Equal(4, read.Vertices.Count);
        Assert.Equal(new Color(255, 0, 0, 255), read.Faces[0].FaceColor);
        Assert.Equal(new Color(10, 20, 30, 255), read.MeshColor);
    }

    [Fact]
    public void MeshUtilsGivesAStyleAColourAndEachColouredFaceItsIndex()
    {
        Color red = new(255, 0, 0, 255), blue = new(0, 0, 255, 255);
        var mesh = new Mesh { MeshColor = new Color(9, 9, 9, 255) };
        // The last face's colour is a new instance equal to red, so it should reuse red's style
        // rather than add one.
        mesh.Faces.AddRange(new[] { new Face { FaceColor = red }, new Face(), new Face { FaceColor = blue }, new Face { FaceColor = new Color(255, 0, 0, 255) } });
        var styles = new List<StyleInfo>();
        var sets = new FDX.Proto.IdSetSet();
        var index = new MapField<ulong, ulong>();

        Assert.True(MeshUtils.GetStylesAndIndexMapping(mesh, styles, sets, index));

        // Styles follow first use: red, blue, then the mesh colour 9 for the uncoloured face.
        Assert.Equal(new[] { "255 FACE_COLOR", "0 FACE_COLOR", "9 BODY_COLOR" }, styles.Select(s => $"{s.DiffuseColor.Red} {s.UsedFor}"));
        Assert.Equal(styles.Select(s => s.RenderStyleId), sets.Idsets.Select(s => s.Id.Single()));
        // Only coloured faces get an index entry. Face 3 maps to 0 like face 0 because its colour
        // is equal, and face 1 has no entry.
        Assert.Equal(new Dictionary<ulong, ulong> { [0] = 0, [2] = 1, [3] = 0 }, index);
        // Nothing coloured: no styles.
        Assert.False(MeshUtils.GetStylesAndIndexMapping(new Mesh { Faces = { new Face() } }, new List<StyleInfo>(), new FDX.Proto.IdSetSet(), new MapField<ulong, ulong>()));
    }

    [Fact]
    public void BodyInfoHelpersAndStyleSerializerKeepStyleIdsApart()
    {
        // Colour values are fixed, so only the type, entity and style id vary from entry to entry.
        ColorInfo Colour(ColorSourceType type, string entity, string style) =>
            new() { ColorType = type, EntityId = entity, RenderStyleId = style, Red = 1, Green = 2, Blue = 3, Alpha = 255, Transparency = 0.5f };
        var bodies = new List<BodyInfo>
        {
            new() { BodyId = "b1", Type = BodyType.BREP, ColorInfoList = new() { Colour(ColorSourceType.BODY_COLOR, "b1", "11"), Colour(ColorSourceType.FACE_COLOR, "7", "1") } },
            new() { BodyId = "b2", Type = BodyType.BREP, ColorInfoList = new() { Colour(ColorSourceType.FACE_COLOR, "8", "11"), Colour(ColorSourceType.FACE_COLOR, "7", "11") } },
        };

        // Style ids in order of first appearance: "11", "1", "11", "11" reduce to "11", "1".
        Assert.Equal(new[] { "11", "1" }, BodyInfo.GetStylesInfoFromListOfBodyInfo(bodies).Select(s => s.RenderStyleId));
        var subEntities = BodyInfo.GetSubEntityStylesFromListOfBodyInfo(bodies);
        // Face 7 gathers "1" from b1 and "11" from b2. The BODY_COLOR entry for b1 puts no key
        // into the map.
        Assert.Equal(new[] { "1", "11" }, subEntities.SubEntityStylesMap["7"].StyleIds);
        Assert.Equal(new[] { "11" }, subEntities.SubEntityStylesMap["8"].StyleIds);
        Assert.Equal("{ \"subEntityStylesMap\": { \"7\": { \"styleIds\": [ \"1\", \"11\" ] }, \"8\": { \"styleIds\": [ \"11\" ] } } }", subEntities.ToString());
        var sets = new FDX.Proto.IdSetSet();
        var index = new MapField<ulong, ulong>();
        // The second body has no BodyId; only its face entries count.
        BodyInfo.GetPolygonStylesAndMap(new List<BodyInfo> { bodies[1], new() { ColorInfoList = new() { Colour(ColorSourceType.FACE_COLOR, "9", "1") } } }, sets, index);
        Assert.Equal(new[] { "11", "1" }, sets.Idsets.Select(s => s.Id.Single()));
        // Entity ids become keys: 8 and 7 use set 0 ("11") and 9 uses set 1 ("1").
        Assert.Equal(new Dictionary<ulong, ulong> { [8] = 0, [7] = 0, [9] = 1 }, index);

        var json = BodyInfo.GetStylesInfoFromListOfBodyInfo(bodies)[0].ToJSON();
        Assert.Equal("11 BODY_COLOR 3 0.5", $"{json["style-id"]} {json["used-for"]} {json["color"]["blue"]} {json["transparency"]}");
        // A style whose transparency was never set writes -1.
        Assert.Equal(-1, (int)new StyleInfo { RenderStyleId = "x", UsedFor = ColorSourceType.FACE_COLOR, DiffuseColor = new Color() }.ToJSON()["transparency"]);
    }
}

// Exchanges on the local Data Exchange service: the DX client and the SDK Client's downloads.
[Collection("Data Exchange service")]
public class GeometryUtilitiesExchangeTests
{
    private const string Collection = "co.geometry-utilities";
    private readonly HttpClient http;

    public GeometryUtilitiesExchangeTests(DataExchangeServiceFixture service)
    {
        // The trailing slash keeps the relative exchange ids used below resolving under
        // exchanges/.
        http = new HttpClient { BaseAddress = new Uri($"{service.Service.Url}/v1/collections/{Collection}/exchanges/") };
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "token");
    }

    private string CreateExchange(string fileToPut = null)
    {
        // A fresh random id per call keeps tests that share the one service from using each
        // other's exchanges.
        string id = "exchange-" + Guid.NewGuid().ToString("N");
        // The exchange carries an exchangeFileUrn attribute built from its id, the form the IFC
        // download below is given.
        http.PostAsync("", new StringContent(
            $"{{\"id\":\"{id}\",\"attributes\":{{\"data\":[{{\"name\":\"exchangeFileUrn\",\"value\":\"urn:adsk.wipprod:dm.lineage:{id}\"}}]}}}}"))
            .Result.EnsureSuccessStatusCode();
        // The optional file is put under its own file name, so the exchange has geometry to
        // download.
        if (fileToPut != null)
            http.PutAsync($"{id}/file?name={Path.GetFileName(fileToPut)}", new ByteArrayContent(File.ReadAllBytes(fileToPut))).Result.EnsureSuccessStatusCode();
        return id;
    }

    /// <summary>
    /// Reads the exchange's "version" field, which each successful put or update raises.
    /// </summary>
    private int Version(string id) => (int)JObject.Parse(http.GetStringAsync(id).Result)["version"];

    [Fact]
    public void DxClientPutsGetsAndUpdatesAnObjExchange()
    {
        string folder = GeometryUtilitiesTests.NewFolder(), obj = GeometryUtilitiesTests.WriteObj(folder), id = CreateExchange();
        var client = ClientFactory.CreateExchangeClient(Collection, id, "token");
        client.Context.OutputDirectory = Path.Combine(folder, "out");

        Assert.NotNull(client.PutExchange(obj));
        // The put raises the version to 2, and the update below raises it to 3.
        Assert.Equal(2, Version(id));
        string downloaded = client.GetExchange(DataFormat.OBJ);
        Assert.Equal(Path.Combine(folder, "out", id + ".obj"), downloaded);
        // The downloaded OBJ keeps the three faces of the uploaded part.
        Assert.Equal(3, File.ReadLines(downloaded).Count(l => l.StartsWith("f ")));
        // With no format given, the download is a STEP file named after the exchange.
        string step = client.GetExchange();
        Assert.Equal(Path.Combine(folder, "out", id + ".stp"), step);
        Assert.Contains("stp output of", File.ReadAllText(step));
        client.UpdateExchange(obj);
        Assert.Equal(3, Version(id));

        // A failed upload discards its fulfillment: no new version.
        Assert.Throws<InternalException>(() => client.UpdateExchange(Path.Combine(folder, "missing.obj")));
        // STEP upload options on an OBJ file are refused as a client error before anything is
        // uploaded.
        Assert.Throws<ClientException>(() => client.PutExchange(obj, new Autodesk.GeometryUtilities.DX.Options.STEPUploadOptions()));
        Assert.Equal(3, Version(id));
    }

    [Fact]
    public void SdkClientDownloadsAWholeExchangeAsStepIfcAndSvf()
    {
        string folder = GeometryUtilitiesTests.NewFolder(), id = CreateExchange(GeometryUtilitiesTests.WriteObj(folder));
        var client = GeometryUtilitiesTests.NewClient(folder);
        client.Context.AuthToken = "token";
        string output = client.Context.OutputDirectory;

        Assert.Equal(1, client.DownloadWholeExchangeAsSTEP(Collection, id));
        // The IFC download is given the exchange's URN rather than its bare id.
        Assert.Equal(1, client.DownloadWholeExchangeAsIFC(Collection, "urn:adsk.wipprod:dm.lineage:" + id));
        // The SVF download answers with a folder named after the exchange and "1", which holds the
        // .svf file.
        Assert.Equal(Path.Combine(output, id, "1"), client.DownloadWholeExchangeAsSVF(Collection, id));

        Assert.Contains("stp output of", File.ReadAllText(Path.Combine(output, id + ".stp")));
        Assert.Contains("ifc output of", File.ReadAllText(Path.Combine(output, id + ".ifc")));
        Assert.True(File.Exists(Path.Combine(output, id, "1", id + ".svf")));
    }

    [Fact]
    public void AnEmptyTokenOrAnUnknownExchangeGivesTheLibrarysErrors()
    {
        string folder = GeometryUtilitiesTests.NewFolder(), id = CreateExchange();

        // An empty token fails when the exchange client is created.
        Assert.Throws<ExchangeException>(() => ClientFactory.CreateExchangeClient(Collection, id, ""));
        var unknown = Assert.Throws<ExchangeException>(() => ClientFactory.CreateExchangeClient(Collection, "exchange-unknown", "token"));
        // The service's 404 sits two exceptions deep inside the one thrown.
        Assert.Contains("404", unknown.InnerException.InnerException.Message);

        // The SDK Client logs its errors and answers 0 or null.
        var client = GeometryUtilitiesTests.NewClient(folder);
        // Logging to a file lets the assertions read the messages the failing calls only log.
        client.Context.LogTarget = LogTarget.File;
        client.Context.LogFile = Path.Combine(folder, "sdk.log");
        // No AuthToken is set yet, so this download is refused and logged as unauthorized.
        Assert.Equal(0, client.DownloadWholeExchangeAsSTEP(Collection, id));
        client.Context.AuthToken = "token";
        Assert.Null(client.DownloadWholeExchangeAsSVF(Collection, "exchange-unknown"));
        // An exchange without a file: the translator's error.
        Assert.Equal(0, client.DownloadWholeExchangeAsIFC(Collection, id));
        string log = File.ReadAllText(client.Context.LogFile);
        Assert.Contains("Client not authorized to dispatch requests.", log);
        Assert.Contains("Request to Geometry Exchange Service failed.", log);
        Assert.Contains("Unable to download geometry as IFC.", log);
    }
}

// CancelTranslation kills the running translators (ProcessManager.CancelAll), so this runs alone.
[Collection("Process cancellation")]
public class GeometryUtilitiesCancellationTests
{
    [Fact]
    public async Task CancelTranslationStopsARunningConversion()
    {
        string folder = GeometryUtilitiesTests.NewFolder();
        var client = GeometryUtilitiesTests.NewClient(folder);
        // The timeout is longer than the 30-second bound below, so the run can only end in time
        // through cancellation.
        client.Context.TranslatorFileTimeoutPeriod = 60;
        var context = (Context)client.Context;
        // Context exposes the internal cancellation settings that the client's public context does
        // not.
        context.TranslationCancellationTesting = true; // the translator runs until cancelled or timed out
        context.InterProcessMethod = Context.JsonPassingMethod.JsonWithFile;
        var clock = Stopwatch.StartNew();
        // Runs on another thread so this test can cancel it while it is working.
        var run = Task.Run(() => client.GeometriesToInternal(new[] { new AssetInfo { Id = "obj", Path = GeometryUtilitiesTests.WriteObj(folder) } }).ToList());

        // Gives the translator time to start before it is cancelled.
        await Task.Delay(2000);
        client.CancelTranslation();

        // WhenAny returns run only if it finishes before the 30-second delay.
        Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(30))));
        // A cancelled conversion returns no assets and writes no .ttmesh.
        Assert.Empty(await run);
        Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30));
        Assert.False(File.Exists(Path.Combine(client.Context.OutputDirectory, "part.ttmesh")));
    }

    [Fact]
    public void AConversionLeavesTheCallersCancelledSourceUsable()
    {
        string folder = GeometryUtilitiesTests.NewFolder();
        var context = (Context)GeometryUtilitiesTests.NewClient(folder).Context;
        context.RunInParallel = true;
        using var cancellation = new CancellationTokenSource();
        // The caller's source is already cancelled before any conversion starts.
        context.cancellationTokenSource = cancellation;
        cancellation.Cancel();
        var assets = new[] { new AssetInfo { Id = "obj", Path = GeometryUtilitiesTests.WriteObj(folder) } };

        // Both calls with the same context stop at once; the source stays the caller's, not disposed under it.
        Autodesk.GeometryUtilities.Internal.GeometryExchange.GetFileInfoForAssets(context, assets, null);
        Autodesk.GeometryUtilities.Internal.GeometryExchange.GetFileInfoForAssets(context, assets, null);
        // Reading Token on a disposed CancellationTokenSource throws, so this shows the source was
        // left undisposed.
        Assert.True(cancellation.Token.IsCancellationRequested);
    }
}
