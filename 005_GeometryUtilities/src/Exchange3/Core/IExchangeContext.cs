/*
 * Extends the shared conversion context with exchange flags, upload and download options kept per
 * data format, and details of the exchange itself.
 */
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.DX
{
    public interface IExchangeContext : IContext
    {
        public bool WantParameters { get; set; }
        public bool WantAssetIdAsLabel { get; set; }
        public IDownloadOptionsMap DownloadOptions { get; }
        public IUploadOptionsMap UploadOptions { get; }
        public IExchangeInfo Exchange { get; }
    }
}
