/*
 * Drives the Shotcrete ribbon: it opens the settings and import dialogs, runs change-map
 * processing and align georeferencing on worker tasks, and manages rectangle and polygon cropping
 * for the primary and align viewers. Ribbon enablement comes from a few pieces of shared state:
 * the two cropping services' IsCropping flags, the private RibbonIsLocked flag, the crop-mode
 * toggles and the providers' selected points. Whenever any of these changes, RefreshRibbon
 * re-raises every dependent property and the report command's CanExecute. Background work follows
 * the same pattern each time: cancel the previous token, lock the project and ribbon, run the
 * provider call, then unlock in a continuation.
 */
using UtilitiesLib.Logs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Shotcrete_Analysis.Localisation;
using Shotcrete;
using Shotcrete.GenericPointDataSchema;
using Shotcrete.Options;
using Shotcrete.Settings;
using UserInterfaceLibrary.Graphics;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib;
using UserInterfaceLibrary._2DViewer;
using UserInterfaceLibrary._3DViewer;
using PointsLib.Crop;
using Shotcrete.ViewModels;
using Shotcrete_Analysis.WindowFactories;
using ColorMapDialogService = Shotcrete_Analysis.WindowFactories.ColorMapDialogService;
using MathsLib;
using PointsLib.Images.ImageProcessing;
using PointsLib.Images.PointClouds;
using PointsLib.IO;
using Shotcrete.MonitoredPoints;
using Shotcrete.DataAnalysis.ChangeDetection;
using PointsLib.Monitoring;
using PointsLib.ProcessExtensions.PointUIntensityValues;
using PointsLib.Registration;
using Shotcrete_Analysis.Views.Align;
using Shotcrete_Analysis.ViewModels.AlignViewModels;
using UtilitiesLib.Extensions;
using ProjectErrorStrings = Shotcrete.Localisation.ErrorStrings;
using UtilitiesLib.Files;

namespace Shotcrete_Analysis.ViewModels
{
	/// <summary>
	/// Depends on the data provider being a ShotcreteDataProvider with a project already set,
	/// because the constructor and most members read CastDataProvider.Project straight away.
	/// </summary>
	public class ShotcreteMenuViewModel : MenuViewModel
	{
		private const string s_LogSource = "ShotcreteMenuVM";
		/// <summary>
		/// Number of decimal places that imported target control coordinates are rounded to.
		/// </summary>
		private const int s_ControlFileDecimalPlaces = 3;

		/// <summary>
		/// Created once in the constructor so that RefreshRibbon and the point-provider handler can
		/// raise CanExecuteChanged on the same instance the view is bound to.
		/// </summary>
		private readonly GenericCommand m_GenerateReportCommand;

		private IViewPortControl m_Viewer;
		private IViewPortControl m_AlignViewer;
		private IWindowDialogService m_RawColourService;
		private ColorMapDialogService m_ColourMapService;
		private IWindowDialogService m_OptimisedRegistrationSettings;
		private IWindowDialogService m_ImportDataService;
		private IWindowDialogService m_ReportGeneratorService;
		/// <summary>
		/// Cropping service for the primary viewer; it must be non-null, and its IsCropping flag
		/// gates most of the home ribbon.
		/// </summary>
		private PointProviderCropper<IMonitorable> m_CroppingService;
		/// <summary>
		/// Stays null unless the project was ever georeferenced, which is why every IsCropping read
		/// of it goes through AlignCroppingServiceIsCropping.
		/// </summary>
		private PointProviderCropper<IMonitorable> m_AlignCroppingService;
		private bool m_IsSelectRectangleCropButtonSelected;
		private bool m_IsSelectPolygonCropButtonSelected;
		private bool m_IsAlignSelectRectangleCropButtonSelected;
		private bool m_IsAlignSelectPolygonCropButtonSelected;
		private bool m_WorkflowIsLocked;
		private Action<DataModel.IProject> m_CloseProject;
		/// <summary>
		/// Replaced on every processing run, after the previous source has been cancelled, so a new
		/// run signals any earlier run still in progress.
		/// </summary>
		private CancellationTokenSource m_CancellationTokenSource;
		private CancellationTokenSource m_AlignCancellationTokenSource;
		private bool m_RibbonIsLocked;

		/// <summary>
		/// Allowed extensions for the system offset matrix file dialog.
		/// </summary>
		private readonly string[] s_MatrixFileFileExtensions = { ".csv", ".txt", ".cal" };

		private readonly string[] s_TargetControlFileExtensions = { ".csv", ".txt" };

		/// <summary>
		/// Shown as an option in the coordinate-system dialog; the selected text is compared
		/// against this value to decide whether points are converted.
		/// </summary>
		private readonly string s_SurveyorCoordinates = UIStrings.SURVEYOR_COORDINATES_OPTION;

		private readonly string s_CartesianCoordinates = UIStrings.CARTESIAN_COORDINATES_OPTION;

		#region Ribbon Commands

		/// <summary>
		/// A direct cast, so it throws InvalidCastException if the base DataProvider is of any
		/// other type.
		/// </summary>
		public ShotcreteDataProvider CastDataProvider => (ShotcreteDataProvider)DataProvider;

		public bool IsProjectLoaded => DataProvider.IsProjectSet;

		/// <summary>
		/// Each read of these command properties builds a new GenericCommand, with no CanExecute
		/// predicate.
		/// </summary>
		public ICommand ShowRawDataColoursDialogCommand => new GenericCommand(() => ShowRawDataColoursDialog());

		public ICommand ImportDataCommand => new GenericCommand(() => ImportData());

		public ICommand ShowColourMapDialogCommand => new GenericCommand(() => ShowColourMapWindow());

		public ICommand ShowOptimisedSettingsDialogCommand => new GenericCommand(() => ShowOptimisedSettingsWindow());

		public ICommand CompleteCropCommand => new GenericCommand(() => CompleteCrop());

		public ICommand AbortCropCommand => new GenericCommand(() => AbortCrop());

		/// <summary>
		/// Both crop commands go through StartCrop, which stops selected-scan updates before the
		/// cropper removes or keeps the current selection.
		/// </summary>
		public ICommand RemoveSelected => new GenericCommand(() => StartCrop(() => m_CroppingService.RemoveSelected()));

		public ICommand KeepSelected => new GenericCommand(() => StartCrop(() => m_CroppingService.KeepOnlySelected()));

		public ICommand ProcessCommand => new GenericCommand(() => ProcessData());

		public ICommand GenerateReportCommand => m_GenerateReportCommand;

		public IViewPortControl Viewer
		{
			set => m_Viewer = value;
		}

		/// <summary>
		/// True only when the primary point source has at least one point, a change map is selected
		/// and the ribbon is enabled (not cropping, not locked).
		/// </summary>
		private bool CanGenerateReport =>
			CastDataProvider?.PrimaryPointProvider?.PointSource != null &&
			CastDataProvider?.SelectedChangeData != null &&
			CastDataProvider.PrimaryPointProvider.PointSource.Count > 0 &&
			EnableRibbon;

		/// <summary>
		/// Rectangle and polygon modes are separate toggles that share the viewer's selection mode;
		/// turning one off restores the default selection method only if the other is also off.
		/// </summary>
		public bool IsSelectRectangleCropButtonSelected
		{
			get { return m_IsSelectRectangleCropButtonSelected; }
			set
			{
				Logger.Log($"Rectangle crop mode {(value ? "selected." : "deselected.")}", s_LogSource);
				m_IsSelectRectangleCropButtonSelected = value;
				if (value)
					m_Viewer.Viewer<IPoint3DViewModel>().Model.RectangularSelectionModeOn();
				else
				{
					if (!IsSelectPolygonCropButtonSelected)
						m_Viewer.Viewer<IPoint3DViewModel>().Model.RestoreDefaultSelectionMethod();
					// Deselecting either mode always clears the current selection, so include and
					// exclude never act on points picked under a mode that is now off.
					CastDataProvider.PrimaryPointProvider.ClearSelection();
				}
				notifyPropertyChanged(nameof(IsSelectRectangleCropButtonSelected));
				// Changing the mode changes whether the include and exclude buttons are enabled,
				// so the ribbon is refreshed.
				RefreshRibbon();
			}
		}

		public bool IsSelectPolygonCropButtonSelected
		{
			get { return m_IsSelectPolygonCropButtonSelected; }
			set
			{
				Logger.Log($"Polygon crop mode {(value ? "selected." : "deselected.")}", s_LogSource);
				m_IsSelectPolygonCropButtonSelected = value;
				if (value)
					m_Viewer.Viewer<IPoint3DViewModel>().Model.PolygonalSelectionModeOn();
				else
				{
					if (!IsSelectRectangleCropButtonSelected)
						m_Viewer.Viewer<IPoint3DViewModel>().Model.RestoreDefaultSelectionMethod();
					CastDataProvider.PrimaryPointProvider.ClearSelection();
				}
				notifyPropertyChanged(nameof(IsSelectPolygonCropButtonSelected));
				RefreshRibbon();
			}
		}

		/// <summary>
		/// The selection needs more than one point; with exactly one point selected, the include
		/// and exclude buttons stay disabled.
		/// </summary>
		public bool EnableIncludeExcludeSelectionButtons =>
			  !m_CroppingService.IsCropping &&
			  !RibbonIsLocked &&
			  CastDataProvider.PrimaryPointProvider.SelectedPoints.Count > 1 &&
			  (IsSelectPolygonCropButtonSelected || IsSelectRectangleCropButtonSelected);

		public bool EnableApplyCancelCroppingButtons =>
			   m_CroppingService.IsCropping &&
			   !RibbonIsLocked;

		/// <summary>
		/// This toggle and UnoptimisedRegistrationEnabled share IsFineRegistration and differ only
		/// in the ICP alignment type, so at most one of them reads true.
		/// </summary>
		public bool OptimisedRegistrationEnabled
		{
			get => CastDataProvider.Project.Settings.Project.ICPAlignmentType == ICPAlignmentTypeOptions.Optimised &&
					CastDataProvider.Project.Settings.IsFineRegistration;
			set
			{
				Logger.LogPropertyValue(value, s_LogSource, nameof(OptimisedRegistrationEnabled));
				// The value goes into IsFineRegistration, but the type is set to Optimised either
				// way; unchecking therefore turns fine registration off and makes both toggles
				// read false.
				CastDataProvider.Project.Settings.IsFineRegistration = value;
				CastDataProvider.Project.Settings.Project.ICPAlignmentType = ICPAlignmentTypeOptions.Optimised;
				// Settings are written to the project directory straight away, and both toggles
				// are notified because each one's getter depends on the other's state.
				SaveProjectSettings();

				notifyPropertyChanged(nameof(OptimisedRegistrationEnabled));
				notifyPropertyChanged(nameof(UnoptimisedRegistrationEnabled));
			}
		}

		public bool UnoptimisedRegistrationEnabled
		{
			get => CastDataProvider.Project.Settings.Project.ICPAlignmentType == ICPAlignmentTypeOptions.Unoptimised &&
					CastDataProvider.Project.Settings.IsFineRegistration;
			set
			{
				Logger.LogPropertyValue(value, s_LogSource, nameof(UnoptimisedRegistrationEnabled));
				CastDataProvider.Project.Settings.IsFineRegistration = value;
				CastDataProvider.Project.Settings.Project.ICPAlignmentType = ICPAlignmentTypeOptions.Unoptimised;
				SaveProjectSettings();

				notifyPropertyChanged(nameof(UnoptimisedRegistrationEnabled));
				notifyPropertyChanged(nameof(OptimisedRegistrationEnabled));
			}
		}

		/// <summary>
		/// These three properties use the same condition but are notified separately, so each
		/// binding updates on its own.
		/// </summary>
		public bool EnableWorkflowRibbon => !m_CroppingService.IsCropping && !RibbonIsLocked;

		public bool EnableAlignProcessingButton => !m_CroppingService.IsCropping && !RibbonIsLocked;

		public bool EnableRibbon => !m_CroppingService.IsCropping && !RibbonIsLocked;

		/// <summary>
		/// Depends only on the align cropper; unlike the home ribbon flags, it ignores
		/// RibbonIsLocked.
		/// </summary>
		public bool AlignRibbonEnabled => !AlignCroppingServiceIsCropping;

		/// <summary>
		/// Private, but its setter refreshes the whole ribbon; worker tasks set it through
		/// Dispatcher.Invoke so the notifications are raised on the UI thread.
		/// </summary>
		private bool RibbonIsLocked
		{
			get => m_RibbonIsLocked;
			set
			{
				m_RibbonIsLocked = value;
				notifyPropertyChanged(nameof(RibbonIsLocked));
				RefreshRibbon();
			}
		}

		private bool AlignCroppingServiceIsCropping => m_AlignCroppingService != null && m_AlignCroppingService.IsCropping;

		public ICommand ImportTargetControlFileCommand => new GenericCommand(() => ImportTargetControlFile());

		public ICommand ImportSystemOffsetFileCommand => new GenericCommand(() => ImportSystemOffsetFile());

		public ICommand ShowAlignParametersCommand => new GenericCommand(() => ShowAlignParameters());

		public ICommand ProcessAlignCommand => new GenericCommand(() => ProcessAlign());

		public ICommand ShowAlignResultsCommand => new GenericCommand(() => ShowAlignResults());

		public ICommand CompleteAlignCropCommand => new GenericCommand(() => CompleteAlignCrop());

		public ICommand AbortAlignCropCommand => new GenericCommand(() => AbortAlignCrop());

		public ICommand AlignKeepSelectedCommand => new GenericCommand(() => StartAlignCrop(() => m_AlignCroppingService.KeepOnlySelected()));

		public ICommand AlignRemoveSelectedCommand => new GenericCommand(() => StartAlignCrop(() => m_AlignCroppingService.RemoveSelected()));

		public IViewPortControl AlignViewer
		{
			set => m_AlignViewer = value;
		}

		public bool IsAlignSelectRectangleCropButtonSelected
		{
			get { return m_IsAlignSelectRectangleCropButtonSelected; }
			set
			{
				Logger.Log($"Align rectangle crop mode {(value ? "selected." : "deselected.")}", s_LogSource);
				m_IsAlignSelectRectangleCropButtonSelected = value;
				if (value)
					m_AlignViewer.Viewer<IPoint3DViewModel>().Model.RectangularSelectionModeOn();
				else
				{
					if (!IsAlignSelectPolygonCropButtonSelected)
						m_AlignViewer.Viewer<IPoint3DViewModel>().Model.RestoreDefaultSelectionMethod();
					CastDataProvider.AlignScanPointProvider.ClearSelection();
				}
				notifyPropertyChanged(nameof(IsAlignSelectRectangleCropButtonSelected));
				RefreshRibbon();
			}
		}

		public bool IsAlignSelectPolygonCropButtonSelected
		{
			get { return m_IsAlignSelectPolygonCropButtonSelected; }
			set
			{
				Logger.Log($"Align polygon crop mode {(value ? "selected." : "deselected.")}", s_LogSource);
				m_IsAlignSelectPolygonCropButtonSelected = value;
				if (value)
					m_AlignViewer.Viewer<IPoint3DViewModel>().Model.PolygonalSelectionModeOn();
				else
				{
					if (!IsAlignSelectRectangleCropButtonSelected)
						m_AlignViewer.Viewer<IPoint3DViewModel>().Model.RestoreDefaultSelectionMethod();
					CastDataProvider.AlignScanPointProvider.ClearSelection();
				}
				notifyPropertyChanged(nameof(IsAlignSelectPolygonCropButtonSelected));
				RefreshRibbon();
			}
		}

		/// <summary>
		/// Also requires the align tab to be visible, which implies the align cropper was wired up
		/// in the constructor.
		/// </summary>
		public bool EnableAlignIncludeExcludeSelectionButtons =>
			   AlignTabVisible &&
			   !AlignCroppingServiceIsCropping &&
			   !RibbonIsLocked &&
			   CastDataProvider.AlignScanPointProvider.SelectedPoints.Count > 1 &&
			   (IsAlignSelectPolygonCropButtonSelected || IsAlignSelectRectangleCropButtonSelected);

		public bool EnableAlignApplyCancelCroppingButtons =>
			   AlignTabVisible &&
			   AlignCroppingServiceIsCropping &&
			   !RibbonIsLocked;

		/// <summary>
		/// Read from project settings; the import methods notify these names after they replace the
		/// files.
		/// </summary>
		public string SystemOffsetFileName => CastDataProvider.Project.Settings.Project.AlignProjectCalibrationMatrixName;

		public string TargetControlFileName => CastDataProvider.Project.Settings.Project.TargetControlFileName;
		#endregion

		public ICommand AlignTabSelectedCommand =>
			new GenericCommand(() => OnAlignTabSelected());
		public ICommand HomeTabSelectedCommand => 
			new GenericCommand(() => OnHomeTabSelected());

		public event EventHandler AlignTabSelected;
		public event EventHandler HomeTabSelected;

		/// <summary>
		/// Plain auto-properties: setting them raises no change notification, and the tab commands
		/// keep them mutually exclusive.
		/// </summary>
		public bool IsHomeTabSelected { get; set; }
		public bool IsAlignTabSelected { get; set; }

		
		internal ShotcreteMenuViewModel(ShotcreteDataProvider dataprovider,
			ShotcreteWindowServices windowServices,
			PointProviderCropper<IMonitorable> croppingService,
			PointProviderCropper<IMonitorable> alignCroppingService,
			Action<DataModel.IProject> closeProject) : base(dataprovider)
		{
			// Only the primary cropper is null-checked, because the align cropper is used only for
			// projects that were georeferenced.
			if (croppingService == null)
				throw new ArgumentNullException(nameof(croppingService));
			m_RawColourService = windowServices.RawWindowService;
			m_ImportDataService = windowServices.ImportDataWindowService;
			m_ColourMapService = windowServices.ColorMapDialogService;
			m_OptimisedRegistrationSettings = windowServices.OptimisedRegistrationSettingsDialogService;
			m_ReportGeneratorService = windowServices.GenerateReportWindow;
			m_CroppingService = croppingService;
			// Subscribed so that starting or ending a crop refreshes ribbon enablement.
			m_CroppingService.PropertyChanged += OnCroppingServiceChange;

			//Globally, shotcrete only uses fine registration
			if (CastDataProvider.Project.Settings.IsCoarseRegistration)
			{
				CastDataProvider.Project.Settings.IsCoarseRegistration = false;
			}

			if (!CastDataProvider.Project.Settings.IsFineRegistration)
			{
				CastDataProvider.Project.Settings.IsFineRegistration = true;
			}

            // The software contains old default GICP settings.
            // Now we've updated the defaults, we need to update the user's values if they're too low.
            CorrectGICPSettings();

            m_CloseProject = closeProject;

			ShotcreteProjectLoaded = true;
			AnyProjectLoaded = true;

			// Set on the field rather than the property, so construction raises no notification
			// and no ribbon refresh.
			m_RibbonIsLocked = false;

			// The align cropper is stored and subscribed only when the align tab is shown;
			// otherwise the field stays null.
			AlignTabVisible = dataprovider.Project.WasEverAGeoreferencedProject;
			if (AlignTabVisible)
			{
				m_AlignCroppingService = alignCroppingService;
				m_AlignCroppingService.PropertyChanged += OnAlignCroppingServiceChange;
			}

			m_CancellationTokenSource = new CancellationTokenSource();
			m_AlignCancellationTokenSource = new CancellationTokenSource();

			// The execute delegate re-checks CanGenerateReport, so a stale binding cannot open the
			// report dialog.
			m_GenerateReportCommand = new GenericCommand(MakeReport, _ => CanGenerateReport);

			IsHomeTabSelected = true;
			IsAlignTabSelected = false;

			// Subscribed last, after the croppers and report command exist, because the handlers
			// read them.
			CastDataProvider.PrimaryPointProvider.PropertyChanged += OnPrimaryPointProviderChanged;
			CastDataProvider.AlignScanPointProvider.PropertyChanged += OnAlignPointProviderChanged;
		}

		/// <summary>
		/// Opens the report dialog modally, only if report generation is currently allowed.
		/// </summary>
		private void MakeReport()
		{
			if (CanGenerateReport)
			{
				Logger.Log("Opening the Generate Report window.", s_LogSource);
				m_ReportGeneratorService.ShowDialog();
				Logger.Log("Generate Report window closed.", s_LogSource);
			}
		}

        /// <summary>
        /// Runs the per-node correction for every ScanEnvironmentTypes value and ORs the results,
        /// so a single corrected node is enough to trigger one settings save.
        /// </summary>
        private void CorrectGICPSettings()
        {
            // We don't need to save the project unless something has changed.
            bool changesMade = false;

            foreach (ScanEnvironmentTypes scanType in Enum.GetValues(typeof(ScanEnvironmentTypes)))
            {
                GeneralisedICPNode existingGICPSettings = CastDataProvider.Project.Settings.GetGeneralisedICPSettings(scanType);
                changesMade |= CorrectGICPSettings(existingGICPSettings);
            }

            if (changesMade)
            {
                SaveProjectSettings();
            }
        }

        /// <summary>
        /// Forces percentage downsampling, then limits final overlap to 10–100 in steps of 10 and
        /// the downsampling percentage to 5–100 in steps of 5; returns whether any field was
        /// written.
        /// </summary>
        private bool CorrectGICPSettings(GeneralisedICPNode gICPSettings)
        {
            bool changesMade = false;

            // Downsampling percentage is the only valid option in Shotcrete.
            if (gICPSettings.IsDownsamplingByPercentage != true)
            {
                gICPSettings.IsDownsamplingByPercentage = true;
                changesMade = true;
            }

            if (CorrectGCIPPercentageValues(gICPSettings.FinalOverlapPercentage, 10, 10, out double correctedFinalOverlapPercentage))
            {
                gICPSettings.FinalOverlapPercentage = correctedFinalOverlapPercentage;
                changesMade = true;
            }

            if (CorrectGCIPPercentageValues(gICPSettings.DownsamplingPercentageOfPoints, 5, 5, out double correctedDownSamplingPercentageOfPoints))
            {
                gICPSettings.DownsamplingPercentageOfPoints = correctedDownSamplingPercentageOfPoints;
                changesMade = true;
            }

            return changesMade;
        }

        /// <summary>
        /// Checks are applied in order: above 100 becomes 100, below the minimum becomes the
        /// minimum, and an off-step value is passed to RoundToNearestIncrement. For example, with
        /// minimum 10 and step 10, 150 becomes 100, 7 becomes 10, 100 is left unchanged and 12 is
        /// rounded.
        /// </summary>
        private bool CorrectGCIPPercentageValues(double inputPercentage, double minimumValue, uint incrementValue, out double value)
        {
            // The out value is 0 whenever the method returns false; callers read it only when the
            // result is true.
            value = 0;
            if (inputPercentage > 100)
            {
                value = 100;
                return true;
            }
            if (inputPercentage < minimumValue)
            {
                value = minimumValue;
                return true;
            }
            // Uses the floating-point remainder, so a value such as 20.5 with step 5 leaves 0.5
            // and is rounded.
            if (inputPercentage % incrementValue != 0)
            {
                value = inputPercentage.RoundToNearestIncrement(incrementValue);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Leaves both crop modes, which clears the selection, then starts ComputeChangeMap on a
        /// worker task with the project and ribbon locked.
        /// </summary>
        private void ProcessData()
		{
			Logger.Log("Starting to process data.", s_LogSource);

			// Setting these through the properties also restores the default selection method and
			// refreshes the ribbon.
			IsSelectRectangleCropButtonSelected = false;
			IsSelectPolygonCropButtonSelected = false;

			var name = string.Empty;
			int cnt = 0;
			// Asks the provider for a change-map name up to 500 times until it does not match an
			// existing change map; after 500 attempts the last name is used anyway.
			do
			{
				name = CastDataProvider.GetValidChangeMapName();
				cnt++;
			}
			while (CastDataProvider.ChangeData.Any(cd => cd.Name == name) && cnt < 500);

			if (CastDataProvider.CanProcess)
			{
				// Cancels any earlier run's token before creating a new source, so an in-flight
				// ComputeChangeMap sees the cancellation.
				m_CancellationTokenSource.Cancel();
				m_CancellationTokenSource = new CancellationTokenSource();
				var cancellationToken = m_CancellationTokenSource.Token;

				// TaskScheduler.Current is the default pool scheduler when this is called from a
				// UI command outside any task.
				Task.Factory.StartNew(
					() =>
					{
						CastDataProvider.LoadingText = "";
						// Locks the project and the ribbon before computing, and stops the
						// selected scan from changing while the map is built.
						CastDataProvider.Project.IsLocked = true;
						Application.Current.Dispatcher.Invoke(() => RibbonIsLocked = true);
						CastDataProvider.CanUpdateSelectedScan = false;

						CastDataProvider.ComputeChangeMap(name, cancellationToken);
					},
					cancellationToken,
					TaskCreationOptions.None,
					TaskScheduler.Current)
					.ContinueWith(_ =>
					{
						CastDataProvider.LoadingText = "";
						CastDataProvider.Project.IsLocked = false;
						Application.Current.Dispatcher.Invoke(() => RibbonIsLocked = false);
						CastDataProvider.CanUpdateSelectedScan = true;
						Logger.Log("Processing finished.", s_LogSource);
					});
				// Called as soon as the task is queued, not when processing finishes.
				UpdateMenuState();

			}
		}

		private void ShowRawDataColoursDialog()
		{
			Logger.Log("Opening the Raw Data Colour window.", s_LogSource);
			m_RawColourService.ShowDialog();
			Logger.Log("Raw Data Colour window closed.", s_LogSource);
		}

		private void ImportData()
		{
			Logger.Log("Opening the Import Data window.", s_LogSource);
			m_ImportDataService.ShowDialog();
			Logger.Log("Import Data window closed.", s_LogSource);
		}

		/// <summary>
		/// After the dialog closes, the dialog's NewColourMap is applied and saved whatever the
		/// dialog result.
		/// </summary>
		private void ShowColourMapWindow()
		{
			Logger.Log("Opening the Colour Map Configuration window.", s_LogSource);
			m_ColourMapService.ShowDialog();
			Logger.Log("Colour Map Configuration window closed.", s_LogSource);

			CastDataProvider.CurrentColourMap = m_ColourMapService.NewColourMap;
			CastDataProvider.Project.Settings.Project.SetColourMap(CastDataProvider.CurrentColourMap);
			// Save reports a missing project folder and closes the project rather than throwing.
			Save();
		}

		private void ShowOptimisedSettingsWindow()
		{
			Logger.Log("Opening the Optimised Registration Settings window.", s_LogSource);
			m_OptimisedRegistrationSettings.ShowDialog();
			Logger.Log("Optimised Registration Settings window closed.", s_LogSource);
		}

		/// <summary>
		/// Saves only the settings, to the project directory; Save writes the whole project.
		/// </summary>
		private void SaveProjectSettings()
		{
			CastDataProvider.Project.Settings.Save(CastDataProvider.Project.ProjectDirectory);
		}

		/// <summary>
		/// Only IOException is handled: it is logged, shown to the user and the project is closed
		/// through the callback; any other exception propagates to the caller.
		/// </summary>
		private void Save()
		{
			try
			{
				CastDataProvider.Project.Save();
			}
			catch (IOException ioException)
			{
				Logger.Log(ioException.Message, s_LogSource, ApplicationLogType.Error);
				InformationDialogBox.Show(string.Format(ErrorStrings.PROJECT_COULD_NOT_BE_FOUND,
						CastDataProvider.Project.Name,
						CastDataProvider.Project.ProjectPath,
						ErrorStrings.PROJECT_WILL_NOW_CLOSE),
					ErrorStrings.FAILED_TO_SAVE_PROJECT,
					MessageType.Error);
				m_CloseProject(CastDataProvider.Project);
			}
		}

		/// <summary>
		/// Adds the IsProjectLoaded notification to the base menu refresh.
		/// </summary>
		public override void UpdateMenuState()
		{
			notifyPropertyChanged(nameof(IsProjectLoaded));
			base.UpdateMenuState();
		}

		/// <summary>
		/// Stops selected-scan updates before cropping starts; CompleteCrop or AbortCrop turns them
		/// back on.
		/// </summary>
		private void StartCrop(Action croppingAction)
		{
			Logger.Log("Starting crop.", s_LogSource);
			CastDataProvider.CanUpdateSelectedScan = false;
			croppingAction();
		}

		/// <summary>
		/// Stops the crop before asking the provider to add the cropped data, then allows
		/// selected-scan updates again.
		/// </summary>
		private void CompleteCrop()
		{
			m_CroppingService.StopCrop();
			CastDataProvider.AddNewCroppedData();
			CastDataProvider.CanUpdateSelectedScan = true;
			Logger.Log("Crop complete.", s_LogSource);
		}

		private void AbortCrop()
		{
			Logger.Log("Crop aborted.", s_LogSource);
			m_CroppingService.AbortCrop();
			CastDataProvider.CanUpdateSelectedScan = true;
		}

		/// <summary>
		/// Ignores every property except IsCropping, which is the only cropper state the ribbon
		/// reads.
		/// </summary>
		private void OnCroppingServiceChange(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(PointProviderCropper<IMonitorable>.IsCropping))
			{
				RefreshRibbon();
			}
		}

		private void OnAlignCroppingServiceChange(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(PointProviderCropper<IMonitorable>.IsCropping))
			{
				RefreshRibbon();
			}
		}

		/// <summary>
		/// Covers both home and align enablement and the report command; call it whenever cropping,
		/// locking or crop-mode state changes.
		/// </summary>
		private void RefreshRibbon()
		{
			notifyPropertyChanged(nameof(EnableAlignProcessingButton));
			notifyPropertyChanged(nameof(EnableWorkflowRibbon));
			notifyPropertyChanged(nameof(EnableRibbon));
			notifyPropertyChanged(nameof(EnableApplyCancelCroppingButtons));
			notifyPropertyChanged(nameof(EnableIncludeExcludeSelectionButtons));
			notifyPropertyChanged(nameof(AlignRibbonEnabled));
			notifyPropertyChanged(nameof(EnableAlignApplyCancelCroppingButtons));
			notifyPropertyChanged(nameof(EnableAlignIncludeExcludeSelectionButtons));
			m_GenerateReportCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Any property change may affect CanGenerateReport; the raise is marshalled with
		/// Dispatcher.Invoke so it runs on the UI thread whichever thread raised the event.
		/// </summary>
		private void OnPrimaryPointProviderChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedPoints")
			{
				notifyPropertyChanged(nameof(EnableIncludeExcludeSelectionButtons));
			}
			Application.Current.Dispatcher.Invoke(() => m_GenerateReportCommand.RaiseCanExecuteChanged());
		}

		private void OnAlignPointProviderChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "SelectedPoints")
			{
				notifyPropertyChanged(nameof(EnableAlignIncludeExcludeSelectionButtons));
			}
		}

		/// <summary>
		/// Builds a fresh window service and view model from the current project for each showing.
		/// </summary>
		private void ShowAlignResults()
		{
			Logger.Log("Showing align results screen.", s_LogSource);
			var window = new GeneralWindowService(new AlignResultsScreenView()) { ShowTitleBar = true };
			var viewModel = new AlignResultsViewModel(CastDataProvider.Project, window);
			window.ShowWindow(viewModel, UIStrings.ALIGN_RESULTS, true);
			Logger.Log("Align results screen closed.", s_LogSource);
		}

		/// <summary>
		/// Mirrors ProcessData on the align side: it leaves the align crop modes, locks,
		/// georeferences the selected align scan on a worker task, records the outcome in project
		/// settings and unlocks in a continuation.
		/// </summary>
		private void ProcessAlign()
		{
			Logger.Log("Starting to process align data", s_LogSource, ApplicationLogType.Info);

			IsAlignSelectRectangleCropButtonSelected = false;
			IsAlignSelectPolygonCropButtonSelected = false;

			if (CastDataProvider.CanProcessAlign)
			{
				// Cancels the previous align run's token before replacing the source, so an
				// earlier run in progress is signalled.
				m_AlignCancellationTokenSource.Cancel();
				m_AlignCancellationTokenSource = new CancellationTokenSource();
				var cancellationToken = m_AlignCancellationTokenSource.Token;
				Task.Factory.StartNew(() =>
				{
					CastDataProvider.LoadingText = "";
					CastDataProvider.Project.IsLocked = true;
					Application.Current.Dispatcher.Invoke(() => RibbonIsLocked = true);
					CastDataProvider.CanUpdateSelectedAlignScan = false;

					// Target detection thresholds and the minimum pixels per target come from
					// project settings, as edited in the align parameters screen.
					var options = new TargetDetectionOptions 
						{ 
							LowerIntensityThreshold = CastDataProvider.Project.Settings.Project.AlignTargetIntensityLowerLimit,
							UpperIntensityThreshold = CastDataProvider.Project.Settings.Project.AlignTargetIntensityUpperLimit,
							MinimumNumberOfPixelsPerTarget = CastDataProvider.Project.Settings.Project.AlignMinimumNumberOfPixelsPerTarget
						};
					var alignScan = CastDataProvider.Project.GetSelectedAlignScan();
					if (CastDataProvider.GeoreferenceAlignScan(
						alignScan,
						options,
						out var result,
						out var failureReason,
						out var detailedReason,
						cancellationToken))
					{
						// A successful run records only the success flag, while a failure also
						// stores the reason, so the stored failure reason is meaningful only while
						// LatestAlignResult is false.
						CastDataProvider.Project.Settings.Project.LatestAlignResult = true;

						InformationDialogBox.Show(string.Format(MessageStrings.ALIGN_PROCESSED_SUCCESSFULLY, alignScan.DisplayName), 
							UIStrings.ALIGN_PROCESSING,
							MessageType.Info);
					}
					else
					{
						CastDataProvider.Project.Settings.Project.AlignFailureReason = failureReason;
						CastDataProvider.Project.Settings.Project.LatestAlignResult = false;

						// The detailed reason, when present, follows the main reason after a blank
						// line.
						InformationDialogBox.Show(failureReason + (detailedReason == null ? string.Empty : Environment.NewLine + Environment.NewLine + detailedReason), 
							ErrorStrings.GEOREFERENCING_HAS_FAILED,
							MessageType.Error);
					}
				},
				cancellationToken,
				TaskCreationOptions.None,
				TaskScheduler.Current)
				.ContinueWith(_ =>
				{
					CastDataProvider.LoadingText = "";
					CastDataProvider.Project.IsLocked = false;
					// Saved through Save on the UI thread, so a project whose folder is gone is
					// reported and closed, and the ribbon is still unlocked.
					Application.Current.Dispatcher.Invoke(Save);
					Application.Current.Dispatcher.Invoke(() => RibbonIsLocked = false);
					// Align scan selection is re-enabled only after the save and the ribbon
					// unlock.
					CastDataProvider.CanUpdateSelectedAlignScan = true;
					Logger.Log("Align Processing finished.", s_LogSource);
				});
			}
		}

		/// <summary>
		/// Asks for confirmation, lets the user pick a matrix file, reads it, and replaces the
		/// project's system offset only if reading succeeds.
		/// </summary>
		private void ImportSystemOffsetFile()
		{
			Logger.Log("Importing system offset file.", s_LogSource, ApplicationLogType.Info);
			if (!YesNoConfirmationDialogBox.Show(MessageStrings.ARE_YOU_SURE_YOU_WISH_TO_REPLACE_THE_PROJECTS_SYSTEM_OFFSET_FILE))
			{
				Logger.Log("User doesn't want to replace system offset file.", s_LogSource, ApplicationLogType.Info);
				return;
			}

			string offsetFilePath = "";

			// The callback captures the chosen path; if the dialog is closed without a choice, the
			// path stays empty and the import ends.
			WindowsServiceFactory.CreateFileDialogService(
				WindowsServiceConfigFactory.CreateFileDialogConfig(
					true, 
					true,
					false,    
					Files.FileDialogFilterCreator(UIStrings.SYSTEM_OFFSET_FILE, s_MatrixFileFileExtensions)),
				(path => offsetFilePath = path))
				.ShowDialog();

			Logger.Log($"Offset system file selected at path: {offsetFilePath}.", s_LogSource, ApplicationLogType.Info);

			if (string.IsNullOrEmpty(offsetFilePath))
			{
				Logger.Log("No system offset file selected. Abandoning import.", s_LogSource, ApplicationLogType.Warning);
				return;
			}

			// A read failure is shown to the user and leaves the project's current offset
			// unchanged.
			if (!MatrixIOUtils.TryGenericRead(offsetFilePath, out RealMatrix offsetMatrix, out string failureReason))
			{
				InformationDialogBox.Show(failureReason, ErrorStrings.ERROR, MessageType.Error);
				return;
			}

			// Stores the matrix with just the file name, not the full path, which is what
			// SystemOffsetFileName later shows.
			CastDataProvider.Project.SetNewSystemOffsetMatrix(offsetMatrix, Path.GetFileName(offsetFilePath), 0);
			notifyPropertyChanged(nameof(SystemOffsetFileName));
			Logger.Log("System offset file imported successfully.", s_LogSource, ApplicationLogType.Info);

			InformationDialogBox.Show(MessageStrings.IMPORT_SUCCESSFUL, 
				UIStrings.SYSTEM_OFFSET_FILE, 
				MessageType.Info);
		}

		/// <summary>
		/// Asks for confirmation, then hands a callback to the selection service that converts the
		/// points, rounds them and stores them in the project; an error from opening the file is
		/// reported after SelectFile returns.
		/// </summary>
		private void ImportTargetControlFile()
		{
			Logger.Log("Importing target control file.", s_LogSource, ApplicationLogType.Info);
			if (!YesNoConfirmationDialogBox.Show(MessageStrings.ARE_YOU_SURE_YOU_WISH_TO_REPLACE_THE_PROJECTS_TARGET_CONTROL_FILE))
			{
				Logger.Log("User doesn't want to replace target control file.", s_LogSource, ApplicationLogType.Info);
				return;
			}

			var fileSelectionService = new Shotcrete.Services.TargetControlFileSelectionService();
			if (!fileSelectionService.SelectFile((file, points) =>
			{
				// A null file or a cancelled coordinate dialog ends the import without changing
				// the project or showing a message.
				if (file == null)
				{
					return;
				}

				var name = Path.GetFileName(file.FullName);
				if (!SelectCoordinateSystem(name, out var useSurveyorCoordinates))
				{
					return;
				}

				foreach (Shotcrete.DTO.NamedPoint p in points)
				{
					// Points are converted first, so rounding applies to the Cartesian values; for
					// example 12.34567 is stored as 12.346.
					if (useSurveyorCoordinates)
					{
						p.ConvertFromSurveyorCoordinates();
					}

					p.X = Math.Round(p.X, s_ControlFileDecimalPlaces);
					p.Y = Math.Round(p.Y, s_ControlFileDecimalPlaces);
					p.Z = Math.Round(p.Z, s_ControlFileDecimalPlaces);
				}

				// The project validates the points; on failure its reason is shown and
				// TargetControlFileName is not notified.
				if (!CastDataProvider.Project.SetNewTargetControlFile(name, points, out string failureReason))
				{
					InformationDialogBox.Show(failureReason, ErrorStrings.ERROR_IMPORTING_NEW_TARGET_CONTROL_FILE, MessageType.Error);
					return;
				}

				notifyPropertyChanged(nameof(TargetControlFileName));
				Logger.Log("Target control file imported successfully.", s_LogSource);
				InformationDialogBox.Show(MessageStrings.IMPORT_SUCCESSFUL
				                          , UIStrings.TARGET_CONTROL_FILE
				                          , MessageType.Info);
				return;
			}, out string failureReasonFileOpen))
			{
				InformationDialogBox.Show(failureReasonFileOpen, ErrorStrings.ERROR, MessageType.Error);
				return;
			}
		}

		/// <summary>
		/// Returns false only when the dialog result is false; otherwise the selection counts, and
		/// any option other than surveyor coordinates means Cartesian.
		/// </summary>
		private bool SelectCoordinateSystem(string initialName, out bool useSurveyorCoordinates)
		{
			useSurveyorCoordinates = false;
			// Cast to the concrete dialog so renaming can be turned off and the selected
			// coordinate system can be read afterwards.
			var selectSystemDialog = (NameObjectWithCoordinateSystemDialog)WindowsServiceFactory.CreateNameObjectWithCoordinateSystemDialogService(
				UIStrings.TARGET_CONTROL_FILE,
				UIStrings.COORDINATE_SYSTEM,
				initialName,
				new List<string> { s_SurveyorCoordinates, s_CartesianCoordinates });
			selectSystemDialog.AllowRename = false;
			selectSystemDialog.ShowDialog();

			if (selectSystemDialog.Result == false)
			{
				return false;
			}

			useSurveyorCoordinates = selectSystemDialog.SelectedCoordinateSystem == s_SurveyorCoordinates;
			return true;
		}

		/// <summary>
		/// Align counterpart of AbortCrop; it assumes the align cropper exists, which holds only
		/// for projects that were georeferenced.
		/// </summary>
		private void AbortAlignCrop()
		{
			Logger.Log("Align crop aborted.", s_LogSource);
			m_AlignCroppingService.AbortCrop();
			CastDataProvider.CanUpdateSelectedAlignScan = true;
		}

		/// <summary>
		/// Same order as CompleteCrop: stop the crop, add the cropped align data, then allow align
		/// scan selection again.
		/// </summary>
		private void CompleteAlignCrop()
		{
			m_AlignCroppingService.StopCrop();
			CastDataProvider.AddNewCroppedAlignData();
			CastDataProvider.CanUpdateSelectedAlignScan = true;
			Logger.Log("Align crop complete.", s_LogSource);
		}

		private void StartAlignCrop(Action croppingAction)
		{
			Logger.Log("Starting Align crop.", s_LogSource);
			CastDataProvider.CanUpdateSelectedAlignScan = false;
			croppingAction();
		}

		/// <summary>
		/// Shows the parameters view modally, bound to a view model over the current project.
		/// </summary>
		private void ShowAlignParameters()
		{
			Logger.Log("Showing align parameters screen.", s_LogSource);

			var view = new AlignTargetDetectionParametersView();
			var viewModel = new AlignTargetDetectionParametersViewModel(CastDataProvider.Project);

			view.DataContext = viewModel;
			view.ShowDialog();
			Logger.Log("Align parameters screen closed.", s_LogSource);
		}

		/// <summary>
		/// Updates the selection flags before raising the event, so handlers see the new tab state.
		/// </summary>
		private void OnAlignTabSelected()
		{
			IsAlignTabSelected = true;
			IsHomeTabSelected = false;
			AlignTabSelected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Home tab counterpart of OnAlignTabSelected, with the same ordering.
		/// </summary>
		private void OnHomeTabSelected()
		{
			IsHomeTabSelected = true;
			IsAlignTabSelected = false;
			HomeTabSelected?.Invoke(this, EventArgs.Empty);
		}
	}
}
