// STAND-IN for the 3D viewer (UserInterfaceLibrary._3DViewer.Viewer3DViewer: Viewer3DViewer.Factory,
// Viewer3DViewModel). The viewer can't be had: its view model keeps the layers, selection mode and pan sensitivity
// it is given and draws nothing.
using System.Collections.Generic;
using UserInterfaceLibrary.Graphics;

namespace UserInterfaceLibrary._3DViewer.Viewer3DViewer
{
	public class Viewer3DViewer
	{
		/// <summary>
		/// Describes a viewer with its camera, for ViewPortFactory.Create.
		/// </summary>
		public class Factory : IViewerFactory
		{
			public GenericCamera Camera { get; private set; }

			public Factory WithCamera(GenericCamera camera)
			{
				Camera = camera;
				return this;
			}
		}
	}

	/// <summary>
	/// The view model of a point viewer.
	/// </summary>
	public class Viewer3DViewModel : IPoint3DViewModel
	{
		public static Viewer3DViewModel Create() => new Viewer3DViewModel();

		public List<ViewLayer> Layers { get; } = new List<ViewLayer>();
		public SelectionMethod SelectionMethod { get; private set; }
		public double PanSensitivity { get; private set; } = 1;

		public void SetPanSensitivity(double sensitivity) => PanSensitivity = sensitivity;
		public void AddLayer(ViewLayer layer) => Layers.Add(layer);
		public void RectangularSelectionModeOn() => SelectionMethod = SelectionMethod.Rectangular;
		public void PolygonalSelectionModeOn() => SelectionMethod = SelectionMethod.Polygonal;
		public void RestoreDefaultSelectionMethod() => SelectionMethod = SelectionMethod.Default;
	}
}
