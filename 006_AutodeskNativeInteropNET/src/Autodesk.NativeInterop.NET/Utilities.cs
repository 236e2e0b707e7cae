/*
 * Maps format enums to the strings written into JSON, infers a source's format from its URL or
 * file extension, checks that a list of sources shares one format, and converts lists into
 * Newtonsoft JArrays. ValidateSources runs ToDataFormat on every entry, and ToDataFormat relies on
 * IsUrl, so a URL always resolves to DX before any extension is looked at.
 */
using Newtonsoft.Json.Linq;

namespace Autodesk.NativeInterop
{
    /// <summary>
    /// Units are sent as their numeric value; NULL (0) means unset, and ToJArray leaves it out of
    /// the JSON.
    /// </summary>
    public enum UnitType : long
    {
        NULL = 0L,
        YottaMeter = 1L,
        ZettaMeter = 2L,
        ExaMeter = 3L,
        PetaMeter = 4L,
        TeraMeter = 5L,
        GigaMeter = 6L,
        MegaMeter = 7L,
        KiloMeter = 8L,
        HectoMeter = 9L,
        DecaMeter = 10L,
        Meter = 11L,
        DeciMeter = 12L,
        CentiMeter = 13L,
        MilliMeter = 14L,
        MicroMeter = 15L,
        NanoMeter = 16L,
        PicoMeter = 17L,
        FemtoMeter = 18L,
        AttoMeter = 19L,
        ZeptoMeter = 20L,
        YoctoMeter = 21L,
        PrinterPoint = 22L,
        PrinterPica = 23L,
        NauticalMile = 24L,
        Astronomical = 25L,
        Lightyears = 26L,
        Parsecs = 27L,
        Inch = 28L,
        Mil = 29L,
        MicroInch = 30L,
        Foot = 31L,
        Yard = 32L,
        Mile = 33L,
        Radian = 34L,
        Degree = 35L,
        MilliGram = 36L,
        Gram = 37L,
        KiloGram = 38L,
        Tonne = 39L,
        Pound = 40L,
        Ounce = 41L,
        Slug = 42L,
        Ton = 43L,
        MilliSecond = 44L,
        Second = 45L,
        Minute = 46L,
        Hour = 47L,
        Day = 48L,
        Week = 49L,
        Year = 50L
    }
    public static class Utilities
    {
        public static string ToStringRep(this Options.FormatType formatType)
        {
            // Aliases resolve to the same string, STEP yields "stp", and Unknown or any undefined
            // value yields "unknown".
            return formatType switch
            {
                Options.FormatType.ATFX => "atfx",
                Options.FormatType.DX => "dx",
                Options.FormatType.DX_UPDATE => "dx_update",
                Options.FormatType.GLTF => "gltf",
                Options.FormatType.INVENTORFILE => "inventorfile",
                Options.FormatType.IFC => "ifc",
                Options.FormatType.MULTI => "multi",
                Options.FormatType.OBJ => "obj",
                Options.FormatType.SAT => "sat",
                Options.FormatType.STEP => "stp",
                Options.FormatType.SVF => "svf",
                Options.FormatType.TTMESH => "ttmesh",
                Options.FormatType.USD => "usd",
                Options.FormatType.XML => "xml",
                Options.FormatType.MESHAPI => "mesh",
                Options.FormatType.BREPAPI => "brep",
                Options.FormatType.QUERY_debugchecksum => "query_debugchecksum",
                Options.FormatType.QUERY_boundingbox => "query_boundingbox",
                _ => "unknown",
            };
        }
        public static bool IsUrl(string url)
        {
            // Only absolute http or https addresses count, so a relative path or an ftp address
            // returns false.
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public static Options.FormatType ToDataFormat(string source)
        {
            if (string.IsNullOrWhiteSpace(source))
                throw new ValidationException("Source cannot be null or empty.");

            if (IsUrl(source)) return Options.FormatType.DX;

            string? extension;
            try
            {
                // Lower-casing lets "Part.IPT" match ".ipt"; an ArgumentException from a malformed
                // path becomes a ValidationException that keeps the original as its inner
                // exception.
                extension = Path.GetExtension(source)?.ToLower();
            }
            catch (ArgumentException ex)
            {
                throw new ValidationException("Invalid source path: " + source, ex);
            }

            // A path with no extension, such as "model" or "folder/", yields Unknown rather than
            // an error.
            if (string.IsNullOrEmpty(extension))
                return Options.FormatType.Unknown;

            return extension switch
            {
                ".atfxz" => Options.FormatType.ATFX,
                ".glb" or ".gltf" => Options.FormatType.GLTF,
                ".ifc" => Options.FormatType.IFC,
                ".iam" => Options.FormatType.INVENTORFILE,
                ".ipt" => Options.FormatType.INVENTORFILE,
                ".json" => Options.FormatType.MULTI,
                ".obj" => Options.FormatType.OBJ,
                ".sab" or ".sat" or ".smt" or ".smb" => Options.FormatType.SAT,
                ".stp" or ".step" => Options.FormatType.STEP,
                ".svf" => Options.FormatType.SVF,
                ".ttmesh" => Options.FormatType.TTMESH,
                ".usd" or ".usda" or ".usdc" or ".usdz" => Options.FormatType.USD,
                ".xml" => Options.FormatType.XML,
                _ => Options.FormatType.Unknown,
            };
        }

        public static Options.FormatType ValidateSources(List<string> sources)
        {
            if (sources.Count == 0)
                throw new ValidationException("List of sources cannot be empty.");

            // The first source fixes the expected format, and an Unknown first source is rejected
            // before the rest are checked.
            var firstFormat = ToDataFormat(sources[0]);
            if (firstFormat == Options.FormatType.Unknown)
                throw new ValidationException("Cannot proceed with unknown format type.");

            // DX comes from URLs, so two web addresses fail here even though their formats match.
            if (firstFormat == Options.FormatType.DX && sources.Count > 1)
                throw new ValidationException("Translation of multiple DX sources is not supported.");

            // Later entries only need the same enum value, so "a.stp" and "b.step" pass together,
            // while "a.obj" and "b.glb" fail.
            for (int i = 1; i < sources.Count; i++)
            {
                if (ToDataFormat(sources[i]) != firstFormat)
                    throw new ValidationException("All sources must be of the same format type.");
            }

            return firstFormat;
        }

        /// <summary>
        /// Copies the strings in order, one JSON string per entry.
        /// </summary>
        public static JArray ToJArray(this List<string> sources)
        {
            JArray list = [];
            foreach (var src in sources)
            {
                list.Add(src);
            }
            return list;
        }

        /// <summary>
        /// Each float becomes a JSON number, in array order.
        /// </summary>
        public static JArray ToJArray(this float[] sources)
        {
            JArray list = [];
            foreach (var src in sources)
            {
                list.Add(src);
            }
            return list;
        }
        
        public static JArray ToJArray(this List<Source> sources)
        {
            JArray list = [];
            foreach (var src in sources)
            {
                // "name" is always written and every other key appears only when set, so a Source
                // with Name "a.ifc" and Units Meter gives {"name":"a.ifc","units":11}.
                JObject json = new()
                {
                    ["name"] = src.Name
                };
                // The long-backed enum is cast to int; every defined value is 50 or less, so it
                // fits.
                if (src.Units != UnitType.NULL) json["units"] = (int)src.Units;
                if (src.OverrideSourceUnits) json["override-source-units"] = src.OverrideSourceUnits;
                if (!string.IsNullOrEmpty(src.Style)) json["style"] = src.Style;
                if (!string.IsNullOrEmpty(src.SubEntStylesMap)) json["sub-entity-styles-map"] = src.SubEntStylesMap;
                if (!string.IsNullOrEmpty(src.PolygonIndexStylesMap)) json["polygon-index-styles-map"] = src.PolygonIndexStylesMap;
                list.Add(json);
            }
            return list;
        }

    }
}
