#if !__MonoCS__   //Not (yet, need to find the mono equivalent) available in MonoTouch
using System.ComponentModel;
using System.Windows;

using Shotcrete_Analysis.ViewModels;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.WindowServices;

namespace Shotcrete_Analysis
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();

			Closing += WindowClosing;

			DataContext = new MainWindowViewModel();
		}

		public void CloseWithoutQuitting()
		{
			Closing -= WindowClosing;
			Close();
		}

		private void WindowClosing(object sender, CancelEventArgs e)
		{
			if (!YesNoConfirmationDialogBox.Show(MessageStrings.ARE_YOU_SURE_YOU_WISH_TO_CLOSE_THE_APPLICATION, UIStrings.CLOSE))
			{
				e.Cancel = true;
			}
			else
			{
				//Ensure Hub has closed
				App.Licence.LicenceManagerApplication.Close();
				Application.Current.Shutdown();
			}
		}
	}
}
#endif
