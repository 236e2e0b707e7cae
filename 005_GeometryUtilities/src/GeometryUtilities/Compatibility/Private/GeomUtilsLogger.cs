/*
 * Process-wide logging facade. One shared ClientLogger starts with a file target, and static
 * properties let callers change its level, target and file in one place.
 */
namespace Autodesk.GeometryUtilities.Internal
{
    using System;

    using Autodesk.GeometryUtilities.SDK;

    internal static class GeomUtilsLogger
    {
        #region Fields

        /// <summary>
        /// This property is static and get-only, so every caller shares this instance. Changes made
        /// through LogLevel, LogTarget or LogFile affect all later logging.
        /// </summary>
        internal static ClientLogger Logger { get; } = new ClientLogger() { Target = LogTarget.File };  // Set log target to file, the code using exchanger will change it as needed.

        #endregion Fields

        #region Properties

        public static LogLevel LogLevel
        {
            get => Logger.Level;

            set => Logger.Level = value;
        }

        public static LogTarget LogTarget
        {
            get => Logger.Target;

            set => Logger.Target = value;
        }

        public static string LogFile
        {
            get => Logger.LogFile;

            set => Logger.LogFile = value;
        }

        #endregion Properties

        #region Methods

        public static void Log(LogLevel inLevel, string message, Exception exception = null)
        {
            Logger.Log(inLevel, message, exception);
        }

        #endregion Methods
    }
}
