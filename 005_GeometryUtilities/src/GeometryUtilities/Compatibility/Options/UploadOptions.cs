/*
 * Base of upload options: the format is fixed at construction, and each subclass supplies its
 * translator producer options.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{
    public abstract class UploadOptions
    {
        protected internal UploadOptions(DataFormat format)
        {
            Format = format;
        }

        public DataFormat Format { get; }

        internal abstract DesignTranslator.ProducerOptions DesignTranslatorOptions { get; }
    }
}
