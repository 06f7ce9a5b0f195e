using Shotcrete;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// VieModel for the CreateShotcreteProjectView.
    /// </summary>
    public class CreateShotcreteProjectViewModel : ViewModel
    {
        /// <summary>
        /// Used to interact with the file system to set or modify project paths.
        /// </summary>
        private readonly ShotcreteProjectPathService m_ProjectService;

        /// <summary>
        /// Log source for this view model to use when logging.
        /// </summary>
        private const string s_LogSource = "CreateSProjectVM";

        /// <summary>
        /// The name of the project to be created.
        /// </summary>
        public string Name
        {
            get
            {
                return m_ProjectService.Name;
            }
            set
            {
                if (m_ProjectService.Name != value)
                {
                    m_ProjectService.Name = value;
                    // Name feeds IsCreatePossible, so the create button's state is refreshed with
                    // it.
                    notifyPropertyChanged("Name");
                    notifyPropertyChanged("IsCreatePossible");
                }
            }
        }

        /// <summary>
        /// Variable to contain the directory string.
        /// </summary>
        private string m_Directory;

        /// <summary>
        /// The path of the directory to create the project in, as a string.
        /// </summary>
        public string DirectoryString
        {
            get { return m_Directory; }
            set 
            {
                if (m_Directory != value)
                {
                    // The service's directory is updated after the notifications, so a handler
                    // that reads the service during the notification still sees the old directory.
                    m_Directory = value;
                    notifyPropertyChanged("DirectoryString");
                    notifyPropertyChanged("IsCreatePossible");

                    m_ProjectService.SetDirectory(m_Directory);
                }
            }
        }

        /// <summary>
        /// Returns true only if the project can be created, i.e. the path and name are not null.
        /// </summary>
        public bool IsCreatePossible
        {
            get
            {
                // The check is made against the live file system on every read, so a folder
                // deleted after being picked disables creation. Whitespace-only names still pass.
                return m_Directory != null &&
                       Name != null &&
                       Name != "" &&
                       Directory.Exists(m_Directory);
            }
        }

        /// <summary>
        /// The description of the project.
        /// </summary>
        public string Description
        {
            get
            {
                return m_ProjectService.Description;
            }
            set
            {
                if (m_ProjectService.Description != value)
                {
                    m_ProjectService.Description = value;
                    notifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Called when the project has been created to tell users of the viewmodel that it was successful.
        /// </summary>
        public bool ProjectCreated { get; private set; }

        /// <summary>
        /// Begin by initialising all fields to blank states.
        /// </summary>
        internal CreateShotcreteProjectViewModel(ShotcreteProjectPathService projectService)
            : base(false)
        {
            if (projectService == null) throw new ArgumentNullException(nameof(projectService));

            m_ProjectService = projectService;
            // The setters run the change checks, so the service only receives empty strings where
            // its current values differ.
            Name = "";
            DirectoryString = "";
            Description = "";
            ProjectCreated = false;
        }

        /// <summary>
        /// Command to browse for directory to create project.
        /// </summary>
        public ICommand BrowseForDir
        {
            get
            {
                return new GenericCommand(
                    () =>
                    {
                        Logger.Log("Opening Browse dialog.", s_LogSource);
                        SelectProjectPath();
                        Logger.Log("Closing Browse dialog. Path selected: " + DirectoryString + ".", s_LogSource);
                    });
            }
        }

        /// <summary>
        /// Command to save and close the window, creating a new project in the directory 
        /// with the specified name.
        /// </summary>
        public ICommand CreateNewProject
        {
            get
            {
                return new GenericCommand<Window>(
                    win =>
                    {
                        CloseAndCreate(win);
                    });
            }
        }

        /// <summary>
        /// Command to close the window without saving, without creating a project.
        /// </summary>
        public ICommand Close
        {
            get
            {
                return new GenericCommand<Window>(
                    win =>
                    {
                        CloseWithoutCreating(win);
                    });
            }
        }

        /// <summary>
        /// Launch dialog for user to select directory to create the project.
        /// </summary>
        private void SelectProjectPath()
        {
            m_ProjectService.PickDirectoryName();
            // The path always comes back through the service, so a cancelled dialog leaves
            // whatever the service still holds.
            DirectoryString = m_ProjectService.DirectoryString;
        }

        /// <summary>
        /// After the user has set the project name and directory, create the project
        /// and close the window if it was created.
        /// </summary>
        /// <param name="window">The window, passed by the command.</param>
        private void CloseAndCreate(Window window)
        {
            Logger.Log("Closing window and creating a project. Name: " + Name + ". Path: " + DirectoryString + ".", s_LogSource);

            // The window stays open when creation fails, so the user can correct the name or
            // folder and try again.
            if (m_ProjectService.CreateProject())
            {
                ProjectCreated = true;
                if (window != null)
                {
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Close the window without creating a project.
        /// </summary>
        /// <param name="window">The window, passed by the command.</param>
        private void CloseWithoutCreating(Window window)
        {
            Logger.Log("Closing window without creating project.", s_LogSource);

            if (window != null)
            {
                window.Close();
            }
        }
    }
}
