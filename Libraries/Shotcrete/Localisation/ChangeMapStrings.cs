/*
 * Texts of change-map processing, kept as constants. Those with numbered placeholders are
 * composite format strings, so a caller must supply as many arguments as the highest placeholder
 * needs.
 */
namespace Shotcrete.Localisation
{
    /// <summary>
    /// The names, progress texts and messages of change-map processing.
    /// </summary>
    public static class ChangeMapStrings
    {
        public const string CHANGE_MAP_NAME = "Change Map {0}";
        public const string LOADING_SCANS = "Loading the scans {0} and {1}...";
        public const string REGISTERING = "Registering {0} to {1}...";
        /// <summary>
        /// The argument is printed just before a percent sign.
        /// </summary>
        public const string MEASURING_THICKNESS = "Measuring the thickness... {0}%";
        public const string SAVING = "Saving the change map...";
        public const string TOO_FEW_SCANS = "A change map needs at least two scans.";
        /// <summary>
        /// {0} and {2} take scan names and {1} a distance in metres, in that order.
        /// </summary>
        public const string NO_OVERLAP = "No point of {0} lies within {1} m of {2}: the scans do not overlap.";
        public const string CANCELLED = "User cancellation";
    }
}
