// STAND-IN for the 3D viewer's model side (UserInterfaceLibrary._3DViewer: GenericCamera and its factory, IViewable<T>,
// IPoint3DViewModel, ViewLayer, ViewLayerFactory). The viewer can't be had: these keep the camera, layers and
// selection mode they are given; nothing is drawn and no points are picked.
using System;
using MathsLib;
using PointsLib;
using UserInterfaceLibrary.Graphics;

namespace UserInterfaceLibrary._3DViewer
{
	/// <summary>
	/// A camera looking from a position at a target.
	/// </summary>
	public class GenericCamera
	{
		public static class Factory
		{
			public static GenericCamera CreateCameraWithTarget(Vector3d position, Vector3d target) => new GenericCamera { Position = position, Target = target };
		}

		public Vector3d Position { get; private set; }
		public Vector3d Target { get; private set; }
		public double ZoomLevel { get; private set; } = 1;

		/// <summary>
		/// Called after the camera changed.
		/// </summary>
		public Action OnCameraChange { get; set; }

		public void SetZoomLevel(double zoomLevel)
		{
			ZoomLevel = zoomLevel;
			OnCameraChange?.Invoke();
		}
	}

	/// <summary>
	/// How the user selects points in the view.
	/// </summary>
	public enum SelectionMethod { Default, Rectangular, Polygonal }

	/// <summary>
	/// The model of a point view: its layers and selection mode.
	/// </summary>
	public interface IPoint3DViewModel
	{
		void AddLayer(ViewLayer layer);
		void RectangularSelectionModeOn();
		void PolygonalSelectionModeOn();
		void RestoreDefaultSelectionMethod();
	}

	/// <summary>
	/// A view of a model of type <typeparamref name="T"/>.
	/// </summary>
	public interface IViewable<T>
	{
		T Model { get; }
		void ZoomToExtent(double zoomLevel);
	}

	/// <summary>
	/// The view port's view model seen as <typeparamref name="T"/>; zooming goes to the view port's camera.
	/// </summary>
	public class Viewable<T> : IViewable<T>
	{
		private readonly ViewPortControl m_Control;

		public Viewable(ViewPortControl control)
		{
			m_Control = control;
		}

		public T Model => (T)m_Control.ViewModel;

		public void ZoomToExtent(double zoomLevel) => m_Control.Camera?.SetZoomLevel(zoomLevel);
	}

	/// <summary>
	/// A named layer of the view and the points it shows.
	/// </summary>
	public class ViewLayer
	{
		public ViewLayer(string name, object points)
		{
			Name = name;
			Points = points;
		}

		public string Name { get; }
		public object Points { get; }
	}

	/// <summary>
	/// Makes the layers of a view.
	/// </summary>
	public static class ViewLayerFactory
	{
		/// <summary>
		/// A layer showing the provider's points.
		/// </summary>
		public static ViewLayer CreateViewLayerForPoints<T>(string name, I3DViewerPointProvider<T> pointProvider) where T : I3DCoordinate => new ViewLayer(name, pointProvider);
	}
}
