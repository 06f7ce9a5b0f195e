using System.Windows.Controls;

namespace Shotcrete_Analysis.Views.Align
{
    /// <summary>
    /// Align results: outcome, files used, per-target residuals and MRSE. Hosted by a
    /// GeneralWindowService.
    /// </summary>
    public partial class AlignResultsScreenView : UserControl
    {
        public AlignResultsScreenView()
        {
            InitializeComponent();
        }
    }
}
