// The program imports these namespaces but uses no type of them; C# refuses a "using" of a
// namespace that holds no type, so each holds this one.
namespace UtilitiesLib.Maths
{
    internal static class NamespaceMarker
    {
    }
}

namespace UtilitiesLib.Type
{
    internal static class NamespaceMarker
    {
    }
}

namespace UtilitiesLib.Extensions.GenericTypes
{
    internal static class NamespaceMarker
    {
    }
}
