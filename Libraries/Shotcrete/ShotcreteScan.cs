using System;
using System.Text.Json.Serialization;
using DataModel.Scans;

namespace Shotcrete
{
    /// <summary>
    /// A scan, change map or align scan of a project: its entry in the project file. Its points
    /// are in the file FileName in the project directory.
    /// </summary>
    public class ShotcreteScan : IComparableScan, IChangeMap, ISelectableScan
    {
        public ShotcreteScan()
        {
        }

        /// <summary>
        /// A new entry with a new unique id, created now.
        /// </summary>
        public ShotcreteScan(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
            UniqueID = Guid.NewGuid();
            Metadata = new ShotcreteScanMetadata { CreationTime = DateTime.Now };
        }

        public string Name { get; set; }

        [JsonIgnore]
        public string DisplayName => Name;

        public Guid UniqueID { get; set; }

        /// <summary>
        /// The name of the file, in the project directory, that holds the points.
        /// </summary>
        public string FileName { get; set; }

        public ShotcreteScanMetadata Metadata { get; set; } = new ShotcreteScanMetadata();

        IScanMetadata ISelectableScan.Metadata => Metadata;
    }

    /// <summary>
    /// What a project knows of a scan beside its points.
    /// </summary>
    public class ShotcreteScanMetadata : IScanMetadata
    {
        public DateTime CreationTime { get; set; }
    }

    /// <summary>
    /// A set of scans of a project. The program names the type (with "using static" and as a key
    /// type) but uses no member of its own.
    /// </summary>
    public class ShotcreteScanSet : System.Collections.Generic.List<IComparableScan>
    {
    }
}
