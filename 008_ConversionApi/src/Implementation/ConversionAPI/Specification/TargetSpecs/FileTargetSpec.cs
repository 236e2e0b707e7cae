/*
 * Describes the output file of a conversion and the style data to be written with it. The
 * constructor derives the path from the output directory and output file name, and copies length
 * units from an asset conversion's source. The two extraction methods fill Styles together with
 * either a sub-entity style map or a face-index-to-style-index map. That data comes from a file
 * source's body information or from a mesh's face and mesh colors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.MeshAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
///   The file target spec specifies an actual file in the local filesystem as the conversion target.
/// </summary>
public class FileTargetSpec : TargetSpec
{
    internal FileTargetSpec(ConversionSpec conversion, FullContext context)
        : base(conversion, context.OutputDirectory)
    {
        // A blank OutputFile leaves Path unset.
        if (!string.IsNullOrWhiteSpace(conversion.OutputFile))
        {
            Path = System.IO.Path.Combine(context.OutputDirectory, conversion.OutputFile);
            // With these debug outputs the extension is swapped, so "out.smb" becomes "out.xml"
            // when DebugOutput is "xml".
            if (context.DebugOutput == "atfxz" || context.DebugOutput == "xml")
            {
                Path = System.IO.Path.ChangeExtension(Path, "." + context.DebugOutput);
            }
        }

        if (conversion is AssetConversionSpec ac)
        {
            LengthUnits = ac.Source.LengthUnits;
        }
    }

    /// <summary>
    ///   When specifying a single file target spec, this is the path of the converted file.
    /// </summary>
    public string Path { get; internal set; }
    
    /// <summary>
    ///   Allow user to specify Styles from multisource to add these styles to Datafile in SMB.
    /// </summary>
    public List<StyleInfo>? Styles { get; set; }

    /// <summary>
    ///   Allow user to specify SubEntityStyles from multisource to link subentity with style object
    /// </summary>
    public SubEntityStyles? SubEntStyles { get; set; }
    
    /// <summary>
    ///   Allow user to specify PolygonStyleIndex from multisource to link polygon with style object
    /// </summary>
    public Dictionary<ulong, ulong> PolygonStyleIndex { get; set; }
    
    /// <summary>
    /// BRep bodies produce a sub-entity style map, while mesh bodies produce a polygon-to-style
    /// map, preferring the target body list when it exists. BodyType reports BRep when there are no
    /// source bodies, so that case takes the first branch; any other body type sets nothing.
    /// </summary>
    internal void ExtractStylesFromBodies(FileSourceSpec fileSpec)
    {
        if (fileSpec.BodyType == BodyType.BRep)
        {
            Styles =
                BodyInfo.GetStylesInfoFromListOfBodyInfo(fileSpec.SourceBodyInfoList);
            SubEntStyles =
                BodyInfo.GetSubEntityStylesFromListOfBodyInfo(fileSpec
                    .SourceBodyInfoList);
        }
        else if(fileSpec.BodyType == BodyType.Mesh)
        {
            if (fileSpec.TargetBodyInfoList != null)
            {
                Styles =
                    BodyInfo.GetStylesInfoFromListOfBodyInfo(fileSpec.TargetBodyInfoList);
                PolygonStyleIndex =
                    BodyInfo.GetPolygonStylesAndMap(fileSpec.TargetBodyInfoList);
            }
            else
            {
                Styles =
                    BodyInfo.GetStylesInfoFromListOfBodyInfo(fileSpec.SourceBodyInfoList);
                PolygonStyleIndex =
                    BodyInfo.GetPolygonStylesAndMap(fileSpec.SourceBodyInfoList);
            }
        }
    }

    internal void ExtractStylesFromMesh(Mesh inMesh) 
    {
        // Both members are reset first, so a null or faceless mesh leaves them empty rather than
        // holding earlier results.
        Styles = new ();
        PolygonStyleIndex = new Dictionary<ulong, ulong>();

        if (inMesh == null || inMesh.Faces.Count == 0)
        {
            return;
        }
        
        List<Color> colors = new List<Color>();
        foreach (var face in inMesh.Faces)
        {
            if (face.FaceColor != null &&
                colors.Find(x =>x == face.FaceColor) == null)
            {
                colors.Add(face.FaceColor);
            }
        }
        
        if (inMesh.MeshColor == null && colors.Count == 0)
        {
            return;
        }
        
        // The mesh color is appended last, so it always occupies the final index, even if it
        // matches a face color.
        if (inMesh.MeshColor != null)
        {
            colors.Add(inMesh.MeshColor);
        }

        Color[] uniqueColors = colors.ToArray();
        
        if (colors.Count > 0)
        {
            // Keys count every face, colored or not, so each key is that face's position. For
            // faces [red, none, blue, red] with mesh color green, uniqueColors is [red, blue,
            // green] and the map is {0:0, 2:1, 3:0}.
            ulong faceIndex = 0;
            foreach (var face in inMesh.Faces)
            {
                if (face.FaceColor != null)
                {
                    ulong index =
                        (ulong)Array.IndexOf(uniqueColors, face.FaceColor);
                    PolygonStyleIndex.Add(faceIndex, index);
                }
                faceIndex++;
            }
        }

        for (int i = 0; i < uniqueColors.Length; ++i)
        {
            bool isMeshColor = false;
            // Only the last entry can be the body color, and only when a mesh color was added; the
            // example above yields FACE, FACE, BODY.
            if (i == (uniqueColors.Length - 1) && inMesh.MeshColor != null)
            {
                isMeshColor = true;
            }
            // Each style gets a fresh GUID, so repeated calls produce different IDs for the same
            // colors.
            Styles.Add(
                new StyleInfo
                {   
                    RenderStyleId = Guid.NewGuid().ToString(),
                    DiffuseColor = new Color(uniqueColors[i].Red,
                        uniqueColors[i].Green, uniqueColors[i].Blue,
                        uniqueColors[i].Alpha),
                    UsedFor = isMeshColor 
                        ? ColorSourceType.BODY_COLOR
                        : ColorSourceType.FACE_COLOR,
                    Transparency = 1.0f
                });
        }
    }
}
