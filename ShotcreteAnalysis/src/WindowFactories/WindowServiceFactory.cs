using System;
using DataModel;
using UserInterfaceLibrary.WindowServices;
#if !__MonoCS__   //Not (yet, need to find the mono equivalent) available in MonoTouch
using Shotcrete_Analysis.Report;
using Shotcrete_Analysis.ViewModels;
using Shotcrete_Analysis.Views;
using Shotcrete;
using Utilities;
#endif

namespace Shotcrete_Analysis.WindowFactories
{
	internal static class WindowServiceFactory
	{	
		public static IWindowDialogService CreateNewShotcreteProjectDialogService(IDataProvider dataProvider, Action<string> loadProject)
	    {
		    if (dataProvider == null)
		    {
			    throw new ArgumentNullException(nameof(dataProvider));
		    }
		    return new CreateNewShotcreteProjectWindow(dataProvider, loadProject);
	    }
	}

	public class RawWindowService : IWindowDialogService
	{
		ShotcreteDataProvider m_DataProvider;

		internal RawWindowService(ShotcreteDataProvider dataProvider)
		{
			if (dataProvider == null)
			{
				throw new ArgumentNullException(nameof(dataProvider));
			}
			m_DataProvider = dataProvider;
		}

		public void ShowDialog()
		{
			var view = new RawColourView
			{
				DataContext = new RawColourViewModel(m_DataProvider)
			};
			view.ShowDialog();
		}
	}

	public class GenerateReportWindowService : IWindowDialogService
	{
		ShotcreteDataProvider m_DataProvider;

		internal GenerateReportWindowService(ShotcreteDataProvider dataProvider)
		{
			if (dataProvider == null)
			{
				throw new ArgumentNullException(nameof(dataProvider));
			}
			m_DataProvider = dataProvider;
		}

		public void ShowDialog()
		{
			var view = new GenerateReportWindow
			{
				DataContext = new GenerateReportViewModel(m_DataProvider)
			};
			view.ShowDialog();
		}
	}

	public class CreateNewShotcreteProjectWindow : IWindowDialogService
	{
		IDataProvider m_DataProvider;
		Action<string> m_LoadProject;

		internal CreateNewShotcreteProjectWindow(IDataProvider dataProvider, Action<string> loadProject)
		{
			if (dataProvider == null)
			{
				throw new ArgumentNullException(nameof(dataProvider));
			}
			m_DataProvider = dataProvider;
			m_LoadProject = loadProject;
		}

		public void ShowDialog()
		{
			var view = new CreateShotcreteProjectView();
			ProjectPathDialogs.Connect();
			var serv = new ShotcreteProjectPathService(m_DataProvider);
			view.DataContext = new CreateShotcreteProjectViewModel(serv);
			view.ShowDialog();
			if (((CreateShotcreteProjectViewModel)view.DataContext).ProjectCreated)
			{
				m_LoadProject.Invoke(serv.FullPath);
			}
		}
	}
}
