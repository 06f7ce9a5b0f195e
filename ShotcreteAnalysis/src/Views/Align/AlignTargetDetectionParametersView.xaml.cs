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
        /// Builds the window declared in the XAML; its DataContext is an
        /// AlignTargetDetectionParametersViewModel.
        /// </summary>
        public AlignTargetDetectionParametersView()
        {
            InitializeComponent();
        }
    }
}
