using System;
using Installer.InstallTools.Internationalization;

namespace Installer.InstallerUtil
{
    /// <summary>
    /// Writes errors to the day's log file through a TextFileLogger with its default folder.
    /// </summary>
    public static class GlobalLog
    {
        private static readonly ILogger s_Logger = new TextFileLogger();

        /// <summary>
        /// Writes the message followed by the exception's full text, inner exceptions included.
        /// </summary>
        public static void LogError(Exception exception, string message)
        {
            s_Logger.Write(string.Format("{0} {1}", message, exception));
        }

        public static void LogError(string format, params object[] args)
        {
            s_Logger.Write(string.Format(format, args));
        }
    }
}
