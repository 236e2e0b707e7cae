using System;
using System.IO;

using Logger = Autodesk.NativeInterop.Logger;

namespace Autodesk.GeometryToolkit
{
    /// <summary>
    /// This is a utility class for dealing with the fact that sometimes logging is setup for you (logging to a file) and others have to set it up.
    /// The JSON based APIs don't let us override log file location, so we're using standard temporary files for those cases and this class implements
    /// the handling of that process.
    /// </summary>
    public class ToolkitLogger : IDisposable
    {
        public ToolkitLogger(Logger logger)
        {
            Logger = logger;
            // LogFile is only set at level All; otherwise IsLogging is false and Dispose does
            // nothing.
            if (logger.LogLevel == Logger.Level.All)
                LogFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".log");
        }

        public Logger Logger { get; }
        public string LogFile { get; }
        public bool IsLogging { get => !string.IsNullOrEmpty(LogFile); }

        public void Dispose()
        {
            // if tool dll is stripping the log file out, bring the log file text back into the incoming logging framework
            if (!string.IsNullOrEmpty(LogFile) && File.Exists(LogFile))
            {
                string fileName = Path.GetFileName(LogFile);
                Logger.Log(Logger.Level.All, "Toolkit_LOG: " + fileName, null);
                using (StreamReader logReader = new StreamReader(LogFile))
                {
                    string line;
                    while ((line = logReader.ReadLine()) != null)
                        Logger.Log(Logger.Level.All, "    " + line, null);
                }
                // Deleted only after the using block has closed the reader, so the temporary file
                // is not still held open.
                File.Delete(LogFile);
            }
        }
    }
}
