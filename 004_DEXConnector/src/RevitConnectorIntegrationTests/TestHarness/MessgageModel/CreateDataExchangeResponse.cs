/*
 * Holds the folder location details (hub id, region, project and folder URNs) and a harness
 * response that returns the ids of the newly created exchange and its collection.
 */
using TestHarness.SignalR.Contracts.Models;

namespace DataExchangeRevitConnector.TestHarness
{
    public class SetFolderDetails
    {
        public string? HubId { get; set; }
        public string? Region { get; set; }
        public string? ProjectUrn { get; set; }
        public string? FolderUrn { get; set; }

    }
    public class CreateDataExchangeResponse : HarnessResponse
    {
        public string? ExchangeID { get; set; }
        public string? CollectionID { get; set; }
    }
}
