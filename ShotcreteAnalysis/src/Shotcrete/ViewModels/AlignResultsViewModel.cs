using System.Collections.Generic;
using System.Globalization;
using System.Windows.Input;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary.MVVMComponents;
using UserInterfaceLibrary.WindowServices;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete.ViewModels
{
    /// <summary>
    /// The Align Results window: the outcome of the latest georeferencing, the files it used, and the
    /// residual of each target and the MRSE of the latest successful one.
    /// </summary>
    public class AlignResultsViewModel : ViewModel
    {
        private const string s_LogSource = "AlignResultsVM";

        private readonly ShotcreteProject m_Project;
        private readonly GeneralWindowService m_WindowService;

        public AlignResultsViewModel(ShotcreteProject project, GeneralWindowService windowService) : base(false)
        {
            m_Project = project;
            m_WindowService = windowService;
        }

        /// <summary>
        /// Success, the reason the latest georeferencing failed, or not available when it never ran.
        /// </summary>
        public string ResultText =>
            m_Project.Settings.Project.LatestAlignResult ? UIStrings.SUCCESS
            : string.IsNullOrEmpty(m_Project.Settings.Project.AlignFailureReason) ? UIStrings.N_A
            : string.Format(ErrorStrings.GEOREFERENCING_HAS_FAILED_REASON, m_Project.Settings.Project.AlignFailureReason);

        public string TargetControlFileName => m_Project.Settings.Project.TargetControlFileName ?? UIStrings.N_A;

        public string SystemOffsetFileName => m_Project.Settings.Project.AlignProjectCalibrationMatrixName ?? UIStrings.N_A;

        /// <summary>
        /// The MRSE in millimetres.
        /// </summary>
        public string Mrse => m_Project.LatestAlignResult?.Mrse.ToString("F1", CultureInfo.CurrentCulture) ?? UIStrings.N_A;

        /// <summary>
        /// The matched targets with their residuals in millimetres.
        /// </summary>
        public IReadOnlyList<AlignTargetResult> Targets => m_Project.LatestAlignResult?.Targets ?? new List<AlignTargetResult>();

        public ICommand CloseCommand => new GenericCommand(() =>
        {
            Logger.Log("Closing the align results screen.", s_LogSource);
            m_WindowService.Close();
        });
    }
}
