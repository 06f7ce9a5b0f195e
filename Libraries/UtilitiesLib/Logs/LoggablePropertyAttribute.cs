using System;

namespace UtilitiesLib.Logs
{
    /// <summary>
    /// Marks a view-model property whose new value is logged, under the given source, each time
    /// the view model notifies a change of it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LoggablePropertyAttribute : Attribute
    {
        public LoggablePropertyAttribute(string loggerSource)
        {
            LoggerSource = loggerSource;
        }

        public string LoggerSource { get; }
    }
}
