using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to edit the optimised registration settings of each scan environment.
    /// </summary>
    public partial class OptimisedRegistrationSettingsView : Window
    {
        public OptimisedRegistrationSettingsView()
        {
            InitializeComponent();
        }
    }
}
