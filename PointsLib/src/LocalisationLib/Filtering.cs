namespace LocalisationLib
{
    /// <summary>
    /// The user-facing texts of the filter settings.
    /// </summary>
    public static class Filtering
    {
        public static string THRESHOLD_GREATER_THAN => "Greater than";

        public static string THRESHOLD_LESS_THAN => "Less than";
    }
}
