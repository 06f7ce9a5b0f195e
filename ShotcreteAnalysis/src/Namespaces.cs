// The app imports these namespaces but uses no type of them; C# refuses a "using" of a
// namespace that holds no type, so each holds this one.
namespace Analytics.Enumerations
{
	/// <summary>
	/// Being internal, the marker is invisible outside this assembly, and being static and empty it
	/// cannot be instantiated; the same name recurs in every namespace below without clashing, as
	/// each sits in its own namespace.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}

namespace Analytics.Factories
{
	internal static class NamespaceMarker
	{
	}
}

namespace Analytics.Interfaces
{
	internal static class NamespaceMarker
	{
	}
}

namespace Analytics.Models
{
	internal static class NamespaceMarker
	{
	}
}

namespace Analytics.Settings
{
	internal static class NamespaceMarker
	{
	}
}

namespace SurfaceModeling.Meshing
{
	internal static class NamespaceMarker
	{
	}
}

namespace SurfaceModeling.Surface
{
	internal static class NamespaceMarker
	{
	}
}

namespace MathsLib.Shapes
{
	internal static class NamespaceMarker
	{
	}
}

namespace PointsLib.Crop
{
	/// <summary>
	/// A marker here places a PointsLib or MathsLib namespace in this app's assembly too, but being
	/// internal it adds nothing other assemblies can see.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}

namespace PointsLib.Extensions
{
	internal static class NamespaceMarker
	{
	}
}

namespace PointsLib.Spatial
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete.DataAnalysis.ChangeDetection
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete.GenericPointDataSchema
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete.Messages
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete.MonitoredPoints
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete_Analysis.ProgressMonitors
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete_Analysis.Report
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete_Analysis.ViewModels.MeshViewModels
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete_Analysis.ViewModels.Windows
{
	internal static class NamespaceMarker
	{
	}
}

namespace Shotcrete_Analysis.Views.Windows
{
	/// <summary>
	/// Deleting any marker makes the matching using directive fail to compile, so each stays as
	/// long as its using does.
	/// </summary>
	internal static class NamespaceMarker
	{
	}
}
