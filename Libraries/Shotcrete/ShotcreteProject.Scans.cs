using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataModel.Scans;
using PointsLib;
using PointsLib.FileTypes;
using PointsLib.Monitoring;
using Shotcrete.Localisation;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    public partial class ShotcreteProject
    {
        private const string s_PointFileExtension = ".xyz";

        /// <summary>
        /// Imports a point file as a new raw scan, or as an align (survey) scan: reads its points,
        /// stores them in the project directory, adds the entry and saves the project. Refused
        /// while the project is locked or when the file cannot be read.
        /// </summary>
        public bool ImportScan(string filePath, bool isAlignData, out ShotcreteScan scan, out string message)
        {
            scan = null;
            if (IsLocked)
            {
                message = ErrorStrings.PROJECT_IS_LOCKED;
                return false;
            }
            if (!PointFileReader.TryRead(filePath, out List<IMonitorable> points, out message))
            {
                return false;
            }
            if (!TryAddScan(isAlignData ? AlignScans : RawData, Path.GetFileNameWithoutExtension(filePath), points, out scan, out message))
            {
                return false;
            }
            Logger.Log($"{filePath} imported into project {Name} as {(isAlignData ? "align" : "raw")} scan {scan.Name}.", s_LogSource);
            return true;
        }

        /// <summary>
        /// The points of a scan, change map or align scan of the project, or false with the reason.
        /// </summary>
        public bool LoadScan(IScan scan, out I3DPointSet<IMonitorable> points, out string error)
        {
            points = null;
            if (!PointFileReader.TryRead(GetFilePath((ShotcreteScan)scan), out List<IMonitorable> read, out error))
            {
                return false;
            }
            points = read.AsI3DPointSet();
            return true;
        }

        /// <summary>
        /// Writes the points into a new file of the project directory and adds an entry for them
        /// to the list, created now or at the given time, then saves the project and raises the
        /// list's change; when the points can't be written nothing is added.
        /// </summary>
        internal bool TryAddScan<T>(List<ShotcreteScan> list, string name, IEnumerable<T> points, out ShotcreteScan scan, out string message, DateTime? created = null) where T : I3DCoordinate
        {
            scan = new ShotcreteScan(name, Guid.NewGuid().ToString("N") + s_PointFileExtension);
            scan.Metadata.CreationTime = created ?? scan.Metadata.CreationTime;
            if (!new PointFileWriter(ProjectDirectory).TryWrite(points.AsI3DPointSet(), scan.FileName, out message))
            {
                scan = null;
                return false;
            }
            list.Add(scan);
            Save();
            ListChanged(list)?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// The change event of one of the project's lists of scans.
        /// </summary>
        private EventHandler ListChanged(List<ShotcreteScan> list) =>
            list == RawData ? RawScanListChanged : list == ChangeMaps ? ChangeDataListChanged : AlignScanListChanged;
    }
}
