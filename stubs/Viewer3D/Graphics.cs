// STAND-IN for the 3D renderer's view port (UserInterfaceLibrary.Graphics: GraphicsEngines, IViewerFactory,
// IViewPortControl, ViewPortFactory). The renderer can't be had: the view port is a plain WPF control that draws
// nothing and keeps the view model, camera and layers it is given.
using System.Windows.Controls;
using UserInterfaceLibrary._3DViewer;

namespace UserInterfaceLibrary.Graphics
{
	/// <summary>
	/// The engines a view port can draw with.
	/// </summary>
	public enum GraphicsEngines { Wpf }

	/// <summary>
	/// Describes the viewer a view port hosts.
	/// </summary>
	public interface IViewerFactory
	{
		GenericCamera Camera { get; }
	}

	/// <summary>
	/// The control that shows the 3D view.
	/// </summary>
	public interface IViewPortControl
	{
		object ViewModel { get; set; }
		IViewable<T> Viewer<T>();
		void RefreshView();
	}

	/// <summary>
	/// Makes view ports for one graphics engine.
	/// </summary>
	public class ViewPortFactory
	{
		public ViewPortFactory(GraphicsEngines engine)
		{
			Engine = engine;
		}

		public GraphicsEngines Engine { get; }

		public IViewPortControl Create(IViewerFactory viewerFactory) => new ViewPortControl(viewerFactory.Camera);
	}

	/// <summary>
	/// A plain control in place of the renderer's: it draws nothing.
	/// </summary>
	public class ViewPortControl : UserControl, IViewPortControl
	{
		public ViewPortControl(GenericCamera camera)
		{
			Camera = camera;
		}

		public GenericCamera Camera { get; }
		public object ViewModel { get; set; }

		/// <summary>
		/// The view of the view model, seen as <typeparamref name="T"/>.
		/// </summary>
		public IViewable<T> Viewer<T>() => new Viewable<T>(this);

		public void RefreshView() => InvalidateVisual();
	}
}
