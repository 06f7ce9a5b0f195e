using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using DataModel;
using DataModel.Scans;
using PointsLib;
using PointsLib.ColourMaps;
using PointsLib.Images.ImageProcessing;
using PointsLib.Monitoring;
using PointsLib.Rendering;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.Graphics;
using UserInterfaceLibrary.MVVMComponents;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    /// <summary>
    /// The data of one open project for its views: the scans shown in the viewers, their colours, the
    /// selected scans, and the processing the ribbon starts. The work is the project's: this hands on
    /// to ShotcreteProject and shows the points it gives in the point providers.
    /// </summary>
    public class ShotcreteDataProvider : ViewModel, IDataProvider
    {
        private const string s_LogSource = "ShotcreteDataProvider";

        private readonly ViewerPointProvider<IMonitorable> m_PrimaryPointProvider = new ViewerPointProvider<IMonitorable>();
        private readonly ViewerPointProvider<IMonitorable> m_AlignScanPointProvider = new ViewerPointProvider<IMonitorable>();
        private readonly ColourMap m_RawDataColourMap = ColourMapFactory.CreateColourMap(ColourMapType.Greyscale);
        private readonly ColourMap m_AlignDataColourMap = ColourMapFactory.CreateColourMap(ColourMapType.Greyscale);
        private ShotcreteProject m_Project;
        private ColourMap m_CurrentColourMap;
        private Color m_RawColour = Colors.White;
        private bool m_RawDataDisplaysUsingIntensity = true;
        private IComparableScan m_SelectedRawData;
        private IChangeMap m_SelectedChangeData;
        private ISelectableScan m_SelectedAlignData;
        private string m_LoadingText = string.Empty;

        public ShotcreteDataProvider() : base(false)
        {
        }

        /// <summary>
        /// Raised when a raw scan was added to or removed from the project.
        /// </summary>
        public event EventHandler RawScanListChanged;

        /// <summary>
        /// Raised when a change map was added to the project.
        /// </summary>
        public event EventHandler ChangeDataListChanged;

        /// <summary>
        /// Raised when an align scan was added to or removed from the project.
        /// </summary>
        public event EventHandler AlignScanListChanged;

        /// <summary>
        /// Raised when another raw scan, or none, is shown in the Home viewer.
        /// </summary>
        public event EventHandler RawDataSelectionChanged;

        /// <summary>
        /// Raised when another change map, or none, is shown in the Home viewer.
        /// </summary>
        public event EventHandler ChangeDataSelectionChanged;

        /// <summary>
        /// Raised when another align scan, or none, is shown in the Align viewer.
        /// </summary>
        public event EventHandler AlignScanSelectionChanged;

        /// <summary>
        /// Raised when raw data changes between intensity and single colour, or its colour changes.
        /// </summary>
        public event EventHandler RawColourMapChanged;

        /// <summary>
        /// Raised when the change-map colour map was replaced.
        /// </summary>
        public event EventHandler ColourMapChanged;

        /// <summary>
        /// Whether SetCurrentProject has given this provider its project.
        /// </summary>
        public bool IsProjectSet => m_Project != null;

        /// <summary>
        /// The project whose data this provider gives.
        /// </summary>
        public ShotcreteProject Project => m_Project;

        /// <summary>
        /// The view port of the project's viewer panel.
        /// </summary>
        public IViewPortControl Viewer { get; set; }

        /// <summary>
        /// The points of the selected raw scan or change map, as the Home viewer shows them.
        /// </summary>
        public I3DViewerPointProvider<IMonitorable> PrimaryPointProvider => m_PrimaryPointProvider;

        /// <summary>
        /// The points of the selected align scan, as the Align viewer shows them.
        /// </summary>
        public I3DViewerPointProvider<IMonitorable> AlignScanPointProvider => m_AlignScanPointProvider;

        /// <summary>
        /// The intensity map raw data is coloured with, over the fixed 0-255 intensity scale.
        /// </summary>
        public ColourMap RawDataColourMap => m_RawDataColourMap;

        /// <summary>
        /// The intensity map align data is coloured with, over the fixed 0-255 intensity scale.
        /// </summary>
        public ColourMap AlignDataColourMap => m_AlignDataColourMap;

        /// <summary>
        /// The thickness colour map change data is coloured with.
        /// </summary>
        public ColourMap CurrentColourMap
        {
            get => m_CurrentColourMap;
            set
            {
                m_CurrentColourMap = value;
                ColourMapChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The colour raw data is shown in when it is not shown by intensity.
        /// </summary>
        public Color RawColour
        {
            get => m_RawColour;
            set
            {
                if (m_RawColour != value)
                {
                    m_RawColour = value;
                    RawColourMapChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Whether raw data is shown by intensity rather than in RawColour.
        /// </summary>
        public bool RawDataDisplaysUsingIntensity
        {
            get => m_RawDataDisplaysUsingIntensity;
            set
            {
                if (m_RawDataDisplaysUsingIntensity != value)
                {
                    m_RawDataDisplaysUsingIntensity = value;
                    RawColourMapChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A new list on each read, so that bound lists show the project's current scans.
        /// </summary>
        public IReadOnlyCollection<IComparableScan> RawDataScans => m_Project.RawData.ToList<IComparableScan>();

        /// <summary>
        /// The project's change maps, in a new list on each read.
        /// </summary>
        public IReadOnlyList<IChangeMap> ChangeData => m_Project.ChangeMaps.ToList<IChangeMap>();

        /// <summary>
        /// The project's align scans, in a new list on each read.
        /// </summary>
        public IEnumerable<ISelectableScan> AlignScans => m_Project.AlignScans.ToList<ISelectableScan>();

        /// <summary>
        /// The raw scan shown in the Home viewer; selecting one replaces the change map shown. Kept while
        /// CanUpdateSelectedScan is false.
        /// </summary>
        public IComparableScan SelectedRawData
        {
            get => m_SelectedRawData;
            set
            {
                if (!CanUpdateSelectedScan || value == m_SelectedRawData)
                {
                    return;
                }
                m_SelectedRawData = value;
                if (value != null)
                {
                    m_SelectedChangeData = null;
                    ReloadRawData();
                }
                else
                {
                    Show(null);
                }
                RawDataSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The change map shown in the Home viewer; selecting one replaces the raw scan shown. Kept while
        /// CanUpdateSelectedScan is false.
        /// </summary>
        public IChangeMap SelectedChangeData
        {
            get => m_SelectedChangeData;
            set
            {
                if (!CanUpdateSelectedScan || value == m_SelectedChangeData)
                {
                    return;
                }
                m_SelectedChangeData = value;
                if (value != null)
                {
                    m_SelectedRawData = null;
                    ReloadChangeData();
                }
                else
                {
                    Show(null);
                }
                ChangeDataSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The align scan shown in the Align viewer, which georeferencing uses. Kept while
        /// CanUpdateSelectedAlignScan is false.
        /// </summary>
        public ISelectableScan SelectedAlignData
        {
            get => m_SelectedAlignData;
            set
            {
                if (!CanUpdateSelectedAlignScan || value == m_SelectedAlignData)
                {
                    return;
                }
                m_SelectedAlignData = value;
                m_Project.SelectAlignScan(value);
                m_AlignScanPointProvider.PointSource = value != null && TryLoad(m_Project.LoadScan(value, out var points, out string error), error)
                    ? ColourByIntensity(m_AlignDataColourMap, points)
                    : null;
                AlignScanSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The progress of the running processing, shown under the viewer.
        /// </summary>
        public string LoadingText
        {
            get => m_LoadingText;
            set
            {
                m_LoadingText = value;
                notifyPropertyChanged(nameof(LoadingText));
            }
        }

        /// <summary>
        /// Whether a change map can be computed (see ShotcreteProject.CanProcess).
        /// </summary>
        public bool CanProcess => m_Project.CanProcess;

        /// <summary>
        /// Whether the project can be georeferenced (see ShotcreteProject.CanProcessAlign).
        /// </summary>
        public bool CanProcessAlign => m_Project.CanProcessAlign;

        /// <summary>
        /// False while a crop or processing runs: the raw scan or change map shown stays.
        /// </summary>
        public bool CanUpdateSelectedScan { get; set; } = true;

        /// <summary>
        /// False while an align crop or georeferencing runs: the align scan shown stays.
        /// </summary>
        public bool CanUpdateSelectedAlignScan { get; set; } = true;

        /// <summary>
        /// Opens the project in this provider; its list changes become this provider's, and its stored
        /// colour map the current one.
        /// </summary>
        public void SetCurrentProject(IProject project)
        {
            m_Project = (ShotcreteProject)project;
            m_Project.RawScanListChanged += (s, e) => RawScanListChanged?.Invoke(this, e);
            m_Project.ChangeDataListChanged += (s, e) => ChangeDataListChanged?.Invoke(this, e);
            m_Project.AlignScanListChanged += (s, e) => AlignScanListChanged?.Invoke(this, e);
            m_CurrentColourMap = m_Project.Settings.Project.GetColourMap();
        }

        /// <summary>
        /// Shows the selected raw scan again, by intensity or in the raw colour.
        /// </summary>
        public void ReloadRawData()
        {
            if (m_SelectedRawData == null)
            {
                return;
            }
            I3DPointSet<IMonitorable> points = null;
            if (TryLoad(m_Project.LoadScan(m_SelectedRawData, out points, out string error), error))
            {
                if (m_RawDataDisplaysUsingIntensity)
                {
                    ColourByIntensity(m_RawDataColourMap, points);
                }
                else
                {
                    foreach (var point in points)
                    {
                        point.Red = m_RawColour.R;
                        point.Green = m_RawColour.G;
                        point.Blue = m_RawColour.B;
                    }
                }
            }
            Show(points);
        }

        /// <summary>
        /// Shows the selected change map again, its points coloured by thickness with the current colour map.
        /// </summary>
        public void ReloadChangeData()
        {
            if (m_SelectedChangeData == null)
            {
                return;
            }
            IDisplacedPointSet<IDisplacedPoint> points = null;
            if (TryLoad(m_Project.LoadChangeData(m_SelectedChangeData, out points, out string error), error))
            {
                m_CurrentColourMap.ColourPoints(points, p => p.GetThickness());
            }
            Show(points?.Cast<IMonitorable>().AsI3DPointSet());
        }

        /// <summary>
        /// Shows no raw scan, e.g. once the one shown was deleted.
        /// </summary>
        public void ClearSelectedRawScan()
        {
            m_SelectedRawData = null;
            Show(null);
            RawDataSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows no align scan, e.g. once the one shown was deleted.
        /// </summary>
        public void ClearSelectedAlignScan()
        {
            m_SelectedAlignData = null;
            m_Project.SelectAlignScan(null);
            m_AlignScanPointProvider.PointSource = null;
            AlignScanSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A name no change map of the project has.
        /// </summary>
        public string GetValidChangeMapName() => m_Project.GetValidChangeMapName();

        /// <summary>
        /// Computes the change map of the project's scans, showing the progress in LoadingText; tells
        /// the user why when it fails or is cancelled.
        /// </summary>
        public void ComputeChangeMap(string name, CancellationToken cancellationToken)
        {
            Logger.Log($"Computing change map {name}.", s_LogSource);
            if (!m_Project.ComputeChangeMap(name, text => LoadingText = text, cancellationToken, out _, out string message))
            {
                Logger.Log($"Change map {name} not computed: {message}", s_LogSource, ApplicationLogType.Warning);
                InformationDialogBox.Show(message, UIStrings.CHANGE_DETECTION, MessageType.Error);
            }
        }

        /// <summary>
        /// Georeferences the project from the targets of the align scan (ShotcreteProject.GeoreferenceAlignScan).
        /// </summary>
        public bool GeoreferenceAlignScan(ISelectableScan scan, TargetDetectionOptions options, out AlignResult result, out string failureReason, out string detailedReason, CancellationToken cancellationToken)
        {
            Logger.Log($"Georeferencing the project from align scan {scan?.DisplayName}.", s_LogSource);
            return m_Project.GeoreferenceAlignScan(scan, options, out result, out failureReason, out detailedReason, cancellationToken);
        }

        /// <summary>
        /// Adds the cropped points shown in the Home viewer to the project as a new scan of the kind
        /// shown (raw scan or change map), which becomes the one selected.
        /// </summary>
        public void AddNewCroppedData()
        {
            IScan source = (IScan)m_SelectedRawData ?? m_SelectedChangeData;
            if (AddCropped(source, m_PrimaryPointProvider, out var scan))
            {
                if (source == m_SelectedRawData)
                {
                    m_SelectedRawData = scan;
                    RawDataSelectionChanged?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    m_SelectedChangeData = scan;
                    ChangeDataSelectionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Adds the cropped points shown in the Align viewer to the project as a new align scan, which
        /// becomes the one selected.
        /// </summary>
        public void AddNewCroppedAlignData()
        {
            if (AddCropped(m_SelectedAlignData, m_AlignScanPointProvider, out var scan))
            {
                m_SelectedAlignData = scan;
                m_Project.SelectAlignScan(scan);
                AlignScanSelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Whether the scan is the align scan of the current georeferencing.
        /// </summary>
        public bool IsActiveAlignScan(IScan scan) => m_Project.IsActiveAlignScan(scan);

        /// <summary>
        /// The points of a scan of the project.
        /// </summary>
        public bool LoadScan(IScan scan, out I3DPointSet<IMonitorable> points, out string error) =>
            m_Project.LoadScan(scan, out points, out error);

        /// <summary>
        /// The displaced points of a change map of the project.
        /// </summary>
        public bool LoadChangeData(IChangeMap changeMap, out IDisplacedPointSet<IDisplacedPoint> points, out string error) =>
            m_Project.LoadChangeData(changeMap, out points, out error);

        /// <summary>
        /// The points of the active align scan, georeferenced.
        /// </summary>
        public bool ApplyLatestAlignMatrix(IScan scan, out I3DPointSet<IMonitorable> points, out string error) =>
            m_Project.ApplyLatestAlignMatrix(scan, out points, out error);

        /// <summary>
        /// The points of a scan, georeferenced by the latest matrix.
        /// </summary>
        public bool ApplyLatestGeoreferenceMatrix(IScan scan, out I3DPointSet<IMonitorable> points, out string error) =>
            m_Project.ApplyLatestGeoreferenceMatrix(scan, out points, out error);

        /// <summary>
        /// The points of a change map, georeferenced by the latest matrix.
        /// </summary>
        public bool ApplyLatestGeoreferenceMatrix(IChangeMap changeMap, out IDisplacedPointSet<IDisplacedPoint> points, out string error) =>
            m_Project.ApplyLatestGeoreferenceMatrix(changeMap, out points, out error);

        private bool AddCropped(IScan source, I3DViewerPointProvider<IMonitorable> provider, out ShotcreteScan scan)
        {
            scan = null;
            if (source == null || provider.PointSource == null)
            {
                return false;
            }
            if (!m_Project.AddCroppedScan(source, provider.PointSource, out scan, out string message))
            {
                Logger.Log($"Crop of {source.DisplayName} not added: {message}", s_LogSource, ApplicationLogType.Warning);
                InformationDialogBox.Show(message, UIStrings.APPLY_CROP, MessageType.Error);
                return false;
            }
            Logger.Log($"Crop of {source.DisplayName} added as {scan.DisplayName}.", s_LogSource);
            return true;
        }

        /// <summary>
        /// Colours the points by intensity with the map; its limits stay those of the intensity scale,
        /// as the one legend the viewer keeps for it shows them.
        /// </summary>
        private static I3DPointSet<IMonitorable> ColourByIntensity(ColourMap map, I3DPointSet<IMonitorable> points)
        {
            map.ColourPoints(points, p => p.Intensity);
            return points;
        }

        private void Show(I3DPointSet<IMonitorable> points)
        {
            m_PrimaryPointProvider.PointSource = points;
            Viewer?.RefreshView();
        }

        /// <summary>
        /// Tells the user a scan could not be loaded; returns whether it was.
        /// </summary>
        private bool TryLoad(bool loaded, string error)
        {
            if (!loaded)
            {
                Logger.Log($"Scan failed to load: {error}", s_LogSource, ApplicationLogType.Error);
                InformationDialogBox.Show(error, MessageStrings.SCAN_FAILED_TO_LOAD, MessageType.Error);
            }
            return loaded;
        }
    }
}
