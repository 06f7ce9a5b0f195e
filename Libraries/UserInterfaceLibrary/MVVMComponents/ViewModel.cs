using System.ComponentModel;
using System.Reflection;
using UtilitiesLib.Logs;

namespace UserInterfaceLibrary.MVVMComponents
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged, logs the new value of properties marked
    /// [LoggableProperty], and when asked to monitor saving, marks the model unsaved on a change.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        private readonly bool m_MonitorIsSaved;

        protected ViewModel(bool monitorIsSaved)
        {
            m_MonitorIsSaved = monitorIsSaved;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// False once a property has changed, on a view model that monitors saving.
        /// </summary>
        public bool IsSaved { get; protected set; } = true;

        protected void notifyPropertyChanged(string propertyName)
        {
            var property = GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var loggable = property?.GetCustomAttribute<LoggablePropertyAttribute>();
            if (loggable != null)
            {
                Logger.LogPropertyValue(property.GetValue(this), loggable.LoggerSource, propertyName);
            }
            if (m_MonitorIsSaved)
            {
                IsSaved = false;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
