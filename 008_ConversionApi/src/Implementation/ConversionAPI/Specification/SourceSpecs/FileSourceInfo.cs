using System.Collections.Generic;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   Information about the bodies and styles extracted from a file source.
/// </summary>
public class FileSourceInfo
{
    /// <summary>
    /// Without cached body info, BodyInfo and StyleInfo stay empty lists rather than null.
    /// </summary>
    internal FileSourceInfo(FileSourceSpec fileSpec)
    {
        SourceSpec = fileSpec;
        if (fileSpec.SourceBodyInfoList != null)
        {
            BodyInfo = fileSpec.SourceBodyInfoList;
            // Styles are extracted only for STEP, IFC and OBJ; other formats keep an empty
            // StyleInfo even when bodies are present.
            if (fileSpec.SourceFormat == DataFormat.STEP ||
                fileSpec.SourceFormat == DataFormat.IFC ||
                fileSpec.SourceFormat == DataFormat.OBJ)
            {
                // Fully qualified because the BodyInfo property shadows the BodyInfo type inside
                // this class.
                StyleInfo =
                    global::Autodesk.GeometryUtilities.ConversionAPI.BodyInfo.GetStylesInfoFromListOfBodyInfo(
                        fileSpec.SourceBodyInfoList);
            }
        }
    }

    /// <summary>
    ///   The bodies found in the source file.
    /// </summary>
    public IEnumerable<BodyInfo> BodyInfo { get; } = new List<BodyInfo>();

    /// <summary>
    ///   The styles found in the source file.
    /// </summary>
    public IEnumerable<StyleInfo> StyleInfo { get; } = new List<StyleInfo>();

    /// <summary>
    ///   The file source spec this information belongs to.
    /// </summary>
    public FileSourceSpec SourceSpec { get; }
}
