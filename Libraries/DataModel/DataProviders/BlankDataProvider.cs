namespace DataModel.DataProviders
{
    /// <summary>
    /// The provider the program starts with: it holds only the project it is given, if any.
    /// </summary>
    public class BlankDataProvider : IDataProvider
    {
        private IProject m_Project;

        public bool IsProjectSet => m_Project != null;

        public void SetCurrentProject(IProject project)
        {
            m_Project = project;
        }
    }
}
