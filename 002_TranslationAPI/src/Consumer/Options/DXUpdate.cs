/*
 * Serializes the settings for the DXUpdate format, with the same keys and checks as the DX
 * consumer apart from the geometric-set conversion flag. ToJSON starts from the base JSON and adds
 * url, access-token and fulfillment-id, throwing JSONSerializeException when any is null, then
 * adds proxy-url and json-dump-path only when they are non-blank. Validate rejects blank required
 * values and a badly formed Url or ProxyUrl via Utilities.IsUrl.
 */
using Newtonsoft.Json.Linq;
using Autodesk.NativeInterop;
using static Autodesk.NativeInterop.Options;

namespace Autodesk.DesignTranslator
{
    public class DXUpdateConsumerOptions : ConsumerOptions
    {
        public DXUpdateConsumerOptions() : base()
        {
            this.Type = FormatType.DXUpdate;
        }

        public string? Url { get; set; }
  
        public string? AccessToken { get; set; }

        public string? FulfillmentID { get; set; }

        public string? ProxyUrl { get; set; }

        public string? JsonDumpPath { get; set; }

        public override JObject ToJSON()
        {
            var json = base.ToJSON();

            // Only null is rejected here; an empty string would still be written, so blank values
            // are caught in Validate instead.
            if (this.Url == null)
                throw new JSONSerializeException("URL is required for DX Update consumer.");
            json["url"] = this.Url;

            if (this.AccessToken == null)
                throw new JSONSerializeException("Access token is required for DX Update consumer.");
            json["access-token"] = this.AccessToken;

            if (this.FulfillmentID == null)
                throw new JSONSerializeException("Fulfillment ID is required for DX Update consumer.");
            json["fulfillment-id"] = this.FulfillmentID;

            if (string.IsNullOrWhiteSpace(this.ProxyUrl) == false)
                json["proxy-url"] = this.ProxyUrl;

            if (string.IsNullOrWhiteSpace(this.JsonDumpPath) == false)
                json["json-dump-path"] = this.JsonDumpPath;

            return json;
        }

        public override void Validate()
        {
            if (string.IsNullOrWhiteSpace(this.Url))
                throw new ValidationException("DXUpdateConsumerOptions: property \"Url\" is required.");
            // Runs after the blank check, so IsUrl only ever sees a non-blank Url.
            if (Utilities.IsUrl(this.Url) == false)
                throw new ValidationException("DXUpdateConsumerOptions: property \"Url\" is not a well formed url"); 
            if (string.IsNullOrWhiteSpace(this.AccessToken))
                throw new ValidationException("DXUpdateConsumerOptions: property \"AccessToken\" is required.");
            if (string.IsNullOrWhiteSpace(this.FulfillmentID))
                throw new ValidationException("DXUpdateConsumerOptions: property \"FulfillmentID\" is required.");
            // ProxyUrl is optional and is only checked for URL form when it has non-blank text.
            if (string.IsNullOrWhiteSpace(this.ProxyUrl) == false && Utilities.IsUrl(this.ProxyUrl) == false)
                throw new ValidationException("DXUpdateConsumerOptions: property \"ProxyUrl\" is not a well formed url");
        }
    }
}
