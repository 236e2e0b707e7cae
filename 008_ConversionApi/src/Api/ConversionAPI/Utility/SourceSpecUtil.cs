/*
 * Writes a source specification graph to a JSON file as one flat "sources" array. WriteToJsonFile
 * calls SortSpecToList, which walks the graph with AddSpecsToList and collects each distinct ID
 * once. Referenced specs are placed before the specs that reference them, and instance specs are
 * kept in a separate list. CombineSortedLists then merges the two lists so each instance follows
 * the spec it instantiates, and each resulting spec writes its own JSON object into the array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Newtonsoft.Json;
using GeometryUtilities.ConversionAPI;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
/// Utility methods for assisting with conversion specifications.
/// </summary>
public class SourceSpecUtil
{
    /// <summary>
    /// Serializes a SourceSpec to disk using the JSON format expected by the conversion service. This includes
    /// SourceSpec objects as well as MultiSourceSpec objects. 
    /// </summary>
    /// <param name="inSourceSpec">The SourceSpec to serialize</param>
    /// <param name="filePath">The file path to write</param>
    /// <param name="originatingSystem">The originating system property associated with the MultiSource file.</param>
    /// <exception cref="GeometryConversionException">Thrown if any error is encountered during serialziation.</exception>
    public static void WriteToJsonFile(SourceSpec? inSourceSpec, string filePath, string? originatingSystem = null)
    {
        // Every failure inside, including the null check below, reaches the caller as a
        // GeometryConversionException that wraps the original exception.
        try
        {
            if (inSourceSpec is null)
                throw new GeometryConversionException("SourceSpec must not be null.");

            // Flattening is needed because a multi-source entry writes only the IDs of its
            // children and an instance writes only the ID it refers to, so each referenced spec
            // needs its own entry in the array.
            var sourceSpecList = SortSpecToList(inSourceSpec);
            
            using StreamWriter sw = new StreamWriter(filePath);
            using JsonTextWriter jtw = new JsonTextWriter(sw);
            jtw.Formatting = Formatting.None;

            jtw.WriteStartObject();

            // A null, empty or whitespace originatingSystem omits the property entirely, which
            // leaves "sources" as the only key.
            if (!string.IsNullOrWhiteSpace(originatingSystem))
            {
                jtw.WritePropertyName("originatingSystem");
                jtw.WriteValue(originatingSystem);
            }
            jtw.WritePropertyName("sources");
            jtw.WriteStartArray();

            foreach (var one in sourceSpecList)
            {
                var jsonSourceSpec = one.ToJSON();

                jsonSourceSpec.WriteTo(jtw);
            }

            jtw.WriteEndArray();
            jtw.WriteEndObject();
            
            jtw.Flush();
        }
        catch (Exception ex)
        {
            throw new GeometryConversionException("Error occurred while streaming SourceSpec to JSON file.", ex);
        }
    }

    /// <summary>
    /// Returns the merged list, or null when CombineSortedLists reports that the merge did not
    /// account for every spec.
    /// </summary>
    internal static List<SourceSpec> SortSpecToList(SourceSpec inSourceSpec)
    {
        List<SourceSpec> nonInstanceList = new List<SourceSpec>();
        List<SourceSpec> instanceList = new List<SourceSpec>();
        HashSet<string> nonInstanceIdSet = new HashSet<string>();
        HashSet<string> instanceIdSet = new HashSet<string>();

        AddSpecsToList(inSourceSpec, nonInstanceList, instanceList, nonInstanceIdSet, instanceIdSet);

        if (!CombineSortedLists(nonInstanceList, instanceList))
            return null;

        return nonInstanceList;
    }

    /// <summary>
    /// This is a post-order walk: the children of multi-source and group specs, and the target of
    /// an instance, are added before the spec itself, so a spec that references others lands after
    /// them. A spec whose ID is already in either set is skipped, which removes duplicates shared
    /// between branches. A null spec is treated as having an empty ID.
    /// </summary>
    internal static void AddSpecsToList(SourceSpec? inSourceSpec,
                                        List<SourceSpec> NonInstanceList,
                                        List<SourceSpec> InstanceList,
                                        HashSet<string> nonInstanceIdSet,
                                        HashSet<string> instanceIdSet)
    {
        var id = inSourceSpec?.ID ?? string.Empty;
        if (nonInstanceIdSet.Contains(id) || instanceIdSet.Contains(id))
            return;

        if (inSourceSpec is MultiSourceSpec multiSourceSpec)
        {
            foreach (var one in multiSourceSpec.Sources)
            {
                AddSpecsToList(one, NonInstanceList, InstanceList, nonInstanceIdSet, instanceIdSet);
            }
        }
        else if (inSourceSpec is InstanceSpec instanceSpec)
        {
            if (instanceSpec.InstanceOf != null)
                AddSpecsToList(instanceSpec.InstanceOf, NonInstanceList, InstanceList, nonInstanceIdSet, instanceIdSet);
        }
        else if (inSourceSpec is GroupSpec groupSpec)
        {
            foreach (var one in groupSpec.Items)
            {
                AddSpecsToList(one, NonInstanceList, InstanceList, nonInstanceIdSet, instanceIdSet);
            }
        }

        // Instances go to their own list so they can later be regrouped under their parent instead
        // of staying in walk order.
        if (inSourceSpec is InstanceSpec)
        {
            if (instanceIdSet.Add(id))
                InstanceList.Add(inSourceSpec);
        }
        else
        {
            if (nonInstanceIdSet.Add(id))
                NonInstanceList.Add(inSourceSpec!);
        }
    }

    /// <summary>
    /// Rebuilds sortedNonInstanceList in place as the non-instance specs in their original order,
    /// each followed immediately by the instances that refer to it. For example, non-instances [F1,
    /// M] and instances [I1→F1, I2→F1] become [F1, I1, I2, M]; the count 4 equals 2 + 2 + 0, so the
    /// method returns true.
    /// </summary>
    internal static bool CombineSortedLists(List<SourceSpec> sortedNonInstanceList, List<SourceSpec> sortedInstanceList)
    {
        var originalNonInstanceCount = sortedNonInstanceList.Count; 
        int missingReferenceCount = 0;

        if (sortedInstanceList.Count == 0)
            return true;

        var nonInstanceSpecMap = new Dictionary<string, SourceSpec>();
        foreach (var one in sortedNonInstanceList)
        {
            nonInstanceSpecMap[one.ID] = one;
        }

        var instanceList = new Dictionary<string, List<InstanceSpec>>();

        foreach (var one in sortedInstanceList)
        {
            if (one is not InstanceSpec instanceSpec)
                return false;

            var parentSpec = instanceSpec.InstanceOf;
            if (parentSpec is null)
                throw new InvalidInstanceSpecException("InstanceSpec must always reference a non-null parent.");

            // A parent that is not already present is appended to the end of the non-instance list
            // and counted, so its instances still have an entry to follow.
            if (!nonInstanceSpecMap.ContainsKey(parentSpec.ID))
            {
                sortedNonInstanceList.Add(parentSpec);
                nonInstanceSpecMap[parentSpec.ID] = parentSpec;
                missingReferenceCount++;
            }

            if (!instanceList.TryGetValue(parentSpec.ID, out List<InstanceSpec> list))
            {
                list = new List<InstanceSpec>();
                instanceList[parentSpec.ID] = list;
            }

            list.Add(instanceSpec);
        }

        var finalSortedList = new List<SourceSpec>(sortedNonInstanceList.Count + sortedInstanceList.Count + missingReferenceCount);

        foreach (var one in sortedNonInstanceList)
        {
            finalSortedList.Add(one);
            if (instanceList.TryGetValue(one.ID, out var instances))
            {
                finalSortedList.AddRange(instances);
            }
        }

        // The contents are replaced rather than the variable reassigned, because SortSpecToList
        // returns this same list object.
        sortedNonInstanceList.Clear();
        sortedNonInstanceList.AddRange(finalSortedList);
        return (sortedNonInstanceList.Count() == (originalNonInstanceCount + sortedInstanceList.Count() + missingReferenceCount));
    }
}
