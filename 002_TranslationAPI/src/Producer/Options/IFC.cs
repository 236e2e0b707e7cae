/*
 * Holds the IFC source files and import choices for the IFC producer and serializes them into the
 * JSON options object on top of the base JSON. ToJSON requires at least one source and writes each
 * optional flag only when set; WantParameters is written as its enum name and the
 * shape-representation priority as a list of strings. Validate requires a non-empty Sources list
 * and checks each file in order, stopping at the first that is missing or not classified as IFC by
 * Utilities.ToDataFormat.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.DesignTranslator
{
    public class IFCProducerOptions : ProducerOptions
    {
        public List<Source> Sources { get; set; } = new List<Source>();

        /// <summary>
        /// Starts empty, so unless it is set to null ToJSON always writes this key, as an empty
        /// array when no priorities were added; entries are taken in list order.
        /// </summary>
        public List<ConfigUsageType> PriorityForPrimaryShapeRepresentation { get; set; } = new List<ConfigUsageType>();

        public IFCProducerOptions() : base()
        {
            this.Type = FormatType.IFC;
        }

        public IFCProducerOptions(List<Source> sources) : base()
        {
            this.Type = FormatType.IFC;
            this.Sources = sources;
        }

        public bool? WantOpeningsInHierarchy { get; set; }

        public bool? WantObjectsOutsideProject { get; set; }

        public enum ParameterImportOption
        {
            None,
            AllParameters,
            ParametersWithNonemptyValues
        }

        /// <summary>
        /// Unlike the bool flags, this is written as a string, so ParametersWithNonemptyValues is
        /// sent as "ParametersWithNonemptyValues".
        /// </summary>
        public ParameterImportOption? WantParameters { get; set; }

        public bool? WantRelationships { get; set; }

        public bool? UseAlignmentSegmentGeometry { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (this.Sources == null || this.Sources.Count == 0)
                throw new JSONSerializeException("Options must contain at least one source file.");
            json["sources"] = Utilities.ToJArray(this.Sources);

            if (this.WantOpeningsInHierarchy.HasValue)
                json["want-openings-in-hierarchy"] = this.WantOpeningsInHierarchy;

            if (this.WantObjectsOutsideProject.HasValue)
                json["want-objects-outside-project"] = this.WantObjectsOutsideProject;

            if (this.WantParameters.HasValue)
                json["want-parameters"] = this.WantParameters.ToString();

            if (this.WantRelationships.HasValue)
                json["want-relationships"] = this.WantRelationships;

            if (this.UseAlignmentSegmentGeometry.HasValue)
                json["use-alignment-segment-geometry"] = this.UseAlignmentSegmentGeometry;

            if (this.PriorityForPrimaryShapeRepresentation != null)
            {
                // Each entry is turned into its ToString text before serializing, so the array
                // holds strings rather than the values themselves.
                var options = this.PriorityForPrimaryShapeRepresentation.Select(e => e.ToString()).ToList();
                json["priority-for-primary-shape-representation"] = Utilities.ToJArray(options);
            }

            return json;
        }

        public override void Validate()
        {
            if (this.Sources == null || this.Sources.Count == 0)
                throw new ValidationException("IFCProducerOptions: property \"Sources\" is required.");

            foreach (var source in this.Sources)
            {
                if (!File.Exists(source.Name))
                    throw new ValidationException($"IFCProducerOptions: cannot find file \"{source.Name}\"");

                if (Utilities.ToDataFormat(source.Name) != FormatType.IFC)
                    throw new ValidationException($"IFCProducerOptions: file \"{source.Name}\" does not appear to be a IFC file.");
            }
        }
    }
}
