using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace UtilitiesLib.Extensions
{
    /// <summary>
    /// Extensions on sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source) => new ObservableCollection<T>(source);
    }

    /// <summary>
    /// Extensions on strings and numbers.
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// The name without the characters a file name may not hold.
        /// </summary>
        public static string RemoveInvalidFileNameCharacters(this string fileName)
            => new string(fileName.Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());

        /// <summary>
        /// The multiple of increment nearest to value; a value halfway rounds away from zero.
        /// </summary>
        public static double RoundToNearestIncrement(this double value, uint increment)
            => Math.Round(value / increment, MidpointRounding.AwayFromZero) * increment;
    }

    /// <summary>
    /// Extensions between enumeration values and their display texts.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// The text of the value's DescriptionAttribute (a derived attribute may translate it),
        /// or the value's name when it has none.
        /// </summary>
        public static string TranslatedDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).FirstOrDefault() as DescriptionAttribute;
            return attribute?.Description ?? value.ToString();
        }

        /// <summary>
        /// Sets value to the member whose translated description is the given text; value is left
        /// as it was when no member has that text.
        /// </summary>
        public static void EnumValueFromTranslatedDescription<TEnum>(this string description, ref TEnum value) where TEnum : struct, Enum
        {
            foreach (TEnum member in Enum.GetValues(typeof(TEnum)))
            {
                if (member.TranslatedDescription() == description)
                {
                    value = member;
                    return;
                }
            }
        }
    }
}
