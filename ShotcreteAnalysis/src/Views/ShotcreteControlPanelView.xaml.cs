using System.Windows.Controls;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Control panel of the Home tab: the scans and change maps of the project.
    /// </summary>
    public partial class ShotcreteControlPanelView : UserControl
    {
        public ShotcreteControlPanelView()
        {
            InitializeComponent();
        }
    }
}
