/*
 * Backs the shotcrete control panel. It mirrors the data provider's raw scan list, change map list
 * and their selections, and it offers commands to export change maps, export georeferenced change
 * maps or raw scans, and delete raw scans. Reads and writes of the lists and selections go
 * straight through to the provider. Four provider events are turned into PropertyChanged
 * notifications, so the view refreshes when the provider changes by other routes. Exports hand the
 * base class a deferred loader that builds an ExporterDTO from a provider call, and the raw and
 * change selections are kept mutually exclusive through their setters.
 */
using DataModel.Scans;
using PointsLib;
using PointsLib.Monitoring;
using Shotcrete;
using Shotcrete_Analysis.DataProviders;
using Shotcrete_Analysis.Localisation;
using Shotcrete_Analysis.ViewModels.BaseViewModels;
using Shotcrete_Analysis.Views;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using UserInterfaceLibrary.MVVMComponents;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
    public class ShotcreteControlPanelViewModel : BaseControlPanelViewModel
    {
        #region Private Data

        private const string s_LogSource = "ControlPanelVM";

        #endregion

        #region Public Data

        /// <summary>
        /// Each get builds a new command around the handler; the command parameter carries the
        /// change map to export.
        /// </summary>
        public ICommand ExportChangeMapCommand
        {
            get
            {
                return new GenericCommand<IChangeMap>(ExportChangeMap);
            }
        }

        public ICommand ExportGeoreferencedChangeMapCommand
        {
            get
            {
                return new GenericCommand<IChangeMap>(ExportGeoreferencedChangeMap);
            }
        }

        public ICommand ExportGeoreferencedRawScanCommand
        {
            get
            {
                return new GenericCommand<IScan>(ExportGeoreferencedRawScan);
            }
        }

        /// <summary>
        /// The deletion handler asks the user to confirm before removing anything; see DeleteScan.
        /// </summary>
        public ICommand DeleteRawDataCommand
        {
            get
            {
                return new GenericCommand<IComparableScan>(DeleteScan);
            }
        }

        public IReadOnlyCollection<IComparableScan> RawDataScans
        {
            get
            {
                return DataProvider.RawDataScans;
            }
        }

        public IComparableScan SelectedRawData
        {
            get
            {
                return DataProvider.SelectedRawData;
            }
            // Selecting raw data clears the change selection. The nested setter receives null, so
            // it does not clear this selection in turn, and the chain stops after one step.
            // Setting null leaves the change selection as it is.
            set
            {
                DataProvider.SelectedRawData = value;
                if (value != null)
                {
                    Logger.Log("Raw data selected: " + value.DisplayName, s_LogSource);
                    SelectedChangeData = null;
                }
                notifyPropertyChanged(nameof(SelectedRawData));
            }
        }

        public IReadOnlyList<IChangeMap> ChangeData
        {
            get
            {
                return DataProvider.ChangeData;
            }
        }

        public IChangeMap SelectedChangeData
        {
            get
            {
                return DataProvider.SelectedChangeData;
            }
            // Mirrors SelectedRawData: a non-null change map clears the raw selection, and the
            // null passed there ends the chain.
            set
            {
                DataProvider.SelectedChangeData = value;
                if (value != null)
                {
                    Logger.Log("Change data selected: " + value.DisplayName, s_LogSource);
                    SelectedRawData = null;
                }
                notifyPropertyChanged(nameof(SelectedChangeData));
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// The provider's selection and list events call these handlers. They only re-notify,
        /// because the property values are always read from the provider.
        /// </summary>
        private void UpdateSelectedRawScan(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(SelectedRawData));
        }

        private void UpdateSelectedChangeData(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(SelectedChangeData));
        }

        private void UpdateRawScanList(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(RawDataScans));
        }

        private void UpdateChangeDataList(object sender, EventArgs e)
        {
            notifyPropertyChanged(nameof(ChangeData));
        }

        private void ExportChangeMap(IChangeMap scan)
        {
            Logger.Log("Export change map pressed.", s_LogSource);

            // ExportScan in the base class receives the load step as a delegate together with the
            // display name. The delegate's DTO carries the points, the success flag and the
            // provider's error message unchanged.
            ExportScan(
                () =>
                {
                    IDisplacedPointSet<IDisplacedPoint> changeData;
                    string errorMessage;
                    bool success;
                    success = DataProvider.LoadChangeData(scan, out changeData, out errorMessage);
                    return new ExporterDTO<IDisplacedPoint>(changeData, success, errorMessage);
                },
                scan.DisplayName
                );
        }

        private void ExportGeoreferencedChangeMap(IChangeMap scan)
        {
            Logger.Log("Export georeferenced change map pressed.", s_LogSource);

            ExportScan(
                () =>
                {
                    IDisplacedPointSet<IDisplacedPoint> changeData;
                    string errorMessage;
                    bool success;
                    // The provider applies its latest georeference matrix.
                    // WarnIfGeoreferencingFailed may edit the message and returns the success flag
                    // that is passed on.
                    success = DataProvider.ApplyLatestGeoreferenceMatrix(scan, out changeData, out errorMessage);
                    success = WarnIfGeoreferencingFailed(success, ref errorMessage);
                    // The error text is always wrapped in the could-not-export format, whatever
                    // the success value.
                    return new ExporterDTO<IDisplacedPoint>(changeData, success, string.Format(ErrorStrings.COULD_NOT_EXPORT_FILE_REASON, errorMessage));
                },
                scan.DisplayName
                );
        }

        private void ExportGeoreferencedRawScan(IScan scan)
        {
            Logger.Log("Export georeferenced raw scan pressed.", s_LogSource);

            ExportScan(
                () =>
                {
                    I3DPointSet<IMonitorable> georeferencedScan;
                    string errorMessage;
                    bool success;
                    // Follows the same flow as the georeferenced change map, but for a raw scan,
                    // and it yields a point set of IMonitorable.
                    success = DataProvider.ApplyLatestGeoreferenceMatrix(scan, out georeferencedScan, out errorMessage);
                    success = WarnIfGeoreferencingFailed(success, ref errorMessage);
                    return new ExporterDTO<IMonitorable>(georeferencedScan, success, string.Format(ErrorStrings.COULD_NOT_EXPORT_FILE_REASON, errorMessage));
                },
                scan.DisplayName
                );
        }

        private void DeleteScan(IComparableScan scan)
        {
            Logger.Log($"User clicked delete scan on scan {scan.DisplayName}", s_LogSource);

            string message = string.Format(MessageStrings.ARE_YOU_SURE_YOU_WANT_TO_DELETE, scan.DisplayName);
            // Declining the dialog returns before anything is removed or cleared.
            if (!YesNoConfirmationDialogBox.Show(message, UIStrings.CONFIRMATION))
            {
                Logger.Log("User doesn't want to continue with deletion.", s_LogSource);
                return;
            }

            string errorMessage;
            // RemoveRawData reports failure through its return value and a translated message,
            // which is shown to the user.
            if (!DataProvider.Project.RemoveRawData(scan, out errorMessage))
            {
                Logger.Log("Deletion failed. Translated error: " + errorMessage, s_LogSource);
                InformationDialogBox.Show(string.Format(ErrorStrings.FAILED_TO_DELETE_SCAN_REASON, errorMessage), ErrorStrings.ERROR, MessageType.ERROR);
            }
            else
            {
                Logger.Log("Scan deleted successfully.", s_LogSource);
                InformationDialogBox.Show(MessageStrings.SCAN_DELETED_SUCCESSFULLY, UIStrings.DELETION, MessageType.INFORMATION);
            }

            // Runs after both success and failure. The operands are interface types, so ==
            // compares references, and the viewer is cleared only when this exact scan object is
            // selected.
            if (SelectedRawData == scan)
            {
                Logger.Log($"Deleted scan was loaded into the viewer, so the viewer is being cleared.", s_LogSource);
                DataProvider.ClearSelectedRawScan();
            }
        }

        #endregion

        #region Construtors and Finalisers

        internal ShotcreteControlPanelViewModel(ShotcreteDataProvider dataProvider) : base(dataProvider)
        {
            // These subscriptions keep the bound properties in step with changes made elsewhere
            // through the provider; the finaliser detaches them.
            DataProvider.RawScanListChanged += UpdateRawScanList;
            DataProvider.ChangeDataListChanged += UpdateChangeDataList;
            DataProvider.RawDataSelectionChanged += UpdateSelectedRawScan;
            DataProvider.ChangeDataSelectionChanged += UpdateSelectedChangeData;

            // The view is created here and announced, so bindings pick up the new
            // ControlPanelView.
            ControlPanelView = new ShotcreteControlPanelView();
            notifyPropertyChanged(nameof(ControlPanelView));
        }

        ~ShotcreteControlPanelViewModel()
        {
            DataProvider.RawScanListChanged -= UpdateRawScanList;
            DataProvider.ChangeDataListChanged -= UpdateChangeDataList;
            DataProvider.RawDataSelectionChanged -= UpdateSelectedRawScan;
            DataProvider.ChangeDataSelectionChanged -= UpdateSelectedChangeData;
        }

        #endregion
    }
}
