using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{

    /// <summary>
    /// Represents options available when translating STEP files.
    /// </summary>
    public class STEPProducerOptions : ProducerOptions
    {

        /// <summary>
        /// Initializes STEP producer options.
        /// </summary>
        public STEPProducerOptions()
        {
            // The format type is fixed here and is sent through base.ToJSON, so the translator
            // treats the sources as STEP.
            Type = FormatType.STEP;
        }

        /// <summary>
        /// Initializes STEP producer options with a list of sources.
        /// </summary>
        public STEPProducerOptions(List<Source> sources)
        {
            Type = FormatType.STEP;
            // The list is stored as given and may be null. ToJSON and Validate both reject a null
            // or empty list.
            Sources = sources;
        }

        /// <summary>
        /// List of sources.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// Convert faceted BREP (tessellated "advanced_brep_shape_representation") to regular BREP
        /// if possible? (default false)
        public bool? ConvertFacetedBRepToBRep { get; set; }

        /// Export tesselation associative with brep (default false)
        public bool? WantAssociativeTesselation { get; set; }

        /// Use the constructive geometry model to determine which operands to a
        /// Boolean operation are included in the exported model. (default false)
        public bool? WantConstructiveGeometry { get; set; }



        /// <summary>
        /// Converts producer options to a string of Json.
        /// </summary>
        public override JObject ToJSON()
        {
            var options = base.ToJSON();

            // This repeats the check in Validate, so serializing without validating still fails on
            // an empty source list.
            if (Sources == null || Sources.Count == 0)
            {
                throw new JSONSerializeException("Options must contain at least one source file.");
            }

            options["sources"] = Utilities.ToJArray(Sources);

            // Unset flags leave their key out of the JSON, so the translator's own default applies
            // rather than false.
            if (ConvertFacetedBRepToBRep.HasValue)
            {
                options["convert-faceted-brep-to-brep"] = ConvertFacetedBRepToBRep;
            }

            if (WantAssociativeTesselation.HasValue)
            {
                options["want-associative-tesselation"] = WantAssociativeTesselation;
            }

            if (WantConstructiveGeometry.HasValue)
            {
                options["want-constructive-geometry"] = WantConstructiveGeometry;
            }

            return options;
        }

        /// <summary>
        /// Validates producer options.
        /// </summary>
        public override void Validate()
        {
            if (Sources == null || Sources.Count == 0)
            {
                throw new ValidationException("STEPProducerOptions: property \"Sources\" is required.");
            }

            // Sources are checked in order, and the first one that fails throws, so later sources
            // are never examined.
            foreach (var source in Sources)
            {
                if (!File.Exists(source.Name))
                {
                    throw new ValidationException("STEPProducerOptions: cannot find file \"" + source.Name + "\"");
                }

                // The format is judged from the file name alone, after the file is known to exist.
                if (Utilities.ToDataFormat(source.Name) != FormatType.STEP)
                {
                    throw new ValidationException("STEPProducerOptions: file \"" + source.Name + "\" does not appear to be a STEP file.");
                }
            }
        }
    }
}
