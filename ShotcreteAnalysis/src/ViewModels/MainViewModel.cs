using DataModel;
using DataModel.DataProviders;
using Shotcrete;
using Shotcrete_Analysis.DataProviders;
using Shotcrete_Analysis.Localisation;
using Shotcrete_Analysis.ViewModels.AlignViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.MVVMComponents;
using UserInterfaceLibrary.WindowServices;
using UserInterfaceLibrary.WindowServices.ModelessDialogServices;
using UtilitiesLib;
using UtilitiesLib.DatabaseManager;
using UtilitiesLib.Logs;
using UtilitiesLib.ProjectManagement;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// ViewModel for the MainView.
    /// Serves data to three smaller viewmodels that serve data to sub-views.
    /// </summary>
    public class MainViewModel : ViewModel
    {
        /// <summary>
        /// Is a project currently loaded?
        /// </summary>
        public bool IsProjectLoaded => m_ProjectTabs.OpenProjects.Count > 0;

        /// <summary>
        /// Define visibility for internal only message when displaying main splash message.
        /// </summary>
        /// <returns>A desired visibility value for the internal only message.</returns>
        public Visibility InternalOnlyMessageVisibility
        {
            get
            {
                // The internal-build message is shown only when App reports an internal version.
                if (!App.CheckIfInternalVersion())
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// When the project changes ensure the data context is updated.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="projectPath">Path of the project to set.</param>
        private void OnProjectChanged(object sender, string projectPath)
        {
            SetProject(projectPath);
        }

        #region Data Context
        
        /// <summary>
        /// Datacontext for the menu view, BlankMenuViewModel before project is loaded.
        /// </summary>
        public MenuViewModel MenuDataContext
        {
            get
            {
                // With no open tab or no selection, the blank menu is used so that menu bindings
                // always have a context.
                if (m_ProjectTabs.OpenProjects.Count == 0 || m_ProjectTabs.SelectedProjectViewModels == null)
                {
                    return m_DefaultMenuViewModel;
                }
                else
                {
                    return m_ProjectTabs.SelectedProjectViewModels.MenuViewModel;
                }
            }
        }

        /// <summary>
        /// Datacontext for the 2D/3D viewer.
        /// </summary>
        public ViewModel ViewerPanelDataContext
        {
            get
            {
                if (m_ProjectTabs.OpenProjects.Count == 0 || m_ProjectTabs.SelectedProjectViewModels == null)
                {
                    return null;
                }
                else
                {
                    return m_ProjectTabs.SelectedProjectViewModels.ViewerPanelViewModel;
                }
            }
        }

        /// <summary>
        /// Datacontext for the control panel on the right side.
        /// </summary>
        public ViewModel ControlPanelDataContext
        {
            get
            {
                if (m_ProjectTabs.OpenProjects.Count == 0 || m_ProjectTabs.SelectedProjectViewModels == null)
                {
                    return null;
                }
                else
                {
                    return m_ProjectTabs.SelectedProjectViewModels.ControlPanelViewModel;
                }
            }
        }

        /// <summary>
        /// Datacontext for the project tabs
        /// </summary>
        public ProjectTabViewModel ProjectTabDataContext => m_ProjectTabs;
        #endregion

        #region Open/Close/Save/New Project Management Methods


        /// <summary>
        /// Close the given project if it is open in a tab.
        /// </summary>
        /// <param name="project">Project to close.</param>
        public void CloseProject(IProject project)
        {            
            var tab = ProjectTabDataContext.GetProjectViewModelsByProject(project);

            // A project that is not open in any tab is ignored, so a repeated close does nothing.
            if (tab == null)
                return; 

            // Handlers are detached before the tab is closed so the main view model no longer
            // keeps the tab's menu alive.
            RemoveEventsFromTab(tab);

            ProjectTabDataContext.CloseProject(project);         
            UpdateUI();
        }
        
        /// <summary>
        /// Set the current project.
        /// </summary>
        /// <param name="path">Project file path/</param>
        public void SetProject(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                string projectName = GetProjectName(path);
                InformationDialogBox.Show(string.Format(ErrorStrings.PROJECT_COULD_NOT_BE_FOUND, projectName, path, ErrorStrings.PROJECT_COULD_NOT_BE_OPENED), MessageStrings.OPEN_PROJECT, MessageType.Error);
                Logger.Log("Project could not be found: " + path, s_LogSource);
                return;
            }

            if (ProjectAlreadyOpenByPath(path))
            {
                string projectName = GetProjectName(path);
                InformationDialogBox.Show(string.Format(ErrorStrings.PROJECT_IS_ALREADY_OPEN, projectName, path), MessageStrings.OPEN_PROJECT, MessageType.Error);
                Logger.Log("Project already open: " + path, s_LogSource);
                return;
            }

            // This is a substring test, not an extension test, so the suffix anywhere in the path
            // is accepted.
            if (path.Contains(ShotcreteProject.FileNameSuffix))
            {
                SetupShotcreteProject(path);
            }
            else
            {
                InformationDialogBox.Show(string.Format(ErrorStrings.PROJECT_FILE_IS_USING_AN_INCORRECT_FILE_EXTENSION, path, ErrorStrings.PROJECT_COULD_NOT_BE_OPENED), MessageStrings.OPEN_PROJECT, MessageType.Error);
                Logger.Log("Project not opened due to incorrect extension: " + path, s_LogSource);
            }

            UpdateUI();
        }

        /// <summary>
        /// Return the project name of a project at a given path.
        /// </summary>
        /// <param name="path">Project path.</param>
        /// <returns>Project name.</returns>
        private string GetProjectName(string path)
        {
            var pInfo = FindByPath(ProjectInfo.LoadAll(), path);
            if (pInfo== null)
            {
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }
            else
            {
                return pInfo.ProjectName;
            }
        }

        /// <summary>
        /// The record of the project at path, or null. Paths are compared without regard to case,
        /// matching Windows path rules.
        /// </summary>
        private static ProjectInfo FindByPath(IEnumerable<ProjectInfo> records, string path)
        {
            return records.FirstOrDefault(x => x.ProjectPath.ToLower() == path.ToLower());
        }

        /// <summary>
        /// Update the recent projects database.
        /// </summary>
        /// <param name="path">The path to add to the database.</param>
        private void UpdateRecentProjects(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                // Hard to believe file might not exist, but just in case.
                return;
            }

            ProjectInfo projectInfo;

            // The list holds every record, so a project keeps one record.
            var existing = FindByPath(m_RecentProjects, path);
            if (existing != null)
            {
                existing.LastAccessed = System.DateTime.Now;
                projectInfo = existing;
            }
            else
            {
                projectInfo = ProjectInfo.CreateNew(path);
            }

            projectInfo.Save();
            // The list is reloaded whole, as at start-up, so it keeps every record.
            m_RecentProjects = ProjectInfo.LoadAll();
        }

        /// <summary>
        /// Is a project of the same name already open?
        /// </summary>
        /// <param name="project">Project to check.</param>
        /// <returns>True if project already open.</returns>
        private bool ProjectAlreadyOpen(IProject project)
        {
            var projects = m_ProjectTabs.OpenProjects.Select(p => p.ProjectName);

            if (projects.Contains(project.Name))
                return true;

            return false;
        }

        /// <summary>
        /// Is a project of at the same path already open?
        /// </summary>
        /// <param name="projectPath">Project path to check.</param>
        /// <returns>True if project already open.</returns>
        private bool ProjectAlreadyOpenByPath(string projectPath)
        {
            var projects = m_ProjectTabs.OpenProjects.Select(p => p.ProjectPath);

            if (projects.Contains(projectPath))
                return true;

            return false;
        }

        /// <summary>
        /// Configure the view models for using with Shotcrete Projects.
        /// </summary>
        /// <param name="path"></param>
        private void SetupShotcreteProject(string path)
        {
            ShotcreteProject loadedProject;
            string message;

            // Load the project using the static method.
            if (!ShotcreteProject.LoadProject(path, out loadedProject, out message))
            {
                Logger.Log("Error loading project: " + message, s_LogSource, ApplicationLogType.Error);
                InformationDialogBox.Show(message, UIStrings.OPEN_PROJECT, MessageType.Warning);
                return;
            }

            var hasAlignData = loadedProject.WasEverAGeoreferencedProject;
            // Any project that was ever georeferenced is refused without the Align licence, even
            // if its align data is not used now.
            if (hasAlignData && !App.IsAlignLicenceActive)
            {
                Logger.Log("User tried to open an Align project without an active Align licence.", s_LogSource);
                InformationDialogBox.Show(ErrorStrings.SMARTSCAN_DESKTOP_ALIGN_LICENCE_MUST_BE_ACTIVE, UIStrings.SMARTSCAN_DESKTOP_ALIGN, MessageType.Error);
                return;
            }

            var tabViewModel = new ProjectViewModels(CloseProject);
            tabViewModel.Project = loadedProject;
            Logger.Log("Setting up project " + tabViewModel.ProjectName + ".", s_LogSource);

            // This second check is by project name, so two different paths that hold projects with
            // the same name cannot both be open.
            if (ProjectAlreadyOpen(tabViewModel.Project))
            { 
                InformationDialogBox.Show(string.Format(ErrorStrings.PROJECT_IS_ALREADY_OPEN, tabViewModel.Project.Name, path), MessageStrings.OPEN_PROJECT, MessageType.Error);
                Logger.Log("Project already open. Abandoning project setup.", s_LogSource);
                return;
            }
               
            // Each tab gets its own provider; m_DataProvider ends up pointing at the most recently
            // opened project.
            m_DataProvider = new ShotcreteDataProvider();
            m_DataProvider.SetCurrentProject(tabViewModel.Project);

            var context = (ShotcreteDataProvider)m_DataProvider;

            tabViewModel.MenuViewModel = new ShotcreteMenuViewModel(
                context, new WindowFactories.ShotcreteWindowServices(context),
                new PointProviderCropper<PointsLib.Monitoring.IMonitorable>(context.PrimaryPointProvider),
                hasAlignData ? new PointProviderCropper<PointsLib.Monitoring.IMonitorable>(context.AlignScanPointProvider) : null,
                CloseProject);
            tabViewModel.HomeViewerPanelViewModel = new ShotcreteViewerPanelViewModel(context);

            var mView = tabViewModel.MenuViewModel;
            mView.ProjectChanged += OnProjectChanged;
            mView.LicenceManagerUsed += OnLicenceManagerUsed;
            
            // The viewer panel must be created before this cast, because the menu takes its viewer
            // from it.
            var sView = (ShotcreteViewerPanelViewModel)tabViewModel.ViewerPanelViewModel;

            mView.Viewer = sView.Viewer;

            tabViewModel.HomeControlPanelViewModel = new ShotcreteControlPanelViewModel(context);

            if (hasAlignData)
            {
                tabViewModel.AlignControlPanelViewModel = new AlignControlPanelViewModel(context);
                tabViewModel.AlignViewerPanelViewModel = new AlignViewerPanelViewModel(context);

                mView.AlignViewer = tabViewModel.AlignViewerPanelViewModel.Viewer;
                // Tab-switch handlers are attached only for align projects; removing them from
                // other tabs does nothing.
                mView.AlignTabSelected += OnAlignTabSelected;
                mView.HomeTabSelected += OnHomeTabSelected;
            }

            // The tab is added before it is selected, and the recent list is updated only after
            // setup has fully succeeded.
            m_ProjectTabs.OpenProjects.Add(tabViewModel);

            UpdateRecentProjects(path);
            m_ProjectTabs.SelectedProjectViewModels = tabViewModel;

            // This relies on the new tab now being the selected one, so the context's viewer
            // belongs to this project.
            context.Viewer = ((ShotcreteViewerPanelViewModel)ViewerPanelDataContext).Viewer;
            Logger.Log("Project set up successfully.", s_LogSource);
        }
        #endregion

        /// <summary>
        /// Log source for this view model to use when logging.
        /// </summary>
        private const string s_LogSource = "MainVM";

        /// <summary>
        /// Name of the database.
        /// </summary>
        private const string s_DatabaseName = "SmartScanDesktopDatabase";

        /// <summary>
        /// The minimum allowed valud for a neutral zone.
        /// </summary>
        private const double s_MinimumNeutralZone = 0.005;

        /// <summary>
        /// The dataprovider to return for all data access requests.
        /// </summary>
        private IDataProvider m_DataProvider;

        // Current viewmodels
        private MenuViewModel m_DefaultMenuViewModel;

        // Recently opened projects
        private List<ProjectInfo> m_RecentProjects;

        /// <summary>
        /// Tabs
        /// </summary>
        private ProjectTabViewModel m_ProjectTabs;

        /// <summary>
        /// Initialise the system by setting up the database in the executing directory.
        /// </summary>
        internal MainViewModel(BlankDataProvider dataProvider)
            : base(false)
        {
            Logger.Log("Initialising database.", s_LogSource);
            // The database must be set up before ApplicationStartup and before ProjectInfo.LoadAll
            // reads the recent projects.
            DatabaseManager.SetupDefaultDatabase(s_DatabaseName, Assembly.GetExecutingAssembly());
            Logger.Log("Database config set.", s_LogSource);
            Logger.Log("Database successfully initialised.", s_LogSource);

            // Run startup settings
            ((App)(App.Current)).ApplicationStartup();

            m_DataProvider = dataProvider;

            m_ProjectTabs = new ProjectTabViewModel(UpdateUI);

            m_DefaultMenuViewModel = new BlankMenuViewModel((BlankDataProvider)m_DataProvider);
            m_DefaultMenuViewModel.ProjectChanged += OnProjectChanged;

            // This sets a static value, so it applies to every project opened from then on.
            Shotcrete.Settings.ShotcreteProjectNode.MinimumNeutralZone = s_MinimumNeutralZone;

            m_RecentProjects = ProjectInfo.LoadAll();

            UpdateUI();
        }

        #region Tab Event Handlers
        private void OnHomeTabSelected(object sender, System.EventArgs e)
        {
            // Acts on the selected tab, assuming the event comes from the menu of the tab on view.
            m_ProjectTabs.SelectedProjectViewModels.DisplayHomeViewModels();
            UpdateUI();
        }


        private void OnAlignTabSelected(object sender, System.EventArgs e)
        {
            m_ProjectTabs.SelectedProjectViewModels.DisplayAlignViewModels();
            UpdateUI();
        }
        #endregion

        /// <summary>
        /// Check for the align licence update each time the Licence Manager is opened.
        /// </summary>
        private void OnLicenceManagerUsed(object sender, System.EventArgs e)
        {
            if (!App.IsAlignLicenceActive)
            {
                if (m_ProjectTabs.OpenAlignProjects.Any())
                {
                    InformationDialogBox.Show(MessageStrings.SMARTSCAN_DESKTOP_ALIGN_LICENCE_NO_LONGER_ACTIVE, UIStrings.SMARTSCAN_DESKTOP_ALIGN);
                }

                // Close a project, from top to bottom.
                for (int i = m_ProjectTabs.OpenAlignProjects.Count() - 1; i >= 0; i--)
                {
                    CloseProject(m_ProjectTabs.OpenAlignProjects.ElementAt(i).Project);
                }
            }
        }

        /// <summary>
        /// Remove event references from the current tab for incoming events to be removed
        /// from the objects and allow them to be unloaded properly.
        /// </summary>
        /// <param name="tab">Project tabs being removed.</param>
        private void RemoveEventsFromTab(ProjectViewModels tab)
        {
            tab.MenuViewModel.LicenceManagerUsed -= OnLicenceManagerUsed;
            tab.MenuViewModel.ProjectChanged -= OnProjectChanged;
            tab.MenuViewModel.AlignTabSelected -= OnAlignTabSelected;
            tab.MenuViewModel.HomeTabSelected -= OnHomeTabSelected;
        }

        /// <summary>
        /// Update the UI when something else has changed.
        /// </summary>
        private void UpdateUI()
        {
            notifyPropertyChanged(nameof(MenuDataContext));
            notifyPropertyChanged(nameof(ViewerPanelDataContext));
            notifyPropertyChanged(nameof(ControlPanelDataContext));
            notifyPropertyChanged(nameof(IsProjectLoaded));
        }
    }
}
