/*
 * Picks a temporary log path only when the client logger is at Debug level. On Dispose it copies
 * that file's lines into the client logger and deletes the file.
 */
namespace Autodesk.GeometryUtilities.Internal
{
    using System;
    using System.IO;

    using Autodesk.GeometryUtilities.SDK;

    // Collects a temporary translation log file and forwards its lines to the client logger
    internal class TranslationLogger : IDisposable
    {
        public TranslationLogger(ClientLogger logger)
        {
            Logger = logger;

            if (logger.Level == LogLevel.Debug)
            {
                // The GUID name keeps log paths from colliding. The file is not created here, so
                // IsLogging only means that a path was chosen.
                LogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
            }
        }

        public ClientLogger Logger { get; }

        public string LogFile { get; }

        public bool IsLogging => !string.IsNullOrEmpty(LogFile);

        public void Dispose()
        {
            // Does nothing when no path was set or when nothing created the file.
            if (!string.IsNullOrEmpty(LogFile) && File.Exists(LogFile))
            {
                string filename = Path.GetFileName(LogFile);
                Logger.Log(LogLevel.Debug, $"EXCHANGER_LOG: " + filename);
                using (var rd = new StreamReader(LogFile))
                {
                    string line;
                    while ((line = rd.ReadLine()) != null)
                    {
                        Logger.Log(LogLevel.Debug, $"    " + line);
                    }
                }
                // The file is deleted only after the reader has been closed.
                File.Delete(LogFile);
            }
        }
    }
}
