using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{
    /// <summary>
    /// Represents options available when reading an XML files.
    /// </summary>
    internal class XMLProducerOptions : ProducerOptions
    {
        /// <summary>
        /// Initializes XML producer options.
        /// </summary>
        public XMLProducerOptions()
        {
            // The format type is fixed so that base.ToJSON labels the sources as XML.
            Type = FormatType.XML;
        }

        /// <summary>
        /// Initializes XML producer options with a list of sources.
        /// </summary>
        public XMLProducerOptions(List<Source> sources)
        {
            Type = FormatType.XML;
            // The list is stored as given and may be null. ToJSON and Validate reject a null or
            // empty list.
            Sources = sources;
        }

        /// <summary>
        /// List of sources.
        /// </summary>
        public List<Source> Sources { get; set; } = new List<Source>();

        /// Restore insecure (un-encrypted) asm files (default false)
        public bool? WantRestoreInsecureASMFiles { get; set; }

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

            // When unset, the key is omitted and the translator keeps its default of false.
            if (WantRestoreInsecureASMFiles != null)
            {
                options["want-restore-insecure-asm-files"] = WantRestoreInsecureASMFiles;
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
                throw new ValidationException("XMLProducerOptions: property \"Sources\" is required.");
            }

            // The first missing or unreadable source throws, and the rest go unchecked.
            foreach (var source in Sources)
            {
                if (!File.Exists(source.Name))
                {
                    throw new ValidationException("XMLProducerOptions: cannot find file \"" + source.Name + "\"");
                }

                // The format is inferred from the file name only, after the file is known to
                // exist.
                if (Utilities.ToDataFormat(source.Name) != FormatType.XML)
                {
                    throw new ValidationException("XMLProducerOptions: file \"" + source.Name + "\" does not appear to be a readable XML file.");
                }
            }
        }
    }
}
