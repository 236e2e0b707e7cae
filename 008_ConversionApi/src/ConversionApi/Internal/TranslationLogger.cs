using System;
using System.IO;

namespace Autodesk.GeometryUtilities.ConversionAPI.Internal
{
    /// <summary>
    /// A IDisposable class used for tracing the exchange library into a temporary
    /// log file. When disposed, the log file content is written to the logger and
    /// the file is deleted.
    /// </summary>
    internal class TranslationLogger : IDisposable
    {
        public TranslationLogger(Logger logger)
        {
            Logger = logger;
            // A path is chosen only at Debug level with a real target. Otherwise LogFile stays
            // null, IsLogging is false and Dispose does nothing.
            if (logger.LogLevel == Logger.Level.Debug && logger.LogTarget != Logger.Target.None)
                LogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".log");
        }
        public Logger Logger { get; }
        public string LogFile { get; }
        public bool IsLogging => !string.IsNullOrEmpty(LogFile);
        public void Dispose()
        {
            if (!string.IsNullOrEmpty(LogFile) && File.Exists(LogFile))
            {
                var filename = Path.GetFileName(LogFile);
                Logger.Log(Logger.Level.Debug, $"EXCHANGER_LOG: {filename}");
                using (var reader = new StreamReader(LogFile))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        Logger.Log(Logger.Level.Debug, $"    {line}");
                    }
                }
                // Runs after the reader is closed, since deleting a file that is still open can
                // fail on Windows.
                File.Delete(LogFile);
            }
        }
    }
}
