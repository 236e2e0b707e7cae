/*
 * Describes the connector and host environment attached to a metrics session; each marked property
 * is serialized by Json.NET.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BaseRevitConnector.TestHarness.MetricsCollector
{
    public class Context
    {
        [JsonProperty]
        public string ConnectorName { get; set; }
        [JsonProperty]
        public string ConnectorVersion { get; set; }
        [JsonProperty]
        public string HostApplicationName { get; set; }
        [JsonProperty]
        public string HostApplicationVersion { get; set; }
        [JsonProperty]
        public string NetRuntime { get; set; }
        /// <summary>
        /// Metadata is null unless a caller assigns a dictionary.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, string> Metadata { get; set; }
    }
}
