using Shotcrete;
using System;
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// ViewModel for the GetProjectView (a popout window for opening or creating a project).
    /// </summary>
    public class GetProjectViewModel : ViewModel
    {
        /// <summary>
        /// Contains the directory path to open the project from and the project name.
        /// </summary>
        private ShotcreteDataProvider m_Dataprovider;

        /// <summary>
        /// Create a viewmodel with a reference to the data provider.
        /// </summary>
        /// <param name="dataProvider">Data provider to interact with project-level systems.</param>
        public GetProjectViewModel(ShotcreteDataProvider dataProvider) : base(false)
        {
            // The provider is stored but not read anywhere in this class.
            if (dataProvider == null) throw new ArgumentNullException(nameof(dataProvider));

            m_Dataprovider = dataProvider;
        }
    }
}
