/*
 * Holds the list of ATFX source files to read and serializes it under the sources key of the base
 * JSON. Both ToJSON and Validate reject a null or empty list; Validate also walks every source in
 * order and throws at the first one that is not an existing file or that Utilities.ToDataFormat
 * does not classify as ATFX.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Collections.Generic;
using System.IO;

namespace Autodesk.DesignTranslator
{
    public class ATFXProducerOptions : ProducerOptions
    {
        public List<Source> Sources { get; set; } = new List<Source>();

        public ATFXProducerOptions()
            : base()
        {
            this.Type = FormatType.ATFX;
        }

        /// <summary>
        /// Stores the caller's list itself, replacing the default empty list; passing null leaves
        /// Sources null, which ToJSON and Validate both reject.
        /// </summary>
        public ATFXProducerOptions(List<Source> sources) : base()
        {
            this.Type = FormatType.ATFX;
            this.Sources = sources;
        }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (this.Sources == null || this.Sources.Count == 0)
                throw new JSONSerializeException("Options must contain at least one source.");
            json["sources"] = Utilities.ToJArray(this.Sources);

            return json;
        }

        public override void Validate()
        {
            if (this.Sources == null || this.Sources.Count == 0)
                throw new ValidationException("ATFXProducerOptions: property \"Sources\" is required.");

            foreach (var source in this.Sources)
            {
                if (!File.Exists(source.Name))
                    throw new ValidationException($"ATFXProducerOptions: cannot find file \"{source.Name}\"");

                if (Utilities.ToDataFormat(source.Name) != FormatType.ATFX)
                    throw new ValidationException($"ATFXProducerOptions: file \"{source.Name}\" does not appear to be a ATFX (.atfxz) file.");
            }
        }
    }
}
