using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when translating General TTMESH files.
    /// </summary>
    public class TTMESHProducerOptions : ProducerOptions
    {

        /// <summary>
        /// Initializes TTMESH producer options.
        /// </summary>
        public TTMESHProducerOptions()
        {
            Type = FormatType.TTMESH;
        }

        /// <summary>
        /// Initializes TTMESH producer options with a list of sources.
        /// </summary>
        public TTMESHProducerOptions(List<Source> sources)
        {
            Type = FormatType.TTMESH;
            // The list is stored as given and may be null. ToJSON and Validate reject a null or
            // empty list.
            Sources = sources;
        }

        /// <summary>
        /// List of sources.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// <summary>
        /// Converts producer options to a string of Json.
        /// </summary>
        public override JObject ToJSON()
        {
            var options = base.ToJSON();

            // This repeats the check in Validate, so serializing unvalidated options still fails
            // on an empty source list.
            if (Sources == null || Sources.Count == 0)
            {
                throw new JSONSerializeException("Options must contain at least one source.");
            }

            options["sources"] = Utilities.ToJArray(Sources);

            return options;
        }

        /// Validates producer options.
        public override void Validate()
        {
            if (Sources == null || Sources.Count == 0)
            {
                throw new ValidationException("TTMESHProducerOptions: property \"Sources\" is required.");
            }

            // The first missing or non-TTMESH source throws, and the rest go unchecked.
            foreach (var source in Sources)
            {
                if (!File.Exists(source.Name))
                {
                    throw new ValidationException("TTMESHProducerOptions: cannot find file \"" + source.Name + "\"");
                }

                // The format is inferred from the file name only, after the file is known to
                // exist.
                if (Utilities.ToDataFormat(source.Name) != FormatType.TTMESH)
                {
                    throw new ValidationException("TTMESHProducerOptions: file \"" + source.Name + "\" does not appear to be an TTMESH file.");
                }
            }
        }
    }
}
