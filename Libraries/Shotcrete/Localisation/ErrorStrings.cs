namespace Shotcrete.Localisation
{
    /// <summary>
    /// The messages the Shotcrete library reports when a project, its settings or a file it reads
    /// can't be used.
    /// </summary>
    public static partial class ErrorStrings
    {
        public const string PROJECT_FILE_NOT_FOUND = "The project file {0} could not be found.";
        public const string PROJECT_FILE_COULD_NOT_BE_READ = "The project file {0} could not be read: {1}";
        public const string PROJECT_ALREADY_EXISTS = "A project named \"{0}\" already exists in {1}.";
        public const string PROJECT_COULD_NOT_BE_CREATED = "The project could not be created: {0}";
        public const string PROJECT_IS_LOCKED = "The project is locked while it is being processed.";
        public const string SCAN_FILE_COULD_NOT_BE_DELETED = "The file of the scan {0} could not be deleted: {1}";
        public const string CONTROL_FILE_COULD_NOT_BE_READ = "The target control file could not be read: {0}";
        public const string CONTROL_FILE_BAD_LINE = "Line {0} of the target control file is not a name followed by X, Y and Z: \"{1}\"";
    }
}
