/*
 * Holds one named performance measurement, with its duration and count, as a Json.NET-serializable
 * record.
 */
using Newtonsoft.Json;

namespace BaseRevitConnector.TestHarness.MetricsCollector
{
    public class PerformanceMetric
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public double Duration { get; set; }

        [JsonProperty]
        public int Count { get; set; }
    }
}
