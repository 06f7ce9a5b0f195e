using System.Windows;

namespace UserInterfaceLibrary.WindowServices
{
	/// <summary>
	/// Hosts a view in a window of its own, with the view model as its data context.
	/// </summary>
	public class GeneralWindowService
	{
		private readonly FrameworkElement m_View;
		private Window m_Window;

		public GeneralWindowService(FrameworkElement view)
		{
			m_View = view;
		}

		public bool ShowTitleBar { get; set; } = true;

		public void ShowWindow(object viewModel, string title, bool modal)
		{
			m_View.DataContext = viewModel;
			m_Window = new Window
			{
				Title = title,
				Content = m_View,
				SizeToContent = SizeToContent.WidthAndHeight,
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				WindowStyle = ShowTitleBar ? WindowStyle.SingleBorderWindow : WindowStyle.None
			};
			// The view is let go on close so that it can be shown again in a new window.
			m_Window.Closed += (s, e) => ((Window)s).Content = null;
			if (modal)
			{
				m_Window.ShowDialog();
			}
			else
			{
				m_Window.Show();
			}
		}

		/// <summary>
		/// Closes the window, for the view model it shows.
		/// </summary>
		public void Close() => m_Window?.Close();
	}
}
