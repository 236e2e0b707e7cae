using System;
using System.IO;
using System.Threading;

namespace Autodesk.GeometryUtilities.ConversionAPI;

/// <summary>
/// Messages at or above LogLevel go to the console or to LogFile; Target.None, or File without a
/// usable LogFile name, writes nothing.
/// </summary>
public class Logger
{
    public enum Level
    {
        /// <summary>
        ///   Debug logging with all messages being logged.
        /// </summary>
        Debug = 0,
        /// <summary>
        ///   Info logging with informational, warning, and error messages being logged.
        /// </summary>
        Info = 1,
        /// <summary>
        ///   Warning logging with warning and error messages being logged.
        /// </summary>
        Warning = 2,
        /// <summary>
        ///   Error logging with just the error messages being logged.
        /// </summary>
        Error = 3
    }

    public enum Target
    {
        /// <summary>
        ///   No logging.
        /// </summary>
        None = 0,
        /// <summary>
        ///   Log to the console.
        /// </summary>
        Console = 1,
        /// <summary>
        ///   Log to a file. The file name is specified by the LogFile property. When the file exceeds a certain size,
        ///   it will be renamed and a new file will be created.
        /// </summary>
        File = 2
    }

    /// <summary>
    ///   The level of logging to be performed.
    /// </summary>
    public Level LogLevel { get; set; }
    
    /// <summary>
    ///   The target of the log output.
    /// </summary>
    public Target LogTarget { get; set; }
    
    /// <summary>
    ///   The file name of the log file if the LogTarget is File. When the file exceeds a certain size,
    ///   it will be renamed and a new file will be created.
    /// </summary>
    public string? LogFile { get; set; }

    /// <summary>
    /// Static, so every Logger instance serializes its file writes through this one lock, whichever
    /// file it uses.
    /// </summary>
    private static readonly ReaderWriterLock _locker = new ReaderWriterLock();
    /// <summary>
    /// In milliseconds. On timeout AcquireWriterLock throws an ApplicationException, which the
    /// catch below turns into a console message.
    /// </summary>
    private const int _lockTimeout = 10000; // 10 seconds

    /// <summary>
    /// Exception details, including each inner exception, are logged before the message itself.
    /// </summary>
    public void Log(Level level, string message, Exception? exception = null, string? identifier = null) 
    {
        LogException(exception);
        InnerLog(level, message);
    }
    private void LogException(Exception? exception)
    {
        if (exception != null)
        {
            // Error is the highest level, so exception details pass any LogLevel filter.
            InnerLog(Level.Error, exception.Message);
            if (exception.StackTrace != null)
            {
                InnerLog(Level.Error, exception.StackTrace);
            }
            LogException(exception.InnerException);
        }
    }

    private void InnerLog(Level level, string message)
    {
        // Debug (0) lets everything through; Error (3) lets only errors through.
        if (level >= LogLevel)
        {
            if (LogTarget == Target.Console)
            {
                Console.WriteLine($"[{DateTime.Now}] [{level}] " + message);
            }
            else if (LogTarget == Target.File && !string.IsNullOrWhiteSpace(LogFile))
            {
                // Any failure, lock timeout or I/O, drops the message and prints a single console
                // line instead.
                try
                {
                    _locker.AcquireWriterLock(_lockTimeout);

                    // Create the log file if it does not exist
                    if (!File.Exists(LogFile))
                    {
                        // A new file starts with a header line before the first entry.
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
                    Console.WriteLine($"[{DateTime.Now}] [Error] Cannot access log file");
                }
                finally
                {
                    // Checked because acquisition may have timed out, and releasing a lock that is
                    // not held throws.
                    if (_locker.IsWriterLockHeld)
                        _locker.ReleaseWriterLock();
                }
            }
        }
    }
}
