/*
 * Wraps one culture name for display, looking it up once and exposing its normalised name and
 * native-language label.
 */
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
    public class LanguageDefinition : ViewModel
    {
        public string DisplayText { get; }

        public string Name { get; }

        public LanguageDefinition(string culture) : base(false)
        {
            System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo(culture);
            // For "fr-FR" this gives "français (France) (fr-FR)".
            DisplayText = cultureInfo.NativeName + " (" + cultureInfo.Name + ")";
            Name = cultureInfo.Name;
        }
    }
}
