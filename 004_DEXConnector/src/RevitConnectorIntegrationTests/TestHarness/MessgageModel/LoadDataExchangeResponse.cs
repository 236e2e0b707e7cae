/*
 * Message models for the harness's load, update and validate steps. The load response returns the
 * name, the ids and the loaded ExchangeItem. The update request carries a name plus lists of
 * update and verification entries, and the update response returns the resulting ExchangeItem. The
 * validate request carries a result flag, test metadata (test name, run id and test id), the ids,
 * the item and the verifications. The validate response's Result starts as true, so it reports
 * success unless something sets it to false.
 */
using System.Collections.Generic;
using TestHarness.SignalR.Contracts.Models;

namespace DataExchangeRevitConnector.TestHarness
{
    public class LoadDataExchangeResponse : HarnessResponse
    {
        public string? Name { get; set; }
        public string? ExchangeID { get; set; }
        public string? CollectionID { get; set; }

        public Autodesk.DataExchange.Core.ExchangeItem? ExchangeItem { get; set; }

    }

    public class TestMetadata
    {
        public string? TestName { get; set; }
        public string? RunId { get; set; }
        public string? TestId { get; set; }
    }

    public class UpdateExchangeRequest : HarnessRequest
    {
        public string? Name{ get; set; }
        public List<string>? Verifications { get; set; }
        public List<string>? Update { get; set; }
    }
    public class UpdateExchangeResponse : HarnessResponse
    {
        public Autodesk.DataExchange.Core.ExchangeItem? ExchangeItem { get; set; }

    }

    public class ValidateExchangeRequest : HarnessRequest
    {
        public bool Result { get; set; }
        public TestMetadata? TestMetadata { get; set; }
        public string? ExchangeID { get; set; }
        public string? CollectionID { get; set; }

        public Autodesk.DataExchange.Core.ExchangeItem? ExchangeItem { get; set; }
        public List<string>? Verifications { get; set; }
    }
    
    public class ValidateExchangeResponse : HarnessResponse
    {
        public bool Result { get; set; } = true;
    }
}
