/*
 * Exports a point set to a file the user picks. The instance overloads open a save dialog filtered
 * to the requested point file types, then pass the points and the chosen path to the static
 * overload, which writes the file and reports the outcome in a message box. The function-based
 * overloads call their point producer only after a path is confirmed, so cancelling the dialog
 * skips producing points. They stop with an error box when the returned result reports failure.
 */
using DataModel.Enumerations;
using PointsLib;
using PointsLib.FileTypes;
using Shotcrete_Analysis.Localisation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib.Files;
using UtilitiesLib.Extensions;

namespace Shotcrete_Analysis.DataProviders
{
    /// <summary>
    /// Result of producing points for export: the points, whether producing them succeeded, and the
    /// message to show the user when it did not.
    /// </summary>
    public class ExporterDTO<T>
       where T : I3DCoordinate
    {
        public I3DPointSet<T> Points { get; }
        public bool Success { get; }
        public string ErrorMessage { get; }

        /// <summary>
        /// Leaves Success false, so the function-based Export overloads treat an object built this
        /// way as a failure and show its null ErrorMessage.
        /// </summary>
        public ExporterDTO()
        {
        }

        public ExporterDTO(I3DPointSet<T> points, bool success, string errorMessage)
        {
            Points = points;
            Success = success;
            ErrorMessage = errorMessage;
        }
    }

    public class Exporter
    {
        public Exporter()
        {
        }

        public enum Status
        {
            Failed,
            None,
            InProgress,
            Cancelled,
            Completed
        }

        /// <summary>
        /// Wraps the single type in a list so the dialog filter is built the same way as for
        /// several types.
        /// </summary>
        public void Export<T>(PointFileTypes type, I3DPointSet<T> points, string suggestedFilename = null) where T : I3DCoordinate
        {
            Export(new List<PointFileTypes> { type }, points, suggestedFilename);
        }

        public void Export<T>(IEnumerable<PointFileTypes> types, I3DPointSet<T> points, string suggestedFilename = null) where T : I3DCoordinate
        {
            // Cancelling the dialog ends the export silently, with no message box.
            if (!OpenSaveDialog(types, suggestedFilename, out var filePath))
            {
                return;
            }

            Export(points, filePath);
        }

        public void Export<T>(PointFileTypes type, Func<ExporterDTO<T>> points, string suggestedFilename = null) where T : I3DCoordinate
        {
            Export(new List<PointFileTypes> { type }, points, suggestedFilename);
        }

        public void Export<T>(IEnumerable<PointFileTypes> types, Func<ExporterDTO<T>> points, string suggestedFilename = null) where T : I3DCoordinate
        {
            if (!OpenSaveDialog(types, suggestedFilename, out var filePath))
            {
                return;
            }

            // Called only after the user has confirmed a path, so the points are never produced
            // when the dialog is cancelled.
            var pointsDTO = points();

            if (!pointsDTO.Success)
            {
                InformationDialogBox.Show(pointsDTO.ErrorMessage, ErrorStrings.COULD_NOT_EXPORT_FILE, type: MessageType.Error);

                return;
            }

            Export(pointsDTO.Points, filePath);
        }

        public static void Export<T>(I3DPointSet<T> points, string filePath) where T : I3DCoordinate
        {
            // The writer overwrites existing files without asking again, because the save dialog's
            // OverwritePrompt has already had the user confirm replacing the file.
            var writer = new PointFileWriter(Path.GetDirectoryName(filePath))
            {
                FileAlreadyExistsAction = UtilitiesLib.Files.FileAlreadyExistsWriteAction.Overwrite
            };

            // On failure the writer's own message is shown and the success message is skipped.
            if (!writer.TryWrite(points, filePath, out var msg))
            {
                InformationDialogBox.Show(msg, ErrorStrings.COULD_NOT_EXPORT_FILE, type: MessageType.Error);

                return;
            }

            InformationDialogBox.Show(MessageStrings.EXPORT_SUCCESSFUL, UIStrings.SUCCESS, type: MessageType.Info);
        }

        /// <summary>
        /// Returns false with an empty name unless the user presses OK; otherwise returns the full
        /// path the dialog reports.
        /// </summary>
        private bool OpenSaveDialog(IEnumerable<PointFileTypes> types, string suggestedFilename, out string fileName)
        {
            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                OverwritePrompt = true,
                Filter = Files.FileDialogFilterCreator(PointFileTypesMethods.FilterCategoryGrouping(types), false)
            };

            // The suggested name is stripped of invalid file-name characters first; if nothing
            // usable remains, the dialog opens with no default name.
            if (!string.IsNullOrWhiteSpace(suggestedFilename))
            {
                suggestedFilename = suggestedFilename.RemoveInvalidFileNameCharacters();
                if (!string.IsNullOrWhiteSpace(suggestedFilename))
                {
                    dlg.FileName = suggestedFilename;
                }
            }

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                fileName = string.Empty;
                return false;
            }
            fileName = dlg.FileName;
            return true;
        }
    }
}
