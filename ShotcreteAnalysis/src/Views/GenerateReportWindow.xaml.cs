using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to set the report options and generate the report.
    /// </summary>
    public partial class GenerateReportWindow : Window
    {
        public GenerateReportWindow()
        {
            InitializeComponent();
        }
    }
}
