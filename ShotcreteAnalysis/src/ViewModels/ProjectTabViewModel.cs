/*
 * Keeps the tabs of open projects and which one is selected. The view model listens to its own
 * PropertyChanged event, so every notification for SelectedProjectViewModels invokes the callback
 * given to the constructor. Projects are closed and looked up by matching their Project to the
 * given one.
 */
using DataModel;
using DataModel.Trajectories;
using PointsLib;
using Shotcrete;
using Shotcrete.Settings;
using System;
using System.Linq;
using System.Windows;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PointsLib.Spatial;
using Shotcrete_Analysis.DataProviders;
using Shotcrete_Analysis.ViewModels.Windows;
using Shotcrete_Analysis.Views.Windows;
using Shotcrete_Analysis.WindowFactories;
using UtilitiesLib;
using UtilitiesLib.Logs;
using UserInterfaceLibrary.MVVMComponents;
using static Shotcrete.ShotcreteScanSet;
using static DataModel.NamedPointSetProvider;
using ScanSetWithDateTime = System.Collections.Generic.KeyValuePair<Shotcrete.ShotcreteScanSet, uint>;
using Shotcrete_Analysis.ProgressMonitors;
using UtilitiesLib.Maths;
using UtilitiesLib.Type;
using PointsLib.Extensions;
using FSMaths = Utilities.FSharp.MathsProvider;

namespace Shotcrete_Analysis.ViewModels
{
   /// <summary>
   /// Viewmodel linked to the Project View pane
   /// </summary>
   public class ProjectTabViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
   {
      private const String s_LogSource = "ProjectTabVM";

      /// <summary>
      /// Backing list of open project tabs; OpenAlignProjects filters it.
      /// </summary>
      private ObservableCollection<ProjectViewModels> m_OpenProjects;
      private ProjectViewModels m_SelectedProjectViewModels;
      private Action m_OnProjectSelected;

      #region Constructors
      /// <summary>
      /// The callback runs on every selection notification, including when the selection becomes
      /// null.
      /// </summary>
      public ProjectTabViewModel(Action OnProjectSelected)
         :base(false)
      {
         m_OpenProjects = new ObservableCollection<ProjectViewModels>();
         m_OnProjectSelected = OnProjectSelected;
         // Subscribing to its own event ties the callback to the notification rather than to the
         // setter itself.
         this.PropertyChanged += OnPropertyChanged;
      }
      #endregion Constructors

      private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {  
         if (e.PropertyName == nameof(SelectedProjectViewModels))
         {
            // Runs synchronously, inside the setter's notifyPropertyChanged call.
            m_OnProjectSelected();
         }
      }

      #region Properties

      #region QueriedProperties
      /// <summary>
      /// The project tab currently selected by the user.
      /// </summary>
      public ProjectViewModels SelectedProjectViewModels
      {
         get => m_SelectedProjectViewModels;
         set
         {
            // Null is accepted and is logged only when not null.
            m_SelectedProjectViewModels = value;
            if (m_SelectedProjectViewModels != null)
            {
               Logger.Log($"Project selected: {m_SelectedProjectViewModels.ProjectName}", source: s_LogSource);
            }
            notifyPropertyChanged(nameof(SelectedProjectViewModels));
         }
      }
      #endregion QueriedProperties

      #region DefaultProperties

      /// <summary>
      /// The projects currently being viewed.
      /// </summary>
      public ObservableCollection<ProjectViewModels> OpenProjects
      {
         get => m_OpenProjects;
         set
         {
            // CloseProject and the lookups act on whichever collection is set here.
            m_OpenProjects = value;
            notifyPropertyChanged(nameof(OpenProjects));
         }
      }

      /// <summary>
      /// Projects that are eligible to be set as the primary project for a new blank project.
      /// </summary>
      public IEnumerable<ProjectViewModels> OpenAlignProjects
      {
         get
         {
            // A lazy filter re-run on each read; no change notification is raised for it when tabs
            // open or close.
            return m_OpenProjects.Where(x => x.Project.WasEverAGeoreferencedProject);
         }
      }




      #endregion DefaultProperties

      #endregion Properties

      #region Methods
      /// <summary>
      /// Close the project corresponding with the specified project.
      /// </summary>
      /// <param name="project"></param>
      public void CloseProject(IProject project)
      {
         Logger.Log($"Closing project {project.Name}", source: s_LogSource);

         // Single throws InvalidOperationException when no tab, or more than one, holds this
         // project.
         var projectviewmodel = m_OpenProjects.Single(p => p.Project == project);
         // Removing a tab does not change SelectedProjectViewModels.
         m_OpenProjects.Remove(projectviewmodel);
      }
      /// <summary>
      /// Get the project view models corresponding to the specified project.
      /// </summary>
      /// <param name="project"></param>
      /// <returns></returns>
      public ProjectViewModels GetProjectViewModelsByProject(IProject project)
      {
         // Returns null when no tab holds the project and throws if more than one does.
         return m_OpenProjects.SingleOrDefault(x => x.Project == project);
      }
      #endregion Methods
   }
}
