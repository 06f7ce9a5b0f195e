using System;
using System.IO;
using DataModel;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    /// <summary>
    /// Gathers the name, description and directory of a new project and creates it. The folder
    /// browser and the refusal message need a window: the window side sets BrowseForDirectory and
    /// ReportFailure.
    /// </summary>
    public class ShotcreteProjectPathService
    {
        private const string s_LogSource = "ProjectPathService";

        /// <summary>
        /// The data provider the project will be opened in; creating a project does not need it.
        /// </summary>
        public ShotcreteProjectPathService(IDataProvider dataProvider)
        {
        }

        /// <summary>
        /// Shows a folder browser starting at the given directory and returns the chosen
        /// directory, or null when cancelled. Set by the window side.
        /// </summary>
        public static Func<string, string> BrowseForDirectory { get; set; }

        /// <summary>
        /// Tells the user why a project was not created. Set by the window side.
        /// </summary>
        public static Action<string> ReportFailure { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The directory the project is created in.
        /// </summary>
        public string DirectoryString { get; private set; }

        /// <summary>
        /// The project file the project is (or was) created as.
        /// </summary>
        public string FullPath => Path.Combine(DirectoryString ?? string.Empty, Name + ShotcreteProject.FileNameSuffix);

        /// <summary>
        /// Why the last CreateProject refused, or null.
        /// </summary>
        public string FailureReason { get; private set; }

        public void SetDirectory(string directory)
        {
            DirectoryString = directory;
        }

        /// <summary>
        /// Lets the user browse for the directory; a cancelled browse keeps the directory.
        /// </summary>
        public void PickDirectoryName()
        {
            string directory = BrowseForDirectory?.Invoke(DirectoryString);
            if (!string.IsNullOrEmpty(directory))
            {
                SetDirectory(directory);
            }
        }

        /// <summary>
        /// Creates the project (its file, directory and settings); false, with the reason reported,
        /// when the name is invalid, the directory is missing or the project exists.
        /// </summary>
        public bool CreateProject()
        {
            if (ShotcreteProject.CreateProject(DirectoryString, Name, Description, out string message))
            {
                FailureReason = null;
                return true;
            }

            FailureReason = message;
            Logger.Log("Project not created: " + message, s_LogSource, ApplicationLogType.Warning);
            ReportFailure?.Invoke(message);
            return false;
        }
    }
}
