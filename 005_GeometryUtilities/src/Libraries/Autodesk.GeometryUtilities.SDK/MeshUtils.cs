/*
 * Turns a mesh's colors into render styles written into caller-supplied collections. Distinct face
 * colors are gathered in first-seen order and the mesh-wide color, if any, is appended last. Each
 * colored face's index is mapped to its color's position, and every color gets a StyleInfo with a
 * new GUID plus a matching one-id IdSet in the same order. It returns false for a null or faceless
 * mesh, a mesh with no colors at all, or any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.GeometryUtilities.Internal;
using Autodesk.GeometryUtilities.MeshAPI;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using FDX.Proto;

namespace Autodesk.GeometryUtilities.SDK
{
    /// <summary>
    /// Helper class for Mesh Operations.
    /// </summary>
    [Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
    public class MeshUtils
    {
        /// <summary>
        /// Builds a styleInfolist and IDSets/IDSetSet from a Mesh object.
        /// </summary>
        /// <param name="inMesh">The in mesh.</param>
        /// <param name="outStylesInfo">The out styles information.</param>
        /// <param name="outIdSetSet">The out identifier set set.</param>
        /// <param name="outStylesIndexMap">The out styles index map.</param>
        /// <returns><c>true</c> if styles were built, <c>false</c> otherwise.</returns>
        [Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
        public static Boolean GetStylesAndIndexMapping(Mesh inMesh,
            List<StyleInfo> outStylesInfo,
            IdSetSet outIdSetSet,
            Google.Protobuf.Collections.MapField<ulong,ulong> outStylesIndexMap)
        {
            try
            {
                // Returns before any output collection is touched.
                if (inMesh == null || inMesh.Faces.Count < 1)
                {
                    return false;
                }
                List<Color> colorsArray = new List<Color>();

                int FaceColorCount = 0;
                foreach (var Face in inMesh.Faces)
                {
                    if (Face.FaceColor != null)
                    {
                        if (colorsArray.FirstOrDefault(x => x == Face.FaceColor) == null)
                        {
                            colorsArray.Add(Face.FaceColor);
                        }

                        FaceColorCount++;
                    }
                }


                // Neither face colors nor a mesh color means no styles can be built.
                if (colorsArray.Count == 0 && inMesh.MeshColor == null)
                {
                    return false;
                }



                // The mesh color goes last, so its index is always Count - 1, which the style loop
                // relies on; it is added even if a face already uses the same color.
                if (inMesh.MeshColor != null)
                {
                    colorsArray.Add(inMesh.MeshColor);
                }


                Color[] colors = colorsArray.ToArray();
                if (colorsArray.Count > 0)
                {
                    //// Populate the styleindexmap
                    ulong faceId = 0;
                    // faceId is the position in Faces and advances for uncolored faces too, which
                    // get no map entry. For faces [red, none, blue, red] the colors are [red,
                    // blue] and the map is {0:0, 2:1, 3:0}.
                    foreach (var Face in inMesh.Faces)
                    {
                        if (Face.FaceColor != null)
                        {
                            Int32 faceColorIndex = Array.IndexOf(colors, Face.FaceColor);

                            // MapField.Add throws on a key already present, which ends in the
                            // catch with outputs partly filled.
                            outStylesIndexMap.Add(faceId, (ulong)faceColorIndex);
                        }

                        faceId++;
                    }
                }


                for (var i = 0; i < colors.Count(); i++)
                {
                    Boolean isMeshColor = false;
                    // Only the final entry can be the mesh color, and only when the mesh has one;
                    // it is tagged BODY_COLOR and all others FACE_COLOR.
                    if (i == colors.Count() - 1 && inMesh.MeshColor != null)
                    {
                        isMeshColor = true;
                    }

                    var RenderStyleId = Guid.NewGuid().ToString();
                    outStylesInfo.Add(new StyleInfo
                    {
                        RenderStyleId = RenderStyleId,
                        DiffuseColor = new Color
                        {
                            Red = colors[i].Red,
                            Green = colors[i].Green,
                            Blue = colors[i].Blue,
                            Alpha = colors[i].Alpha
                        },
                        UsedFor = (isMeshColor == false) ? ColorSourceType.FACE_COLOR : ColorSourceType.BODY_COLOR,
                        Transparency = 1.0F
                    });

                    // Each style gets its own IdSet holding just its id, appended in the same
                    // order as the styles.
                    IdSet setOfIDs = new IdSet();
                    setOfIDs.Id.Add(RenderStyleId);
                    outIdSetSet.Idsets.Add(setOfIDs);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false; outputs may already hold part of
                // the results.
                GeomUtilsLogger.Log(LogLevel.Error, ErrorMessages.MeshUtilsGetStylesAndIndexMappingFailed, ex);
                return false;
            }
        }
    }
}
