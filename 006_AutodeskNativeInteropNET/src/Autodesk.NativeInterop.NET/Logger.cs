/*
 * Writes timestamped, level-tagged lines either to the console or appended to a file, and drops
 * anything below the configured LogLevel. Log first walks the exception and its inner exceptions,
 * then logs the message, and every line passes through InnerLog, which does both the filtering and
 * the output. File writes are serialized by one static lock shared by every Logger instance.
 */
namespace Autodesk.NativeInterop
{
    public class Logger
    {
        /// <summary>
        /// Filtering compares these by numeric order, so Debug &lt; Info &lt; Warning &lt; Error;
        /// All, INFO and ERROR are aliases that carry the same values.
        /// </summary>
        public enum Level
        {
            Debug,
            Info,
            Warning,
            Error,
            All = Debug,
            INFO = Info,
            ERROR = Error
        }
        public enum Target
        {
            None,
            Console,
            File
        }
        public Level LogLevel { get; set; }
        public Target LogTarget { get; set; }
        /// <summary>
        /// With Target.File, a null or blank path means nothing is written at all.
        /// </summary>
        public string? LogFile { get; set; } = null;

        private const int _lockTimeout = 10000; //10 seconds
        private static readonly ReaderWriterLock _locker = new();

        public void Log(Level level, string message, Exception? exception = null)
        {
            // Exception lines come before the message itself; they are logged at Error, the
            // highest level, so they pass the filter for any defined LogLevel.
            LogException(exception);
            InnerLog(level, message);
        }

        private void LogException(Exception? exception)
        {
            if (exception is not null)
            {
                InnerLog(Level.Error, exception.Message);
                if (exception.StackTrace is not null)
                    InnerLog(Level.Error, exception.StackTrace);
                // Recursion stops when InnerException is null, so a chain of three exceptions
                // yields up to six lines: one message and one stack trace for each.
                LogException(exception.InnerException);
            }
        }

        private void InnerLog(Level level, string message)
        {
            // Example: with LogLevel Warning, an Info entry compares below it and is dropped,
            // while Warning and Error entries are written.
            if (level.CompareTo(LogLevel) >= 0)
            {
                if (LogTarget == Target.Console)
                {
                    Console.WriteLine($"[{DateTime.Now}] [{level}] " + message );
                }
                else if (LogTarget == Target.File && !string.IsNullOrWhiteSpace(LogFile)) //log file must be provided
                {
                    try
                    {
                        _locker.AcquireWriterLock(_lockTimeout);
                        if (!File.Exists(LogFile))
                        {
                            using StreamWriter w = File.CreateText(LogFile);
                            w.WriteLine("Geometry Utilities Client Log File");
                        }

                        using StreamWriter writer = File.AppendText(LogFile);
                        writer.WriteLine($"[{DateTime.Now}] [{level}] " + message);
                        
                    }
                    catch (Exception)
                    {
                        // On any I/O failure the entry itself is lost and only this fixed console
                        // line appears.
                        Console.WriteLine($"[{DateTime.Now}] [Error] Cannot access log file");
                    }
                    finally
                    {
                        _locker.ReleaseWriterLock();
                    }
                }
            }
        }
    }
}
