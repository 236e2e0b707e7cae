using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{

    /// <summary>
    /// Represents options available when translating USD files.
    /// </summary>
    public class USDProducerOptions : ProducerOptions
    {

        /// <summary>
        /// Initializes USD producer options.
        /// </summary>
        public USDProducerOptions()
        {
            // The format type is fixed so that base.ToJSON labels the sources as USD.
            Type = FormatType.USD;
        }

        /// <summary>
        /// Initializes USD producer options with a list of sources.
        /// </summary>
        public USDProducerOptions(List<Source> sources)
        {
            Type = FormatType.USD;
            // The list is stored as given and may be null. ToJSON and Validate reject a null or
            // empty list.
            Sources = sources;
        }

        /// <summary>
        /// List of sources.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// <summary>
        /// Produce geometry file(s) for the components (nested files)?
        /// </summary>
        public bool? ProduceFileForComponent { get; set; }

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
                throw new JSONSerializeException("Options must contain at least one source file.");
            }

            options["sources"] = Utilities.ToJArray(Sources);

            if (ProduceFileForComponent != null)
            {
                // The JSON key says "for-each-component", but the property name does not.
                options["produce-file-for-each-component"] = ProduceFileForComponent;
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
                throw new ValidationException("USDProducerOptions: property \"Sources\" is required.");
            }

            // The first missing or non-USD source throws, and the rest go unchecked.
            foreach (var source in Sources)
            {
                if (!File.Exists(source.Name))
                {
                    throw new ValidationException("USDProducerOptions: cannot find file \"" + source.Name + "\"");
                }

                // The format is inferred from the file name only, after the file is known to
                // exist.
                if (Utilities.ToDataFormat(source.Name) != FormatType.USD)
                {
                    throw new ValidationException("USDProducerOptions: file \"" + source.Name + "\" does not appear to be a usd file.");
                }
            }
        }
    }
}
