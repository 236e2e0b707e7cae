using System;
using System.Collections.Generic;
using System.IO;

using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;

namespace Autodesk.GeometryToolkit
{
    /// <summary>
    /// Options for ASConvert to command tool to read Mesh file.
    /// </summary>
    public class TTMESHInputOptions : InputOptions
    {
        public List<Source> Sources { get; set; } = new List<Source>();

        public TTMESHInputOptions() : base()
        {
            Type = FormatType.TTMESH;
        }

        /// <summary>
        /// Sources may be null here; Validate and ToJSON both reject a null or empty list.
        /// </summary>
        public TTMESHInputOptions(List<Source> sources)
        {
            Type = FormatType.TTMESH;

            Sources = sources;
        }

        public override Newtonsoft.Json.Linq.JObject ToJSON()
        {
            var option = base.ToJSON();

            // The check is repeated from Validate so that serializing without validating still
            // fails, rather than writing an empty "sources" array.
            if (Sources == null || Sources.Count == 0)
                throw new JSONSerializeException($"Options must contain at least one source.");
            option["sources"] = Utilities.ToJArray(Sources);

            return option;
        }

        public override void Validate()
        {
            if (Sources == null || Sources.Count == 0)
                throw new ValidationException($"TTMESHInputOptions: property \"Sources\" is required.");

            // Stops at the first missing or mismatched file, so only that file is reported.
            foreach (var source in Sources)
            {
                // Existence is checked before the format, so a missing file is reported as missing
                // rather than as the wrong type.
                if (!File.Exists(source.Name))
                    throw new ValidationException($"TTMESHInputOptions: cannot find file \"{source.Name}\"");

                var dataFormat = Utilities.ToDataFormat(source.Name);
                if (dataFormat != FormatType.TTMESH)
                    throw new ValidationException($"TTMESHInputOptions: file \"{source.Name}\" does not appear to be an TTMESH file.");
            }
        }
    }

    /// <summary>
    /// Options for ASConvert to command tool to export Mesh file.
    /// </summary>
    public class TTMESHOutputOptions : OutputOptions
    {
        public TTMESHOutputOptions() : base()
        {
            Type = FormatType.TTMESH;
        }

        /// <summary>
        /// If this option is set to true, ASConvert will tesselate and produce face segments for all face types.
        /// At the time of this writing, analytic faces (NURBS are analytic faces) and TT faces. If this option is
        /// false, face segmentation is based on where trim boundaries exist.
        /// <para>default is false.</para>
        /// </summary>
        public bool? KeepFaceSegments { get; set; }
        /// <summary>
        /// If this option is set to true, ASConvert will include color information for polygons (if their parent face has an assigned color).
        /// <para>default is false.</para>
        /// </summary>
        public bool? WantColorsForPolygons { get; set; }
        /// <summary>
        /// The folder to place output file in. Required.
        /// </summary>
        public string OutputFolder { get; set; }
        /// <summary>
        /// The filename of the output file without the extension.
        /// If not set, will take the input file name.
        /// </summary>
        public string FileName { get; set; }
        public override Newtonsoft.Json.Linq.JObject ToJSON()
        {
            Newtonsoft.Json.Linq.JObject option = base.ToJSON();

            // Repeated from Validate so that serializing without validating still fails.
            if (string.IsNullOrWhiteSpace(OutputFolder))
                throw new JSONSerializeException($"Output folder is required in output options.");
            else
                option["output-folder"] = OutputFolder;

            // A blank or whitespace-only FileName is left out, so the input file name is used.
            if (!string.IsNullOrWhiteSpace(FileName))
                option["file-name"] = FileName;

            // Unset options are left out of the JSON so the tool's defaults apply. The keys are
            // the tool's names, not the property names.
            if (KeepFaceSegments != null) option["keep-face-segments"] = KeepFaceSegments;
            if (WantColorsForPolygons != null) option["want-colors-for-polygon"] = WantColorsForPolygons;

            return option;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(OutputFolder))
                throw new ValidationException($"TTMESHOutputOptions: property \"OutputFolder\" is required.");
        }
    }
}
