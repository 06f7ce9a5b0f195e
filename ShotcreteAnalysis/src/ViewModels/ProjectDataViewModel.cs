/*
 * Exposes the project name, creation time and description of the data provider's current project,
 * read live on each get.
 */
using Shotcrete;
using Shotcrete_Analysis.DataProviders;
using System;

namespace Shotcrete_Analysis.ViewModels
{
   /// <summary>
   /// Viewmodel linked to a single tab (when no project is loaded)
   /// </summary>
   internal class ProjectDataViewModel
   {
      private ShotcreteDataProvider m_DataProvider;

      public String ProjectName       => m_DataProvider.Project.Name;
      /// <summary>
      /// A null creation time yields default(DateTime), 0001-01-01; otherwise the value is
      /// converted to UTC.
      /// </summary>
      public DateTime ProjectCreationTime => m_DataProvider.Project.ProjectInfo.CreationTime?.ToUniversalTime() ?? new DateTime();
      public String ProjectDescription => m_DataProvider.Project.ProjectInfo.Description;

      public ProjectDataViewModel(ShotcreteDataProvider dataProvider)
      {
         this.m_DataProvider = dataProvider;
      }
   }
}
