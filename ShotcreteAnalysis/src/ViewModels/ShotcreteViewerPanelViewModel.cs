/*
 * Viewer panel for shotcrete data. It adds a point layer fed by the provider's primary point
 * provider to the base viewport. It also switches the colour-map legend between raw intensity and
 * change data as the provider's selection events fire. Whether CMapDataViewerContext is the
 * intensity renderer stands for which kind of data is shown, and each colour-map-changed handler
 * acts only for its own kind. At the end the viewport is handed to the provider and a
 * selected-data info context is built on the same point provider.
 */
using System.Windows;

using PointsLib;
using UtilitiesLib;
using MathsLib.Shapes;
using PointsLib.Extensions;
using DataModel.Enumerations;
using UserInterfaceLibrary;
using PointsLib.Monitoring;
using SurfaceModeling.Meshing;
using UtilitiesLib.Extensions;
using Analytics.Enumerations;
using UtilitiesLib.Extensions.GenericTypes;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.WindowServices;
using UserInterfaceLibrary.ColourMaps.Controls;
using DataModel.Scans.Decorators.FromInMemoryData;
using Shotcrete_Analysis.ViewModels.BaseViewModels;
using Shotcrete_Analysis.ViewModels.MeshViewModels;
using UserInterfaceLibrary.ColourMaps.Decorators.FromInMemory;

namespace Shotcrete_Analysis.ViewModels
{
    public class ShotcreteViewerPanelViewModel : BaseViewerPanelViewModel
    {
        private ColourMapRendererViewModel m_IntensityColourMap;

        public SelectedDataInfoViewModel SelectedDataInfoDataContext { get; private set; }

        public Shotcrete.ShotcreteDataProvider DataProvider => m_DataProvider;

        internal ShotcreteViewerPanelViewModel(Shotcrete.ShotcreteDataProvider dataProvider) : base(dataProvider)
        {
            // The layer has an empty name and draws whatever the primary point provider holds.
            View.Model.AddLayer(ViewLayerFactory.CreateViewLayerForPoints<IMonitorable>("",
                                                                                         m_DataProvider.PrimaryPointProvider));

            // Built once and reused, so reference comparisons against it tell whether raw data is
            // shown.
            m_IntensityColourMap = new ColourMapRendererViewModel(DataProvider.RawDataColourMap, 1.0, Localisation.UIStrings.INTENSITY, 0);
            CMapDataViewerContext = m_IntensityColourMap;

            dataProvider.RawDataSelectionChanged += (o, e) =>
            {
                if (CMapDataViewerContext != m_IntensityColourMap)
                {
                    CMapDataViewerContext = m_IntensityColourMap;
                    notifyPropertyChanged(nameof(CMapDataViewerContext));
                }
            };
            // Switching to change data builds a fresh renderer from the current colour map; the
            // intensity renderer is kept for switching back.
            dataProvider.ChangeDataSelectionChanged += (o, e) =>
            {
                if (CMapDataViewerContext == m_IntensityColourMap)
                {
                    CMapDataViewerContext = new ColourMapRendererViewModel(dataProvider.CurrentColourMap);
                    notifyPropertyChanged(nameof(CMapDataViewerContext));
                }
            };

            // Raw data is reloaded only while the intensity legend is shown; the legend object
            // stays, so no notification is raised.
            dataProvider.RawColourMapChanged += (o, e) =>
            {
                if (CMapDataViewerContext == m_IntensityColourMap)
                {
                    dataProvider.ReloadRawData();
                }
            };
            // While change data is shown, the legend is rebuilt from the new colour map and the
            // change data is reloaded before the view is notified.
            dataProvider.ColourMapChanged += (o, e) =>
            {
                if (CMapDataViewerContext != m_IntensityColourMap)
                {
                    CMapDataViewerContext = new ColourMapRendererViewModel(dataProvider.CurrentColourMap);
                    dataProvider.ReloadChangeData();
                    notifyPropertyChanged(nameof(CMapDataViewerContext));
                }
            };

            SelectedDataInfoDataContext = new SelectedDataInfoViewModel(m_DataProvider.PrimaryPointProvider);
            // The provider receives the viewport built by the base constructor.
            m_DataProvider.Viewer = Viewer;
        }
    }
}
