using System.Windows.Controls;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Viewer panel of the Home and Align tabs: the 3D viewer, the colour map legend and the
    /// information on the selected points.
    /// </summary>
    public partial class ShotcreteViewerPanelView : UserControl
    {
        public ShotcreteViewerPanelView()
        {
            InitializeComponent();
        }
    }
}
