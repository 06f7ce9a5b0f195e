using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DataModel.Scans;
using Microsoft.Win32;
using PointsLib.Monitoring;
using PointsLib.Rendering;
using Shotcrete.Settings;
using Shotcrete_Analysis.Localisation;
using UtilitiesLib.Logs;

namespace Shotcrete.Reports.ShotcreteReport
{
    /// <summary>
    /// Takes the settings the Generate Report window chose and the data provider's selected change
    /// map and colour map, and has ShotcreteReportWriter write the PDF on a background task.
    /// </summary>
    public class ShotcreteReportGenerator
    {
        private const string s_LogSource = "ShotcreteReportGenerator";

        private readonly ShotcreteDataProvider m_DataProvider;
        private readonly Action<string, string> m_OnError;
        private string m_LogoPath;

        public ShotcreteReportGenerator(ShotcreteDataProvider dataProvider, Action<string, string> onError)
        {
            m_DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
            m_OnError = onError;
        }

        /// <summary>
        /// When true the report goes to the project's Reports folder; otherwise a save dialog asks.
        /// </summary>
        public bool IsSaveReportPathAutomatic { get; set; }
        public bool IsCalculateVolume { get; set; }
        public bool IncludeAlignPage { get; set; }
        public string MineSite { get; set; }
        public string Location { get; set; }
        public ReportTypes ReportType { get; set; } = ReportTypes.WithLabels;
        public DownSamplingOptions DownsampleOption { get; set; } = DownSamplingOptions.Medium;

        /// <summary>
        /// The required thickness in metres.
        /// </summary>
        public double RequiredThickness { get; set; }

        /// <summary>
        /// The logo drawn on the report; null (no logo) until one is chosen.
        /// </summary>
        public Bitmap Logo { get; private set; }

        public string ReportGeneratorStatus { get; private set; } = string.Empty;
        public bool IsWorking { get; private set; }

        /// <summary>
        /// Raised on the calling thread whenever ReportGeneratorStatus or IsWorking change.
        /// </summary>
        public event EventHandler GenerationStatusChanged;

        /// <summary>
        /// Raised on the calling thread with the result message when a report was written.
        /// </summary>
        public event EventHandler<string> ReportCompleted;

        /// <summary>
        /// Takes the image file as the report's logo; an unreadable file leaves the logo as it was.
        /// </summary>
        public void ChangeLogo(string logoFilePath)
        {
            try
            {
                Logo = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(logoFilePath)));
                m_LogoPath = logoFilePath;
                Logger.Log($"Report logo set to {logoFilePath}.", s_LogSource);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                m_OnError(e.Message, MessageStrings.ERROR);
            }
        }

        /// <summary>
        /// Asks for the file (unless the path is automatic), then loads the selected change map and
        /// writes the report in the background. The result goes to ReportCompleted, a failure to
        /// the error callback.
        /// </summary>
        public async void GenerateReport()
        {
            if (IsWorking)
            {
                return;
            }
            IChangeMap changeMap = m_DataProvider.SelectedChangeData;
            ColourMap colourMap = m_DataProvider.CurrentColourMap;
            ShotcreteProject project = m_DataProvider.Project;
            string path = IsSaveReportPathAutomatic ? ShotcreteReportWriter.AutomaticReportPath(project, changeMap.Name) : AskForPath(changeMap.Name);
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            Logger.Log($"Generating the report of {changeMap.Name} into {path}.", s_LogSource);
            var writer = new ShotcreteReportWriter
            {
                MineSite = MineSite, Location = Location, LogoPath = m_LogoPath, ReportType = ReportType,
                DownsampleOption = DownsampleOption, IsCalculateVolume = IsCalculateVolume, IncludeAlignPage = IncludeAlignPage, RequiredThickness = RequiredThickness
            };
            IProgress<string> progress = new Progress<string>(status => SetStatus(status, true));
            SetStatus("Loading the change map...", true);
            (bool written, string message) = await Task.Run(() =>
            {
                if (!m_DataProvider.LoadChangeData(changeMap, out IDisplacedPointSet<IDisplacedPoint> points, out string error))
                {
                    return (false, error);
                }
                return (writer.Write(path, project, changeMap.Name, points.ToList(), colourMap, progress.Report, out error), error);
            });
            SetStatus(string.Empty, false);

            Logger.Log(message, s_LogSource);
            if (written)
            {
                ReportCompleted?.Invoke(this, message);
            }
            else
            {
                m_OnError(message, MessageStrings.ERROR);
            }
        }

        private void SetStatus(string status, bool isWorking)
        {
            ReportGeneratorStatus = status;
            IsWorking = isWorking;
            GenerationStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The file the user chose in a save dialog, or null when cancelled.
        /// </summary>
        private static string AskForPath(string changeMapName)
        {
            var dialog = new SaveFileDialog { Filter = "PDF (*.pdf)|*.pdf", FileName = changeMapName, DefaultExt = ".pdf", OverwritePrompt = true };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}

