/*
 * Holds the view models of one open project and switches the viewer and control panels between
 * home and align modes with a single flag. ViewerPanelViewModel and ControlPanelViewModel are
 * evaluated on each read, so after DisplayHomeViewModels or DisplayAlignViewModels the next read
 * returns the other pair. The close command hands the current project to a callback given at
 * construction.
 */
using DataModel;
using Shotcrete;
using Shotcrete_Analysis.ViewModels;
using Shotcrete_Analysis.ViewModels.AlignViewModels;
using Shotcrete_Analysis.ViewModels.BaseViewModels;
using System;
using System.Windows.Input;
using UtilitiesLib;

namespace Shotcrete_Analysis.DataProviders
{
    public class ProjectViewModels
    {
        /// <summary>
        /// Starts false, so the home panels are returned until DisplayAlignViewModels is called.
        /// </summary>
        private bool m_DisplayAlignViewModels;
        private GenericCommand m_ProjectClose;

        public ProjectViewModels(Action<IProject> OnProjectClose)
        {
            // The lambda reads Project when the command runs, so a project assigned after
            // construction is the one passed to the callback.
            m_ProjectClose = new GenericCommand(() => OnProjectClose(Project));
        }

        public ShotcreteProject Project { get; set; }

        // Menu
        public ShotcreteMenuViewModel MenuViewModel { get; set; }

        public BaseViewerPanelViewModel ViewerPanelViewModel => m_DisplayAlignViewModels ?
                                                                AlignViewerPanelViewModel :
                                                                HomeViewerPanelViewModel;

        public BaseControlPanelViewModel ControlPanelViewModel => m_DisplayAlignViewModels ?
                                                                  AlignControlPanelViewModel :
                                                                  HomeControlPanelViewModel;

        // Home
        public ShotcreteViewerPanelViewModel HomeViewerPanelViewModel { get; set; }

        public ShotcreteControlPanelViewModel HomeControlPanelViewModel { get; set; }

        // Align
        public AlignViewerPanelViewModel AlignViewerPanelViewModel { get; set; }

        public AlignControlPanelViewModel AlignControlPanelViewModel { get; set; }

        /// <summary>
        /// Throws a NullReferenceException if read before Project is assigned.
        /// </summary>
        public string ProjectName => Project.Name;

        public string ProjectPath => Project.ProjectPath;

        public ICommand Close => m_ProjectClose;

        public void DisplayHomeViewModels() => m_DisplayAlignViewModels = false;

        public void DisplayAlignViewModels() => m_DisplayAlignViewModels = true;
    }
}
