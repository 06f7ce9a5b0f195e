using DataModel;
using DataModel.DataProviders;
using Shotcrete;
using Shotcrete_Analysis.WindowFactories;
using UserInterfaceLibrary.MVVMComponents;
using UserInterfaceLibrary.WindowServices;
using Utilities;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// Viewmodel for the MainWindow of the View.
    /// Use this viewmodel to instantiate other viewmodels.
    /// </summary>
    class MainWindowViewModel
    {
        /// <summary>
        /// Name of the software.
        /// </summary>
        public string SoftwareName
        {
            get { return ProductTerminologies.SoftwareName; }
        }

        /// <summary>
        /// Log source for this view model to use when logging.
        /// </summary>
        private const string s_LogSource = "MainWindowVM";

        /// <summary>
        /// Main data context.
        /// </summary>
        public MainViewModel MainDataContext { get; private set; }

        /// <summary>
        /// Initialise the main data context and its child view models.
        /// </summary>
        public MainWindowViewModel()
        {
            var dataProvider = new BlankDataProvider();

            // Configure services

            // Open project:
            // Get Path
            var openProjectConfig = WindowsServiceConfigFactory.CreateFileDialogConfig(allowBrowsing: true, checkFileExists: true, multiselect: false, filter: ProductTerminologies.ProjectFilterText);
            // The service is built only for the project path callback it registers; the returned
            // object is not kept.
            var _ = WindowsServiceFactory.CreateFileDialogService(openProjectConfig, (string path) =>
             {
                 Logger.Log("Opening project from: " + path, s_LogSource);
                 // The callback uses MainDataContext, which is only assigned at the end of the
                 // constructor. This is fine as long as dialogs cannot fire before then.
                 MainDataContext.SetProject(path);
             });

            // Create new project
            // Get Directory
            WindowServiceFactory.CreateNewShotcreteProjectDialogService(dataProvider, (string path) =>
                 {
                     Logger.Log("Creating new project at: " + path, s_LogSource);
                     MainDataContext.SetProject(path);
               });

            // The blank provider is shared by the new-project service and the default menu.
            MainDataContext = new MainViewModel(dataProvider);
        }
    }
}
