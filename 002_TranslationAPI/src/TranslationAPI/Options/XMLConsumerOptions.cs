using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when translating to XML files.
    /// </summary>
    internal class XMLConsumerOptions : ConsumerOptions
    {
        /// <summary>
        /// Initializes XML consumer options.
        /// </summary>
        public XMLConsumerOptions()
        {
            // The format type is fixed so that base.ToJSON labels the consumer as XML.
            Type = FormatType.XML;
        }

        /// <summary>
        /// Directory to place output XML file or zip file.
        /// Directory will be created if it does not exist.
        /// </summary>
        public String OutputFolder { get; set; }
       
        /// <summary>
        /// Save the ACIS .sat? (default false)
        /// </summary>
        public bool? SaveSat { get; set; }

        /// <summary>
        /// Save the ACIS .sat as binary? (default false)
        /// </summary>
        public bool? SaveSatAsBinary { get; set; }

        /// <summary>
        /// Save XML? (default true)
        /// </summary>
        public bool? SaveGeometry { get; set; }

        /// <summary>
        /// Triangulate polygon mesh option; if 0 then triangulate everything.
        /// If 1 then don't triangulate faces bounded by cycles, which is default.
        /// If 2 then don't triangulate anything
        /// </summary>
        public enum TriangulatePolygonMeshOptionEnum
        {
            /// <summary>
            /// Triangulate everything
            /// </summary>
            TriangulatePolygonMeshOption_All = 0,

            /// <summary>
            /// Don't triangulate faces bounded by cycles
            /// </summary>
            TriangulatePolygonMeshOption_PolygonWithInnerLoops = 1,

            /// <summary>
            /// Don't triangulate anything
            /// </summary>
            TriangulatePolygonMeshOption_None = 2
        }

        /// <summary>
        /// Triangulate polygon mesh option
        /// </summary>
        public TriangulatePolygonMeshOptionEnum? TriangulatePolygonMeshOption { get; set; }

        /// <summary>
        /// Disable all services? (default false)
        /// </summary>
        public bool? DisableAllServices { get; set; }

        /// <summary>
        /// Flatten assembly file? (default true)
        /// </summary>
        public bool? FlattenAssembly { get; set; }

        /// <summary>
        /// Flatten geometry container? (default false)
        /// </summary>
        public bool? FlattenGeometryContainer { get; set; }
       
        /// <summary>
        /// Want override style with material style? (default false)
        /// </summary>
        public bool? WantOverrideStyleWithMaterialStyle { get; set; }

        /// <summary>
        /// Generate geometry checksum
        /// </summary>
        public bool? GenerateGeometryChecksum { get; set; }

        /// <summary>
        /// Generate brep checksum
        /// </summary>
        public bool? GenerateBRepChecksum { get; set; }

        /// <summary>
        /// Converts consumer options into Json format.
        /// </summary>
        /// <returns></returns>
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

            // OPTIONAL
            if (SaveSat != null)
            {
                // Each option below is written only when set. An unset option leaves its key out,
                // so the defaults given in the property comments come from the translator, not
                // from this class.
                options["save-sat"] = SaveSat;
            }
            if (SaveSatAsBinary != null)
            {
                options["save-sat-as-binary"] = SaveSatAsBinary;
            }
            if (SaveGeometry != null)
            {
                options["save-geometry"] = SaveGeometry;
            }
            if (TriangulatePolygonMeshOption != null)
            {
                // The enum is sent as its number: 0 triangulates everything, 1 skips faces bounded
                // by cycles, and 2 skips everything. Renumbering the members changes what is sent.
                options["triangulate-mesh-option"] = (int)TriangulatePolygonMeshOption;
            }
            if (DisableAllServices != null)
            {
                options["disable-all-services"] = DisableAllServices;
            }
            if (FlattenAssembly != null)
            {
                options["flatten-assembly"] = FlattenAssembly;
            }
            if (FlattenGeometryContainer != null)
            {
                options["flatten-geometry-container"] = FlattenGeometryContainer;
            }
            if (WantOverrideStyleWithMaterialStyle != null)
            {
                // The JSON key is plural, "styles", but the property name is singular.
                options["want-override-styles-with-material-styles"] = WantOverrideStyleWithMaterialStyle;
            }
            if (GenerateGeometryChecksum != null)
            {
                options["generate-geometry-checksum"] = GenerateGeometryChecksum;
            }
            if (GenerateBRepChecksum != null)
            {
                options["generate-brep-checksum"] = GenerateBRepChecksum;
            }

            return options;
        }

        /// <summary>
        /// Validates consumer options, e.g., that file path exists.
        /// </summary>
        public override void Validate()
        {
            // Only presence is checked. The folder does not have to exist yet.
            if (string.IsNullOrWhiteSpace(OutputFolder))
            {
                throw new ValidationException("XMLConsumerOptions: property \"OutputFolder\" is required.");
            }
        }
    }
}
