/*
 * Backs the align control panel by listing the data provider's align scans, oldest first, and
 * mirroring the provider's selected align scan. It also offers delete and georeferenced-export
 * commands for a scan. The provider's selection-changed and list-changed events become
 * property-change notifications, and the finalizer removes those handlers again. Delete asks for
 * confirmation, removes the scan through the project and reports the result in a dialog.
 * Georeferenced export is enabled only for the active align scan. It applies the latest align
 * matrix and passes the result through the base class's georeferencing warning before the points
 * go to the exporter.
 */
using DataModel.Enumerations;
using DataModel.Scans;
using DataModel.Scans.Decorators.FromInMemoryData;
using PointsLib;
using Shotcrete_Analysis.DataProviders;
using Shotcrete_Analysis.ViewModels.BaseViewModels;
using Shotcrete_Analysis.Views;
using Shotcrete_Analysis.Views.Align;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels.AlignViewModels
{
    public class AlignControlPanelViewModel : BaseControlPanelViewModel
    {
        private const string s_LogSource = "AlignControlPanelVM";

        /// <summary>
        /// The list is re-sorted by creation time on every read. The null-conditional makes it null
        /// when the provider has no align scan collection.
        /// </summary>
        public IReadOnlyCollection<ISelectableScan> AlignScans => m_DataProvider.AlignScans?.OrderBy(x => x.Metadata.CreationTime).ToList();

        /// <summary>
        /// Read from the project settings on each access; no notification for this property is
        /// raised in this class.
        /// </summary>
        public Guid ActiveScan => m_DataProvider.Project.Settings.Project.ActiveAlignScanUniqueID;

        public ISelectableScan SelectedAlignScan
        {
            get => DataProvider.SelectedAlignData;
            set
            {
                // The selection lives in the data provider, and this property only forwards it and
                // notifies.
                DataProvider.SelectedAlignData = value;
                if (value != null)
                {
                    Logger.Log($"Align data selected: {value.DisplayName}", s_LogSource);
                }
                notifyPropertyChanged(nameof(SelectedAlignScan));
            }
        }

        /// <summary>
        /// A new command object is built on each read of the property.
        /// </summary>
        public ICommand DeleteCommand => new GenericCommand<ISelectableScan>(DeleteScan);

        /// <summary>
        /// Whether the command can run is decided by CanExecuteExportGeoreferenced, so only the
        /// active align scan can be exported georeferenced.
        /// </summary>
        public ICommand ExportGeoreferencedAlignScanCommand => new GenericCommand<ISelectableScan>(ExportGeoreferencedAlignScan, x => CanExecuteExportGeoreferenced(x));

        public AlignControlPanelViewModel(Shotcrete.ShotcreteDataProvider dataProvider) : base(dataProvider)
        {
            // These handlers are removed again in the finalizer.
            DataProvider.AlignScanSelectionChanged += UpdateSelectedAlignScan;
            DataProvider.AlignScanListChanged += UpdateAlignScanList;

            ControlPanelView = new AlignControlPanelView();
            notifyPropertyChanged(nameof(ControlPanelView));
        }

        private bool CanExecuteExportGeoreferenced(IScan scan)
        {
            return DataProvider.IsActiveAlignScan(scan);
        }

        private void DeleteScan(ISelectableScan scan)
        {
            Logger.Log($"User clicked delete scan on scan {scan.DisplayName}", s_LogSource);

            string message = string.Empty;

            // For the active align scan, the warning about losing the georeferencing matrix is put
            // in front of the usual question, separated by a blank line.
            if (DataProvider.IsActiveAlignScan(scan))
            {
                message = Localisation.MessageStrings.DELETING_THE_ACTIVE_ALIGN_SCAN_WILL_REMOVE_THE_CURRENT_GEOREFERENCING_MATRIX
                          + Environment.NewLine + Environment.NewLine;
            }

            if (!YesNoConfirmationDialogBox.Show(message + string.Format(Localisation.MessageStrings.ARE_YOU_SURE_YOU_WANT_TO_DELETE, scan.DisplayName),
                                                 Localisation.UIStrings.CONFIRMATION))
            {
                Logger.Log($"User doesn't want to continue with deletion.", s_LogSource);
                return;
            }

            // The error text returned by RemoveAlignScan is formatted into the failure dialog.
            if (!DataProvider.Project.RemoveAlignScan(scan, out string error))
            {
                Logger.Log($"Deletion failed. Translated error: {error}", s_LogSource);
                InformationDialogBox.Show(string.Format(Localisation.ErrorStrings.FAILED_TO_DELETE_SCAN_REASON, error),
                                          Localisation.ErrorStrings.ERROR, MessageType.Error);
            }
            else
            {
                Logger.Log($"Scan deleted successfully.", s_LogSource);
                InformationDialogBox.Show(Localisation.MessageStrings.SCAN_DELETED_SUCCESSFULLY,
                                          Localisation.UIStrings.DELETION, MessageType.Information);
            }

            // This check runs after either outcome of the removal and clears the provider's
            // selection when the deleted scan was the one selected.
            if (SelectedAlignScan == scan)
            {
                Logger.Log($"Deleted scan was loaded into the viewer, so the viewer is being cleared.", s_LogSource);
                DataProvider.ClearSelectedAlignScan();
            }
        }

        private void UpdateAlignScanList(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(AlignScans));
        }

        private void UpdateSelectedAlignScan(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(SelectedAlignScan));
        }

        private void ExportGeoreferencedAlignScan(IScan scan)
        {
            Logger.Log($"Export georeferenced align scan pressed.", s_LogSource);

            ExportScan(
                () =>
                {
                    // A declined prompt in WarnIfGeoreferencingFailed turns success to false, and
                    // the error text then reads as requested by the user.
                    bool success = DataProvider.ApplyLatestAlignMatrix(scan, out PointsLib.I3DPointSet<PointsLib.Monitoring.IMonitorable> points, out string error);

                    success = WarnIfGeoreferencingFailed(success, ref error);

                    return new ExporterDTO<PointsLib.Monitoring.IMonitorable>(points, success,
                                                                              string.Format(Localisation.ErrorStrings.COULD_NOT_EXPORT_FILE_REASON, error));
                }
                       , scan.DisplayName);
        }

        ~AlignControlPanelViewModel()
        {
            DataProvider.AlignScanSelectionChanged -= UpdateSelectedAlignScan;
            DataProvider.AlignScanListChanged -= UpdateAlignScanList;
        }
    }
}
