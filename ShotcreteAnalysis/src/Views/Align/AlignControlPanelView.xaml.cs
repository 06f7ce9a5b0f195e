using System.Windows.Controls;

namespace Shotcrete_Analysis.Views.Align
{
    /// <summary>
    /// Control panel of the Align tab: the align scans of the project.
    /// </summary>
    public partial class AlignControlPanelView : UserControl
    {
        public AlignControlPanelView()
        {
            InitializeComponent();
        }
    }
}
