using Autodesk.NativeInterop;
using Newtonsoft.Json.Linq;
using System;
using static Autodesk.NativeInterop.Options;
using System.Numerics;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when translating to SVF files.
    /// </summary>
    public class SVFConsumerOptions : ConsumerOptions
    {

        /// <summary>
        /// Zero tolerance; default value is 1e-13
        /// </summary>
        public float kZEROTOLERANCE { get; set; } = 1.0E-13f;

        /// <summary>
        /// Initializes SVF consumer options.
        /// </summary>
        public SVFConsumerOptions()
        {
            // The format type is fixed so that base.ToJSON labels the consumer as SVF.
            Type = FormatType.SVF;
        }

        /// <summary>
        /// Directory to place output SVF file or zip file.
        /// Directory will be created if it does not exist.
        /// </summary>
        public String OutputFolder { get; set; }

        /// <summary>
        /// View data containing up vector, front vector and north vector.
        /// This data should consist of 9 real values and should be specified in the following order:
        /// Up vector (x, y, z), front vector (x, y, z) and North vector (x, y, z).
        /// Up vector indicates the direction that is considered upward in the file.
        /// Front vector indicates the direction that is considered towards the screen (perpendicular to the screen).
        /// North vector indicates the direction that is considered towards north, it is usually same as Up vector.
        /// Up and front vector must be perpendicular. (default none)
        /// </summary>
        public float[] ViewData;

        /// <summary>
        /// Face style with higher priority? Relevant only to STEP files with authored face styles. (default true)
        /// </summary>
        public bool? FaceStyleWithHigherPriority { get; set; }

        /// <summary>
        /// Location where texture files should be searched (default empty)
        /// </summary>
        public String TextureFileInputPath { get; set; }

        /// <summary>
        /// Should the translator generate a default camera? (default true)
        /// </summary>
        public bool? GenerateDefaultCamera { get; set; }

        /// <summary>
        /// Should the translator use SVFExtendedAssociativeObjects extension? (default false)
        /// </summary>
        public bool? UseSVFExtendedAssociativeObjectsExtension { get; set; }
        
        /// <summary>
        /// Should the translator parse Fusion Object IDs? (default false)
        /// </summary>
        public bool? ParseFusionObjectIDs { get; set; }

        /// <summary>
        /// Converts consumer options to a Json object.
        /// </summary>
        public override JObject ToJSON()
        {
            JObject options = base.ToJSON();

            // Whitespace counts as missing, so serializing fails with or without a prior call to
            // Validate.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            options["output-folder"] = OutputFolder;

            // ViewData is sent without checks here. Its length and perpendicularity are only
            // enforced by Validate.
            if (ViewData != null)
            {
                options["view-data"] = Utilities.ToJArray(ViewData);
            }

            // OPTIONAL
            if (FaceStyleWithHigherPriority != null)
            {
                options["face-style-with-higher-priority"] = FaceStyleWithHigherPriority;
            }

            // Only null is skipped here. An empty or blank path is still written to the JSON.
            if (TextureFileInputPath != null)
            {
                options["texture-file-input-path"] = TextureFileInputPath;
            }

            if (GenerateDefaultCamera != null)
            {
                options["generate-default-camera"] = GenerateDefaultCamera;
            }

            if (UseSVFExtendedAssociativeObjectsExtension != null)
            {
                options["use-svf-extended-associative-objects-extension"] = UseSVFExtendedAssociativeObjectsExtension;
            }

            if (ParseFusionObjectIDs != null)
            {
                options["parse-fusion-object-ids"] = ParseFusionObjectIDs;
            }

            return options;
        }

        /// <summary>
        /// Validates consumer options, e.g., that file path exists.
        /// </summary>
        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new ValidationException("SVFConsumerOptions: property \"OutputFolder\" is required.");
            }

            // A null ViewData is allowed and skips every check. The north vector, components 6 to
            // 8, is never checked.
            if (ViewData != null)
            {
                if (ViewData.Length != 9)
                {
                    throw new ValidationException("SVFConsumerOptions: property \"View Data (up, front, north)\" needs to have 9 components.");
                }
                Vector3 upVector = new Vector3(ViewData[0], ViewData[1], ViewData[2]);
                Vector3 frontVector = new Vector3(ViewData[3], ViewData[4], ViewData[5]);
                // The tolerance scales with the sizes of the vectors, because rounding error in a
                // float dot product grows with them: 1 << 23 gives a step of about 1.19e-7. For up
                // (1,1,0) and front (1,-1,0), the tolerance is 3 * 1.19e-7 * 2, about 7.2e-7. For
                // axis vectors such as (0,0,1) and (0,1,0), that term is 0, so kZEROTOLERANCE is
                // the floor.
                float tolerance = Math.Max(kZEROTOLERANCE, 3 * (1.0f / (1 << 23)) * Vector3.Dot(Vector3.Abs(upVector), Vector3.Abs(frontVector)));
                // Up (1,0,0) with front (0.001,1,0) gives a dot product of 0.001, far above a
                // tolerance of about 3.6e-10, so it is rejected.
                if (Math.Abs(Vector3.Dot(upVector, frontVector)) > tolerance)
                {
                    throw new ValidationException("SVFConsumerOptions: property \"Up and front vector\" need to be perpendicular.");
                }
            }
        }
    }
}
