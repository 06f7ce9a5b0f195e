// The program imports these namespaces but uses no type of them; C# refuses a "using" of a
// namespace that holds no type, so each holds this one.
namespace UserInterfaceLibrary.Helpers
{
	internal static class NamespaceMarker
	{
	}
}

namespace UserInterfaceLibrary._2DViewer
{
	internal static class NamespaceMarker
	{
	}
}

namespace UserInterfaceLibrary.ColourMaps.Decorators.FromInMemory
{
	internal static class NamespaceMarker
	{
	}
}

namespace UserInterfaceLibrary.WindowServices.ModelessDialogServices
{
	internal static class NamespaceMarker
	{
	}
}
