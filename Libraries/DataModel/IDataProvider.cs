namespace DataModel
{
    /// <summary>
    /// Gives the views their data from the current project.
    /// </summary>
    public interface IDataProvider
    {
        bool IsProjectSet { get; }

        void SetCurrentProject(IProject project);
    }
}
