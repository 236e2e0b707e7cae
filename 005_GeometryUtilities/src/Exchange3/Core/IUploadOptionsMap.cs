/*
 * Holds upload options for each data format, read and replaced through an indexer.
 */
namespace Autodesk.GeometryUtilities.DX
{
    public interface IUploadOptionsMap
    {
        public Options.UploadOptions this[DataFormat dataFormat]
        {
            get; set;
        }
    }
}
