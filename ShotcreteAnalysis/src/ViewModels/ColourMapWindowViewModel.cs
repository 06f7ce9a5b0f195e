using PointsLib.ColourMaps;
using Shotcrete;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using UserInterfaceLibrary.ColourMaps;
using UserInterfaceLibrary.ColourMaps.Controls;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
    /// <summary>
    /// ViewModel for pop up window containing a control for setting up a colour map and a control for selecting a colour map by name.
    /// </summary>
    public class ColourMapWindowViewModel : ViewModel
    {
        /// <summary>
        /// Colour map created in the window.
        /// </summary>
        public PointsLib.Rendering.ColourMap NewColourMap => m_ColourMap;

        /// <summary>
        /// Log source for this view model to use when logging.
        /// </summary>
        private const string s_LogSource = "ColourMapWindowVM";

        /// <summary>
        /// User control for setting up the colour map.
        /// </summary>
        private UserControl m_CmapControl;

        /// <summary>
        /// Control for setting up the colour map.
        /// </summary>
        public UserControl CMapControl
        {
            get { return m_CmapControl; }
            set
            {
                if (m_CmapControl != value)
                {
                    m_CmapControl = value;
                    notifyPropertyChanged(nameof(CMapControl));
                }
            }
        }

        /// <summary>
        /// Colour map as created by the ConfigurableColourMapView.
        /// </summary>
        private PointsLib.Rendering.ColourMap InternalCMap => m_CmapControl.DataContext as PointsLib.Rendering.ColourMap;

        /// <summary>
        /// Colour map being changed in the window.
        /// </summary>
        private PointsLib.Rendering.ColourMap m_ColourMap;

        /// <summary>
        /// Project in which the colour map is being set up.
        /// </summary>
        private ShotcreteProject m_Project;

        /// <summary>
        /// Advanced settings defined in the System Settings>Shotcrete Acquisition Settings menu item.
        /// </summary>
        private ShotcreteAcquisitonSettings m_AdvancedSettings;

        /// <summary>
        /// Can the values in the fields on this view model be used to create a colour map?
        /// </summary>
        private bool m_CanCreateColourMap;

        /// <summary>
        /// Can the values in the fields on this view model be used to create a colour map?
        /// </summary>
        public bool CanCreateCMap
        {
            get { return m_CanCreateColourMap; }
            set
            {
                if (m_CanCreateColourMap != value)
                {
                    m_CanCreateColourMap = value;
                    notifyPropertyChanged(nameof(CanCreateCMap));
                }
            }
        }

        /// <summary>
        /// View model containing refernce to preset colour ranges.
        /// </summary>
        private SelectConfigurableColourMapViewModel m_SelectColourMapViewModel;

        /// <summary>
        /// Initialise the window.
        /// </summary>
        /// <param name="colourMap">Existing colour map.</param>
        /// <param name="project">Project in which this colour map will be used.</param>
        /// <exception cref="ArgumentException">Colour map must not be null.</exception>
        public ColourMapWindowViewModel(PointsLib.Rendering.ColourMap colourMap, ShotcreteProject project)
            : base(false)
        {
            // This throws ArgumentException rather than ArgumentNullException, with the parameter
            // name as its message.
            if (colourMap == null) throw new ArgumentException(nameof(colourMap));

            m_Project = project;
            // The window edits a fresh map of the same type, copying the limits and neutral zone,
            // so the caller's map is left untouched if the window is cancelled.
            m_ColourMap = ColourMapFactory.CreateColourMap(colourMap.Type);
            m_ColourMap.ChangeLimits(colourMap.Minimum, colourMap.Maximum);
            m_ColourMap.SetNeutralZone(colourMap.NeutralZone);

            // Range presets are shared system settings, not per-project, so saving here changes
            // them for every project.
            m_AdvancedSettings = Shotcrete.ShotcreteAcquisitonSettings.Current;

            m_CmapControl = new SelectConfigurableColourMapView();
            // The selector view model is built on the copied map and the stored range presets; the
            // four flags are passed through unchanged.
            CMapControl.DataContext = new SelectConfigurableColourMapViewModel(m_ColourMap, m_AdvancedSettings.ColourMapRangePresets, true, true, false, false);
            // The reference is cached so that saving reads from the same selector view model that
            // the control was given.
            m_SelectColourMapViewModel = CMapControl.DataContext as SelectConfigurableColourMapViewModel;
        }

        /// <summary>
        /// Command to Save and Close.
        /// </summary>
        public ICommand SaveAndCloseCommand
        {
            get
            {
                return new GenericCommand<System.Windows.Window>(
                    w =>
                {
                    SaveAndClose(w);
                });
            }
        }

        /// <summary>
        /// Command to Cancel.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new GenericCommand<System.Windows.Window>(
                    w =>
                    {
                        Cancel(w);
                    });
            }
        }

        /// <summary>
        /// Save the advanced settings and close the window.
        /// </summary>
        /// <param name="win">The window being closed.</param>
        private void SaveAndClose(Window win)
        {
            Logger.Log("Closing window and saving colour map.", s_LogSource);

            // CMapControl is assigned in the constructor, so this only fails if the property is
            // later set to null; in that case nothing is saved and the window stays open.
            if (CMapControl != null)
            {
                m_ColourMap = m_SelectColourMapViewModel.ChangeColourMap;
                // The project map is set before the presets are saved, so a failure while saving
                // settings still leaves the project holding the new map.
                m_Project.Settings.Project.SetColourMap(m_SelectColourMapViewModel.ChangeColourMap);

                m_AdvancedSettings.SetColourMapRangePresets(m_SelectColourMapViewModel.ColourRange.ToList());
                m_AdvancedSettings.Save();

                Logger.Log("System settings saved.", s_LogSource);
                win.Close();
            }
        }

        /// <summary>
        /// Close the window without altering the values.
        /// </summary>
        /// <param name="win">The window being closed.</param>
        private void Cancel(Window win)
        {
            Logger.Log("Closing window without saving colour map.", s_LogSource);

            win.Close();
        }
    }
}
