using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;

namespace UserInterfaceLibrary.MVVMComponents
{
    /// <summary>
    /// Valid when the value reads as a whole number. An empty value passes: [Required] checks that.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IsIntAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            string text = Convert.ToString(value, CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(text) || int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
        }
    }

    /// <summary>
    /// Compares the value with another property (public or not) of the same object, both read as
    /// numbers; equal values pass unless the comparison is exclusive. When either is not a number
    /// the check passes, leaving that to [Required] and [IsInt].
    /// </summary>
    public abstract class ComparePropertyAttribute : ValidationAttribute
    {
        private readonly string m_OtherProperty;
        private readonly bool m_Exclusive;
        private readonly int m_Sign;

        protected ComparePropertyAttribute(string otherProperty, bool exclusive, int sign)
        {
            m_OtherProperty = otherProperty;
            m_Exclusive = exclusive;
            m_Sign = sign;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            object other = validationContext.ObjectType
                .GetProperty(m_OtherProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .GetValue(validationContext.ObjectInstance);
            if (!TryNumber(value, out double number) || !TryNumber(other, out double otherNumber))
            {
                return ValidationResult.Success;
            }
            int comparison = Math.Sign(number.CompareTo(otherNumber));
            return comparison == m_Sign || (comparison == 0 && !m_Exclusive)
                ? ValidationResult.Success
                : new ValidationResult(FormatErrorMessage(validationContext.DisplayName), new[] { validationContext.MemberName });
        }

        private static bool TryNumber(object value, out double number)
            => double.TryParse(Convert.ToString(value, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out number);
    }

    /// <summary>
    /// Valid when the value is greater than (or, unless exclusive, equal to) the other property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class GreaterThanPropertyAttribute : ComparePropertyAttribute
    {
        public GreaterThanPropertyAttribute(string otherProperty, bool exclusive) : base(otherProperty, exclusive, 1)
        {
        }
    }

    /// <summary>
    /// Valid when the value is less than (or, unless exclusive, equal to) the other property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class LessThanPropertyAttribute : ComparePropertyAttribute
    {
        public LessThanPropertyAttribute(string otherProperty, bool exclusive) : base(otherProperty, exclusive, -1)
        {
        }
    }
}
