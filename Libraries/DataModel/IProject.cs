namespace DataModel
{
    /// <summary>
    /// A project the program has open.
    /// </summary>
    public interface IProject
    {
        string Name { get; }
    }
}
