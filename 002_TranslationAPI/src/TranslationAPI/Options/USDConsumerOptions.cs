using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when translating to USD files.
    /// </summary>
    public class USDConsumerOptions : ConsumerOptions
    {

        /// <summary>
        /// Initializes USD consumer options.
        /// </summary>
        public USDConsumerOptions()
        {
            // The format type is fixed so that base.ToJSON labels the consumer as USD.
            Type = FormatType.USD;
        }

        /// <summary>
        /// Directory to place output USD file or zip file.
        /// Directory will be created if it does not exist.
        /// </summary>
        public String OutputFolder { get; set; }

        /// <summary>
        /// Output geometry type as TTessellationNURBS (0), NURBSOnly (1) and TTessellationOnly (2) 
        /// (default is Tessellation__NURBS)
        /// </summary>
        public enum USDGeometryTypeEnum
        {
            /// Tessellation and NURB 
            TTESS_and_NURBS = 0,

            /// NURB only 
            NURBS_only = 1,

            /// Tessellation only 
            TESS_only = 2,
        };

        /// <summary>
        /// If a file has two objects, one with face style and another without, 
        /// then the object with face style is outputted when we choose higher priority (default true)
        /// </summary>
        public bool? FaceStyleWithHigherPriorityOption { get; set; }

        /// <summary>
        /// Higher quality texture baking consumes more storage, but images become better (default true)
        /// </summary>
        public bool? EnableHighQualityTextureBakingOption { get; set; }

        /// Geometry type
        public USDGeometryTypeEnum? GeometryType { get; set; }

        /// Converts consumer options into Json format.
        public override JObject ToJSON()
        {
            JObject options = base.ToJSON();
          
            // Whitespace counts as missing, so serializing fails even without a prior call to
            // Validate.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new JSONSerializeException("Output folder is required in consumer options.");
            }
            options["output-folder"] = OutputFolder;
            if (GeometryType != null)
            {
                // The enum is sent as its number, 0 to 2, so renumbering the members changes what
                // the translator receives.
                options["geometry-type"] = (int)GeometryType;
            }
            // OPTIONAL
            if (FaceStyleWithHigherPriorityOption != null)
            {
                // This is the same key the SVF consumer uses for its face style option.
                options["face-style-with-higher-priority"] = FaceStyleWithHigherPriorityOption;
            }

            // Unset options leave their key out, so the translator's default of true applies.
            if (EnableHighQualityTextureBakingOption != null)
            {
                options["enable-higher-quality-texture-baking"] = EnableHighQualityTextureBakingOption;
            }

            return options;
        }

        /// Validates consumer options, e.g., that file path exists.
        public override void Validate()
        {
            // Only presence is checked. The folder does not have to exist yet.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new ValidationException("USDConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
}
