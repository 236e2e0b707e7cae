/*
 * Builds the JSON options for writing Inventor files, starting from the base ToJSON output and
 * adding a required output folder plus optional version, extension data, server manifest and
 * product identifier entries. ToJSON and Validate both throw when OutputFolder is null or
 * whitespace; the other settings are written only when present.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Collections.Generic;

namespace Autodesk.DesignTranslator
{
    public class InventorFileConsumerOptions : ConsumerOptions
    {
        /// <summary>
        /// Each member carries the release year as its value, which ToJSON writes as a number, so
        /// VERSION_2023 is sent as 2023.
        /// </summary>
        public enum InventorFileVersionEnum
        {
            VERSION_2024=2024,
            VERSION_2023=2023
        }

        public InventorFileConsumerOptions() : base()
        {
            this.Type = FormatType.InventorFile;
        }
        public string? OutputFolder { get; set; }

        public InventorFileVersionEnum? InventorFileVersion { get; set; }

        public List<string> ExtensionData { get; set; } = new List<string>();

        public string? ServerManifestFile { get; set; }

        public ProductIdentifier? ProductIdentifier { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new JSONSerializeException("Output folder is required in consumer options.");
            json["output-folder"] = this.OutputFolder;

            if (this.InventorFileVersion.HasValue)
            {
                json["inventor-file-version"] = (int)this.InventorFileVersion.Value;
            }

            // ExtensionData starts as an empty list, so this key is written as an empty array
            // unless the list was set to null.
            if (this.ExtensionData != null)
            {
                json["extension-data"] = Utilities.ToJArray(this.ExtensionData);
            }

            // Only null is skipped here; an empty string is still written.
            if (this.ServerManifestFile != null)
            {
                json["server-manifest-file"] = this.ServerManifestFile;
            }

            if (this.ProductIdentifier != null)
            {
                // The identifier is flattened into a nested object of four strings, each taken
                // from the ToString text of the matching member.
                json["product-identifier"] = new JObject
                {
                    { "line-code", this.ProductIdentifier.LineCode.ToString() },
                    { "release", this.ProductIdentifier.Release.ToString() },
                    { "language", this.ProductIdentifier.Language.ToString() },
                    { "command-name", this.ProductIdentifier.CommandName.ToString() }
                };
            }

            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.OutputFolder))
                throw new ValidationException("InventorFileConsumerOptions: property \"OutputFolder\" is required.");
        }
    }
}
