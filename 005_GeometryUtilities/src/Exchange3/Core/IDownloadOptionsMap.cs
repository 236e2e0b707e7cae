/*
 * Holds one set of download options per data format, through an indexer.
 */
namespace Autodesk.GeometryUtilities.DX
{
    public interface IDownloadOptionsMap
    {
        public Options.DownloadOptions this[DataFormat dataFormat]
        {
            get; set;
        }
    }
}
