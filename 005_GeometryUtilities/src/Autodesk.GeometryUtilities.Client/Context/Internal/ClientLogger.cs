/*
 * Writes log lines to the console or to a text file, dropping messages below the configured Level.
 * A message logged with an exception first records the whole exception chain at Error level, then
 * the message itself. File writes from every instance are serialized through one static writer
 * lock.
 */
using Autodesk.GeometryUtilities.SDK;

namespace Autodesk.GeometryUtilities.Internal;

/// <summary>
/// Internal use only
/// </summary>
internal class ClientLogger
{
    /// <summary>
    /// Log level
    /// </summary>
    public LogLevel Level { get; set; } = LogLevel.Info;
    /// <summary>
    /// Log target
    /// </summary>
    public LogTarget Target { get; set; }

    public string LogFile { get; set; }

    public void Log(LogLevel level, string message, Exception exception = null)
    {
        // The exception chain is written before the message, so in the log the message follows its
        // stack traces.
        LogException(exception);
        InnerLog(level, message);
    }

    /// <summary>
    /// Walks InnerException recursively, writing each message and stack trace at Error level
    /// whatever level was passed to Log.
    /// </summary>
    private void LogException(Exception exception)
    {
        if (exception != null)
        {

            InnerLog(LogLevel.Error, exception.Message);
            if (exception.StackTrace != null)
            {
                InnerLog(LogLevel.Error, exception.StackTrace);
            }
            LogException(exception.InnerException);
        }
    }

    private void InnerLog(LogLevel level, string message)
    {
        // Compares enum values, so only levels ordered at or above Level are written.
        if (level.CompareTo(Level) >= 0)
        {
            // Any other Target, or a blank LogFile, writes nothing.
            if (Target == LogTarget.Console)
            {
                Console.WriteLine($"[{DateTime.Now}] [{level}] " + message);
            }
            else if (Target == LogTarget.File && !string.IsNullOrWhiteSpace(LogFile))
            {
                var timeout = 10000;
                try
                {
                    // Waits up to 10 seconds for the static lock shared by all loggers, so
                    // concurrent writers do not interleave lines.
                    _locker.AcquireWriterLock(timeout);
                    // A header line is written only when the file is first created.
                    if (!File.Exists(LogFile))
                    {
                        using (StreamWriter sw = File.CreateText(LogFile))
                        {
                            sw.WriteLine("Geometry Utilities Client Log File");
                        }
                    }

                    using (StreamWriter sw = File.AppendText(LogFile))
                    {
                        sw.WriteLine($"[{DateTime.Now}] [{level}] " + message);
                    }
                }
                catch (Exception)
                {
                    // Any failure while writing falls back to this console notice, and the
                    // original message is not written.
                    Console.WriteLine($"[{DateTime.Now}] [{LogLevel.Error}] " + "Cannot access log file");
                }
                finally
                {
                    _locker.ReleaseWriterLock();
                }
            }
        }
    }

    private static System.Threading.ReaderWriterLock _locker = new System.Threading.ReaderWriterLock();
}
