using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DataModel;
using DataModel.Scans;
using MathsLib;
using Shotcrete.DTO;
using Shotcrete.Localisation;
using Shotcrete.Settings;
using UtilitiesLib.Logs;
using UtilitiesLib.ProjectManagement;

namespace Shotcrete
{
    /// <summary>
    /// A shotcrete project: the project file (Name.smp, JSON) holding its description, its lists of
    /// raw scans, change maps and align scans, its system offset matrices and target control
    /// points; and beside it the project directory (Name) holding its settings and the scans'
    /// point files.
    /// </summary>
    public partial class ShotcreteProject : IProject
    {
        private const string s_LogSource = "ShotcreteProject";
        private const int s_MinimumNumberOfControlPoints = 3;
        private ProjectData m_Data;
        private Guid m_SelectedAlignScanID;

        private ShotcreteProject(string projectPath, ProjectData data, ShotcreteProjectSettings settings)
        {
            ProjectPath = projectPath;
            m_Data = data;
            Settings = settings;
            ProjectInfo = new ProjectInfo
            {
                ProjectPath = projectPath,
                ProjectName = Name,
                Description = data.Description,
                CreationTime = data.CreationTime,
                LastAccessed = DateTime.Now
            };
        }

        /// <summary>
        /// The extension of project files.
        /// </summary>
        public static string FileNameSuffix => ".smp";

        public string Name => Path.GetFileNameWithoutExtension(ProjectPath);

        /// <summary>
        /// The path of the project file.
        /// </summary>
        public string ProjectPath { get; }

        /// <summary>
        /// The directory, beside the project file and named after the project, holding the
        /// settings and the point files.
        /// </summary>
        public string ProjectDirectory => Path.Combine(Path.GetDirectoryName(ProjectPath), Name);

        public ProjectInfo ProjectInfo { get; }

        public ShotcreteProjectSettings Settings { get; set; }

        /// <summary>
        /// Set while the project is being processed; scans can't be removed then.
        /// </summary>
        public bool IsLocked { get; set; }

        public List<ShotcreteScan> RawData => m_Data.RawData;

        public List<ShotcreteScan> ChangeMaps => m_Data.ChangeMaps;

        public List<ShotcreteScan> AlignScans => m_Data.AlignScans;

        /// <summary>
        /// The target control points imported last (see SetNewTargetControlFile).
        /// </summary>
        public IReadOnlyList<NamedPoint> TargetControlPoints => m_Data.TargetControlPoints;

        /// <summary>
        /// Once the project has held align data it stays an Align project, even when the align
        /// scans are removed.
        /// </summary>
        public bool WasEverAGeoreferencedProject => m_Data.WasEverAGeoreferencedProject || AlignScans.Count > 0;

        /// <summary>
        /// Whether the latest georeferencing succeeded.
        /// </summary>
        public bool GeoreferencingWasSuccessful => Settings.Project.LatestAlignResult;

        /// <summary>
        /// Raised when a raw scan was removed.
        /// </summary>
        public event EventHandler RawScanListChanged;

        /// <summary>
        /// Raised when an align scan was removed.
        /// </summary>
        public event EventHandler AlignScanListChanged;

        /// <summary>
        /// The path of the file holding the points of the project's scan.
        /// </summary>
        public string GetFilePath(ShotcreteScan scan) => Path.Combine(ProjectDirectory, scan.FileName);

        /// <summary>
        /// Creates a project named name in the directory: its project file, its project directory
        /// and default settings. Refuses an existing project, giving the reason in message.
        /// </summary>
        public static bool CreateProject(string directory, string name, string description, out string message)
        {
            string path = Path.Combine(directory, name + FileNameSuffix);
            var project = new ShotcreteProject(path, new ProjectData { Description = description, CreationTime = DateTime.Now }, new ShotcreteProjectSettings());
            if (File.Exists(path) || Directory.Exists(project.ProjectDirectory))
            {
                message = string.Format(ErrorStrings.PROJECT_ALREADY_EXISTS, name, directory);
                return false;
            }

            try
            {
                Directory.CreateDirectory(project.ProjectDirectory);
                project.Save();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                message = string.Format(ErrorStrings.PROJECT_COULD_NOT_BE_CREATED, e.Message);
                return false;
            }

            Logger.Log($"Project created: {path}", s_LogSource);
            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Reads the project file and the project's settings. A missing, unreadable or malformed
        /// file gives false and the reason in message.
        /// </summary>
        public static bool LoadProject(string path, out ShotcreteProject project, out string message)
        {
            project = null;
            message = string.Empty;
            if (!File.Exists(path))
            {
                message = string.Format(ErrorStrings.PROJECT_FILE_NOT_FOUND, path);
                return false;
            }

            try
            {
                var data = ShotcreteJson.Read<ProjectData>(path);
                project = new ShotcreteProject(path, data, null);
                project.Settings = ShotcreteProjectSettings.Load(project.ProjectDirectory);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
                project = null;
                message = string.Format(ErrorStrings.PROJECT_FILE_COULD_NOT_BE_READ, path, e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the project file and the settings. Throws an IOException when the project's
        /// file or directory is gone.
        /// </summary>
        public void Save()
        {
            m_Data.WasEverAGeoreferencedProject = WasEverAGeoreferencedProject;
            ShotcreteJson.Write(ProjectPath, m_Data);
            Settings.Save(ProjectDirectory);
        }

        /// <summary>
        /// Removes the raw scan and its point file, and saves the project. Refused while the
        /// project is locked.
        /// </summary>
        public bool RemoveRawData(IComparableScan scan, out string error)
        {
            return Remove(RawData, scan, out error);
        }

        /// <summary>
        /// Removes the align scan and its point file, and saves the project. Removing the active
        /// align scan removes the current georeferencing. Refused while the project is locked.
        /// </summary>
        public bool RemoveAlignScan(IScan scan, out string error)
        {
            return Remove(AlignScans, scan, out error, removed =>
            {
                m_Data.WasEverAGeoreferencedProject = true;
                if (removed.UniqueID == Settings.Project.ActiveAlignScanUniqueID)
                {
                    Settings.Project.ActiveAlignScanUniqueID = Guid.Empty;
                    m_Data.LatestAlignResult = null;
                    Settings.Project.LatestAlignResult = false;
                }
            });
        }

        /// <summary>
        /// Chooses the align scan that georeferencing uses.
        /// </summary>
        public void SelectAlignScan(ISelectableScan scan)
        {
            m_SelectedAlignScanID = (scan as ShotcreteScan)?.UniqueID ?? Guid.Empty;
        }

        /// <summary>
        /// The align scan chosen by SelectAlignScan, or null when none of the project's is chosen.
        /// </summary>
        public ISelectableScan GetSelectedAlignScan()
        {
            return AlignScans.FirstOrDefault(s => s.UniqueID == m_SelectedAlignScanID);
        }

        /// <summary>
        /// Stores the system offset (calibration) matrix under the index, records the name of its
        /// file, and saves the project.
        /// </summary>
        public void SetNewSystemOffsetMatrix(RealMatrix matrix, string fileName, int index)
        {
            m_Data.SystemOffsetMatrices[index] = ToRows(matrix.ToArray());
            Settings.Project.AlignProjectCalibrationMatrixName = fileName;
            Save();
        }

        /// <summary>
        /// The system offset matrix stored under the index, or null when there is none.
        /// </summary>
        public RealMatrix GetSystemOffsetMatrix(int index)
        {
            if (!m_Data.SystemOffsetMatrices.TryGetValue(index, out double[][] rows))
            {
                return null;
            }

            var values = new double[rows.Length, rows[0].Length];
            for (int r = 0; r < rows.Length; r++)
            {
                for (int c = 0; c < rows[r].Length; c++)
                {
                    values[r, c] = rows[r][c];
                }
            }

            return new RealMatrix(values);
        }

        /// <summary>
        /// The rows of a matrix, as the project file stores matrices.
        /// </summary>
        private static double[][] ToRows(double[,] m) =>
            Enumerable.Range(0, m.GetLength(0)).Select(r => Enumerable.Range(0, m.GetLength(1)).Select(c => m[r, c]).ToArray()).ToArray();

        /// <summary>
        /// Replaces the target control points with the points of the named file and saves the
        /// project.
        /// </summary>
        public bool SetNewTargetControlFile(string fileName, List<NamedPoint> points, out string failureReason)
        {
            failureReason = null;
            m_Data.TargetControlPoints = points.Select(p => new NamedPoint { Name = p.Name, X = p.X, Y = p.Y, Z = p.Z }).ToList();
            Settings.Project.TargetControlFileName = fileName;
            Save();
            return true;
        }

        private bool Remove(List<ShotcreteScan> list, IScan scan, out string error, Action<ShotcreteScan> onRemoved = null)
        {
            error = null;
            if (IsLocked)
            {
                error = ErrorStrings.PROJECT_IS_LOCKED;
                return false;
            }

            var entry = (ShotcreteScan)scan;
            try
            {
                File.Delete(GetFilePath(entry));
                list.Remove(entry);
                onRemoved?.Invoke(entry);
                Save();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                error = string.Format(ErrorStrings.SCAN_FILE_COULD_NOT_BE_DELETED, entry.DisplayName, e.Message);
                return false;
            }

            Logger.Log($"Scan {entry.DisplayName} removed from project {Name}.", s_LogSource);
            ListChanged(list)?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// What the project file holds.
        /// </summary>
        private partial class ProjectData
        {
            public string Description { get; set; }

            public DateTime CreationTime { get; set; }

            public bool WasEverAGeoreferencedProject { get; set; }

            public List<ShotcreteScan> RawData { get; set; } = new List<ShotcreteScan>();

            public List<ShotcreteScan> ChangeMaps { get; set; } = new List<ShotcreteScan>();

            public List<ShotcreteScan> AlignScans { get; set; } = new List<ShotcreteScan>();

            public Dictionary<int, double[][]> SystemOffsetMatrices { get; set; } = new Dictionary<int, double[][]>();

            public List<NamedPoint> TargetControlPoints { get; set; } = new List<NamedPoint>();
        }
    }
}
