/*
 * Records one metrics session for JSON output: an id, status, operation, error and warning maps,
 * the Context, a timestamp and a list of PerformanceMetric entries.
 */
using System;
using System.Collections.Generic;
using Autodesk.DataExchange.Core.Models;
using Newtonsoft.Json;

namespace BaseRevitConnector.TestHarness.MetricsCollector
{
    public class Session
    {
        [JsonProperty]
        public string ID { get; set; }

        [JsonProperty]
        public string Status { get; set; }

        [JsonProperty]
        public string Operation { get; set; }

        [JsonProperty]
        public Dictionary<string, string> Errors { get; set; }

        [JsonProperty]
        public Dictionary<string, string> Warnings { get; set; }

        [JsonProperty]
        public Context Context { get; set; }

        [JsonProperty]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Only this collection starts out initialized, so metrics can be added directly; the
        /// dictionaries and Context stay null until they are set.
        /// </summary>
        [JsonProperty]
        public List<PerformanceMetric> PerformanceMetrics { get; set; } = new List<PerformanceMetric>();
    }
}
