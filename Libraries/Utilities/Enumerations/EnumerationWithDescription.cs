using System;

namespace Utilities.Enumerations
{
    /// <summary>
    /// An enumeration value paired with the text a list shows for it.
    /// </summary>
    public class EnumerationWithDescription
    {
        public EnumerationWithDescription(Enum enumeration, string description)
        {
            Enumeration = enumeration;
            Description = description;
        }

        public Enum Enumeration { get; }

        public string Description { get; }

        public bool DescriptionEquals(string description) => Description == description;

        public bool EnumerationEquals(Enum enumeration) => Equals(Enumeration, enumeration);
    }
}
