/*
 * Runs real translations through Translator.Run, both over a pipe and through a file, and checks
 * the files produced and the JSON file info returned. Helpers write a small OBJ with its material
 * library into a fresh temporary folder, and MeshIO reads TTMESH output back for comparison. The
 * first class covers an OBJ to TTMESH round trip, STEP to binary SAT, file-info-only runs and SVF
 * view checks. The second uploads to and downloads from an exchange on a shared service fixture.
 * The third cancels running translations and is kept apart from parallel runs.
 */
using System.Diagnostics;
using System.Numerics;
using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;
using static Autodesk.DesignTranslator.Translator;

namespace Program.Tests;

// Translator.Run (002) with the DesignTranslator stand-in, by /pipe and by /file, as 005 and 008 call it.
public class TranslatorTests
{
    /// <summary>
    /// These are the OBJ materials in 0-255 channels. Kd 0.8 0.2 0.2 gives 204, 51, 51 with full
    /// alpha. Blue with d 0.5 gives alpha 128, since 0.5 × 255 = 127.5, which rounds up.
    /// </summary>
    private static readonly Color Red = new(204, 51, 51, 255), HalfBlue = new(0, 0, 255, 128);

    /// <summary>
    /// Each call makes a folder with a unique name, so tests never share files.
    /// </summary>
    internal static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "TranslatorTests_" + Guid.NewGuid().ToString("N"))).FullName;

    // Two groups: "base" (a quad, red) and "roof" (a red and a half-transparent blue triangle).
    internal static string WriteObj(string folder)
    {
        // The roof group sets no material before its first face, so that face keeps red from the
        // base group. Only the base quad lists normals, as //1 on each corner.
        File.WriteAllText(Path.Combine(folder, "part.mtl"), "newmtl red\nKd 0.8 0.2 0.2\nnewmtl blue\nKd 0 0 1\nd 0.5\n");
        string obj = Path.Combine(folder, "part.obj");
        File.WriteAllText(obj, "mtllib part.mtl\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nv 0 0 1\nvn 0 0 1\n" +
            "g base\nusemtl red\nf 1//1 2//1 3//1 4//1\ng roof\nf 1 2 5\nusemtl blue\nf 2 3 5\n");
        return obj;
    }

    /// <summary>
    /// Run returns text that the tests parse as the file-info JSON; usePipe selects how the request
    /// is handed over.
    /// </summary>
    private static string Run(ProducerOptions producer, ConsumerOptions consumer, FileInfoSettingOption fileInfo, bool usePipe) =>
        new Translator(producer, consumer) { FileInfoSetting = fileInfo }.Run(usePipe);

    private static Mesh ReadMesh(string path)
    {
        var mesh = new Mesh();
        MeshIO.ReadFrom(mesh, path);
        return mesh;
    }

    [Fact]
    public void ObjBecomesTtmeshAndBackKeepingVerticesFacesAndColours()
    {
        string folder = NewFolder(), obj = WriteObj(folder), back = Path.Combine(folder, "back");

        var info = JObject.Parse(Run(new OBJProducerOptions { Sources = { new Source { Name = obj, Units = UnitType.MilliMeter } } },
            new TTMESHConsumerOptions { OutputFolder = folder }, FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION, true));

        // Entries are keyed by file path. Element 0 holds file-wide values such as LENGTH_UNIT,
        // and each later element describes one body, one for each OBJ group.
        var source = (JArray)info[obj];
        Assert.Equal(14, (int)source[0]["LENGTH_UNIT"]);
        Assert.Equal(new[] { "base", "roof" }, source.Skip(1).Select(b => (string)b["BODY_ID"]));
        // The base group uses one material, so its colour is given for the whole body. The roof
        // mixes two, so colours are listed per face. objectId is the face's index in the whole
        // mesh: 1 and 2, because the base quad is face 0.
        Assert.Equal("BODY_COLOR", (string)source[1]["COLOR_ARRAY"][0]["type"]);
        Assert.Equal(new[] { "1:red", "2:blue" }, source[2]["COLOR_ARRAY"].Select(c => $"{c["objectId"]}:{c["styleId"]}"));
        string ttmesh = Path.Combine(folder, "part.ttmesh");
        Assert.Equal("MESH", (string)info[ttmesh][1]["BODY_TYPE"]);
        var mesh = ReadMesh(ttmesh);
        Assert.Equal(5, mesh.Vertices.Count);
        // OBJ indices start at 1 and mesh corners at 0, so f 1 2 5 becomes 0 1 4.
        Assert.Equal(new[] { "0 1 2 3", "0 1 4", "1 2 4" }, mesh.Faces.Select(f => string.Join(' ', f.Corners)));
        Assert.Equal(new[] { Red, Red, HalfBlue }, mesh.Faces.Select(f => f.FaceColor));
        // Only the quad's four corners carried normals in the OBJ.
        Assert.Equal(4, mesh.Faces[0].Normals.Count);

        // Converting back to OBJ and then again to TTMESH, both through a file, must reproduce the
        // same vertices, faces, colours and normals.
        Run(new TTMESHProducerOptions { Sources = { new Source { Name = ttmesh } } }, new OBJConsumerOptions { OutputFolder = back },
            FileInfoSettingOption.FILE_INFO_NO, false);
        Run(new OBJProducerOptions { Sources = { new Source { Name = Path.Combine(back, "part.obj") } } },
            new TTMESHConsumerOptions { OutputFolder = back }, FileInfoSettingOption.FILE_INFO_NO, false);

        var again = ReadMesh(Path.Combine(back, "part.ttmesh"));
        Assert.Equal(mesh.Vertices.Select(v => (v.X, v.Y, v.Z)), again.Vertices.Select(v => (v.X, v.Y, v.Z)));
        Assert.Equal(mesh.Faces.Select(f => string.Join(' ', f.Corners)), again.Faces.Select(f => string.Join(' ', f.Corners)));
        Assert.Equal(mesh.Faces.Select(f => f.FaceColor), again.Faces.Select(f => f.FaceColor));
        Assert.Equal(4, again.Faces[0].Normals.Count);
    }

    // A tilted camera's up and front are perpendicular only to float precision: accepted. A skewed pair is refused.
    [Fact]
    public void SvfViewDataNeedsPerpendicularUpAndFront()
    {
        // front is the normalized cross product of up and the Y axis, so it is perpendicular to up
        // only within float rounding.
        var up = Vector3.Normalize(new Vector3(1, 2, 3));
        var front = Vector3.Normalize(Vector3.Cross(up, Vector3.UnitY));
        var options = new SVFConsumerOptions { OutputFolder = NewFolder(), ViewData = new[] { up.X, up.Y, up.Z, front.X, front.Y, front.Z, up.X, up.Y, up.Z } };

        options.Validate();
        // Adding 0.5 to front.X makes the pair far from perpendicular.
        options.ViewData[3] += 0.5f;
        Assert.Throws<ValidationException>(options.Validate);
    }

    [Fact]
    public void StepBecomesSmbWithFileInfo()
    {
        string folder = NewFolder(), step = Path.Combine(folder, "bracket.stp");
        File.WriteAllText(step, "ISO-10303-21;\nHEADER;\nFILE_SCHEMA(('AUTOMOTIVE_DESIGN'));\nENDSEC;\nDATA;\n" +
            "#1=MANIFOLD_SOLID_BREP('Bracket',#2);\n#2=CLOSED_SHELL('',(#3));\n#3=ADVANCED_FACE('',(),#4,.T.);\n#4=PLANE('',$);\n" +
            "#7=MANIFOLD_SOLID_BREP('',#8);\n#8=CLOSED_SHELL('',(#9));\n#9=ADVANCED_FACE('',(),#4,.T.);\n" +
            "#10=STYLED_ITEM('',(#11),#1);\n#11=PRESENTATION_STYLE_ASSIGNMENT((#12));\n#12=FILL_AREA_STYLE_COLOUR('',#13);\n#13=COLOUR_RGB('',0.8,0.2,0.2);\n" +
            "#18=STYLED_ITEM('',(#19),#9);\n#19=FILL_AREA_STYLE_COLOUR('',#20);\n#20=COLOUR_RGB('',0.,0.,1.);\n" +
            "#30=(GEOMETRIC_REPRESENTATION_CONTEXT(3)GLOBAL_UNIT_ASSIGNED_CONTEXT((#31,#32))REPRESENTATION_CONTEXT('',''));\n" +
            "#31=(CONVERSION_BASED_UNIT('INCH',#33)LENGTH_UNIT()NAMED_UNIT(#34));\n#32=(NAMED_UNIT(*)PLANE_ANGLE_UNIT()SI_UNIT($,.RADIAN.));\n" +
            "#33=LENGTH_MEASURE_WITH_UNIT(LENGTH_MEASURE(25.4),#35);\n#35=(LENGTH_UNIT()NAMED_UNIT(*)SI_UNIT(.MILLI.,.METRE.));\nENDSEC;\nEND-ISO-10303-21;\n");

        // The consumer is SAT with IsBinary set, and the output is expected under the .smb
        // extension.
        var info = JObject.Parse(Run(new STEPProducerOptions { Sources = { new Source { Name = step } } },
            new SATConsumerOptions { OutputFolder = folder, IsBinary = true }, FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION, false));

        var source = (JArray)info[step];
        // The length unit comes from the INCH conversion-based unit in the file's context, and the
        // angle unit from its radian SI unit.
        Assert.Equal((int)UnitType.Inch, (int)source[0]["LENGTH_UNIT"]);
        Assert.Equal((int)UnitType.Radian, (int)source[0]["DISPLAY_ANGLE_UNIT"]);
        // The named solid keeps its name, and the unnamed one is identified by its entity number,
        // #7.
        Assert.Equal(new[] { "Bracket", "#7" }, source.Skip(1).Select(b => (string)b["BODY_ID"]));
        Assert.All(source.Skip(1), b => Assert.Equal("BREP", (string)b["BODY_TYPE"]));
        string Colour(JToken body, string channel) => $"{body["COLOR_ARRAY"][0]["type"]} {body["COLOR_ARRAY"][0]["objectId"]} {body["COLOR_ARRAY"][0][channel]}";
        // The first styled item points at solid #1 and gives a body colour with red 0.8 × 255 =
        // 204. The second points at face #9 and gives a face colour with blue 1 × 255 = 255.
        Assert.Equal("BODY_COLOR Bracket 204", Colour(source[1], "red"));
        Assert.Equal("FACE_COLOR 9 255", Colour(source[2], "blue"));
        string smb = Path.Combine(folder, "bracket.smb");
        Assert.True(File.Exists(smb));
        // The output file's entry must match the source's entry exactly.
        Assert.Equal(source.ToString(), info[smb].ToString());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void FileInfoOnlyDescribesTheObjAndWritesNothing(bool usePipe)
    {
        string folder = NewFolder(), obj = WriteObj(folder), output = Path.Combine(folder, "out");

        var info = JObject.Parse(Run(new OBJProducerOptions { Sources = { new Source { Name = obj } } },
            new TTMESHConsumerOptions { OutputFolder = output }, FileInfoSettingOption.FILE_INFO_ONLY, usePipe));

        // Both OBJ groups are still described as mesh bodies even though nothing is translated.
        Assert.Equal(2, ((JArray)info[obj]).Count(b => (string)b["BODY_TYPE"] == "MESH"));
        // Only the source and the timing entry appear, and the output folder is never created.
        Assert.Equal(new[] { obj, "_TIMING_INFO" }, info.Properties().Select(p => p.Name));
        Assert.False(Directory.Exists(output));
    }
}

// Exchanges on the local Data Exchange service: an upload under a fulfillment, a download, and a missing exchange.
[Collection("Data Exchange service")]
public class TranslatorExchangeTests
{
    private readonly DataExchangeServiceFixture service;

    /// <summary>
    /// xUnit injects the fixture that the collection shares.
    /// </summary>
    public TranslatorExchangeTests(DataExchangeServiceFixture service) => this.service = service;

    [Fact]
    public async Task ObjGoesToAnExchangeAndComesBackWhileAMissingExchangeFails()
    {
        string folder = TranslatorTests.NewFolder(), exchangeId = "ex" + Guid.NewGuid().ToString("N");
        // The exchange is created and a fulfillment is started over HTTP before the upload. The
        // fulfillment is finished after the upload and before the download.
        using var http = service.Exchanges("co1");
        (await http.PostAsync("", new StringContent($"{{\"id\":\"{exchangeId}\"}}"))).EnsureSuccessStatusCode();
        string fulfillment = (string)JObject.Parse(await (await http.PostAsync($"{exchangeId}/fulfillments:start", null)).Content.ReadAsStringAsync())["id"];
        string url = "https://developer.api.autodesk.com/exchange/v1/collections/co1/exchanges/" + exchangeId;

        new Translator(new OBJProducerOptions { Sources = { new Source { Name = TranslatorTests.WriteObj(folder) } } },
            new DXConsumerOptions { Url = url, AccessToken = "token", FulfillmentID = fulfillment }).Run(true);
        (await http.PostAsync($"{exchangeId}/fulfillments/{fulfillment}:finish", null)).EnsureSuccessStatusCode();
        // The download writes an OBJ named after the exchange id into the folder. Its file info is
        // keyed both by that OBJ path and by the source URL.
        var info = JObject.Parse(new Translator(new DXProducerOptions(url) { AccessToken = "token" }, new OBJConsumerOptions { OutputFolder = folder })
            { FileInfoSetting = FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION }.Run(false));

        Assert.Equal(3, info[Path.Combine(folder, exchangeId + ".obj")][1]["COLOR_ARRAY"].Count());
        Assert.Equal("MESH", (string)info[url][1]["BODY_TYPE"]);

        // Callers that ask for file info read the error from the answer; the others get a TranslationException.
        var missing = new Translator(new DXProducerOptions(url + "x") { AccessToken = "token" }, new STEPConsumerOptions { OutputFolder = folder })
            { FileInfoSetting = FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION };
        // The error is stored under the source URL with _ATFError appended.
        Assert.Contains("404", (string)JObject.Parse(missing.Run(true))[url + "x_ATFError"]["errorMessage"]);
        missing.FileInfoSetting = FileInfoSettingOption.FILE_INFO_NO;
        Assert.Throws<TranslationException>(() => missing.Run(false));
        Assert.Throws<TranslationException>(() => missing.Run(true));
    }
}

/// <summary>
/// DisableParallelization stops this collection from running alongside any other test collection.
/// </summary>
[CollectionDefinition("Process cancellation", DisableParallelization = true)]
public class ProcessCancellationCollection
{
}

// ProcessManager.CancelAll kills every registered process, so this runs alone.
[Collection("Process cancellation")]
public class TranslatorCancellationTests
{
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CancelAllStopsARunningTranslation(bool usePipe)
    {
        string folder = TranslatorTests.NewFolder(), log = Path.Combine(folder, "translation.log");
        // The log file is used below as the sign that the translation has started.
        var translator = new Translator(new OBJProducerOptions { Sources = { new Source { Name = TranslatorTests.WriteObj(folder) } } },
            new TTMESHConsumerOptions { OutputFolder = folder }) { TranslationCancellationTesting = true, TranslationTimeoutPeriod = 120, LogFile = log };
        var clock = Stopwatch.StartNew();
        // Run blocks, so it runs on a worker task while this thread cancels it.
        var run = Task.Run(() => translator.Run(usePipe));

        // Once the stand-in has the request (a process killed before it connects leaves Run waiting for the pipe).
        while (!File.Exists(log) && clock.Elapsed < TimeSpan.FromSeconds(30))
            Thread.Sleep(50);
        // CancelAll is repeated every 200 ms until Run returns, but only for up to 60 s from the
        // start.
        while (!run.IsCompleted && clock.Elapsed < TimeSpan.FromSeconds(60))
        {
            ProcessManager.CancelAll();
            Thread.Sleep(200);
        }

        Assert.True(run.IsCompleted);
        // A faulted task wraps its exception in an AggregateException. The inner exception must be
        // a TranslationException, and no output file may be left behind.
        Assert.IsType<TranslationException>(run.Exception?.InnerException);
        Assert.False(File.Exists(Path.Combine(folder, "part.ttmesh")));
    }
}
