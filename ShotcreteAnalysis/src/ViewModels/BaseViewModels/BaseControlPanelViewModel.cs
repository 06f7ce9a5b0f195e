/*
 * Shared base for control-panel view models. It holds the data provider, the panel's view and the
 * export helpers. Every export goes through Exporter with the XYZ and CSV file types and a
 * deferred function that produces an ExporterDTO, so loading the points is left to the exporter.
 * Subclasses call WarnIfGeoreferencingFailed to ask the user before exporting with the last good
 * alignment matrix.
 */
using PointsLib;
using System;
using System.Windows;
using System.Windows.Input;
using UtilitiesLib;
using UtilitiesLib.Logs;
using UserInterfaceLibrary.Graphics;
using Shotcrete_Analysis.Views;
using UserInterfaceLibrary.WindowServices;
using UserInterfaceLibrary.ColourMaps.Controls;
using DataModel.Scans;
using DataModel.Enumerations;
using Shotcrete_Analysis.DataProviders;

namespace Shotcrete_Analysis.ViewModels.BaseViewModels
{
    public abstract class BaseControlPanelViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
    {
        private const string s_LogSource = "BaseControlPanelVM";

        protected Shotcrete.ShotcreteDataProvider m_DataProvider;

        public System.Windows.Controls.UserControl ControlPanelView { get; protected set; }

        public Shotcrete.ShotcreteDataProvider DataProvider => m_DataProvider;
        public bool EnableGeoreferencedExport => DataProvider.Project.WasEverAGeoreferencedProject;
        /// <summary>
        /// The label is "Export" for a project that was never georeferenced; otherwise it is
        /// "Export local", to tell it apart from the georeferenced export.
        /// </summary>
        public string ExportLocalMenuItemName => !EnableGeoreferencedExport
                                               ? Localisation.MessageStrings.EXPORT
                                               : Localisation.MessageStrings.EXPORT_LOCAL;

        public ICommand ExportScanCommand => new GenericCommand<IScan>(ExportScan);
        /// <summary>
        /// Set once in the constructor to XYZ and CSV, and offered on every export.
        /// </summary>
        protected readonly PointFileTypes[] s_ExportFileTypes;

        protected BaseControlPanelViewModel(Shotcrete.ShotcreteDataProvider dataProvider) : base(false)
        {
            m_DataProvider = dataProvider;
            s_ExportFileTypes = new[] { PointFileTypes.XYZ, PointFileTypes.CSV };
        }

        /// <summary>
        /// The function is handed over without being invoked, so when the points are loaded is up
        /// to Exporter.
        /// </summary>
        protected void ExportScan<T>(Func<ExporterDTO<T>> points, string displayName) where T : I3DCoordinate
        {
            Exporter exporter = new Exporter();
            exporter.Export(s_ExportFileTypes, points, displayName);
        }

        protected void ExportScan(IScan scan)
        {
            Logger.Log($"Export scan pressed.", s_LogSource);

            ExportScan(
                () =>
                {
                    // The scan is loaded without any alignment matrix applied, and the error is
                    // passed on unformatted.
                    bool success = DataProvider.LoadScan(scan, out PointsLib.I3DPointSet<PointsLib.Monitoring.IMonitorable> points, out string error);
                    return new ExporterDTO<PointsLib.Monitoring.IMonitorable>(points, success, error);
                }
                       , scan.DisplayName);
        }

        /// <summary>
        /// Outcomes: false in gives false with no prompt and error untouched. True in with
        /// successful georeferencing gives true. True in with failed georeferencing prompts the
        /// user, and a No sets error to REQUESTED_BY_USER and returns false.
        /// </summary>
        protected bool WarnIfGeoreferencingFailed(bool matrixLoadSuccess, ref string error)
        {
            //If you couldn't load a matrix, it was either last known good, or no good matrix
            //will ever be found in the project, so no warning. Could've been never georeferenced at all
            if (matrixLoadSuccess && !DataProvider.Project.GeoreferencingWasSuccessful)
            {
                Logger.Log("Previous georeferencing failed. Asking the user if they want to export using the last good alignment matrix.",
                            s_LogSource);

                //You know that the project was georeferenced, but the last attempt wasn't successful.
                bool exportAnyways = YesNoConfirmationDialogBox.Show(Localisation.MessageStrings.EXPORT_GEOREFERENCING_FAILED_CONFIRMATION);

                if (!exportAnyways)
                {
                    error = Localisation.ErrorStrings.REQUESTED_BY_USER;
                }

                Logger.Log("User said " + (exportAnyways ? "yes" : "no") + ".", s_LogSource);

                return exportAnyways;
            }
            else
            {
                return matrixLoadSuccess;
            }
        }
    }
}
