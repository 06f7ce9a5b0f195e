/*
 * Wraps a ProjectInfo record for binding; setters write straight into the wrapped record and raise
 * a change notification, and the name is read-only.
 */
using System;
using UtilitiesLib.ProjectManagement;
using UserInterfaceLibrary.MVVMComponents;

namespace Shotcrete_Analysis.ViewModels
{
   public class ProjectInfoViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
   {
      ProjectInfo m_ProjectInfo;

      public ProjectInfoViewModel(ProjectInfo projectInfo)
         : base(false)
      {
         m_ProjectInfo = projectInfo;
      }

      #region Properties
      public String ProjectPath
      {
         get => m_ProjectInfo.ProjectPath; 
         set
         {
            // Changes the ProjectInfo passed in, so any other holder of that record sees the new
            // path.
            m_ProjectInfo.ProjectPath = value;
            notifyPropertyChanged(nameof(ProjectPath));
         }
      }

      public string ProjectName => m_ProjectInfo.ProjectName;

      public Boolean IsProjectActive
      {
         get => m_ProjectInfo.IsProjectActive; 
         set 
         { 
            m_ProjectInfo.IsProjectActive = value;
            notifyPropertyChanged(nameof(IsProjectActive));
         }
      }

      /// <summary>
      /// MenuViewModel sorts the recent projects list on this value, newest first.
      /// </summary>
      public DateTime LastAccessed
      {
         get => m_ProjectInfo.LastAccessed; 
         set 
         { 
            m_ProjectInfo.LastAccessed = value;
            notifyPropertyChanged(nameof(LastAccessed));
         }
      }

      #endregion Properties
   }
}
