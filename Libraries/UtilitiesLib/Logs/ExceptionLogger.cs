using System;

namespace UtilitiesLib.Logs
{
    /// <summary>
    /// Records exceptions that reached the program's last-chance handlers.
    /// </summary>
    public static class ExceptionLogger
    {
        private const string s_LogSource = "ExceptionLogger";

        /// <summary>
        /// Logs the exception as an error with its type, message, inner exceptions and stack trace.
        /// </summary>
        public static void ReportAndLogException(Exception exception)
        {
            Logger.Log($"Unhandled exception: {exception?.ToString() ?? "unknown exception"}", s_LogSource, ApplicationLogType.Error);
        }
    }
}
