using Autodesk.GeometryUtilities.ConversionAPI.Exceptions;
using Autodesk.GeometryUtilities.ConversionAPI.Resources;
using Autodesk.GeometryUtilities.ConversionAPI.Internal;

namespace Autodesk.GeometryUtilities.ConversionAPI
{
    /// <summary>
    /// Captures options for Exchange operations.
    /// </summary>
    public class Exchange
    {
        /// <summary>
        /// The collection ID of the exchange.
        /// </summary>
        public string CollectionId { get; set; }

        /// <summary>
        /// The exchange ID.
        /// </summary>
        public string ExchangeId { get; set; }

        /// <summary>
        /// The access token, for protected exchanges.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// The exchange URL.
        /// </summary>
        public string Url { get { return Internal.DX.ExchangeUrl(CollectionId, ExchangeId); } }

        /// <summary>
        /// Fields are checked in order and only the first blank one is reported. Only blankness is
        /// checked, not the contents.
        /// </summary>
        internal void Validate()
        {
            if(string.IsNullOrWhiteSpace(CollectionId))
            {
                throw new ExchangeDataException("Exchange data must contain a collection id.");
            }
            else if(string.IsNullOrWhiteSpace(ExchangeId))
            {
                throw new ExchangeDataException("Exchange data must contain an exchange id.");
            }
            else if(string.IsNullOrWhiteSpace(AccessToken))
            {
                throw new ExchangeDataException("No access token given in Exchange data.");
            }
        }
    }
}
