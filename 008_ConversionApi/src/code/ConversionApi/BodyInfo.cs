using System.Collections.Generic;
using System.Linq;
using GeometryUtilities.ConversionAPI;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Resources;
using Newtonsoft.Json.Linq;
using Autodesk.GeometryUtilities.PrimitivesAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Body information for source geometry.
    /// </summary>
    public class BodyInfo
    {
        #region Public API

        /// <summary>
        ///  The body type of the geometry.
        /// </summary>
        public BodyType Type { get; set; }

        /// <summary>
        /// The id of the body.
        /// </summary>
        public string BodyId { get; set; }

        #endregion

        internal List<ColorInfo> ColorInfoList { get; set; }

        // For the list of bodies, capture the unique render styles in the MeshSet
        //
        static internal List<StyleInfo> GetStylesInfoFromListOfBodyInfo(List<BodyInfo> srcInfo)
        {

            // Duplicates are removed according to StyleInfo's own Equals and GetHashCode. The
            // order of the returned list is whatever the HashSet enumerates.
            HashSet<StyleInfo> stylesHashSet = new HashSet<StyleInfo>();

            // Get Render Styles => typeof List<StyleInfo>
            //
            if (srcInfo != null)
            {
                foreach (var bodyInfo in srcInfo)
                {
                    // A null srcInfo or a null ColorInfoList contributes nothing, so the result is
                    // empty rather than null.
                    if (bodyInfo.ColorInfoList != null)
                    {
                        foreach (var color in bodyInfo.ColorInfoList)
                        {
                            StyleInfo si = new StyleInfo()
                            {
                                RenderStyleId = color.RenderStyleId,
                                UsedFor = color.ColorType,
                                DiffuseColor = new PrimitivesAPI.Color(color.DiffuseColor.Red, 
                                                                       color.DiffuseColor.Green, 
                                                                       color.DiffuseColor.Blue, 
                                                                       color.DiffuseColor.Alpha),
                                Transparency = (color.Transparency)
                            };

                            stylesHashSet.Add(si);
                        }
                    }
                }
            }
            return stylesHashSet.ToList();
        }

        /// <summary>
        /// Map of entity ids to renderstyleid's. Used by geometry presenter to render color on faces!
        /// </summary>
        static internal SubEntityStyles GetSubEntityStylesFromListOfBodyInfo(List<BodyInfo> srcInfo)
        {
            SubEntityStyles ses = new();

            if (srcInfo != null)
            {
                foreach (var bodyInfo in srcInfo)
                {
                    if (bodyInfo.ColorInfoList != null)
                    {
                        foreach (var color in bodyInfo.ColorInfoList)
                        {
                            // Only face colors are mapped, keyed by the EntityId string as given.
                            if (color.ColorType == ColorSourceType.FACE_COLOR)
                            {
                                if (!ses.SubEntityStylesMap.ContainsKey(color.EntityId))
                                {
                                    // Create a style id set with just this style in it.
                                    StyleIdSet idset = new StyleIdSet();
                                    idset.StyleIds.Add(color.RenderStyleId);
                                    ses.SubEntityStylesMap.Add(color.EntityId, idset);
                                }
                                else
                                { // There is already something in the SubEntityStylesMap.
                                  // Check to see if it is already in the style id set.
                                  // Styles should be unique within the set.
                                    if (!ses.SubEntityStylesMap[color.EntityId].StyleIds.Contains(color.RenderStyleId))
                                    {
                                        ses.SubEntityStylesMap[color.EntityId].StyleIds.Add(color.RenderStyleId);
                                    }
                                } // the idset has the render style id.
                            }
                        }
                    }
                }
            }
            return ses;
        }

        /// <summary>
        ///  Map of face ids to the index of their render style in the list of unique styles.
        ///  This one is the simpler ( 1 style-to-1 face ) version.
        /// </summary>
        static internal Dictionary<ulong, ulong> GetPolygonStylesAndMap(List<BodyInfo> srcInfo)
        { 
            Dictionary<ulong, ulong> polygonStyleMap = new Dictionary<ulong, ulong>();

            if (srcInfo != null)
            {
                // First, Capture all of the Unique Styles In a list, one per line.
                // This list is the 'styles' list.
                //
                List<string> styleList = new List<string>();
                foreach (var bodyInfo in srcInfo)
                {
                    if (bodyInfo.ColorInfoList != null)
                    {
                        foreach (var color in bodyInfo.ColorInfoList)
                        {
                            if (!(styleList.Contains(color.RenderStyleId)))
                            {
                                styleList.Add(color.RenderStyleId);
                            }
                        }
                    }
                }
                // Then additional colors for faces use the index of the color style::
                //
                foreach (var bodyInfo in srcInfo)
                {
                    if (bodyInfo.ColorInfoList != null)
                    {
                        foreach (var color in bodyInfo.ColorInfoList)
                        {
                            if (color.ColorType == ColorSourceType.FACE_COLOR)
                            {
                                // Throws when EntityId is not an unsigned integer, including
                                // negative or overflowing values.
                                ulong faceId = UInt64.Parse(color.EntityId);
                                // Never -1, because the first pass added every RenderStyleId.
                                int index = styleList.IndexOf(color.RenderStyleId);

                                // A face that has several face colors keeps only the last one,
                                // which makes this a one-to-one map.
                                polygonStyleMap[faceId] = (ulong)index;
                            }
                        }
                    }
                }
            }
            return polygonStyleMap;
        }
    }
}
