// The program imports these namespaces but uses no type of them; C# refuses a "using" of a
// namespace that holds no type, so each holds this one.
namespace DataModel.Licences
{
    internal static class NamespaceMarker
    {
    }
}

namespace DataModel.Monitoring
{
    internal static class NamespaceMarker
    {
    }
}

namespace DataModel.Trajectories
{
    internal static class NamespaceMarker
    {
    }
}

namespace DataModel.Scans.Decorators.FromInMemoryData
{
    internal static class NamespaceMarker
    {
    }
}
