/*
 * Supplies a fixed list of eighteen performance test names, nine for creating exchanges and nine
 * for loading them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BaseRevitConnector.TestHarness.MetricsCollector
{
    public class TestData
    {
        /// <summary>
        /// The setter is public, so callers may replace the list or change its contents after
        /// construction.
        /// </summary>
        public List<string> TestNames { get; set; }
        /// <summary>
        /// A new list is built for each instance, so two TestData objects never share one.
        /// </summary>
        public TestData()
        {
            // Every name begins with "RevitConnector-STG-PerformanceTest-", followed by
            // CreateExchange or LoadExchange and a model label. The labels are kept verbatim,
            // including spaces and braces, so a lookup by ordinary string equality needs the exact
            // text.
            TestNames = new List<string>()
            {
                "RevitConnector-STG-PerformanceTest-CreateExchange-rstadvancedsampleproject-969",
                "RevitConnector-STG-PerformanceTest-CreateExchange-Snowdon Towers Sample Architectural - 1365 objects",
                "RevitConnector-STG-PerformanceTest-CreateExchange-racadvancedsampleproject - 6075",
                "RevitConnector-STG-PerformanceTest-CreateExchange-EF0683_Architektur_2 - 10882 elements",
                "RevitConnector-STG-PerformanceTest-CreateExchange-Mill Building - 10890",
                "RevitConnector-STG-PerformanceTest-CreateExchange-P75_LTU Housing - MEP_27289_objects",
                "RevitConnector-STG-PerformanceTest-CreateExchange-4081 - 110 Queen Street - Arch_2023_30K elem-37768",
                "RevitConnector-STG-PerformanceTest-CreateExchange-Bratalio Logistiikkakeskus Hyvinkaa - Paarakennus HVAC",
                "RevitConnector-STG-PerformanceTest-CreateExchange-P99_ef0683_Struktur_detached-74186",
                "RevitConnector-STG-PerformanceTest-LoadExchange-rstadvancedsampleproject-Ex2-969Elements",
                "RevitConnector-STG-PerformanceTest-LoadExchange-snowdon arch walls - 1365 objects",
                "RevitConnector-STG-PerformanceTest-LoadExchange-Real Estate Building-6075",
                "RevitConnector-STG-PerformanceTest-LoadExchange-EF_Arkitekture - 10882 elements",
                "RevitConnector-STG-PerformanceTest-LoadExchange-Mill Building - 10890",
                "RevitConnector-STG-PerformanceTest-LoadExchange-COORD - MECH-PIPE_27289_objects",
              "RevitConnector-STG-PerformanceTest-LoadExchange-{3D - parrela}-37768",
                "RevitConnector-STG-PerformanceTest-LoadExchange-Bratalio Logistiikkakeskus Data Exchange",
                "RevitConnector-STG-PerformanceTest-LoadExchange-P99_struktur_DataExchange"
            };
        
        }

    }
}
