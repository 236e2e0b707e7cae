/*
 * Declares the async request and response contract for creating, updating, loading and validating
 * data exchanges, with each operation using its own request and response types.
 */
using System.Threading.Tasks;

namespace DataExchangeRevitConnector.TestHarness
{
    public interface IGenericContract
    {
        Task<CreateDataExchangeResponse> CreateDataExchange(CreateDataExchangeRequest request);
        Task<UpdateExchangeResponse> UpdateExchange(UpdateExchangeRequest request);
        Task<LoadDataExchangeResponse> LoadDataExchange(LoadDataExchangeRequest request);
        Task<ValidateExchangeResponse> ValidateExchange(ValidateExchangeRequest request);
    }

}
