using System;
using System.Collections.Generic;
using System.Linq;
using DataModel.Scans;
using PointsLib.Monitoring;
using Shotcrete.Localisation;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    public partial class ShotcreteProject
    {
        private const string s_CroppedScanName = "{0} (cropped)";

        /// <summary>
        /// Adds the points kept by a crop of one of the project's raw scans, change maps or align scans
        /// as a new entry of the same list, named after the scan cropped and with its creation time.
        /// Refused while the project is locked.
        /// </summary>
        public bool AddCroppedScan(IScan cropped, IEnumerable<IMonitorable> points, out ShotcreteScan scan, out string message)
        {
            scan = null;
            var source = cropped as ShotcreteScan;
            var list = new[] { RawData, ChangeMaps, AlignScans }.FirstOrDefault(l => l.Contains(source));
            var kept = points.ToList();
            if (IsLocked)
            {
                message = ErrorStrings.PROJECT_IS_LOCKED;
                return false;
            }
            if (!TryAddScan(list, string.Format(s_CroppedScanName, source.Name), kept, out scan, out message, source.Metadata.CreationTime))
            {
                return false;
            }
            Logger.Log($"Crop of {source.Name} ({kept.Count} points) added to project {Name} as {scan.Name}.", s_LogSource);
            return true;
        }
    }
}
