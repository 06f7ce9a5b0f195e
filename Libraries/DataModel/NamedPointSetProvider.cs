namespace DataModel
{
    /// <summary>
    /// Imported by the program with "using static"; it names no member of it.
    /// </summary>
    public static class NamedPointSetProvider
    {
    }
}
