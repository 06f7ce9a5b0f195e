using System;
using System.Windows;
using System.Windows.Input;
using DataModel.Enumerations;
using Shotcrete;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib;
using UtilitiesLib.Files;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
	/// <summary>
	/// View model of the Import Data window: a point file imported into the project as a raw scan, or
	/// as an align scan.
	/// </summary>
	public class ImportDataViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
	{
		private const string s_LogSource = "ImportDataVM";

		private readonly ShotcreteDataProvider m_DataProvider;
		private string m_FilePath = string.Empty;
		private bool m_IsAlignData;

		public ImportDataViewModel(ShotcreteDataProvider dataProvider) : base(false)
		{
			m_DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
		}

		/// <summary>
		/// The point file to import.
		/// </summary>
		public string FilePath
		{
			get => m_FilePath;
			set
			{
				m_FilePath = value;
				notifyPropertyChanged(nameof(FilePath));
			}
		}

		/// <summary>
		/// Whether the file is align (survey) data rather than a raw scan.
		/// </summary>
		public bool IsAlignData
		{
			get => m_IsAlignData;
			set
			{
				m_IsAlignData = value;
				notifyPropertyChanged(nameof(IsAlignData));
			}
		}

		/// <summary>
		/// Align data makes the project an Align project, which opens only with the Align licence.
		/// </summary>
		public bool CanImportAlignData => App.IsAlignLicenceActive;

		public ICommand BrowseCommand => new GenericCommand(Browse);

		public ICommand ImportCommand => new GenericCommand<Window>(Import);

		public ICommand CancelCommand => new GenericCommand<Window>(window =>
		{
			Logger.Log("Import cancelled.", s_LogSource);
			window.Close();
		});

		private void Browse()
		{
			var filter = Files.FileDialogFilterCreator(PointFileTypesMethods.FilterCategoryGrouping((PointFileTypes[])Enum.GetValues(typeof(PointFileTypes))), true);
			WindowsServiceFactory.CreateFileDialogService(WindowsServiceConfigFactory.CreateFileDialogConfig(true, true, false, filter), path => FilePath = path).ShowDialog();
		}

		/// <summary>
		/// Imports the file; the window stays open, with the reason shown, when the project refuses it.
		/// </summary>
		private void Import(Window window)
		{
			Logger.Log($"Importing {FilePath} as {(IsAlignData && CanImportAlignData ? "align" : "raw")} data.", s_LogSource);
			if (!m_DataProvider.Project.ImportScan(FilePath, IsAlignData && CanImportAlignData, out ShotcreteScan scan, out string message))
			{
				Logger.Log($"Import failed: {message}", s_LogSource, ApplicationLogType.Warning);
				InformationDialogBox.Show(message, ErrorStrings.FAILED_TO_IMPORT_DATA, MessageType.Error);
				return;
			}

			Logger.Log($"Imported as scan {scan.DisplayName}.", s_LogSource);
			InformationDialogBox.Show(MessageStrings.IMPORT_SUCCESSFUL, UIStrings.IMPORT_DATA, MessageType.Info);
			window.Close();
		}
	}
}
