/*
 * Describes the settings of the DX producer and turns them into the JSON options object. ToJSON
 * adds url and access-token, throwing JSONSerializeException when either is null, then writes each
 * optional flag, the proxy and a custom category table only when they are set. Validate separately
 * rejects a blank Url or AccessToken and any Url or ProxyUrl that Utilities.IsUrl refuses.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;
using System.Collections.Generic;

namespace Autodesk.DesignTranslator
{
    public class DXProducerOptions : ProducerOptions
    {
        /// <summary>
        /// Defaults to false rather than null, so use-default-category-mapping-table is written as
        /// false unless the caller sets it to null or true.
        /// </summary>
        public bool? UseDefaultCategoryMappingTable { get; set; } = false;

        public DXProducerOptions() : base()
        {
            this.Type = FormatType.DX;
        }

        /// <summary>
        /// Sets only the Url; AccessToken must still be assigned before ToJSON, which throws while
        /// it is null.
        /// </summary>
        public DXProducerOptions(string url) : base()
        {
            this.Type = FormatType.DX;
            this.Url = url;
        }

        public string? Url { get; set; }

        public string? AccessToken { get; set; }

        public string? ProxyUrl { get; set; }

        public bool? WantParameters { get; set; }

        public bool? WantAssetIdAsLabel { get; set; }

        public bool? WantExplicitlyMergeLatestDelta { get; set; }

        public Dictionary<string, string>? CustomCategoryMappingTable { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            if (this.Url == null)
                throw new JSONSerializeException("URL is required for DX producer.");
            json["url"] = this.Url;

            if (this.AccessToken == null)
                throw new JSONSerializeException("Access token is required for DX producer.");
            json["access-token"] = this.AccessToken;

            // A blank proxy counts as absent and is not written.
            if (string.IsNullOrWhiteSpace(this.ProxyUrl) == false)
                json["proxy-url"] = this.ProxyUrl;

            if (this.WantParameters.HasValue)
                json["want-parameters"] = this.WantParameters;

            if (this.WantAssetIdAsLabel.HasValue)
                json["want-asset-id-as-label"] = this.WantAssetIdAsLabel;

            if (this.WantExplicitlyMergeLatestDelta.HasValue)
                json["want-explicitly-merge-latest-delta"] = this.WantExplicitlyMergeLatestDelta;

            if (this.UseDefaultCategoryMappingTable.HasValue)
                json["use-default-category-mapping-table"] = this.UseDefaultCategoryMappingTable;

            // Each dictionary pair becomes one string property of a nested object, so a pair "A"
            // to "B" is written as {"A": "B"}; an empty dictionary still writes an empty object,
            // and only null omits the key.
            if (this.CustomCategoryMappingTable != null)
            {
                var table = new JObject();
                foreach (var keyVal in this.CustomCategoryMappingTable)
                    table[keyVal.Key] = keyVal.Value;
                json["custom-category-mapping-table"] = table;
            }

            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.Url))
                throw new ValidationException("DXProducerOptions: property \"Url\" is required.");
            if (Utilities.IsUrl(this.Url) == false)
                throw new ValidationException("DXProducerOptions: property \"Url\" is not a well formed url");
            if (string.IsNullOrWhiteSpace(this.AccessToken))
                throw new ValidationException("DXProducerOptions: property \"AccessToken\" is required.");
            // ProxyUrl is optional and is checked for URL form only when it has non-blank text.
            if (string.IsNullOrWhiteSpace(this.ProxyUrl) == false && Utilities.IsUrl(this.ProxyUrl) == false)
                throw new ValidationException("DXProducerOptions: property \"ProxyUrl\" is not a well formed url");
        }
    }
}
