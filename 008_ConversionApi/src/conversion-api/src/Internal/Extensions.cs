/*
 * Maps between data formats, file extensions and supported conversion pairs, and turns style and
 * polygon-map objects into Newtonsoft JSON. InferTargetFormat and SupportsConversionTo both read
 * one static table keyed by source format, while FormatFromFile and TargetFormatFromFile work from
 * the lowercased file extension instead. Each ToJSONString overload calls the matching ToJSON
 * builder, and the builders nest, so sub-entity styles serialize every map value through its own
 * ToJSON. Two helpers touch the file system: one deletes each source's directory recursively, the
 * other creates a random temp folder for a spec's JSON file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.GeometryUtilities.PrimitivesAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using Autodesk.DesignTranslator;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
    internal static class Extensions
    {
        /// <summary>
        /// Takes the first entry of the source's target list, so list order decides the result:
        /// MULTI and SMB give STEP, and TTMESH gives OBJ. A source missing from the table, such as
        /// SVF, or one with an empty list gives Unknown.
        /// </summary>
        internal static DataFormat InferTargetFormat(this DataFormat sourceFormat)
        {
            if (sourceFormat == DataFormat.Unknown) return DataFormat.Unknown;

            // Currently, only one conversion target is supported.
            return (
                supportedConversionsTable.TryGetValue(sourceFormat, out var validTargets) &&
                validTargets.Count > 0)
                ? (validTargets[0])
                : DataFormat.Unknown;
        }

        /// <summary>
        /// Pairs are directional and each list is ordered, because InferTargetFormat treats the
        /// first element as the default target.
        /// </summary>
        private static readonly Dictionary<DataFormat, List<DataFormat>> supportedConversionsTable =
            new()
            {
                [DataFormat.MULTI] = new() { DataFormat.STEP, DataFormat.IFC },
                [DataFormat.SMB] = new() { DataFormat.STEP, DataFormat.IFC },
                [DataFormat.STEP] = new() { DataFormat.SMB },
                [DataFormat.IFC] = new() { DataFormat.SMB },
                [DataFormat.OBJ] = new() { DataFormat.TTMESH },
                [DataFormat.TTMESH] = new() { DataFormat.OBJ, DataFormat.Mesh, },
                [DataFormat.Mesh] = new() { DataFormat.TTMESH },
            };

        /// <summary>
        /// True only when the source has an entry that lists the target, so STEP to SMB is
        /// supported but no source can target MULTI.
        /// </summary>
        public static bool SupportsConversionTo(this DataFormat sourceFormat, DataFormat targetFormat)
        {
            return supportedConversionsTable.TryGetValue(sourceFormat, out var list)
                && list.Contains(targetFormat);
        }

        public static string ToJSONString(this SubEntityStyles subEntityStyles)
        {
            // Formatting.None gives compact single-line JSON, unlike the Color and StyleInfo
            // overloads, which use the default indented output.
            return subEntityStyles.ToJSON().ToString(Formatting.None);
        }

        public static JObject ToJSON(this SubEntityStyles subEntityStyles)
        {
            var subEntityStylesMap = new JObject();
            foreach (var kvp in subEntityStyles.SubEntityStylesMap)
            {
                // Each map key becomes a JSON property name holding that value's nested object.
                subEntityStylesMap[kvp.Key] = kvp.Value.ToJSON();
            }

            return new JObject
            {
                ["subEntityStylesMap"] = subEntityStylesMap,
            };
        }

        public static JObject ToJSON(this StyleIdSet styleIdSet)
        {
            var styleIds = new JArray();
            foreach (var s in styleIdSet.StyleIds)
            {
                styleIds.Add(s);
            }
            return new JObject
            {
                ["styleIds"] = styleIds,
            };
        }

        public static string ToJSONString(this Dictionary<UInt64, UInt64> polyMap)
        {
            return polyMap.ToJSON().ToString(Formatting.None);
        }

        public static JObject ToJSON(this Dictionary<UInt64, UInt64> polyMap)
        {
            var j = new JObject();
            foreach (var kvp in polyMap)
            {
                // Key and value are both written as decimal strings, so large UInt64 values keep
                // their exact digits, for example {5: 7} becomes {"5":"7"}.
                j[kvp.Key.ToString()] = kvp.Value.ToString();
            }

            return j;
        }

        public static string ToJSONString(this Color color)
        {
            return color.ToJSON().ToString();
        }

        public static JObject ToJSON(this Color color)
        {
            return new JObject
            {
                ["red"] = color.Red,
                ["green"] = color.Green,
                ["blue"] = color.Blue,
                ["alpha"] = color.Alpha,
            };
        }

        public static string ToJSONString(this StyleInfo styleInfo)
        {
            return styleInfo.ToJSON().ToString();
        }

        public static JObject ToJSON(this StyleInfo styleInfo)
        {
            // A null Transparency is written as -1, and any UsedFor other than BODY_COLOR is
            // labelled FACE_COLOR.
            return new JObject
            {
                ["style-id"] = styleInfo.RenderStyleId,
                ["color"] = styleInfo.DiffuseColor.ToJSON(),
                ["transparency"] = styleInfo.Transparency ?? -1,
                ["used-for"] = styleInfo.UsedFor == ColorSourceType.BODY_COLOR ? "BODY_COLOR" : "FACE_COLOR"
            };
        }

        public static DataFormat FormatFromFile(this string fullPath)
        {
            // Null, empty or whitespace paths return Unknown before Path.GetExtension is reached.
            if (string.IsNullOrWhiteSpace(fullPath)) return DataFormat.Unknown;

            // The extension keeps its leading dot and is lowercased, so "Model.STP" maps to STEP,
            // and a path with no extension yields an empty string that falls through to Unknown.
            var lower = Path.GetExtension(fullPath).ToLower();
            return lower switch
            {
                ".ifc" => DataFormat.IFC,
                ".obj" => DataFormat.OBJ,
                ".smb" => DataFormat.SMB,
                ".stp" or ".step" => DataFormat.STEP,
                ".svf" => DataFormat.SVF,
                ".ttmesh" => DataFormat.TTMESH,
                _ => DataFormat.Unknown,
            };
        }

        /// <summary>
        /// Picks the target from the source extension, matching the table's defaults. The target
        /// argument only matters for .ifc files, where any value other than Unknown replaces the
        /// SMB default, so "a.ifc" with STEP returns STEP.
        /// </summary>
        public static DataFormat TargetFormatFromFile(this string fullPath, DataFormat target = DataFormat.Unknown)
        {
            var lower = Path.GetExtension(fullPath).ToLower();
            if (lower.Equals(".smb")) return DataFormat.STEP;
            if (lower.Equals(".stp") || lower.Equals(".step")) return DataFormat.SMB;
            if (lower.Equals(".obj")) return DataFormat.TTMESH;
            if (lower.Equals(".ifc"))
            {
                if (target != DataFormat.Unknown) return target;

                return DataFormat.SMB;
            }
            if (lower.Equals(".ttmesh")) return DataFormat.OBJ;

            return DataFormat.Unknown;
        }
        /// <summary>
        /// STEP always gets ".stp" even though FormatFromFile also accepts ".step". MULTI, Mesh and
        /// Unknown map to an empty string.
        /// </summary>
        public static string FileSuffixFromFormat(this DataFormat format) =>
            format switch
            {
                DataFormat.IFC => ".ifc",
                DataFormat.OBJ => ".obj",
                DataFormat.SMB => ".smb",
                DataFormat.STEP => ".stp",
                DataFormat.SVF => ".svf",
                DataFormat.TTMESH => ".ttmesh",
                _ => string.Empty
            };

        /// <summary>
        /// Removes each source's whole parent directory recursively, including any other files in
        /// it. The Exists check skips folders that are already gone or paths with no directory.
        /// </summary>
        public static void DeleteSources(this MULTIProducerOptions options)
        {
            foreach (var source in options.Sources)
            {
                var directory = Path.GetDirectoryName(source.Name);
                if (Directory.Exists(directory))
                    Directory.Delete(directory, true);
            }
        }

        public static string TempJSONFileName(this MultiSourceSpec multiSourceSpec)
        {
            var temp = Path.GetTempPath();
            // A fresh random name on each call gives every call its own folder, so repeated calls
            // for the same spec ID don't collide, and the folder exists before the path is
            // returned.
            var subFolder = Path.GetRandomFileName();
            var folder = Path.Combine(temp, subFolder);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            var filename = multiSourceSpec.ID + ".json";
            return Path.Combine(folder, filename);
        }
    }
}
