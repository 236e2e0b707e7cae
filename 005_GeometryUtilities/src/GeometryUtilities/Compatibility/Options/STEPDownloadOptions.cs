/*
 * Selects STEP for a download: output files take ".stp" and the translator gets STEP consumer
 * options.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{

    public class STEPDownloadOptions : DownloadOptions
    {
        public STEPDownloadOptions() : base(DataFormat.STEP)
        {
        }

        internal override string FileExt => ".stp";

        /// <summary>
        /// Built anew on every read, so it copies OutputFolder's value at that moment.
        /// </summary>
        internal override DesignTranslator.ConsumerOptions DesignTranslatorOptions =>
            new DesignTranslator.STEPConsumerOptions()
            {
                OutputFolder = OutputFolder
            };
    }
}
