/*
 * Checks, without running a translation, how request objects turn into JSON and how source paths
 * are classified by format. Translator and Toolkit are built with object initializers, and their
 * ToJSON trees are read by key, so the tests fix the key names and type tags the serializer
 * writes. The last test runs ToDataFormat on single paths and ValidateSources on lists of paths.
 */
using Autodesk.DesignTranslator;
using Autodesk.GeometryToolkit;
using Autodesk.NativeInterop;

namespace Program.Tests;

public class NativeOptionsTests
{
    [Fact]
    public void TranslatorRequestCarriesProducerConsumerAndFileInfo()
    {
        var translator = new Translator
        {
            ProducerOptions = new OBJProducerOptions { Sources = { new Source { Name = "/data/part.obj", Units = UnitType.MilliMeter } } },
            ConsumerOptions = new TTMESHConsumerOptions { OutputFolder = "/data/out" },
            FileInfoSetting = Translator.FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION,
        };

        var json = translator.ToJSON();

        Assert.Equal("obj", (string)json["producer"]["type"]);
        Assert.Equal("/data/part.obj", (string)json["producer"]["sources"][0]["name"]);
        // Units are written as the enum's integer value, while the file-info option below is
        // written as its name.
        Assert.Equal((int)UnitType.MilliMeter, (int)json["producer"]["sources"][0]["units"]);
        Assert.Equal("ttmesh", (string)json["consumer"]["type"]);
        Assert.Equal("/data/out", (string)json["consumer"]["output-folder"]);
        Assert.Equal("FILE_INFO_WITH_TRANSLATION", (string)json["file-info-option"]);
    }

    [Fact]
    public void ToolkitRequestForSatOutputNamesItsType()
    {
        var toolkit = new Toolkit
        {
            InOptions = new BREPAPIInputOptions { Sources = { new Source { Name = "BRepData_1" } } },
            OutOptions = new SATOutputOptions { FilePath = "/data/body.sat", IsText = true },
        };

        var json = toolkit.ToJSON();

        Assert.Equal("brep", (string)json["input"]["type"]);
        Assert.Equal("BRepData_1", (string)json["input"]["sources"][0]["name"]);
        Assert.Equal("sat", (string)json["output"]["type"]);
        Assert.Equal("/data/body.sat", (string)json["output"]["file-path"]);
        Assert.True((bool)json["output"]["is-text"]);
    }

    [Fact]
    public void SourcesAreClassifiedAndValidatedByFormat()
    {
        // Extension matching ignores case, so an upper-case .STEP path is classified as STEP.
        Assert.Equal(Options.FormatType.STEP, Utilities.ToDataFormat("/data/a.STEP"));
        // An exchange URL has no file extension, yet it is classified as DX rather than Unknown.
        Assert.Equal(Options.FormatType.DX, Utilities.ToDataFormat("https://host/exchange/v1/collections/c/exchanges/e"));
        // A path with no extension is not an error; it is only reported as Unknown, unlike a blank
        // path, which throws.
        Assert.Equal(Options.FormatType.Unknown, Utilities.ToDataFormat("/data/noextension"));
        Assert.Throws<ValidationException>(() => Utilities.ToDataFormat(" "));

        // A .sat and a .smb source count as one format, so the list is accepted and reported as
        // SAT. An empty list, a mix of OBJ and STEP, or an unrecognised extension are each refused
        // with ValidationException.
        Assert.Equal(Options.FormatType.SAT, Utilities.ValidateSources(new List<string> { "a.sat", "b.smb" }));
        Assert.Throws<ValidationException>(() => Utilities.ValidateSources(new List<string>()));
        Assert.Throws<ValidationException>(() => Utilities.ValidateSources(new List<string> { "a.obj", "b.stp" }));
        Assert.Throws<ValidationException>(() => Utilities.ValidateSources(new List<string> { "a.unknownext" }));
    }
}
