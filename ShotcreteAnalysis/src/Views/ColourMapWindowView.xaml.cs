using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window that hosts the colour map control of a ColourMapWindowViewModel.
    /// </summary>
    public partial class ColourMapWindowView : Window
    {
        public ColourMapWindowView()
        {
            InitializeComponent();
        }
    }
}
