/*
 * Builds the JSON option set for one translation run from a Context and one or more source files,
 * then maps it to DesignTranslator producer and consumer option objects. A constructor fills two
 * linked JObjects. localOptions holds format-specific settings, and fullOptions wraps it with the
 * output directory and the list of source files. The output format comes from the first source's
 * extension. MapDTProducerOptions and MapDTConsumerOptions read back what the constructor stored
 * there.
 */
using Autodesk.DesignTranslator;
using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.SDK;
using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;
using Unit = Autodesk.NativeInterop.UnitType;

namespace Autodesk.GeometryUtilities.Internal;

/// <summary>
/// Convert options
/// </summary>
internal class ConvertOptions
{
    #region Private fields
    /// <summary>
    /// Format-specific settings. The same object is nested in fullOptions under "options", so
    /// writes here also appear in FullOptions.
    /// </summary>
    private JObject localOptions;
    /// <summary>
    /// Top-level JSON that ToFile writes out and MapDTProducerOptions reads source-files from.
    /// </summary>
    private JObject fullOptions;
    #endregion
    public Context Context { get; }

    /// <summary>
    /// The output format is taken from the first asset only, so assets must not be empty. Each
    /// asset becomes one source-files entry, kept in input order.
    /// </summary>
    public ConvertOptions(Context context, List<AssetInfo> assets, string target = null)
    {
        Context = context;
        MakeLocalOptions(context);
        localOptions["output-format"] = GetOutputFormat(assets[0].Path, target);
        var sources = new JArray();
        foreach (var asset in assets)
        {
            var source = new JObject()
            {
                ["name"] = asset.Path
            };
            // Units are stored as the integer of the parsed unit type. MapDTProducerOptions casts
            // that integer back and sets the override flag.
            if (!string.IsNullOrEmpty(asset.LengthUnits) )
                source["units"] = (int)UnitTypeSchemaMap.FromSchemaRepresentation(asset.LengthUnits);

            // add asset.Styles to source
            if (asset.Styles != null && asset.Styles.Count() > 0)
            {
                // Each style is serialized to a JSON string, and the strings are gathered in a
                // JSON array. That array's text is stored as a single string, not as a nested
                // array.
                source["style"] = JArray.FromObject(asset.Styles.Select(s => StyleSerializer.ToJSONString(s))).ToString();
            }
            // add asset.SubEntStyles to source
            if (asset.SubEntStyles != null && asset.SubEntStyles.CalculateSize() > 0)
            {
                // Both style maps are stored in their string form and copied verbatim into the
                // native Source later.
                source["sub-entity-styles-map"] =  asset.SubEntStyles.ToString();
            }
            // add asset.PolygonStyleIndex to source
            if(asset.PolygonStyleIndex != null && asset.PolygonStyleIndex.Count > 0)
            {
                source["polygon-index-styles-map"] = asset.PolygonStyleIndex.ToString();
            }

            sources.Add(source);
        }
        fullOptions["source-files"] = sources;
    }
    /// <summary>
    /// Single-source variant; a blank sourcePath leaves source-files unset.
    /// </summary>
    public ConvertOptions(Context context, string sourcePath, string target = null)
    {
        Context = context;
        MakeLocalOptions(context);

        localOptions["output-format"] = GetOutputFormat(sourcePath, target);

        if (!string.IsNullOrWhiteSpace(sourcePath))
        {
            JObject source = new JObject()
            {
                ["name"] = sourcePath
            };

            JArray sources = new JArray()
            {
                source
            };

            fullOptions["source-files"] = sources;
        }
    }

    public string LocalOptions => localOptions.ToString();

    public string FullOptions => fullOptions.ToString();

    /// <summary>
    /// Stores value as a JSON string under a top-level key, replacing any existing entry.
    /// </summary>
    public void SetToFullOptions(string op, string value)
    {
        fullOptions[op] = value;
    }

    /// <summary>
    /// The key must exist, because a missing key yields null before ToString is called.
    /// </summary>
    public string GetFromFullOptions(string op)
    {
        return fullOptions[op].ToString();
    }

    /// <summary>
    /// Overwrites fileName with the full JSON and returns the same path.
    /// </summary>
    public string ToFile(string fileName)
    {
        File.WriteAllText(fileName, FullOptions);
        return fileName;
    }

    public string ToTempFile()
    {
        string path = Path.GetTempPath();
        // A fresh GUID name with a .json extension keeps separate runs from overwriting each
        // other's file in the shared temp folder.
        string name = Path.ChangeExtension(Guid.NewGuid().ToString(), "json");
        return ToFile(Path.Combine(path, name));
    }

    public Autodesk.DesignTranslator.ProducerOptions MapDTProducerOptions()
    {
        Autodesk.DesignTranslator.ProducerOptions producerOptions = null;
        var sourcefiles = new List<Autodesk.NativeInterop.Source>();
        // Each source-files entry is rebuilt as a native Source. Entries that carry units also get
        // OverrideSourceUnits set.
        foreach (JObject source in fullOptions["source-files"])
        {
            var sf = new Autodesk.NativeInterop.Source()
            {
                Name = source["name"].ToString()
            };
            if (source.ContainsKey("units"))
            {
                sf.Units = (Unit)(int)source["units"];
                sf.OverrideSourceUnits = true;
            }
            if(source.ContainsKey("style"))
            {
                sf.Style = source["style"].ToString();
            }
            if (source.ContainsKey("sub-entity-styles-map"))
            {
                sf.SubEntStylesMap = source["sub-entity-styles-map"].ToString();
            }
            if (source.ContainsKey("polygon-index-styles-map"))
            {
                sf.PolygonIndexStylesMap = source["polygon-index-styles-map"].ToString();
            }

            sourcefiles.Add(sf);
        }
        // The producer type is chosen by the first source's extension in lower case, so
        // "Part.STEP" selects STEPProducerOptions. An unlisted extension leaves the result null.
        string extension = Path.GetExtension(sourcefiles[0].Name).ToLower();
        switch (extension)
        {
            case ".ifc":
                producerOptions = new IFCProducerOptions()
                {
                    Sources = sourcefiles,
                    WantOpeningsInHierarchy = Context.WantOpeningsInHierarchy
                };
                break;
            case ".smb":
                producerOptions = new SATProducerOptions(sourcefiles);
                break;
            case ".stp":
            case ".step":
                producerOptions = new STEPProducerOptions(sourcefiles);
                break;
            case ".ttmesh":
                producerOptions = new TTMESHProducerOptions(sourcefiles);
                break;
            case ".obj":
                producerOptions = new OBJProducerOptions(sourcefiles);
                break;
            case ".fdx":
                // An .fdx source is a text file whose first line is read as the exchange URL and
                // whose second line is read as the access token, so it needs at least two lines.
                var information = System.IO.File.ReadAllLines(sourcefiles[0].Name).ToList();
                string url= information[0];
                string accesstoken= information[1];
                producerOptions = new DXProducerOptions(url)
                {
                    AccessToken = accesstoken,
                    WantAssetIdAsLabel = Context.WantAssetIdAsLabel,
                    UseDefaultCategoryMappingTable = Context.UseDefaultCategoryMappingTable
                };
                break;
        }
        return producerOptions;
    }

    public Autodesk.DesignTranslator.ConsumerOptions MapDTConsumerOptions()
    {
        Autodesk.DesignTranslator.ConsumerOptions consumerOptions = null;
        // Chooses the consumer by the output-format stored at construction; an empty or unlisted
        // format returns null.
        switch (localOptions["output-format"].ToString())
        {
            case "ttmesh":
                consumerOptions = new TTMESHConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                    WantColorsForPolygons = Context.AddColorToTritonMesh
                };
                break;
            case "obj":
                consumerOptions = new OBJConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                };
                break;
            case "smb":
                var SATVersionMap = new Dictionary<string, Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum>()
                {
                    ["SAT7"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.SAT7,
                    ["ASM218"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM218,
                    ["ASM219"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM219,
                    ["ASM220"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM220,
                    ["ASM221"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM221,
                    ["ASM222"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM222,
                    ["ASM223"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM223,
                    ["ASM224"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM224,
                    ["ASM225"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM225,
                    ["ASM226"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM226,
                    ["ASM227"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM227,
                    ["ASM228"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM228,
                    ["ASM229"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM229,
                    ["ASM230"] = Autodesk.DesignTranslator.SATConsumerOptions.SATVersionEnum.ASM230,
                };

               // SAT output is always binary. Context.ASMVersion must match a key of the map
               // above, such as "ASM228", or the indexer throws KeyNotFoundException.
               consumerOptions = new Autodesk.DesignTranslator.SATConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                    IsBinary = true,
                    SATVersion = SATVersionMap[Context.ASMVersion],
                    WantOverrideStyleWithMaterialStyle =Context.WantOverrideStyleWithMaterialStyle,
                    AllowMultiBodyConsumption =Context.AllowMultiBodyStepToSMBTranslation,
                };
                break;
            case "stp":
                var STEPApplicationProtocolMap = new Dictionary<string, Autodesk.DesignTranslator.STEPConsumerOptions.ApplicationProtocol>()
                {
                    ["203"] = Autodesk.DesignTranslator.STEPConsumerOptions.ApplicationProtocol.AP203,
                    ["214"] = Autodesk.DesignTranslator.STEPConsumerOptions.ApplicationProtocol.AP214,
                    ["242"] = Autodesk.DesignTranslator.STEPConsumerOptions.ApplicationProtocol.AP242,
                };
                // The protocol is read from localOptions, copied from Context.STEPProtocol at
                // construction. Its text must be "203", "214" or "242", or the lookup throws
                // KeyNotFoundException.
                consumerOptions = new Autodesk.DesignTranslator.STEPConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                    AppProtocol = STEPApplicationProtocolMap[localOptions["application-protocol"].ToString()],
                    Tolerance = Context.STEPTolerance,
                    FlattenAssembly = Context.STEPFlattenAssembly,
                };
                break;
            // svf and ifc are reached only when a target was passed for an .fdx or .ifc source,
            // since GetOutputFormat yields them nowhere else.
            case "svf":
                consumerOptions = new Autodesk.DesignTranslator.SVFConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                    ViewData = Context.SVFViewData,
                };
                break;
            case "ifc":
                // Context.GeometryConversion is cast directly, so its numeric values must line up
                // with GeometryConversionEnum.
                consumerOptions = new Autodesk.DesignTranslator.IFCConsumerOptions()
                {
                    OutputFolder = Context.OutputDirectory,
                    GeometryConversion = (IFCConsumerOptions.GeometryConversionEnum)Context.GeometryConversion
                };
                break;
        }
        return consumerOptions;
    }


    private void MakeLocalOptions(Context context)
    {
        // Copies Context settings at construction, and later Context changes do not alter these
        // options. MapDTConsumerOptions, however, reads most of its settings live from the
        // Context.
        localOptions = new JObject()
        {
            ["application-protocol"] = context.STEPProtocol,
            ["tolerance"] = context.STEPTolerance,
            ["asm-version"] = context.ASMVersion,
            ["add-color-to-tritonmesh"] = context.AddColorToTritonMesh,
            ["flatten-assembly"] = context.STEPFlattenAssembly,
            ["want-asset-id-as-label"] = context.WantAssetIdAsLabel
        };

        fullOptions = new JObject()
        {
            ["output-directory"] = context.OutputDirectory,
            ["options"] = localOptions,
            ["file-info-option"] = Translator.FileInfoSettingOption.FILE_INFO_WITH_TRANSLATION.ToString(),
            ["query-file-path"] =  "GUSDK_NONE"
        };
    }

    /// <summary>
    /// Maps a source extension to its default output format. Only .fdx and .ifc honour a non-blank
    /// target, defaulting to stp and smb. For example, "a.IFC" with target "svf" gives "svf", and
    /// "a.obj" gives "ttmesh". An unlisted extension returns an empty string.
    /// </summary>
    internal static string GetOutputFormat(string sourcePath, string target)
    {
        string outputFormat = string.Empty;
        switch (Path.GetExtension(sourcePath).ToLower())
        {
            case ".fdx":
                outputFormat = string.IsNullOrWhiteSpace(target) ? "stp" : target;
                break;
            case ".smb":
                outputFormat = "stp";
                break;
            case ".stp":
            case ".step":
                outputFormat = "smb";
                break;
            case ".obj":
                outputFormat = "ttmesh";
                break;
            case ".ifc":
                outputFormat = string.IsNullOrWhiteSpace(target) ? "smb" : target;
                break;
            case ".ttmesh":
                outputFormat = "obj";
               break;
        }
        return outputFormat;
    }
}
