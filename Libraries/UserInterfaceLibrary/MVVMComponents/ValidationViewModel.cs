using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace UserInterfaceLibrary.MVVMComponents
{
    /// <summary>
    /// A view model whose properties are checked against their DataAnnotations attributes; the
    /// errors are offered through INotifyDataErrorInfo so that bindings show them.
    /// </summary>
    public abstract class ValidationViewModel : ViewModel, INotifyDataErrorInfo
    {
        private readonly Dictionary<string, List<string>> m_Errors = new Dictionary<string, List<string>>();

        protected ValidationViewModel(bool monitorIsSaved) : base(monitorIsSaved)
        {
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => m_Errors.Count > 0;

        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return m_Errors.Values.SelectMany(x => x).ToList();
            }
            return m_Errors.TryGetValue(propertyName, out var errors) ? errors : new List<string>();
        }

        /// <summary>
        /// Checks the value against the attributes of the named property and keeps its errors.
        /// </summary>
        protected void ValidateProperty(object value, string propertyName)
        {
            var results = new List<ValidationResult>();
            if (Validator.TryValidateProperty(value, new ValidationContext(this) { MemberName = propertyName }, results))
            {
                m_Errors.Remove(propertyName);
            }
            else
            {
                m_Errors[propertyName] = results.Select(x => x.ErrorMessage).ToList();
            }
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            notifyPropertyChanged(nameof(HasErrors));
        }

        /// <summary>
        /// Checks every public property that carries a validation attribute.
        /// </summary>
        protected void ValidateModel()
        {
            foreach (var property in GetType().GetProperties().Where(x => x.IsDefined(typeof(ValidationAttribute), true)))
            {
                ValidateProperty(property.GetValue(this), property.Name);
            }
        }

        /// <summary>
        /// True while no property has an error.
        /// </summary>
        protected bool CanSave() => !HasErrors;
    }
}
