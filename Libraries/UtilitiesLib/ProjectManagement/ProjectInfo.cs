using System;
using System.IO;
using UtilitiesLib.DatabaseManager;

namespace UtilitiesLib.ProjectManagement
{
    /// <summary>
    /// A project the user has opened: the record behind the recent-projects list.
    /// </summary>
    public class ProjectInfo : DatabaseObject<ProjectInfo>
    {
        public string ProjectPath { get; set; }

        public string ProjectName { get; set; }

        public string Description { get; set; }

        public bool IsProjectActive { get; set; }

        public DateTime LastAccessed { get; set; }

        public DateTime? CreationTime { get; set; }

        /// <summary>
        /// A new, unsaved record for the project file at the path, named after the file and
        /// accessed now; its creation time is the file's, or now if the file is not written yet.
        /// </summary>
        public static ProjectInfo CreateNew(string projectPath)
        {
            return new ProjectInfo
            {
                ProjectPath = projectPath,
                ProjectName = Path.GetFileNameWithoutExtension(projectPath),
                LastAccessed = DateTime.Now,
                CreationTime = File.Exists(projectPath) ? File.GetCreationTime(projectPath) : DateTime.Now
            };
        }
    }
}
