namespace Shotcrete
{
    /// <summary>
    /// The product's names, set once by the application at start-up and read wherever a message
    /// or title names the company, the software or its project files.
    /// </summary>
    public static class ProductTerminologies
    {
        /// <summary>
        /// The company's full name.
        /// </summary>
        public static string CompanyLongName { get; set; }

        /// <summary>
        /// The company's short name.
        /// </summary>
        public static string CompanyShortName { get; set; }

        /// <summary>
        /// The software's name, used as the caption of messages.
        /// </summary>
        public static string SoftwareName { get; set; }

        /// <summary>
        /// The file dialog filter of project files.
        /// </summary>
        public static string ProjectFilterText { get; set; }
    }
}
