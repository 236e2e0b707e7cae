/*
 * Test harness request asking the connector to create a data exchange, giving its name, folder,
 * project and hub ids, a test field and a list of verifications.
 */
using System.Collections.Generic;
using TestHarness.SignalR.Contracts.Models;

namespace DataExchangeRevitConnector.TestHarness
{
    public class CreateDataExchangeRequest: HarnessRequest
    {
        public string? Name { get; set; }
        public string? FolderID { get; set; }
        public string? ProjectID { get; set; }
        public string? HubID { get; set; }
        public string? TestField { get; set; }
        public List<string>? Verifications { get; set; }
    }
}
