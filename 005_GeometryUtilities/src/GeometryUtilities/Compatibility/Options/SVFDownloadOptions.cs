/*
 * Selects SVF for a download: ".svf" files, new SVF consumer options carrying the output folder on
 * each read, and an output path nested under the exchange's own folder.
 */
namespace Autodesk.GeometryUtilities.DX.Options
{
    using System.IO;

    public class SVFDownloadOptions : DownloadOptions
    {
        public SVFDownloadOptions() : base(DataFormat.SVF)
        {
        }

        internal override string FileExt => ".svf";

        internal override DesignTranslator.ConsumerOptions DesignTranslatorOptions =>
            new DesignTranslator.SVFConsumerOptions()
            {
                OutputFolder = OutputFolder
            };

        // The translator writes the SVF of an exchange to <folder>/<exchange id>/1/ (see Client.DownloadWholeExchangeAsSVF).
        internal override string MakeFilePath(string location, string filenameOnly)
        {
            // Example: location "out" and name "e1" give out/e1/1/e1.svf, with the platform's
            // separator; the name serves as both folder and file stem.
            return Path.Combine(location, filenameOnly, "1", filenameOnly + FileExt);
        }
    }
}
