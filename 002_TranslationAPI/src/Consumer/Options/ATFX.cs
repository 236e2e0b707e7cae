/*
 * Describes the settings for writing ATFX output and turns them into a JSON object, adding its own
 * keys to whatever the base ConsumerOptions.ToJSON returns. OutputFolder is the one required
 * setting: ToJSON and Validate both reject it when it is null or whitespace, each with its own
 * exception type, and every other setting is written only when present.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Collections.Generic;

namespace Autodesk.DesignTranslator
{
    public class ATFXConsumerOptions : ConsumerOptions
    {
        public List<string> SupportedExtensions { get; set; } = new List<string>();

        public ATFXConsumerOptions() : base()
        {
            this.Type = FormatType.ATFX;
        }

        public string? OutputFolder { get; set; }

        public uint? SaveThirdPartyDataByATFVersion { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new JSONSerializeException("Output folder is required in consumer options.");
            json["output-folder"] = this.OutputFolder;

            // SupportedExtensions starts as an empty list, so unless it is set to null this key is
            // always written, as an empty array when nothing was added.
            if (this.SupportedExtensions != null)
            {
                json["supported-extensions"] = Utilities.ToJArray(this.SupportedExtensions);
            }

            if (this.SaveThirdPartyDataByATFVersion.HasValue)
            {
                json["save-third-party-by-atf-version"] = this.SaveThirdPartyDataByATFVersion;
            }


            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new ValidationException("ATFXConsumerOptions: property \"OutputFolder\" is required.");            
        }
    }
}
