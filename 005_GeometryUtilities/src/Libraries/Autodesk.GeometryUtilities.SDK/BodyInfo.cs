using System;
using System.Collections.Generic;
using System.Linq;
using Google.Protobuf.Collections;
using Autodesk.GeometryUtilities.PrimitivesAPI;
using Autodesk.GeometryUtilities.Internal;

namespace Autodesk.GeometryUtilities.SDK
{

    [Obsolete("The GeometryUtilities.SDK Client and associated classes are obsolete. Please use the ConversionAPI Client class.")]
    public class BodyInfo
    {
        /// <summary>
        /// Source and output type
        /// SMB, IFC and OWL support defined by the Fusion data exchange service.
        /// XYZ is supported by the geometry util service.
        /// </summary>
        public BodyType Type { get; set; }

        /// <summary>
        /// entity id as defined as the exchange service
        /// </summary>
        public string BodyId { get; set; } // entity id

        /// <summary>
        /// color details for this entity
        /// </summary>
        public List<ColorInfo> ColorInfoList { get; set; }

        /// <summary>
        /// This helper method extracts a list of StyleInfo objects from a given list
        /// of BodyInfo objects. One StyleInfo for each unique ID is extracted. Since
        /// StyleInfo (from GeometryUtilities/Primitives API) is the preferred way for encoding
        /// material/ styling information into Gemetry (Brep), this method provides a convenient
        /// way to easily retrieve the information from this class also.
        /// This is similar to getStylesInfoMap, in the way that the later works on the complete
        /// collection of BodyInfo objects obtained via the Geometry Exchange Service.
        /// This however only works on a list.
        /// </summary>
        /// <param name="srcInfo">List of BodyInfo objects to derive StyleInfo objects from</param>
        /// <returns>List of StyleInfo objects containing color & style information derived from the srcInfo list</returns>
        public static List<StyleInfo> GetStylesInfoFromListOfBodyInfo(List<BodyInfo> srcInfo)
        {
            // Stays null unless at least one ColorInfo is found, so callers get null rather than
            // an empty list for null input, empty input or bodies without colors.
            List<StyleInfo> styleInfoList = null; // final output
            HashSet<StyleInfo> uniqueStylesList = null; // use a unique set for extraction

            // process each body info object and extract a StyleInfo object from the color details
            if (srcInfo != null)
            {
                for (int i = 0; i < srcInfo.Count; i++)
                {
                    if (srcInfo[i].ColorInfoList != null)
                    {
                        for (int j = 0; j < srcInfo[i].ColorInfoList.Count; j++)
                        {

                            if (uniqueStylesList == null)
                            {
                                // The set is created lazily and is keyed by the comparer, which
                                // matches on RenderStyleId trimmed and lowercased. Body and face
                                // colors share one set.
                                uniqueStylesList = new HashSet<StyleInfo>(new StyleInfoComparer());
                            }
                            StyleInfo theStyle = new StyleInfo()
                            {
                                RenderStyleId = srcInfo[i].ColorInfoList[j].RenderStyleId,
                                UsedFor = srcInfo[i].ColorInfoList[j].ColorType,
                                DiffuseColor = new Color()
                                {
                                    Red = srcInfo[i].ColorInfoList[j].Red,
                                    Green = srcInfo[i].ColorInfoList[j].Green,
                                    Blue = srcInfo[i].ColorInfoList[j].Blue,
                                    Alpha = srcInfo[i].ColorInfoList[j].Alpha
                                },
                                Transparency = srcInfo[i].ColorInfoList[j].Transparency
                            };
                            // On a duplicate style id, Add returns false and the first StyleInfo
                            // seen is kept, so a later entry's color, usage and transparency are
                            // dropped even if they differ.
                            uniqueStylesList.Add(theStyle);
                        }
                    }
                }
            }

            // HashSet enumeration order is unspecified, so the returned list is not guaranteed to
            // follow input order.
            if(uniqueStylesList != null)
            {
                // convert the unique styles list to a list of StyleInfo objects to return.
                styleInfoList = uniqueStylesList.ToList<StyleInfo>();
            }          

            return styleInfoList;
        }

        /// <summary>
        /// This helper method obtains a mapping of SubEntityStyles derived from the
        /// color and style information contained in the given (srcInfo) colleciton
        /// of BodyInfo objects.
        /// The method returns a populated SubEntityStyles map as defined by the
        /// ConversionAPI Proto3 set of definitions. Essentially a return of a proto3
        /// serialization set of definitions.
        /// </summary>
        /// <param name="srcInfo">A list of BodyInfo objects to extract styling/ color subEntity style information from</param>
        /// <returns>A SubEntityStyles message as defined by Proto3 messages in ConversionAPI</returns>
        public static FDX.Proto.SubEntitySyles GetSubEntityStylesFromListOfBodyInfo(List<BodyInfo> srcInfo)
        {
            // hold final output of method
            FDX.Proto.SubEntitySyles outSubEntityStyles = new FDX.Proto.SubEntitySyles();

            // process input list, populate subEntity style info as we go
            if(srcInfo != null)
            {
                for (int i = 0; i < srcInfo.Count; i++)
                {
                    // Only face colors are mapped. Unlike GetStylesInfoFromListOfBodyInfo, the
                    // entity key and style ids are compared as exact strings, so case or
                    // whitespace differences give separate entries.
                    if (srcInfo[i].ColorInfoList != null)
                    {
                        for(int j = 0; j < srcInfo[i].ColorInfoList.Count; j++)
                        {
                            // we're only interested in face styling
                            if (srcInfo[i].ColorInfoList[j].ColorType == ColorSourceType.FACE_COLOR)
                            {
                                // add to map if needed
                                if (!outSubEntityStyles.SubEntityStylesMap.ContainsKey(srcInfo[i].ColorInfoList[j].EntityId))
                                {
                                    FDX.Proto.StyleIdSet styleIdSet = new FDX.Proto.StyleIdSet(); // create a style id set for this entity
                                    styleIdSet.StyleIds.Add(srcInfo[i].ColorInfoList[j].RenderStyleId); // add the style info to the set
                                    outSubEntityStyles.SubEntityStylesMap.Add(srcInfo[i].ColorInfoList[j].EntityId, styleIdSet); // add the id-set object to the map
                                }
                                else if (!outSubEntityStyles.SubEntityStylesMap[srcInfo[i].ColorInfoList[j].EntityId].StyleIds.Contains(srcInfo[i].ColorInfoList[j].RenderStyleId))
                                {
                                    outSubEntityStyles.SubEntityStylesMap[srcInfo[i].ColorInfoList[j].EntityId].StyleIds.Add(srcInfo[i].ColorInfoList[j].RenderStyleId); // add the style info to the set                                
                                }
                            }
                        }
                    }
                }
            }
            // Never null. With no input or no face colors this is an empty message.
            return outSubEntityStyles;
        }

        /// <summary>
        /// This helper method obtains two outputs from a given collection of BodyInfo objects.
        /// 1) An IdSetSet : A protocol message type holding a collection of ID-Sets whose themselves are collections of ID
        ///     This messagetype is used to serialize and send to the Fusion provide that is doing the tritonization (polygon)
        ///     for conversion for say SVF.
        /// 2) A map build using a Google Protobuff Collections MapField. This maps Entity ID to Styling ID (index) into the ID-sets contained in
        ///     IdSetSet.
        /// The method sorts through the ColorType value in a given ColorType message in the give BodyInfo object and only extracts styling info
        /// from those that are of FACE information. For polygonization, body styles are unnecessary.
        /// </summary>
        /// <param name="srcInfo"></param>
        /// <param name="inOutSetSet"></param>
        /// <param name="inOutStylesIndexMap"></param>
        public static void GetPolygonStylesAndMap(List<BodyInfo> srcInfo, FDX.Proto.IdSetSet inOutSetSet, MapField<ulong, ulong> inOutStylesIndexMap)
        {            
            // do we have a valid input list
            if(srcInfo != null)
            {
                // we dont need to do digging into BrepWithColorSets evidently, just extract the unique styles (of type FACE) inside the srcBodyInfo object
                List<string> srcColorSetList = new List<string>();

                // add unique colors to a list
                for(int i = 0; i < srcInfo.Count; ++i)
                {
                    if(srcInfo[i].ColorInfoList != null)
                    {
                        for (int j = 0; j < srcInfo[i].ColorInfoList.Count; j++)
                        {
                            // All color types are collected here, body colors included, so the
                            // index space covers every distinct RenderStyleId, not only face ones.
                            // The first-seen order fixes each style's index.
                            if (!srcColorSetList.Contains(srcInfo[i].ColorInfoList[j].RenderStyleId))
                            {
                                srcColorSetList.Add(srcInfo[i].ColorInfoList[j].RenderStyleId);
                            }
                        }
                    }
                }

                // convert the contents to an array
                string[] srcColorSetArray = srcColorSetList.ToArray();

                // for each styleId found in the array of color ids, create a IDSet object and add it to the overall IDSetSet message to be returned
                for (int i = 0; i < srcColorSetArray.Length; i++)
                {
                    // Each style gets its own single-id IdSet. The mapped index is its position in
                    // srcColorSetArray, which matches its position in Idsets only when inOutSetSet
                    // starts empty. Example: styles seen as "A", "B", with face entity "7" using
                    // "B", give Idsets [{A},{B}] and 7 -> 1.
                    FDX.Proto.IdSet idSet = new FDX.Proto.IdSet();
                    idSet.Id.Add(srcColorSetArray[i]);
                    inOutSetSet.Idsets.Add(idSet);
                }

                // now find the mapping of EntityId.Ids to the URN of the style Ids.
                // write SetIdSet and StylesIdsArrays from SrcInfo's ColorInfoList
                for (int i =0; i < srcInfo.Count;++i)
                {
                    if(srcInfo[i].ColorInfoList != null)
                    {
                        for(int j =  0; j < srcInfo[i].ColorInfoList.Count; ++j)
                        {
                            if(srcInfo[i].ColorInfoList[j].ColorType == ColorSourceType.FACE_COLOR)
                            {
                                try
                                {
                                    // EntityId must be a decimal ulong. A null or non-numeric id
                                    // throws here, the entry is logged and skipped, and the loop
                                    // carries on.
                                    ulong entityId = ulong.Parse(srcInfo[i].ColorInfoList[j].EntityId);
                                    // Every RenderStyleId was gathered into the array above, so
                                    // the index is always found. The lambda runs right away, so
                                    // capturing i and j is safe.
                                    int indexOf = Array.FindIndex(srcColorSetArray, row => row == srcInfo[i].ColorInfoList[j].RenderStyleId);
                                    // MapField.Add throws on a key that is already present. A
                                    // second face color for the same entity, or a key already in
                                    // the map, is logged and dropped, and the first mapping wins.
                                    inOutStylesIndexMap.Add(entityId, (ulong)indexOf);
                                }
                                catch (Exception ex)
                                {
                                    GeomUtilsLogger.Log(LogLevel.Warning, Autodesk.GeometryUtilities.Resources.ErrorMessages.PolygonIndexParseError, ex);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
