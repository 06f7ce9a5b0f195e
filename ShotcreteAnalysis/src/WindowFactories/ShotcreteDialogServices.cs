using System;
using PointsLib.Rendering;
using Shotcrete;
using Shotcrete_Analysis.Localisation;
using Shotcrete_Analysis.ViewModels;
using Shotcrete_Analysis.Views;
using UserInterfaceLibrary.WindowServices;

namespace Shotcrete_Analysis.WindowFactories
{
	/// <summary>
	/// Shows the colour map window on the provider's current colour map.
	/// </summary>
	public class ColorMapDialogService : IWindowDialogService
	{
		ShotcreteDataProvider m_DataProvider;
		ColourMapWindowViewModel m_ViewModel;

		internal ColorMapDialogService(ShotcreteDataProvider dataProvider)
		{
			m_DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
		}

		/// <summary>
		/// The colour map the window was last closed with: the one saved, or a copy of the one it was
		/// shown with when cancelled.
		/// </summary>
		public ColourMap NewColourMap => m_ViewModel?.NewColourMap ?? m_DataProvider.CurrentColourMap;

		public void ShowDialog()
		{
			m_ViewModel = new ColourMapWindowViewModel(m_DataProvider.CurrentColourMap, m_DataProvider.Project);
			new ColourMapWindowView { DataContext = m_ViewModel }.ShowDialog();
		}
	}

	/// <summary>
	/// Shows the optimised registration settings of the provider's project.
	/// </summary>
	public class OptimisedRegistrationSettingsDialogService : IWindowDialogService
	{
		ShotcreteDataProvider m_DataProvider;

		internal OptimisedRegistrationSettingsDialogService(ShotcreteDataProvider dataProvider)
		{
			m_DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
		}

		public void ShowDialog()
		{
			new OptimisedRegistrationSettingsView { DataContext = new OptimisedRegistrationSettingsViewModel(m_DataProvider.Project) }.ShowDialog();
		}
	}

	/// <summary>
	/// Shows the window that imports scan data into the provider's project.
	/// </summary>
	public class ImportDataWindowService : IWindowDialogService
	{
		ShotcreteDataProvider m_DataProvider;

		internal ImportDataWindowService(ShotcreteDataProvider dataProvider)
		{
			m_DataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
		}

		public void ShowDialog()
		{
			new ImportDataWindowView { DataContext = new ImportDataViewModel(m_DataProvider) }.ShowDialog();
		}
	}

	/// <summary>
	/// Gives ShotcreteProjectPathService its folder browser and the box that reports why a project
	/// was not created.
	/// </summary>
	internal static class ProjectPathDialogs
	{
		internal static void Connect()
		{
			ShotcreteProjectPathService.BrowseForDirectory = BrowseForDirectory;
			ShotcreteProjectPathService.ReportFailure = message => InformationDialogBox.Show(message, UIStrings.PROJECT_CREATE_NEW, MessageType.Error);
		}

		private static string BrowseForDirectory(string initialDirectory)
		{
			string directory = null;
			WindowsServiceFactory.CreateFileDialogService(WindowsServiceConfigFactory.CreateFileDialogConfig(selectFolder: true), path => directory = path).ShowDialog();
			return directory;
		}
	}
}
