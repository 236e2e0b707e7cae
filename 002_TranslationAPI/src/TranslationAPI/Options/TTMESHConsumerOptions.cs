using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when translating to TTMESH files
    /// </summary>
    public class TTMESHConsumerOptions : ConsumerOptions
    {

        /// <summary>
        /// Initializes TTMESH consumer options.
        /// </summary>
        public TTMESHConsumerOptions()
        {
            Type = FormatType.TTMESH;
        }

        /// <summary>
        /// Directory to place output TTMESH file or zip file.
        /// Directory will be created if it does not exist.
        /// </summary> 
        public String OutputFolder { get; set; }

        /// <summary>
        /// Name of file that will contain TTMESH
        /// </summary>
        public String FileName { get; set; }

        /// <summary>
        /// Keep face segments? (default false)
        /// </summary>
        public bool? KeepFaceSegments { get; set; }

        /// <summary>
        /// Want Colors For Polygons? (default false)
        /// </summary>
        public bool? WantColorsForPolygons { get; set; }


        /// Converts consumer options into Json format.
        public override JObject ToJSON()
        {
            var options = base.ToJSON();

            // Whitespace counts as missing, matching Validate, so serializing alone still rejects
            // an absent output folder.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            options["output-folder"] = OutputFolder;

            // A blank file name is left out of the JSON entirely rather than sent as an empty
            // string.
            if (!string.IsNullOrWhiteSpace(FileName))
            {
                options["file-name"] = FileName;
            }

            // Unset flags leave their key out, so the translator decides the default.
            if (KeepFaceSegments.HasValue)
            {
                options["keep-face-segments"] = KeepFaceSegments;
            }

            if (WantColorsForPolygons.HasValue)
            {
                options["want-colors-for-polygon"] = WantColorsForPolygons;
            }

            return options;
        }

        /// Validates consumer options, e.g., that file path exists.
        public override void Validate()
        {
            // Only presence is checked. The folder does not have to exist yet.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new ValidationException("TTMESHConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
}
