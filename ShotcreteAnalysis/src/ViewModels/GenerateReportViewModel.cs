/*
 * Backs the generate-report dialog. It collects mine site, location, required thickness, report
 * type, downsampling option and logo, and validates them. On create it copies them into a
 * ShotcreteReportGenerator and starts generation. Status events from the generator drive IsWorking
 * and LoadingText, and errors and completion are shown as dialogs. Report type and downsampling
 * are held as translated description strings and converted back to enum values at create time. A
 * picked logo is loaded here for preview, and the generator receives its file path only when the
 * report is created.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using UtilitiesLib.Logs;
using Shotcrete.Reports;
using UtilitiesLib.Extensions;
using UserInterfaceLibrary.WindowServices;
using UserInterfaceLibrary.MVVMComponents;
using Shotcrete.Reports.ShotcreteReport;
using Settings = Shotcrete.Settings;

namespace Shotcrete_Analysis.ViewModels
{
    internal class GenerateReportViewModel : ValidationViewModel
    {
        private const string s_LogSource = "GenerateReportVM";

        private string m_MineSite;
        private string m_Location;
        /// <summary>
        /// Held as text in millimetres, and converted to metres in CreateReport.
        /// </summary>
        private string m_RequiredThickness;
        private Bitmap m_Logo;

        private ShotcreteReportGenerator m_ReportGenerator;

        private string m_SelectedReportType;
        public List<string> ReportTypeOptions { get; }
        /// <summary>
        /// Fallback used when the project's saved report type matches no option.
        /// </summary>
        private const Settings.ReportTypes s_DefaultReportType = Settings.ReportTypes.WithLabels;

        private string m_SelectedDownsampleOption;
        public List<string> DownsampleOptions { get; }
        private const Settings.DownSamplingOptions s_DefaultDownsamplingOptions = Settings.DownSamplingOptions.Medium;

        private bool m_IsWorking;
        private string m_LoadingText;

        /// <summary>
        /// Kept as the concrete type so each setter can call RaiseCanExecuteChanged.
        /// </summary>
        private readonly UtilitiesLib.GenericCommand m_CreateReportCommand;
        public ICommand CreateReportCommand => m_CreateReportCommand;

        private readonly UtilitiesLib.GenericCommand m_ChangeLogoCommand;
        public ICommand ChangeLogoCommand => m_ChangeLogoCommand;

        /// <summary>
        /// A new command object is built on each read of the property.
        /// </summary>
        public ICommand CloseCommand => new UtilitiesLib.GenericCommand<Window>(Close);

        public string MineSite
        {
            get { return m_MineSite; }
            set
            {
                Logger.LogPropertyValue(value, s_LogSource);

                m_MineSite = value;
                // The value is validated first and the create command is re-queried after, so the
                // button's enabled state follows the new value; the other editable setters follow
                // the same order.
                ValidateProperty(value, nameof(MineSite));
                notifyPropertyChanged(nameof(MineSite));

                m_CreateReportCommand.RaiseCanExecuteChanged();
            }
        }
        public string Location
        {
            get { return m_Location; }
            set
            {
                Logger.LogPropertyValue(value, s_LogSource);

                m_Location = value;
                ValidateProperty(value, nameof(Location));
                notifyPropertyChanged(nameof(Location));

                m_CreateReportCommand.RaiseCanExecuteChanged();
            }
        }
        public string RequiredThickness
        {
            get { return m_RequiredThickness; }
            set
            {
                Logger.LogPropertyValue(value, s_LogSource);

                m_RequiredThickness = value;
                ValidateProperty(value, nameof(RequiredThickness));
                notifyPropertyChanged(nameof(RequiredThickness));

                m_CreateReportCommand.RaiseCanExecuteChanged();
            }
        }

        public Bitmap Logo
        {
            get { return m_Logo; }
            private set
            {
                // The replaced bitmap is this view model's own, so it is released here.
                m_Logo?.Dispose();
                m_Logo = value;
                notifyPropertyChanged(nameof(Logo));
            }
        }

        public string SelectedReportType
        {
            get { return m_SelectedReportType; }
            set
            {
                Logger.LogPropertyValue(value, s_LogSource);

                m_SelectedReportType = value;
                ValidateProperty(value, nameof(SelectedReportType));
                notifyPropertyChanged(nameof(SelectedReportType));
                m_CreateReportCommand.RaiseCanExecuteChanged();
            }
        }

        public string SelectedDownsampleOption
        {
            get { return m_SelectedDownsampleOption; }
            set
            {
                Logger.LogPropertyValue(value, s_LogSource);

                m_SelectedDownsampleOption = value;
                ValidateProperty(value, nameof(SelectedDownsampleOption));
                notifyPropertyChanged(nameof(SelectedDownsampleOption));
                m_CreateReportCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsWorking
        {
            get { return m_IsWorking; }
            set
            {
                // Notifies only on a real change, and the same holds for LoadingText.
                if (m_IsWorking != value)
                {
                    m_IsWorking = value;
                    notifyPropertyChanged(nameof(IsWorking));
                }
            }
        }
        public string LoadingText
        {
            get { return m_LoadingText; }
            private set
            {
                if (m_LoadingText != value)
                {
                    m_LoadingText = value;
                    notifyPropertyChanged(nameof(LoadingText));
                }
            }
        }

        /// <summary>
        /// The localised "All Files|*.*" filter, a whole filter already; any file type can be
        /// picked, so ChangeLogo refuses a file that cannot be decoded as an image.
        /// </summary>
        private readonly string s_AllFilesFilter = Localisation.UIStrings.ALL_FILES;
        /// <summary>
        /// Stays empty until a logo is picked successfully; CreateReport hands the path on only
        /// when it is not empty.
        /// </summary>
        private string m_NewLogoFilepath;

        public GenerateReportViewModel(Shotcrete.ShotcreteDataProvider dataProvider) : base(false)
        {
            m_IsWorking = false;

            // OnErrorTriggered is the generator's callback for showing errors.
            m_ReportGenerator = new ShotcreteReportGenerator(dataProvider, OnErrorTriggered);
            m_ReportGenerator.IsSaveReportPathAutomatic = false;
            m_ReportGenerator.IsCalculateVolume = true;
            // The align page is included only for projects that were ever georeferenced.
            m_ReportGenerator.IncludeAlignPage = dataProvider.Project.WasEverAGeoreferencedProject;
            // Starts with the colour map midpoint, which is replaced in CreateReport when the
            // entered thickness parses.
            m_ReportGenerator.RequiredThickness = dataProvider.CurrentColourMap.Midpoint;
            m_ReportGenerator.GenerationStatusChanged += OnGenerationStatusChanged;
            m_ReportGenerator.ReportCompleted += OnReportGenerationFinished;

            m_CreateReportCommand = new UtilitiesLib.GenericCommand(CreateReport, (_) => CanSave());
            m_ChangeLogoCommand = new UtilitiesLib.GenericCommand(() => ChangeLogo());

            // Both option lists hold the translated description of each enum value, in declaration
            // order.
            ReportTypeOptions = new List<string>(((Settings.ReportTypes[])Enum.GetValues(typeof(Settings.ReportTypes)))
                                                     .Select(o => o.TranslatedDescription()));
            DownsampleOptions = new List<string>(((Settings.DownSamplingOptions[])Enum.GetValues(typeof(Settings.DownSamplingOptions)))
                                                     .Select(o => o.TranslatedDescription()));

            string defaultReportType = dataProvider.Project.Settings.Scanner.ReportType.TranslatedDescription();
            // FirstOrDefault yields null when the project's report type has no matching option,
            // which triggers the fallback below. If the fallback also fails to match, the
            // selection stays null.
            m_SelectedReportType = ReportTypeOptions.FirstOrDefault(x => x == defaultReportType);
            if (string.IsNullOrEmpty(m_SelectedReportType))
            {
                defaultReportType = s_DefaultReportType.TranslatedDescription();
                m_SelectedReportType = ReportTypeOptions.FirstOrDefault(x => x == defaultReportType);
            }
            string defaultDownsamplingType = s_DefaultDownsamplingOptions.TranslatedDescription();
            m_SelectedDownsampleOption = DownsampleOptions.FirstOrDefault(x => x == defaultDownsamplingType);

            // Metres to millimetres, with the uint cast dropping the fraction: a midpoint of
            // 0.0755 gives 75.5, then 75, then "75".
            m_RequiredThickness = ((uint)(dataProvider.CurrentColourMap.Midpoint * 1000)).ToString();

            m_Logo = m_ReportGenerator.Logo;
            m_LoadingText = "";
            m_NewLogoFilepath = "";

            // The fields above were set directly, bypassing the setters, so validation and the
            // create command's state are evaluated here once.
            ValidateModel();
            m_CreateReportCommand.RaiseCanExecuteChanged();
        }

        private void OnErrorTriggered(string message, string caption)
        {
            InformationDialogBox.Show(message, caption, MessageType.Error);
        }

        private void OnReportGenerationFinished(object sender, string message)
        {
            InformationDialogBox.Show(message, Localisation.UIStrings.REPORT, MessageType.Information);
        }

        private void ChangeLogo()
        {
            Logger.Log($"Opening file dialog window to browse for new logo file.", s_LogSource);

            // A local copy receives the dialog's result, so that it can be compared with the
            // previous path before anything changes.
            string newLogoFilepath = m_NewLogoFilepath;
            var dialog = WindowsServiceFactory.CreateFileDialogService(WindowsServiceConfigFactory.CreateFileDialogConfig(filter: s_AllFilesFilter), 
                                                                       (path) => newLogoFilepath = path);
            dialog.ShowDialog();

            // An empty result, or the same file as last time, leaves the logo untouched.
            if (!string.IsNullOrEmpty(newLogoFilepath) && newLogoFilepath != m_NewLogoFilepath)
            {
                // The file bytes are read up front, so the file is not held open while the bitmap
                // is alive; the stream is left for the bitmap to use. A file that is no image
                // leaves the logo and its path as they were.
                try
                {
                    Logo = (Bitmap)Image.FromStream(new MemoryStream(File.ReadAllBytes(newLogoFilepath)));
                }
                catch (ArgumentException e)
                {
                    // Image.FromStream throws ArgumentException for data it cannot decode, and its
                    // message is shown.
                    OnErrorTriggered(e.Message, Localisation.MessageStrings.ERROR);
                    return;
                }
                m_NewLogoFilepath = newLogoFilepath;
                Logger.Log($"New logo selected from path: {m_NewLogoFilepath}", s_LogSource);
            }
        }

        private void OnGenerationStatusChanged(object sender, EventArgs e)
        {
            // Both values are copied from the generator on every status event.
            LoadingText = m_ReportGenerator.ReportGeneratorStatus;
            IsWorking = m_ReportGenerator.IsWorking;
        }

        private void CreateReport()
        {
            Logger.Log("Generate report button pressed.", s_LogSource);

            m_ReportGenerator.MineSite = MineSite;
            m_ReportGenerator.Location = Location;

            // The starting value is what the generator gets unless the extension call overwrites
            // it through ref; downsampling works the same way with Medium.
            Settings.ReportTypes reportType = Settings.ReportTypes.WithLabels;
            m_SelectedReportType.EnumValueFromTranslatedDescription(ref reportType);
            m_ReportGenerator.ReportType = reportType;

            Settings.DownSamplingOptions downsampleRate = Settings.DownSamplingOptions.Medium;
            m_SelectedDownsampleOption.EnumValueFromTranslatedDescription(ref downsampleRate);
            m_ReportGenerator.DownsampleOption = downsampleRate;

            // Typed in millimetres, handed on in metres; text that is no number keeps the generator's value.
            if (double.TryParse(RequiredThickness, out double requiredThickness))
            {
                // For example, "75" parses to 75 and is passed on as 0.075.
                m_ReportGenerator.RequiredThickness = requiredThickness / 1000;
            }

            if (!string.IsNullOrEmpty(m_NewLogoFilepath))
            {
                // Passed only when a logo was picked in this dialog; otherwise the generator keeps
                // its own logo.
                m_ReportGenerator.ChangeLogo(m_NewLogoFilepath);
            }

            m_ReportGenerator.GenerateReport();
        }

        private void Close(Window window)
        {
            Logger.Log("Closing Generate report window.", s_LogSource);
            window.Close();
        }
    }
}
