/*
 * Test harness request to load an existing exchange, identified by its URN, exchange and
 * collection ids and project URN, with a list of verifications.
 */
using System.Collections.Generic;
using TestHarness.SignalR.Contracts.Models;

namespace DataExchangeRevitConnector.TestHarness
{
    public class LoadDataExchangeRequest : HarnessRequest
    {
        public string? ExchangeUrn { get; set; }

        public string? ExchangeID { get; set; }

        public string? CollectionID { get; set; }

        public List<string>? Verifications { get; set; }
        public string? ProjectURN { get; set; }
    }
}
