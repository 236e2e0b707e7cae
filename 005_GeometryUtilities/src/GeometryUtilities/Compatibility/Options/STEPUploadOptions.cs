/*
 * Marks an upload as STEP; each read of the translator options builds new, default STEP producer
 * options.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{
    public class STEPUploadOptions : UploadOptions
    {
        public STEPUploadOptions() : base(DataFormat.STEP)
        {
        }

        internal override DesignTranslator.ProducerOptions DesignTranslatorOptions => new DesignTranslator.STEPProducerOptions();
    }
}
