using System;
using System.Reflection;
using System.Windows.Input;

namespace UtilitiesLib
{
    /// <summary>
    /// A command that runs an action on its parameter, enabled while the optional predicate holds.
    /// A parameter that is not a T reaches the delegates as default(T).
    /// </summary>
    public class GenericCommand<T> : ICommand
    {
        /// <summary>
        /// WPF's CommandManager.RequerySuggested when the program runs under WPF, so that buttons
        /// re-query CanExecute after user input as WPF commands do; null elsewhere.
        /// </summary>
        private static readonly EventInfo s_RequerySuggested =
            System.Type.GetType("System.Windows.Input.CommandManager, PresentationCore", false)?.GetEvent("RequerySuggested");

        private readonly Action<T> m_Execute;
        private readonly Func<T, bool> m_CanExecute;
        private EventHandler m_CanExecuteChanged;

        public GenericCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            m_Execute = execute;
            m_CanExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                m_CanExecuteChanged += value;
                s_RequerySuggested?.AddEventHandler(null, value);
            }
            remove
            {
                m_CanExecuteChanged -= value;
                s_RequerySuggested?.RemoveEventHandler(null, value);
            }
        }

        public bool CanExecute(object parameter) => m_CanExecute == null || m_CanExecute(Cast(parameter));

        public void Execute(object parameter) => m_Execute(Cast(parameter));

        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged() => m_CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        private static T Cast(object parameter) => parameter is T value ? value : default;
    }

    /// <summary>
    /// A command whose action takes no parameter.
    /// </summary>
    public class GenericCommand : GenericCommand<object>
    {
        public GenericCommand(Action execute) : base(_ => execute())
        {
        }

        public GenericCommand(Action execute, Func<object, bool> canExecute) : base(_ => execute(), canExecute)
        {
        }
    }
}
