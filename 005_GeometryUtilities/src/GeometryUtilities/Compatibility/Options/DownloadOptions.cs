/*
 * Base class for download options. Each subclass fixes the data format, the file extension and the
 * translator consumer options, while library code sets OutputFolder.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{
    using System.IO;

    public abstract class DownloadOptions
    {
        protected internal DownloadOptions(DataFormat format)
        {
            Format = format;
        }

        public DataFormat Format { get; }

        internal string OutputFolder { get; set; }

        internal abstract string FileExt { get; }

        internal abstract DesignTranslator.ConsumerOptions DesignTranslatorOptions { get; }

        /// <summary>
        /// Appends FileExt to the bare name, so "part" in "out" becomes out/part.glb when a
        /// subclass returns ".glb".
        /// </summary>
        internal virtual string MakeFilePath(string location, string filenameOnly)
        {
            return Path.Combine(location, filenameOnly + FileExt);
        }
    }
}
