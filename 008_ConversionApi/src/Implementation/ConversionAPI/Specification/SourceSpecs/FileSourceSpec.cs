using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json.Linq;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   The FileSourceSpec specifies a source as being an actual file in the local filesystem.
/// </summary>
public class FileSourceSpec : SourceSpec
{
    private string? _path;

    /// <summary>
    ///   When specifying a single file source spec, this is the path to the file to read.
    /// </summary>
    public string? Path
    {
        get => _path;
        set
        {
            _path = value;

            // Clear out the cached body info if the path changes.
            SourceBodyInfoList = null;
            TargetBodyInfoList = null;
        }
    }

    /// <summary>
    ///   Allow user to specify Styles for MULTISOURCE to add these styles to Datafile.
    /// </summary>
    public List<StyleInfo>? Styles { get; set; }

    /// <summary>
    ///   Allow user to specify SubEntityStyles for MULTISOURCE to link subentity with style object
    /// </summary>
    public SubEntityStyles? SubEntStyles { get; set; }
    
    /// <summary>
    ///   Allow user to specify PolygonStyleIndex for MULTISOURCE to link polygon with style object
    /// </summary>
    public Dictionary<ulong, ulong> PolygonStyleIndex { get; set; }

    /// <summary>
    ///   The source file format.
    /// </summary>
    public override DataFormat SourceFormat => Internal.Extensions.FormatFromFile(Path);

    /// <summary>
    ///   The number of exported bodies in the source file. This method extracts/caches body data if not done already.
    ///   W/o access to the local filesystem, this will return 0.
    /// </summary>
    internal int SourceBodyCount => SourceBodyInfoList?.Count is { } count ? count : 0;

    /// <summary>
    ///   The type of the exported bodies in the source file. This method extracts/caches body data if not done already.
    ///   W/o access to the local filesystem, this will return BodyType.BRep.
    /// </summary>
    internal BodyType BodyType => SourceBodyInfoList?.Count is > 0 and var count && count >= 1
                                ? SourceBodyInfoList.First().Type
                                : BodyType.BRep;
    
    /// <summary>
    /// Null until populated; reset to null whenever Path is set. While null, SourceBodyCount is 0
    /// and BodyType is BRep.
    /// </summary>
    internal List<BodyInfo> SourceBodyInfoList { get; set; }



    /// <summary>
    /// Also reset on Path change. FileTargetSpec prefers this list over SourceBodyInfoList for mesh
    /// styles.
    /// </summary>
    internal List<BodyInfo> TargetBodyInfoList { get; set; }

    /// <inheritdoc />
    internal override JObject ToJSON()
    {
        var json = base.ToJSON();
        json["type"] = (int)DataSourceType.File;
        json["path"] = Path;
        // The style array is written only when non-empty, but the two maps below are written
        // whenever non-null, even when empty.
        if (Styles != null && Styles.Count() > 0)
        {
            json["style"] = Newtonsoft.Json.Linq.JArray.FromObject(Styles.Select(s=>s.ToJSON()));
        }
        if (SubEntStyles != null)
        {
            json["sub-entity-styles-map"] = Newtonsoft.Json.Linq.JObject.FromObject(SubEntStyles.SubEntityStylesMap);
        }
        if (PolygonStyleIndex != null)
        {
            // Dictionary keys serialize as JSON object property names, so face indices appear as
            // strings.
            json["polygon-index-styles-map"] = Newtonsoft.Json.Linq.JObject.FromObject(PolygonStyleIndex);
        }
        return json;
    }

    /// <inheritdoc />
    internal override void Validate(
        FullContext context, DataFormat targetFormat, bool isMulti, SourceSpecSet idSet
    )
    {
        base.Validate(context, targetFormat, isMulti, idSet);

        // File.Exists returns false for a null or empty path, so an unset Path also reports "File
        // not found."
        if (!File.Exists(Path))
            throw new SourceNotFoundException("File not found.");

        var sourceFormat = SourceFormat;
        // Inside a multi-source spec only SMB and TTMESH are accepted, whatever the target; a
        // standalone file is checked against the target format instead.
        if (isMulti)
        {
            if (sourceFormat != DataFormat.SMB &&
                sourceFormat != DataFormat.TTMESH)
                throw new UnsupportedConversionException(
                    "Multi-source conversion only allowed from SMB and/or TTMESH files."
                );
        }
        else
        {
            if (!sourceFormat.SupportsConversionTo(targetFormat))
                throw new UnsupportedConversionException(
                    $"File conversion from {sourceFormat} to {targetFormat} are not supported."
                );
        }

        // Registration happens only in multi mode and only after the format checks pass.
        if (isMulti)
            if (!idSet.Add(this))
                throw new DuplicateIdException(
                    $"Duplicate id or re-used item detected in multi-source conversion."
                );
    }
    
}
