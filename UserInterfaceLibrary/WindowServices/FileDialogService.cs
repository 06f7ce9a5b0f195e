using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace UserInterfaceLibrary.WindowServices
{
	/// <summary>
	/// How a file dialog behaves.
	/// </summary>
	public class FileDialogConfig
	{
		/// <summary>
		/// When false, the dialog puts the process's current directory back as it found it.
		/// </summary>
		public bool AllowBrowsing { get; set; }
		public bool CheckFileExists { get; set; }
		public bool Multiselect { get; set; }
		public string Filter { get; set; }

		/// <summary>
		/// Browse for a folder instead of a file.
		/// </summary>
		public bool SelectFolder { get; set; }
	}

	public static class WindowsServiceConfigFactory
	{
		public static FileDialogConfig CreateFileDialogConfig(bool allowBrowsing = true, bool checkFileExists = true, bool multiselect = false, string filter = null, bool selectFolder = false) =>
			new FileDialogConfig { AllowBrowsing = allowBrowsing, CheckFileExists = checkFileExists, Multiselect = multiselect, Filter = filter, SelectFolder = selectFolder };
	}

	/// <summary>
	/// An open-file (or folder) dialog that hands each chosen path to a callback; nothing is handed on when the user cancels.
	/// </summary>
	public class FileDialogService : IWindowDialogService
	{
		private readonly FileDialogConfig m_Config;
		private readonly Action<string> m_OnFileSelected;

		public FileDialogService(FileDialogConfig config, Action<string> onFileSelected)
		{
			m_Config = config ?? throw new ArgumentNullException(nameof(config));
			m_OnFileSelected = onFileSelected;
		}

		public void ShowDialog()
		{
			IEnumerable<string> paths;
			if (m_Config.SelectFolder)
			{
				var folderDialog = new OpenFolderDialog { Multiselect = m_Config.Multiselect };
				paths = folderDialog.ShowDialog() == true ? folderDialog.FolderNames : null;
			}
			else
			{
				var fileDialog = new OpenFileDialog { CheckFileExists = m_Config.CheckFileExists, Multiselect = m_Config.Multiselect, RestoreDirectory = !m_Config.AllowBrowsing };
				if (!string.IsNullOrEmpty(m_Config.Filter))
				{
					fileDialog.Filter = m_Config.Filter;
				}
				paths = fileDialog.ShowDialog() == true ? fileDialog.FileNames : null;
			}
			foreach (var path in paths ?? Array.Empty<string>())
			{
				m_OnFileSelected?.Invoke(path);
			}
		}
	}
}
