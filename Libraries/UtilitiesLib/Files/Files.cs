using System.Collections.Generic;
using System.Linq;

namespace UtilitiesLib.Files
{
    /// <summary>
    /// What a writer does when the file it is to write already exists.
    /// </summary>
    public enum FileAlreadyExistsWriteAction
    {
        DoNotWrite,
        Overwrite
    }

    /// <summary>
    /// File helpers.
    /// </summary>
    public static class Files
    {
        private const string s_AllFilesFilter = "All Files (*.*)|*.*";

        /// <summary>
        /// A file-dialog filter "Category (*.a;*.b)|*.a;*.b"; extensions may be given with or
        /// without their dot.
        /// </summary>
        public static string FileDialogFilterCreator(string category, IEnumerable<string> extensions)
        {
            string patterns = string.Join(";", extensions.Select(x => "*." + x.TrimStart('*', '.')));
            return $"{category} ({patterns})|{patterns}";
        }

        /// <summary>
        /// One filter entry per category, joined by '|', optionally ending with "All Files".
        /// </summary>
        public static string FileDialogFilterCreator(IEnumerable<KeyValuePair<string, IEnumerable<string>>> categories, bool includeAllFiles)
        {
            var filters = categories.Select(x => FileDialogFilterCreator(x.Key, x.Value));
            return string.Join("|", includeAllFiles ? filters.Append(s_AllFilesFilter) : filters);
        }
    }
}
