/*
 * Lets the user edit a project's scan environment and registration (ICP) settings on a copy of the
 * project settings. The constructor copies the settings, lists every scan environment with its
 * translated description and picks the ICP settings node matching the current environment. The
 * bound properties read and write that node and set a changed flag, and changing the environment
 * switches which node they edit. SaveAndClose hands the copy to the project and saves it only when
 * something changed; Cancel discards the copy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

using Shotcrete;
using Shotcrete.Settings;

using Utilities.Enumerations;
using UtilitiesLib;
using UtilitiesLib.Logs;
using UtilitiesLib.Extensions;
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
   /// <summary>
   /// Viewmodel attached to the optimised registration settings window view.
   /// </summary>
   public class OptimisedRegistrationSettingsViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
   {
      /// <summary>
      /// Also used as the logger source by the LoggableProperty attributes.
      /// </summary>
      private const String s_LogSource = "OptimisedRegistrationSettingsViewModel";

      ShotcreteProject m_Project;
      /// <summary>
      /// Points at a node inside m_ClonedProjectSettings, so edits reach the project only through
      /// SaveAndClose.
      /// </summary>
      GeneralisedICPNode m_GeneralisedICPSettings;

      ShotcreteProjectSettings m_ClonedProjectSettings;
      /// <summary>
      /// Set by any property setter, even when the new value equals the old one.
      /// </summary>
      private Boolean m_SettingsHaveChanged;

      public ObservableCollection<String> ScanEnvironments { get; private set; }
      /// <summary>
      /// A deferred LINQ query that is re-run on each First call, creating new
      /// EnumerationWithDescription objects each time.
      /// </summary>
      IEnumerable<EnumerationWithDescription> m_ScanEnvironments;
      EnumerationWithDescription m_SelectedScanEnvironment;

      #region Properties

      #region QueriedProperties
      /// <summary>
      /// Corresponds to the current scan environment type selected.
      /// Can be set.
      /// </summary>
      [LoggableProperty(loggerSource: s_LogSource)]
      public String SelectedScanEnvironmentType
      {
         get => m_SelectedScanEnvironment.Description; 
         set
         {
            // First throws InvalidOperationException if no environment has this description.
            m_SelectedScanEnvironment = m_ScanEnvironments.First(x => x.DescriptionEquals(value));
            m_ClonedProjectSettings.Project.ScanEnvironmentType = (ScanEnvironmentTypes)m_SelectedScanEnvironment.Enumeration;
            m_SettingsHaveChanged = true;

            // Switches the edited ICP node to the one for the new environment and notifies all the
            // bound properties.
            UpdateSettingsBasedOnEnvironment(m_ClonedProjectSettings.Project.ScanEnvironmentType);
         }
      }


      [LoggableProperty(loggerSource: s_LogSource)]
      public Boolean EnableDownsampling
      {
         get => m_GeneralisedICPSettings.EnableDownsampling;
         set
         {
            m_GeneralisedICPSettings.EnableDownsampling = value;
            m_SettingsHaveChanged = true;

            notifyPropertyChanged(nameof(EnableDownsampling));
            // The percentage is notified too, so bindings that depend on the checkbox refresh.
            notifyPropertyChanged(nameof(DownsamplingPercentage));
         }
      }

      [LoggableProperty(loggerSource: s_LogSource)]
      public Boolean EnableFinalOverlapFilter
      {
         get => m_GeneralisedICPSettings.EnableFinalOverlap;
         set
         {
            m_GeneralisedICPSettings.EnableFinalOverlap = value;
            m_SettingsHaveChanged = true;

            notifyPropertyChanged(nameof(EnableFinalOverlapFilter));
            // As with downsampling, the percentage is re-notified alongside its checkbox.
            notifyPropertyChanged(nameof(FinalOverlapPercentage));
         }
      }

      [LoggableProperty(loggerSource: s_LogSource)]
      public Double DownsamplingPercentage
      {
         get => m_GeneralisedICPSettings.DownsamplingPercentageOfPoints;
         set
         {
            m_GeneralisedICPSettings.DownsamplingPercentageOfPoints = value;
            m_SettingsHaveChanged = true;

            notifyPropertyChanged(nameof(DownsamplingPercentage));
         }
      }

      [LoggableProperty(loggerSource: s_LogSource)]
      public Double FinalOverlapPercentage
      {
         get => m_GeneralisedICPSettings.FinalOverlapPercentage;
         set
         {
            m_GeneralisedICPSettings.FinalOverlapPercentage = value;
            m_SettingsHaveChanged = true;

            notifyPropertyChanged(nameof(FinalOverlapPercentage));
         }
      }
      #endregion QueriedProperties

      #endregion Properties

      #region Commands
      /// <summary>
      /// Applies the settings, saves them and closes the window.
      /// </summary>
      public ICommand SaveAndCloseCommand => new GenericCommand<Window>(w => SaveAndClose(w));

      /// <summary>
      /// Closes the window without applying the settings.
      /// </summary>
      public ICommand CancelCommand => new GenericCommand<Window>(w => Cancel(w));
      #endregion Commands

      #region Constructors

      public OptimisedRegistrationSettingsViewModel(ShotcreteProject project) 
         : base(false)
      {
         m_Project = project;
         // Works on a copy, so Cancel or closing the window leaves the project's settings
         // untouched.
         m_ClonedProjectSettings = m_Project.Settings.Copy();

         // One entry per ScanEnvironmentTypes value, each paired with its translated description.
         this.m_ScanEnvironments = ((ScanEnvironmentTypes[])Enum.GetValues(typeof(ScanEnvironmentTypes)))
                              .Select(o => new EnumerationWithDescription(o, o.TranslatedDescription()));
         ScanEnvironments = m_ScanEnvironments.Select(x => x.Description).ToObservableCollection();

         // First throws if the stored environment type is not among the enum values.
         m_SelectedScanEnvironment = this.m_ScanEnvironments.First(x => x.EnumerationEquals(m_ClonedProjectSettings.Project.ScanEnvironmentType));
         // Selects the initial ICP node; without this, m_GeneralisedICPSettings would be null for
         // the property getters.
         UpdateSettingsBasedOnEnvironment(m_ClonedProjectSettings.Project.ScanEnvironmentType);
      }

      #endregion Constructors

      #region Methods
      private void UpdateSettingsBasedOnEnvironment(ScanEnvironmentTypes scanEnvironmentType)
      {
         switch (scanEnvironmentType)
         {
            // Tunnel edits the ClosedTunnel node.
            case ScanEnvironmentTypes.Tunnel:
               m_GeneralisedICPSettings = m_ClonedProjectSettings.Project.RegistrationSettings.ClosedTunnel;
               break;

            // OpenAir edits the OpenTunnel node.
            case ScanEnvironmentTypes.OpenAir:
               m_GeneralisedICPSettings = m_ClonedProjectSettings.Project.RegistrationSettings.OpenTunnel;
               break;

            // Any other environment value throws, from the constructor or from the setter alike.
            default:
               throw new ArgumentException($"ICP alignment type is unrecognised: {m_ClonedProjectSettings.Project.ICPAlignmentType}");
         }

         notifyPropertyChanged(nameof(SelectedScanEnvironmentType));
         notifyPropertyChanged(nameof(DownsamplingPercentage));
         notifyPropertyChanged(nameof(EnableDownsampling));
         notifyPropertyChanged(nameof(FinalOverlapPercentage));
         notifyPropertyChanged(nameof(EnableFinalOverlapFilter));
      }

      /// <summary>
      /// Applies the settings, saves them and closes the window.
      /// </summary>
      /// <param name="win"></param>
      void SaveAndClose(Window win)
      {
         // If nothing was set, the project keeps its settings and nothing is written to disk.
         if (m_SettingsHaveChanged)
         {
            Logger.Log($"Closing window and saving optimised registration settings.", source: s_LogSource);

            //Transfer the cloned settings to the project and save them to disk if required.
            m_Project.Settings = m_ClonedProjectSettings;
            // Drops this view model's reference, since the project now owns the settings object.
            m_ClonedProjectSettings = null;
            // Saves into the project's directory.
            m_Project.Settings.Save(m_Project.ProjectDirectory);
         }
         else
         {
            Logger.Log($"Closing window, no changes to optimised registration settings.", source: s_LogSource);
         }
         win.Close();
      }

      /// <summary>
      /// Closes the window without applying the settings.
      /// </summary>
      /// <param name="win"></param>
      void Cancel(Window win)
      {
         // The copied settings are discarded with the view model; the project is not touched.
         Logger.Log($"Closing window without saving the settings.", source: s_LogSource);

         win.Close();
      }

      #endregion Methods
   }
}
