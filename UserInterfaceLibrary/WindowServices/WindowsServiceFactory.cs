using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using GarviTor.Licensing.Utilities;

namespace UserInterfaceLibrary.WindowServices
{
	/// <summary>
	/// Makes the library's dialogs.
	/// </summary>
	public static class WindowsServiceFactory
	{
		public static IWindowDialogService CreateFileDialogService(FileDialogConfig config, Action<string> onFileSelected) => new FileDialogService(config, onFileSelected);

		public static IWindowDialogService CreateAboutScreenService(Bitmap image, LicenceInfo licences, string productVersion, string eulaFilePath, string eulaLinkText, Func<string, string> getFeatureFriendlyName) =>
			new AboutScreenService(image, licences, productVersion, eulaFilePath, eulaLinkText, getFeatureFriendlyName);

		public static IWindowDialogService CreateNameObjectWithCoordinateSystemDialogService(string title, string label, string initialName, List<string> coordinateSystems) =>
			new NameObjectWithCoordinateSystemDialog(title, label, initialName, coordinateSystems);
	}

	/// <summary>
	/// The about screen: the product image and version, the licensed features by their friendly names, and a link that opens the EULA file.
	/// </summary>
	public class AboutScreenService : IWindowDialogService
	{
		private readonly Bitmap m_Image;
		private readonly LicenceInfo m_Licences;
		private readonly string m_ProductVersion;
		private readonly string m_EulaFilePath;
		private readonly string m_EulaLinkText;
		private readonly Func<string, string> m_GetFeatureFriendlyName;

		public AboutScreenService(Bitmap image, LicenceInfo licences, string productVersion, string eulaFilePath, string eulaLinkText, Func<string, string> getFeatureFriendlyName)
		{
			m_Image = image;
			m_Licences = licences;
			m_ProductVersion = productVersion;
			m_EulaFilePath = eulaFilePath;
			m_EulaLinkText = eulaLinkText;
			m_GetFeatureFriendlyName = getFeatureFriendlyName ?? (code => code);
		}

		public void ShowDialog()
		{
			var features = m_Licences?.FeatureCodes.Select(m_GetFeatureFriendlyName).ToList() ?? new List<string>();
			var link = new Hyperlink(new Run(m_EulaLinkText));
			link.Click += (s, e) => OpenEula();
			var content = new List<UIElement>
			{
				new TextBlock { Text = m_ProductVersion },
				new TextBlock { Text = "Licensed features: " + (features.Count > 0 ? string.Join(", ", features) : "none"), Margin = new Thickness(0, 5, 0, 5) },
				new TextBlock(link)
			};
			if (m_Image != null)
			{
				content.Insert(0, new System.Windows.Controls.Image { Source = ToImageSource(m_Image), MaxWidth = 500, Margin = new Thickness(0, 0, 0, 10) });
			}
			DialogWindow.Create("About", false, content.ToArray()).ShowDialog();
		}

		private void OpenEula()
		{
			if (!File.Exists(m_EulaFilePath))
			{
				InformationDialogBox.Show($"The file {m_EulaFilePath} was not found.", m_EulaLinkText, MessageType.Error);
				return;
			}
			Process.Start(new ProcessStartInfo(m_EulaFilePath) { UseShellExecute = true });
		}

		private static BitmapImage ToImageSource(Bitmap image)
		{
			var stream = new MemoryStream();
			image.Save(stream, ImageFormat.Png);
			stream.Position = 0;
			var source = new BitmapImage();
			source.BeginInit();
			source.CacheOption = BitmapCacheOption.OnLoad;
			source.StreamSource = stream;
			source.EndInit();
			return source;
		}
	}

	/// <summary>
	/// Asks for an object's name and the coordinate system it is given in.
	/// </summary>
	public class NameObjectWithCoordinateSystemDialog : IWindowDialogService
	{
		private readonly string m_Title;
		private readonly string m_Label;
		private readonly string m_InitialName;
		private readonly List<string> m_CoordinateSystems;

		public NameObjectWithCoordinateSystemDialog(string title, string label, string initialName, List<string> coordinateSystems)
		{
			m_Title = title;
			m_Label = label;
			m_InitialName = initialName;
			m_CoordinateSystems = coordinateSystems;
		}

		/// <summary>
		/// Whether the user may change the name.
		/// </summary>
		public bool AllowRename { get; set; } = true;

		/// <summary>
		/// True when the user accepted, false when cancelled; null until shown.
		/// </summary>
		public bool? Result { get; private set; }
		public string ObjectName { get; private set; }
		public string SelectedCoordinateSystem { get; private set; }

		public void ShowDialog()
		{
			var name = new TextBox { Text = m_InitialName, IsReadOnly = !AllowRename };
			var systems = new ComboBox { ItemsSource = m_CoordinateSystems, SelectedIndex = 0 };
			Result = DialogWindow.Create(m_Title, true, name, new Label { Content = m_Label }, systems).ShowDialog();
			if (Result == true)
			{
				ObjectName = name.Text;
				SelectedCoordinateSystem = (string)systems.SelectedItem;
			}
		}
	}
}
