using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to choose the language of the user interface.
    /// </summary>
    public partial class LanguageSelectionWindowView : Window
    {
        public LanguageSelectionWindowView()
        {
            InitializeComponent();
        }
    }
}
