/*
 * Backs the menu ribbon: its commands open a project (file dialog, recent list or new-project
 * dialog), show the about, language and licence windows, and close the application. Every route
 * that picks a project ends by raising ProjectChanged with the chosen path, so a subscriber does
 * the actual loading. RecentProjects is rebuilt from the database on every read, and
 * UpdateMenuState only re-raises change notifications so bindings query the properties again. The
 * licence manager is shown on a worker task; once it has exited, the licence is rechecked, the
 * menu is refreshed and LicenceManagerUsed is raised on the UI dispatcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;

using DataModel;
using DataModel.Licences;
using Shotcrete;
using Shotcrete.Messages;
using Shotcrete_Analysis.Views;

using UtilitiesLib;
using UtilitiesLib.Logs;
using UtilitiesLib.Extensions;
using UtilitiesLib.ProjectManagement;
using UtilitiesLib.DatabaseManager;
using UserInterfaceLibrary.MVVMComponents;
using WindowServices = UserInterfaceLibrary.WindowServices;

using Shotcrete_Analysis.Properties;
using Shotcrete_Analysis.ProgressMonitors;
using Shotcrete_Analysis.DataProviders;
using Shotcrete_Analysis.WindowFactories;
using Shotcrete_Analysis.ViewModels.Windows;
using Shotcrete_Analysis.Localisation;

namespace Shotcrete_Analysis.ViewModels
{
   /// <summary>
   /// View model linked to the Menu Ribbon.
   /// </summary>   
   public class MenuViewModel : UserInterfaceLibrary.MVVMComponents.ViewModel
   {
      /// <summary>
      /// Tag passed as the log source by every Logger.Log call in this view model.
      /// </summary>
      private const String s_LogSource = "MenuVM";

      #region Properties

      /// <summary>
      /// Handed to the new-project dialog service when the commands are built, so it must be set
      /// before InitialiseCommands runs.
      /// </summary>
      public IDataProvider DataProvider { get; set; }

      private bool m_ShotcreteProjectLoaded;
      private bool m_AnyProjectLoaded;
      private bool m_AlignTabVisible;

      /// <summary>
      /// Computed on every read: it loads every stored ProjectInfo, wraps each one, sorts newest
      /// LastAccessed first and keeps at most 10. For example, 15 stored projects give the 10 most
      /// recently accessed, and an empty store gives an empty collection. Each read returns a new
      /// collection, which is why raising a notification for it in UpdateMenuState makes the ribbon
      /// show fresh data.
      /// </summary>
      public ObservableCollection<ProjectInfoViewModel> RecentProjects
         => DatabaseObject<ProjectInfo>
            .LoadAll()
            .Select(x => new ProjectInfoViewModel(x))
            .OrderByDescending(x => x.LastAccessed)
            .Take(10)
            .ToObservableCollection();

      #endregion Properties

      #region Commands

      public virtual ICommand OpenProjectCommand { get; private set; }
      public virtual ICommand OpenRecentProjectCommand { get; private set; }
      public ICommand CreateShotcreteProject { get; private set; }
      public ICommand ShowAboutScreenCommand { get; private set; }
      public ICommand ShowLanguageSelectionScreenCommand { get; private set; }
      /// <summary>
      /// Unlike the other commands, a new GenericCommand is created on each read of this property.
      /// </summary>
      public ICommand CloseProgramCommand => new GenericCommand(() => Close());
      public ICommand ShowLicensingCommand { get; private set; }


      #endregion Commands

      #region Constructors

      /// <summary>
      /// Passes monitorIsSaved false to the base view model; commands are built once, here.
      /// </summary>
      public MenuViewModel(IDataProvider dataProvider)
         : base(monitorIsSaved: false)
      {
         // Must come before InitialiseCommands, whose new-project service captures DataProvider.
         DataProvider = dataProvider;
         InitialiseCommands();
      }

      #endregion Constructors

      #region Properties
      /// <summary>
      /// Only this class or a derived one can set it; each set raises a change notification even
      /// when the value is unchanged.
      /// </summary>
      public Boolean ShotcreteProjectLoaded
      {
         get => m_ShotcreteProjectLoaded;
         protected set
         {
            m_ShotcreteProjectLoaded = value;
            notifyPropertyChanged(nameof(ShotcreteProjectLoaded));
         }
      }

      public Boolean AnyProjectLoaded
      {
         get => m_AnyProjectLoaded;
         protected set
         {
            m_AnyProjectLoaded = value;
            notifyPropertyChanged(nameof(AnyProjectLoaded));
         }
      }

      public Boolean AlignTabVisible
      {
         get => m_AlignTabVisible;
         protected set
         {
            m_AlignTabVisible = value;
            notifyPropertyChanged(nameof(AlignTabVisible));
         }
      }
      #endregion Properties

      #region Events 

      /// <summary>
      /// Raised when user has selected a new ribbon option.
      /// </summary>
      /// <remarks>
      /// The string contains the path to the project to be loaded.
      /// </remarks>
      public event EventHandler<String> ProjectChanged;

      /// <summary>
      /// Raised when user has used and exited the licence manager tool.
      /// </summary>
      public event EventHandler LicenceManagerUsed;

      #endregion Events

      #region Methods

      /// <summary>
      /// Asks the user for confirmation, then closes the licence manager and shuts the application down.
      /// </summary>
      private void Close()
      {
         // Only when the user answers Yes is the licence manager closed first and the application
         // then shut down; No leaves everything running.
         if (WindowServices.YesNoConfirmationDialogBox.Show(MessageStrings.ARE_YOU_SURE_YOU_WISH_TO_CLOSE_THE_APPLICATION, UIStrings.CLOSE))
         {
            App.Licence.LicenceManagerApplication.Close();
            Application.Current.Shutdown();
         }
      }

      /// <summary>
      /// Based on the state of the currently selected tab, loaded projects types,... update the state of the menu elements.
      /// </summary>
      public virtual void UpdateMenuState()
      {
         // Values are not recomputed here; the notifications make bindings re-read them.
         // AlignTabVisible is not included.
         notifyPropertyChanged(nameof(ShotcreteProjectLoaded));
         notifyPropertyChanged(nameof(AnyProjectLoaded));
         notifyPropertyChanged(nameof(RecentProjects));
      }

      private void InitialiseCommands()
      {
         var projectFilterText = Shotcrete.ProductTerminologies.ProjectFilterText;
         // The file dialog filter comes from the product terminology's project filter text.
         var dialogConfig = WindowServices.WindowsServiceConfigFactory.CreateFileDialogConfig(true, true, false, projectFilterText);
         // When the user picks a file, the callback raises ProjectChanged with its path; with no
         // subscribers, the null-conditional call does nothing.
         var openProjectService = WindowServices.WindowsServiceFactory.CreateFileDialogService(dialogConfig, projectPath => this.ProjectChanged?.Invoke(this, projectPath));
         // The command parameter is the project path supplied by the binding, forwarded unchanged
         // through ProjectChanged.
         var recentOpenProjectCommand = new GenericCommand<String>(path => ProjectChanged?.Invoke(this, path));

         // A created project is reported the same way as an opened one, through ProjectChanged
         // with its path.
         var newShotcreteProjectService = WindowServiceFactory.CreateNewShotcreteProjectDialogService(DataProvider, projectPath => this.ProjectChanged?.Invoke(this, projectPath));

         ShowLicensingCommand = new GenericCommand(() => ShowLicenceManager());
         // These command objects are created once and reused, so the dialog services captured
         // above live as long as this view model.
         OpenProjectCommand = new GenericCommand(() => openProjectService.ShowDialog());
         OpenRecentProjectCommand = recentOpenProjectCommand;
         CreateShotcreteProject = new GenericCommand(() =>
         {
            Logger.Log($"Opening Create New Project window.", source: s_LogSource);
            newShotcreteProjectService.ShowDialog();
         });
         ShowAboutScreenCommand = new GenericCommand(() => ShowAboutScreen());

         ShowLanguageSelectionScreenCommand = new GenericCommand(() => ShowLanguageSelectionScreen());
      }

      private void ShowLicenceManager()
      {
         // The work runs on a thread-pool task, so the command returns straight away.
         Task.Run(() =>
         {
            Logger.Log($"Showing licence manager popup.", source: s_LogSource);

            string message = "";
            // On failure, the out message holds the text shown to the user in the error dialog.
            if (!App.Licence.LicenceManagerApplication.DisplayLicenceManager(out message))
            {
               Logger.Log($"Failed to open licence manager.", source: s_LogSource, logType: UtilitiesLib.Logs.ApplicationLogType.Error);
               WindowServices.InformationDialogBox.Show(message, MessageStrings.LICENCE_MANAGER, type: WindowServices.MessageType.Error);
            }
            else
            {
               // The recheck happens only when the licence manager reports it is no longer running
               // after being displayed; otherwise nothing further happens.
               if (!App.Licence.LicenceManagerApplication.IsRunning())
               {
                  Logger.Log($"Licence manager popup closed. Re-checking licence.", source: s_LogSource);
                  App.RevalidateLicence();
                  Logger.Log($"Licence check finished.", source: s_LogSource);
                  UpdateMenuState();
                  // Invoke marshals the event onto the UI thread, so handlers can touch UI
                  // objects.
                  Application.Current.Dispatcher.Invoke(() => LicenceManagerUsed?.Invoke(this, EventArgs.Empty));
               }
            }
         });
      }

      private void ShowAboutScreen()
      {
         Logger.Log($"Showing about screen.", source: s_LogSource);
         var myassembly = Assembly.GetEntryAssembly();
         var myAsseblyName = myassembly.GetName(); //'your assembly name
         var version = myAsseblyName.Version;
         var productVersion = "v"+  $"{version.Major}.{version.Minor}.{version.Build}";

         const string EULAFilename = @"SmartScan Desktop EULA.pdf";
         // The EULA path is built from the current working directory, not the executable's folder.
         String eulaFilePath = Path.Combine(Environment.CurrentDirectory, EULAFilename);

         var Image = Resources.splashscreenDesktop_0_6;
         var licences = App.Licence.LicenceInfo;
         // The licence info and the feature-name lookup let the about screen list the licensed
         // features by friendly name.
         var aboutScreenService = WindowServices.WindowsServiceFactory.CreateAboutScreenService(Image, licences, productVersion, eulaFilePath, "EULA", App.GetLicenceFeatureFriendlyName);
         aboutScreenService.ShowDialog();

         Logger.Log($"About screen closed.", source: s_LogSource);
      }

      private void ShowLanguageSelectionScreen()
      {
         Logger.Log($"Showing language selection screen.", source: s_LogSource);
         // The language window is modal; its view model receives the current language, the
         // supported list and the app's SetLanguage callback, which applies the choice.
         var view = new LanguageSelectionWindowView();
         var app = App.Current as App;
         var viewmodel = new LanguageSelectionViewModel(app.CurrentLanguage, App.SupportedLanguages, app.SetLanguage);
         view.DataContext = viewmodel;

         view.ShowDialog();

         Logger.Log($"Language selection screen closed.", source: s_LogSource);
      }

      #endregion Methods
   }
}
