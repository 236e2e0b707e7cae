/*
 * Declares a client that fetches an exchange as a string in a chosen format, and uploads or
 * updates one from an input file.
 */
namespace Autodesk.GeometryUtilities.DX
{
    public interface IExchangeClient
    {
        IExchangeContext Context { get; }

        /// <summary>
        /// With no arguments the download uses STEP; the next overload takes full download options
        /// instead.
        /// </summary>
        string GetExchange(DataFormat format = DataFormat.STEP);
        string GetExchange(Options.DownloadOptions options);

        string PutExchange(string inputFile, string fulfillmentID = null);
        string PutExchange(string inputFile, Options.UploadOptions options, string fulfillmentID = null);

        string UpdateExchange(string inputFile, string fulfillmentID = null);
        string UpdateExchange(string inputFile, Options.UploadOptions options, string fulfillmentID = null);
    }
}
