using System.Windows;

namespace Shotcrete_Analysis.Views
{
    /// <summary>
    /// Window to name a new shotcrete project and choose its directory.
    /// </summary>
    public partial class CreateShotcreteProjectView : Window
    {
        public CreateShotcreteProjectView()
        {
            InitializeComponent();
        }
    }
}
