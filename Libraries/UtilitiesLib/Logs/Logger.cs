using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UtilitiesLib.Logs
{
    /// <summary>
    /// Kind of a log line. Info and Information are one value under two names.
    /// </summary>
    public enum ApplicationLogType
    {
        Information,
        Info = Information,
        Warning,
        Error
    }

    /// <summary>
    /// Writes timestamped lines, with their source and type, to a daily log file in the user's
    /// local application-data folder (LocalApplicationData/&lt;program&gt;/Logs).
    /// </summary>
    public static class Logger
    {
        private static readonly object s_Lock = new object();
        private static readonly string s_ApplicationName = Assembly.GetEntryAssembly()?.GetName().Name ?? "UtilitiesLib";

        /// <summary>
        /// The file today's lines go to.
        /// </summary>
        public static string LogFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                         s_ApplicationName, "Logs", $"{s_ApplicationName}_{DateTime.Now:yyyyMMdd}.log");

        /// <summary>
        /// Appends one line "time [type] [source] message" to the log file.
        /// </summary>
        public static void Log(string message, string source, ApplicationLogType logType = ApplicationLogType.Information)
        {
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logType}] [{source}] {message}{Environment.NewLine}";
            lock (s_Lock)
            {
                try
                {
                    string path = LogFilePath;
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.AppendAllText(path, line);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // A log file held by another process loses this line rather than stopping the program.
                }
            }
        }

        /// <summary>
        /// Logs the name and version of the running program.
        /// </summary>
        public static void LogApplicationVersion(string source)
        {
            var name = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            Log($"{name.Name} version {name.Version} on {Environment.OSVersion}", source);
        }

        /// <summary>
        /// Logs the value a property was set to; the property name defaults to the calling member.
        /// </summary>
        public static void LogPropertyValue(object value, string source, [CallerMemberName] string propertyName = "")
        {
            Log($"{propertyName} set to: {value ?? "null"}", source);
        }
    }
}
