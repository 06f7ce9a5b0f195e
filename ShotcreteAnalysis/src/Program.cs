#if !__MonoCS__   //Not (yet, need to find the mono equivalent) available in MonoTouch
using System.Windows;
using System.Threading;
using Shotcrete_Analysis.Properties;

namespace Shotcrete_Analysis
{
	public static class Program
	{
		private static readonly AutoResetEvent m_languageChanged = new AutoResetEvent(false);

		[System.STAThreadAttribute()]
		public static void Main()
		{
			SplashScreen splashScreen = new SplashScreen("resources/splashscreenDesktop_0.6.png");
			splashScreen.Show(true);
			App app = new App {ShutdownMode= ShutdownMode.OnExplicitShutdown};
			app.InitializeComponent();
			app.LanguageChanged += App_LanguageChange;
			app.Run(CreateMainWindow());
		}

		private static void App_LanguageChange(object sender, System.EventArgs e)
		{
			m_languageChanged.Set();
			var mainWindow = Application.Current.MainWindow as MainWindow;
			mainWindow.CloseWithoutQuitting();
		}

		private static void MainWindow_Closed(object sender, System.EventArgs e)
		{
			if (m_languageChanged.WaitOne(0))
			{
				if (sender is MainWindow oldMainWindow)
				{
					oldMainWindow.Closed -= MainWindow_Closed;
				}
				var newMainWindow = CreateMainWindow();
				newMainWindow.Show();
			}
		}
		
		private static MainWindow CreateMainWindow()
		{
			var newMainWindow = new MainWindow();
			newMainWindow.Closed += MainWindow_Closed;
			return newMainWindow;
		}
	}
}
#endif
