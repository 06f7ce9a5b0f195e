using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to choose scan data to import into the project.
    /// </summary>
    public partial class ImportDataWindowView : Window
    {
        public ImportDataWindowView()
        {
            InitializeComponent();
        }
    }
}
