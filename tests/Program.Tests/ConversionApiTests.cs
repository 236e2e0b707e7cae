/*
 * Runs conversions end to end through Client. Each spec goes into ConvertSources, and the tests
 * check the target's status, path, units and styles. Output files are named after the source file
 * or its ID, inside the client's output folder. Helpers build the inputs: WriteStep writes a
 * two-body STEP file, Assembly places one TTMESH part twice, and the exchange test first uploads a
 * file to the local Data Exchange service. Refused inputs are checked by exception type. Tests
 * that touch process-wide state sit in collections of their own.
 */
using System.Diagnostics;
using Autodesk.GeometryUtilities.ConversionAPI;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;
using UnitType = Autodesk.GeometryUtilities.ConversionAPI.UnitType;

namespace Program.Tests;

// 008's jobs through Client and the DesignTranslator stand-in.
public class ConversionApiTests
{
    // Two bodies: "Bracket" red as a whole, the other with a blue face; millimetres.
    internal static string WriteStep(string folder)
    {
        string step = Path.Combine(folder, "bracket.stp");
        // COLOUR_RGB values are fractions of 1, so the tests see 0.8, 0.2, 0.2 as 204, 51, 51 (0.8
        // × 255 = 204, 0.2 × 255 = 51) and 0, 0, 1 as 0, 0, 255. The face style sits on entity #9,
        // the key expected in SubEntityStylesMap.
        File.WriteAllText(step, "ISO-10303-21;\nDATA;\n#1=MANIFOLD_SOLID_BREP('Bracket',#2);\n#2=CLOSED_SHELL('',(#3));\n" +
            "#3=ADVANCED_FACE('',(),#4,.T.);\n#4=PLANE('',$);\n#7=MANIFOLD_SOLID_BREP('',#8);\n#8=CLOSED_SHELL('',(#9));\n#9=ADVANCED_FACE('',(),#4,.T.);\n" +
            "#10=STYLED_ITEM('',(#11),#1);\n#11=FILL_AREA_STYLE_COLOUR('',#13);\n#13=COLOUR_RGB('',0.8,0.2,0.2);\n" +
            "#18=STYLED_ITEM('',(#19),#9);\n#19=FILL_AREA_STYLE_COLOUR('',#20);\n#20=COLOUR_RGB('',0.,0.,1.);\n" +
            "#30=(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.MILLI.,.METRE.));\nENDSEC;\nEND-ISO-10303-21;\n");
        return step;
    }

    /// <summary>
    /// For one spec with a file target only: Assert.Single and Assert.IsType fail the test on
    /// anything else, so callers get the FileTargetSpec directly.
    /// </summary>
    internal static FileTargetSpec Convert(Client client, SourceSpec source, DataFormat target) =>
        Assert.IsType<FileTargetSpec>(Assert.Single(client.ConvertSources(new[] { new AssetConversionSpec { Source = source, TargetFormat = target } })));

    /// <summary>
    /// Gives "UsedFor:r,g,b,a" per style in the given order, so a single string comparison checks
    /// kinds, colours and order together.
    /// </summary>
    private static string Styles(IEnumerable<StyleInfo> styles) =>
        string.Join(" ", styles.Select(s => $"{s.UsedFor}:{s.DiffuseColor.Red},{s.DiffuseColor.Green},{s.DiffuseColor.Blue},{s.DiffuseColor.Alpha}"));

    [Fact]
    public void ObjBecomesTtmeshAndBackWithItsPolygonStyles()
    {
        // back is a second output folder. Converting back into the first folder would write
        // part.obj over the source that WriteObj made there.
        string folder = TranslatorTests.NewFolder(), back = Directory.CreateDirectory(Path.Combine(folder, "back")).FullName;

        var ttmesh = Convert(new Client(folder), new FileSourceSpec { Path = TranslatorTests.WriteObj(folder) }, DataFormat.TTMESH);
        var obj = Convert(new Client(back), new FileSourceSpec { Path = ttmesh.Path }, DataFormat.OBJ);

        Assert.Equal(Path.Combine(folder, "part.ttmesh"), ttmesh.Path);
        Assert.Equal(Path.Combine(back, "part.obj"), obj.Path);
        foreach (var target in new[] { ttmesh, obj })
        {
            Assert.Equal(ConversionStatus.Succeeded, target.Status);
            // The second style's alpha of 128 survives both conversions.
            Assert.Equal("FACE_COLOR:204,51,51,255 FACE_COLOR:0,0,255,128", Styles(target.Styles));
            // Maps polygon number to style number: polygons 0 and 1 use style 0, and polygon 2
            // uses style 1. These three polygons match the three "f " lines counted below.
            Assert.Equal(new Dictionary<ulong, ulong> { [0] = 0, [1] = 0, [2] = 1 }, target.PolygonStyleIndex);
        }
        Assert.Equal(3, File.ReadLines(obj.Path).Count(l => l.StartsWith("f ")));
    }

    [Fact]
    public void StepBecomesSmbAndBackWithBodyAndFaceStyles()
    {
        // As above, the second folder keeps bracket.stp from landing on the source file.
        string folder = TranslatorTests.NewFolder(), back = Directory.CreateDirectory(Path.Combine(folder, "back")).FullName;

        var smb = Convert(new Client(folder), new FileSourceSpec { Path = WriteStep(folder) }, DataFormat.SMB);
        var step = Convert(new Client(back), new FileSourceSpec { Path = smb.Path }, DataFormat.STEP);

        Assert.Equal(Path.Combine(back, "bracket.stp"), step.Path);
        foreach (var target in new[] { smb, step })
        {
            Assert.Equal(ConversionStatus.Succeeded, target.Status);
            Assert.True(File.Exists(target.Path));
            // Millimetres come from the STEP unit entity and are kept through SMB and on the way
            // back.
            Assert.Equal(UnitType.MilliMeter, target.LengthUnits);
            Assert.Equal("BODY_COLOR:204,51,51,255 FACE_COLOR:0,0,255,255", Styles(target.Styles));
            // Face styles are keyed by the face's STEP entity number, here 9.
            Assert.Equal(new[] { "9" }, target.SubEntStyles.SubEntityStylesMap.Keys);
        }
    }

    [Fact]
    public void MeshBecomesTtmeshFileAndTheFileBecomesAMeshAgain()
    {
        string folder = TranslatorTests.NewFolder();
        var client = new Client(folder);
        var mesh = new Mesh { MeshColor = new Color(10, 20, 30, 255) };
        mesh.Vertices.AddRange(new[] { new Vertex(0, 0, 0), new Vertex(1, 0, 0), new Vertex(1, 1, 0), new Vertex(0, 1, 0) });
        mesh.Faces.Add(new Face { Corners = { 0, 1, 2 }, FaceColor = new Color(255, 0, 0, 255) });
        mesh.Faces.Add(new Face { Corners = { 0, 2, 3 } });

        // A GeometrySourceSpec has no file name, so the output is named after its ID:
        // square.ttmesh.
        var file = Convert(client, new GeometrySourceSpec { ID = "square", GeometryData = mesh }, DataFormat.TTMESH);
        // With DataFormat.Mesh the result is a GeometryTargetSpec holding the mesh in memory, not
        // a file. That is why Convert is not used here.
        var result = Assert.Single(client.ConvertSources(new[]
            { new AssetConversionSpec { Source = new FileSourceSpec { Path = file.Path }, TargetFormat = DataFormat.Mesh } }));

        Assert.Equal(Path.Combine(folder, "square.ttmesh"), file.Path);
        // The face style comes before the body style. Only the first face has a FaceColor, so
        // there is just one face style.
        Assert.Equal("FACE_COLOR:255,0,0,255 BODY_COLOR:10,20,30,255", Styles(file.Styles));
        Assert.Equal(ConversionStatus.Succeeded, result.Status);
        var again = Assert.IsType<Mesh>(Assert.IsType<GeometryTargetSpec>(result).GeometryData);
        Assert.Equal(mesh.MeshColor, again.MeshColor);
        Assert.Equal(mesh.Vertices.Select(v => (v.X, v.Y, v.Z)), again.Vertices.Select(v => (v.X, v.Y, v.Z)));
        // Corners and face colour are compared per face, including the second face, which has no
        // colour set.
        Assert.Equal(mesh.Faces.Select(f => (string.Join(' ', f.Corners), f.FaceColor)), again.Faces.Select(f => (string.Join(' ', f.Corners), f.FaceColor)));
    }

    [Fact]
    public void SourceQueriesDescribeBodiesAndStylesWithoutConverting()
    {
        string folder = TranslatorTests.NewFolder(), output = Path.Combine(folder, "out");
        string step = WriteStep(folder), obj = TranslatorTests.WriteObj(folder);
        var client = new Client(output);

        Assert.Equal(2, client.SourceBodyCount(new FileSourceSpec { Path = step }));
        // Bodies come in file order; the unnamed solid is listed by its entity reference, "#7".
        Assert.Equal(new[] { "Bracket:BRep", "#7:BRep" }, client.SourceBodyInfo(new FileSourceSpec { Path = step }).Select(b => $"{b.BodyId}:{b.Type}"));
        Assert.Equal("BODY_COLOR:204,51,51,255 FACE_COLOR:0,0,255,255", Styles(client.GetStylesInfo(new FileSourceSpec { Path = step })));
        // One entry per spec, in the order the specs were given, as the next assert checks.
        var infos = client.SourceInfo(new[] { new FileSourceSpec { Path = step }, new FileSourceSpec { Path = obj } }).ToList();

        Assert.Equal(new[] { step, obj }, infos.Select(i => i.SourceSpec.Path));
        Assert.Equal(new[] { "base:Mesh", "roof:Mesh" }, infos[1].BodyInfo.Select(b => $"{b.BodyId}:{b.Type}"));
        Assert.Equal(2, infos[1].StyleInfo.Count());
        // The output folder was never created, so these queries read sources without writing
        // anything.
        Assert.False(Directory.Exists(output));
    }

    [Fact]
    public void MissingOutputFolderCyclesAndDuplicateIdsAreRefused()
    {
        string folder = TranslatorTests.NewFolder(), obj = TranslatorTests.WriteObj(folder);
        IEnumerable<TargetSpec> ToStep(string outputDirectory, MultiSourceSpec spec) =>
            new Client(outputDirectory).ConvertSources(new[] { new AssetConversionSpec { Source = spec, TargetFormat = DataFormat.STEP } });

        // The output folder must already exist; Client does not create it, and the conversion
        // throws OutputDirectoryException.
        Assert.Throws<OutputDirectoryException>(() => Convert(new Client(Path.Combine(folder, "missing")), new FileSourceSpec { Path = obj }, DataFormat.TTMESH));
        var cycle = new MultiSourceSpec { LengthUnits = UnitType.MilliMeter };
        // The smallest cycle: the spec holds an instance of itself.
        cycle.Sources.Add(new InstanceSpec { InstanceOf = cycle });
        Assert.Throws<CircularReferenceException>(() => ToStep(folder, cycle));
        string ttmesh = Convert(new Client(folder), new FileSourceSpec { Path = obj }, DataFormat.TTMESH).Path;
        var twice = new MultiSourceSpec { LengthUnits = UnitType.MilliMeter };
        // Two separate FileSourceSpec objects share the ID "part". In Assembly below, one object
        // placed twice converts without error.
        twice.Sources.Add(new InstanceSpec { InstanceOf = new FileSourceSpec { ID = "part", Path = ttmesh } });
        twice.Sources.Add(new InstanceSpec { InstanceOf = new FileSourceSpec { ID = "part", Path = ttmesh } });
        Assert.Throws<DuplicateIdException>(() => ToStep(folder, twice));
    }
}

/// <summary>
/// xUnit runs a collection with DisableParallelization alone, so no other test runs while the JSON
/// format is switched.
/// </summary>
[CollectionDefinition("Process-wide JSON format", DisableParallelization = true)]
public class ProcessWideJsonFormatCollection
{
}

// Multi-source specs are written while 010's ObjectFactory.DefaultJSONFormatSpec is switched to APS JSON (process-wide).
[Collection("Process-wide JSON format")]
public class ConversionApiMultiSourceTests
{
    // Two instances of one TTMESH part, 50 mm to either side.
    private static MultiSourceSpec Assembly(string part)
    {
        // One spec object is shared by both instances. Reusing an object is accepted, unlike two
        // objects with one ID.
        var source = new FileSourceSpec { ID = "part", Path = part };
        var assembly = new MultiSourceSpec { ID = "assembly", LengthUnits = UnitType.MilliMeter };
        foreach (var (id, x) in new[] { ("left", -50.0), ("right", 50.0) })
            assembly.Sources.Add(new InstanceSpec { ID = id, InstanceOf = source,
                Transform = Factory.CreateMatrix3d(new double[4, 4] { { 1, 0, 0, x }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } }) });
        return assembly;
    }

    /// <summary>
    /// Writes the OBJ and converts it; the result is folder/part.ttmesh.
    /// </summary>
    private static string Part(string folder) =>
        ConversionApiTests.Convert(new Client(folder), new FileSourceSpec { Path = TranslatorTests.WriteObj(folder) }, DataFormat.TTMESH).Path;

    [Fact]
    public void TwoInstancesOfAPartBecomeOneStepFile()
    {
        string folder = TranslatorTests.NewFolder();
        var assembly = Assembly(Part(folder));

        var step = ConversionApiTests.Convert(new Client(folder), assembly, DataFormat.STEP);

        Assert.Equal(ConversionStatus.Succeeded, step.Status);
        Assert.Equal(Path.Combine(folder, "assembly.stp"), step.Path);
        Assert.Equal(UnitType.MilliMeter, step.LengthUnits);
        // The output's first line names the temporary JSON spec the conversion wrote, and that
        // spec's folder is gone once the conversion returns.
        Assert.Contains("output of " + assembly.TempJSONFilePath, File.ReadLines(step.Path).First());
        Assert.False(Directory.Exists(Path.GetDirectoryName(assembly.TempJSONFilePath)));
    }

    [Fact]
    public void AnAssemblyPlacedTwiceInAnotherIsNoCycle()
    {
        string folder = TranslatorTests.NewFolder();
        var assembly = Assembly(Part(folder));
        // site places the same assembly twice and campus places site once. The assembly is reached
        // by two paths, but no spec contains itself, so the conversion succeeds.
        var site = new MultiSourceSpec { ID = "site", LengthUnits = UnitType.MilliMeter };
        foreach (var id in new[] { "north", "south" })
            site.Sources.Add(new InstanceSpec { ID = id, InstanceOf = assembly });
        var campus = new MultiSourceSpec { ID = "campus", LengthUnits = UnitType.MilliMeter };
        campus.Sources.Add(new InstanceSpec { ID = "whole", InstanceOf = site });

        var step = ConversionApiTests.Convert(new Client(folder), campus, DataFormat.STEP);

        Assert.Equal(ConversionStatus.Succeeded, step.Status);
        Assert.Equal(Path.Combine(folder, "campus.stp"), step.Path);
    }

    [Fact]
    public void SpecJsonListsThePartBeforeItsInstancesAndTheAssemblyLast()
    {
        string folder = TranslatorTests.NewFolder(), json = Path.Combine(folder, "assembly.json");

        SourceSpecUtil.WriteToJsonFile(Assembly(Path.Combine(folder, "part.ttmesh")), json, "tests");

        var spec = JObject.Parse(File.ReadAllText(json));
        Assert.Equal("tests", (string)spec["originatingSystem"]);
        // Sources are written children first: the part (type 0), its instances (type 2), then the
        // assembly (type 3), which refers to the instances by ID.
        Assert.Equal(new[] { "part:0", "left:2", "right:2", "assembly:3" }, spec["sources"].Select(s => $"{s["id"]}:{s["type"]}"));
        // The transform's elements are the 4×4 matrix row by row, so index 3 is row 0, column 3:
        // left's x offset of -50.
        Assert.Equal(-50.0, (double)spec["sources"][1]["transform"]["elements"][3]);
        Assert.Equal("part", (string)spec["sources"][2]["source-id"]);
        Assert.Equal(new[] { "left", "right" }, spec["sources"][3]["sources"].Select(s => (string)s));
        Assert.Equal((int)UnitType.MilliMeter, (int)spec["sources"][3]["units"]);
    }
}

// An exchange on the local Data Exchange service, downloaded as OBJ.
[Collection("Data Exchange service")]
public class ConversionApiExchangeTests(DataExchangeServiceFixture service)
{
    [Fact]
    public async Task ExchangeDownloadsAsObjAndAMissingOneFails()
    {
        // A new exchange id on every run; "N" gives the GUID as 32 hex digits without hyphens.
        string folder = TranslatorTests.NewFolder(), exchangeId = "ex" + Guid.NewGuid().ToString("N");
        using var http = service.Exchanges("co1");
        (await http.PostAsync("", new StringContent($"{{\"id\":\"{exchangeId}\"}}"))).EnsureSuccessStatusCode();
        (await http.PutAsync($"{exchangeId}/file?name=part.obj", new ByteArrayContent(File.ReadAllBytes(TranslatorTests.WriteObj(folder))))).EnsureSuccessStatusCode();
        ExchangeConversionSpec Spec(string id) => new() { Exchange = new Exchange { CollectionId = "co1", ExchangeId = id, AccessToken = "token" }, TargetFormat = DataFormat.OBJ };

        // One batch with a good and a missing exchange. Nothing is thrown: each spec gets its own
        // result in the same position.
        var targets = new Client(folder).ConvertSources(new[] { Spec(exchangeId), Spec("missing") }).Cast<FileTargetSpec>().ToList();

        Assert.Equal(ConversionStatus.Succeeded, targets[0].Status);
        // An exchange's output is named after the exchange id.
        Assert.Equal(Path.Combine(folder, exchangeId + ".obj"), targets[0].Path);
        Assert.Equal(3, File.ReadLines(targets[0].Path).Count(l => l.StartsWith("f ")));
        Assert.Equal(ConversionStatus.Failed, targets[1].Status);
    }
}

// ProcessManager.CancelAll kills every registered process, so this runs alone.
[Collection("Process cancellation")]
public class ConversionApiCancellationTests
{
    // A few rounds: each cancel must leave the next conversion in the same process alone.
    [Fact]
    public void CancelTranslationStopsARunningConversion()
    {
        // Twelve rounds with six delays (round % 6), so each delay is tried twice.
        for (int round = 0; round < 12; round++)
        {
            string folder = TranslatorTests.NewFolder(), log = Path.Combine(folder, "client.log");
            var client = new Client(folder);
            client.Context.TranslatorFileTimeoutPeriod = 120;
            ((FullContext)client.Context).TranslationCancellationTesting = true;
            // Logs to a file at Info level so the wait below can see the translator start.
            client.Context.Logger.LogTarget = Logger.Target.File;
            client.Context.Logger.LogFile = log;
            client.Context.Logger.LogLevel = Logger.Level.Info;
            var clock = Stopwatch.StartNew();
            var run = Task.Run(() => ConversionApiTests.Convert(client, new FileSourceSpec { Path = TranslatorTests.WriteObj(folder) }, DataFormat.TTMESH));

            // Polls every 20 ms, for up to 30 s, until the log shows the translator running, so
            // the cancel arrives during a translation.
            while (!(File.Exists(log) && File.ReadAllText(log).Contains("Running DesignTranslator")) && clock.Elapsed < TimeSpan.FromSeconds(30))
                Thread.Sleep(20);
            // Delays of 0, 50, 100, 150, 200 and 250 ms; round 8, for example, waits 100 ms.
            Thread.Sleep(round % 6 * 50); // another moment of the translator's run each round
            client.CancelTranslation();

            // Task.Wait wraps the conversion's failure in an AggregateException. If the conversion
            // is still running after 60 s, Wait returns false without throwing and the assertion
            // fails.
            var error = Assert.Throws<AggregateException>(() => run.Wait(TimeSpan.FromSeconds(60)));
            Assert.IsType<GeometryConversionException>(error.InnerException);
            Assert.Contains("cancel requested", File.ReadAllText(log));
            // No partial TTMESH is left behind.
            Assert.False(File.Exists(Path.Combine(folder, "part.ttmesh")));

            // A fresh Client converts the round's part.obj again in the same process.
            var next = ConversionApiTests.Convert(new Client(folder), new FileSourceSpec { Path = Path.Combine(folder, "part.obj") }, DataFormat.TTMESH);
            Assert.Equal(ConversionStatus.Succeeded, next.Status);
        }
    }
}
