using Autodesk.GeometryUtilities.Config;
using Autodesk.GeometryUtilities.Resources;
using Autodesk.GeometryUtilities.SDK;
using System.Net.Http;
using System.Net.Http.Headers;

using Autodesk.GeometryUtilities.Internal;


namespace Autodesk.GeometryUtilities.Internal
{
    /// <summary>
    /// Plain data filled by DataExchangeApiClient. Project and Folder hold URNs taken from exchange
    /// attributes, not plain IDs.
    /// </summary>
    internal class ExchangeInfo : Autodesk.GeometryUtilities.DX.IExchangeInfo
    {
        /// <summary>
        /// Name of the exchange.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ID of the exchange.
        /// </summary>
        public string Id { get; set; } // Note that "Id" is actually the exchange Id.
        /// <summary>
        /// URN of the exchange file.
        /// </summary>
        public string Urn { get; set; }
        /// <summary>
        /// Collection ID of the exchange.
        /// </summary>
        public string Collection { get; set; }
        /// <summary>
        /// URN of the Project.
        /// </summary>
        public string Project { get; set; }  // Note that "Project" is exchangeFileProjectUrn
        /// <summary>
        /// URN of the Folder.
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// Returns an exchange's full URL.
        /// </summary>
        public string FullUrl
        {
            // Computed on every read from Collection and Id, so it follows any later change to
            // either.
            get { return LibConfig.ExchangeEndpoint(Collection, Id); }
        }
    }
}
