using System.Windows;
using System.Windows.Controls;

namespace Shotcrete_Analysis.Views.Align
{
    /// <summary>
    /// Interaction logic for AlignTargetDetectionParametersView.xaml
    /// </summary>
    public partial class AlignTargetDetectionParametersView : Window
    {
        /// <summary>
        /// The XAML declares no content, so the window is built only from its root element and
        /// name.
        /// </summary>
        public AlignTargetDetectionParametersView()
        {
            InitializeComponent();
        }
    }
}
