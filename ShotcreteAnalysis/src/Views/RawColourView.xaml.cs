using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to colour the raw scan points by intensity or by a single colour.
    /// </summary>
    public partial class RawColourView : Window
    {
        public RawColourView()
        {
            InitializeComponent();
        }
    }
}
