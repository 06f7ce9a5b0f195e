using Shotcrete;
using Shotcrete_Analysis.Localisation;
using Shotcrete_Analysis.ViewModels.BaseViewModels;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.ColourMaps.Controls;
using UserInterfaceLibrary.Helpers;

namespace Shotcrete_Analysis.ViewModels.AlignViewModels
{
    /// <summary>
    /// The middle section of the analysis window.
    /// This is the 3D viewer used to visually display the scan data.
    /// </summary>
    public class AlignViewerPanelViewModel : BaseViewerPanelViewModel
    {
        public SelectedDataInfoViewModel SelectedDataInfoDataContext { get; private set; }

        /// <summary>
        /// Return the Data Provider of the scan data
        /// </summary>
        public ShotcreteDataProvider DataProvider { get => m_DataProvider; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataProvider">Data provider for making available internally the loaded data</param>
        public AlignViewerPanelViewModel(ShotcreteDataProvider dataProvider) : base(dataProvider)
        {
            // The colour map shows align scan intensity, which is the value the target detection
            // limits filter on.
            CMapDataViewerContext = new ColourMapRendererViewModel(DataProvider.AlignDataColourMap, 1.0, UIStrings.INTENSITY, 0);

            //Add Layers to project
            View.Model.AddLayer(ViewLayerFactory.CreateViewLayerForPoints("", m_DataProvider.AlignScanPointProvider));

            //Create Selected point info context for point info panel
            SelectedDataInfoDataContext = new SelectedDataInfoViewModel(m_DataProvider.AlignScanPointProvider);
        }
    }
}
