using System;
using System.Collections.Generic;
using System.IO;
using Shotcrete.DTO;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib.Files;
using UtilitiesLib.Logs;

namespace Shotcrete.Services
{
    /// <summary>
    /// Lets the user pick a target control file and reads its named points (TargetControlFileReader).
    /// </summary>
    public class TargetControlFileSelectionService
    {
        private const string s_LogSource = "TargetControlFileSelection";

        /// <summary>
        /// Shows a file dialog for .csv and .txt files and hands the chosen file and its points on;
        /// when the dialog is cancelled it hands on null for both. False, with the reason, when the
        /// chosen file can't be read.
        /// </summary>
        public bool SelectFile(Action<FileInfo, List<NamedPoint>> onFileSelected, out string failureReason)
        {
            string path = null;
            WindowsServiceFactory.CreateFileDialogService(
                WindowsServiceConfigFactory.CreateFileDialogConfig(true, true, false, Files.FileDialogFilterCreator(UIStrings.TARGET_CONTROL_FILE, TargetControlFileReader.FileExtensions)),
                selected => path = selected).ShowDialog();
            if (path == null)
            {
                failureReason = null;
                onFileSelected(null, null);
                return true;
            }

            Logger.Log($"Target control file selected: {path}", s_LogSource);
            if (!TargetControlFileReader.TryRead(path, out List<NamedPoint> points, out failureReason))
            {
                Logger.Log(failureReason, s_LogSource, ApplicationLogType.Warning);
                return false;
            }

            onFileSelected(new FileInfo(path), points);
            return true;
        }
    }
}
