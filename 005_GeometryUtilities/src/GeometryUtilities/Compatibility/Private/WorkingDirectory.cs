namespace Autodesk.GeometryUtilities.Internal
{
    using System;
    using System.IO;

    using Autodesk.GeometryUtilities.Config;
    using Autodesk.GeometryUtilities.Resources;
    using Autodesk.GeometryUtilities.SDK;

    // Disposable class for creating a temp working directory. When this object is disposed, the directory
    // and its contents (if any) are recursively deleted.
    internal class WorkingDirectory : IDisposable
    {
        private readonly Context context;

        /// <summary>
        /// Creates the output folder, a new temp working folder and the Brep folder; Dispose
        /// deletes only the temp working folder.
        /// </summary>
        public WorkingDirectory(Context context)
        {
            this.context = context;

            // Wait to set up the logging path until the output dir is known
            if (GeomUtilsLogger.LogTarget == LogTarget.File && GeomUtilsLogger.LogFile == null)
            {
                // An explicitly set LogFile or a non-file target is left alone.
                GeomUtilsLogger.LogFile = Path.Combine(context.OutputDirectory, "GeomUtilsLog.txt");
            }

            Directory.CreateDirectory(context.OutputDirectory);

            // Create the temp folder and BREP folder
            context.WorkingDirectory = GetTempFolderName();
            Directory.CreateDirectory(context.WorkingDirectory);
            Directory.CreateDirectory(context.BrepDirectory);
            GeomUtilsLogger.Log(LogLevel.Debug, string.Format(LogMessages.ClientDirOKWriting, context.BrepDirectory));
        }

        // Tries to delete the recursive structure starting at tempFolderName (we don't report failure to user)
        public void Dispose()
        {
            try
            {
                if (Directory.Exists(context.WorkingDirectory))
                {
                    Directory.Delete(context.WorkingDirectory, recursive: true);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown, so disposal does not replace an exception
                // already leaving a using block.
                GeomUtilsLogger.Log(LogLevel.Error, string.Format(ErrorMessages.DeleteTempFoldersFailed, ex.Message));
            }
        }

        private string GetTempFolderName()
        {
            string tempFolder = Path.GetTempPath();  // NOTE: Path.GetTempPath() is always fully qualified, does not need to exist.
                                                     // Try to generate a unique name (we got caught in an endless loop at one point
                                                     // when we didn't check)
            while (true)
            {
                // A name already in use is retried; the loop ends only once an unused path is
                // found.
                string name = Path.Combine(tempFolder, Path.GetRandomFileName());
                if (!Directory.Exists(name))
                {
                    return name;
                }
            }
        }
    }
}
