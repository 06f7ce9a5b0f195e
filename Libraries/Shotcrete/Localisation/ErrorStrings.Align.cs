/*
 * Georeferencing messages, added to the same partial ErrorStrings class as the project and file
 * messages.
 */
namespace Shotcrete.Localisation
{
    public static partial class ErrorStrings
    {
        public const string TARGET_CONTROL_FILE_MISSING = "The project has no target control file.";
        /// <summary>
        /// {0} takes the required minimum of matched targets and {1} the number actually matched.
        /// </summary>
        public const string TOO_FEW_TARGETS_MATCHED = "At least {0} detected targets must match the target control points; {1} matched.";
        public const string TARGETS_DETECTED = "{0} targets were detected in the align scan; the target control file holds {1} points.";
        public const string GEOREFERENCING_CANCELLED = "Georeferencing was cancelled.";
        public const string NO_GEOREFERENCING_MATRIX = "The project has no georeferencing matrix.";
    }
}
