/*
 * Base for viewer panels, which builds a WPF 3D viewport with its camera, view model and panel
 * view. The work runs inside Dispatcher.Invoke, which runs synchronously on the UI thread, so
 * Viewer, View and ViewerPanelView are all set when the constructor returns. Subclasses such as
 * ShotcreteViewerPanelViewModel rely on this and use View right after calling the base
 * constructor.
 */
using UtilitiesLib.Logs;
using MathsLib.Shapes;
using System.Windows;
using PointsLib;
using SurfaceModeling.Meshing;
using UserInterfaceLibrary;
using UtilitiesLib;
using UserInterfaceLibrary.WindowServices;
using Shotcrete_Analysis.Localisation;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.Graphics;
using MathsLib;
using UtilitiesLib.Extensions;
using UtilitiesLib.Extensions.GenericTypes;
using PointsLib.Extensions;
using DataModel.Enumerations;
using DataModel.Scans;
using PointsLib.Monitoring;

using Analytics.Models;
using Analytics.Settings;
using Analytics.Factories;
using Analytics.Enumerations;
using Analytics.Interfaces;
using Shotcrete_Analysis.Views;
using Shotcrete_Analysis.ViewModels.MeshViewModels;
using UserInterfaceLibrary._3DViewer.Viewer3DViewer;
using DataModel.Scans.Decorators.FromInMemoryData;
using UserInterfaceLibrary.ColourMaps.Controls;
using SurfaceModeling.Surface;

namespace Shotcrete_Analysis.ViewModels.BaseViewModels
{
    public abstract class BaseViewerPanelViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
    {
        protected Shotcrete.ShotcreteDataProvider m_DataProvider;
        protected IViewable<IPoint3DViewModel> View { get; set; }
        public IViewPortControl Viewer { get; private set; }

        public System.Windows.Controls.UserControl ViewerPanelView { get; protected set; }
        public ColourMapRendererViewModel CMapDataViewerContext { get; protected set; }

        private const double s_DefaultZoomLevel = 0.5;

        public BaseViewerPanelViewModel(Shotcrete.ShotcreteDataProvider dataProvider) : base(false)
        {
            m_DataProvider = dataProvider;

            // Invoke blocks until the lambda finishes, so every member it assigns is ready for the
            // derived constructor.
            Application.Current.Dispatcher.Invoke(() =>
            {
                //using a camera target in the -x direction so the camera to fits the displayed surface as the plan viewed in the latest version autocad
                var camera = GenericCamera.Factory.CreateCameraWithTarget(Vector3d.Zero, new Vector3d(-3, 0, 0));
                // The lambda reads Viewer only when the camera changes, so it uses the viewport
                // assigned a few lines below.
                camera.OnCameraChange = () => Viewer.RefreshView();

                var viewerFactory = new Viewer3DViewer.Factory().WithCamera(camera);

                Viewer = new UserInterfaceLibrary.Graphics.ViewPortFactory(UserInterfaceLibrary.Graphics.GraphicsEngines.Wpf).Create(viewerFactory);
                Viewer3DViewModel viewModel = Viewer3DViewModel.Create();
                Viewer.ViewModel = viewModel;
                viewModel.SetPanSensitivity(0.01);

                // View is the typed point view of the viewport, and subclasses add their layers to
                // its model.
                View = Viewer.Viewer<IPoint3DViewModel>();
                // Zooms to the extent of the content using the default level of 0.5.
                View.ZoomToExtent(s_DefaultZoomLevel);

                ViewerPanelView = new ShotcreteViewerPanelView();
                notifyPropertyChanged(nameof(ViewerPanelView));
            });
        }
    }
}
