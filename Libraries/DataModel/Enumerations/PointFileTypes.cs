using System.Collections.Generic;
using System.Linq;

namespace DataModel.Enumerations
{
    /// <summary>
    /// Kinds of point file; each is written with the extension of its name (.xyz, .csv).
    /// </summary>
    public enum PointFileTypes
    {
        XYZ,
        CSV
    }

    public static class PointFileTypesMethods
    {
        /// <summary>
        /// The file extension of the type, with its dot.
        /// </summary>
        public static string Extension(this PointFileTypes type) => "." + type.ToString().ToLowerInvariant();

        /// <summary>
        /// One save-dialog category per type, with that type's extension.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, IEnumerable<string>>> FilterCategoryGrouping(IEnumerable<PointFileTypes> types)
        {
            return types.Distinct()
                        .Select(x => new KeyValuePair<string, IEnumerable<string>>($"{x} Point Cloud", new[] { x.Extension() }))
                        .ToList();
        }
    }
}
