#if !__MonoCS__   //Not (yet, need to find the mono equivalent) available in MonoTouch
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Threading.Tasks;
using UtilitiesLib.Logs;
using Shotcrete_Analysis.Localisation;
using Shotcrete_Analysis.ViewModels;
using Shotcrete;
using UserInterfaceLibrary.WindowServices;
using Utilities;
using System.Windows.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using AnalyticsLicensingExtensions;
using LicenceError = AnalyticsLicensingExtensions.FeatureError;
using GarviTor.Licensing.Utilities;
using UtilitiesLib;

namespace Shotcrete_Analysis
{
	public partial class App : Application
	{
		public event EventHandler LanguageChanged;

		public static bool IsAlignLicenceActive => Licence.LicensedFeatures.Contains(s_LicensingInfo.SmartScanDesktopAlignFeature);

		// ReSharper disable once InconsistentNaming
		private LanguageDefinition m_currentLanguage = SupportedLanguages[0];
		public LanguageDefinition CurrentLanguage { get => m_currentLanguage; set => SetLanguage(value); }

		private static DateTime s_SoftwareBuildDate = new DateTime(2022, 1, 31);
		private const string	s_LogSource				= "App.xaml.cs";

		private static readonly SmartScanDesktopLicensingInfo s_LicensingInfo = new SmartScanDesktopLicensingInfo();
		public static ApplicationLicence Licence { get; }
		
		public static LanguageDefinition[] SupportedLanguages { get; } = new[]
		{
			new LanguageDefinition("en"),
			new LanguageDefinition("es")
		};

		private static readonly System.Reflection.Assembly s_Assembly = Assembly.GetEntryAssembly();

		private static readonly string s_CompanyShortName = s_LicensingInfo.CompanyShortName;
		private static readonly string s_CompanyLongName = s_LicensingInfo.CompanyLongName;
		private static readonly string s_SoftwareName = s_LicensingInfo.SoftwareName;
		private static readonly string s_FileDialogFilter = $"{UIStrings.SMARTSCAN_PROJECTS} (*.smp)|*.smp";

		static App()
		{
			ProductTerminologies.CompanyLongName = s_CompanyLongName;
			ProductTerminologies.CompanyShortName = s_CompanyShortName;
			ProductTerminologies.SoftwareName = s_SoftwareName;
			ProductTerminologies.ProjectFilterText = s_FileDialogFilter;

			Licence = new ApplicationLicence(s_LicensingInfo, Assembly.GetExecutingAssembly(), true, s_SoftwareBuildDate)
			{
				RequestedFeatures =
				{
					s_LicensingInfo.SmartScanDesktopFeature,
					s_LicensingInfo.SmartScanDesktopAlignFeature
				},
				ImportantFeatures =
				{
					s_LicensingInfo.SmartScanDesktopFeature
				},
				FriendlyNameLookup = new LicenceFriendlyNameLookup(s_LicensingInfo.LicensableFeatures.Select(x => x.FeatureCode), s_LicensingInfo.LicensableFeatures.Select(x => x.FeatureName)),
				MaintenancePeriodDays = s_LicensingInfo.MaintenancePeriodDays
			};
		}

		public App()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo(ConfigurationManager.AppSettings["DefaultCulture"]);

			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

			Dispatcher.UnhandledException += OnDispatcherUnhandledException;

			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

			SetLanguage(LoadLanguage());
		}
		private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ExceptionLogger.ReportAndLogException(e.ExceptionObject as Exception);
			ShowMessage(e.ExceptionObject as Exception, 4);
		}
		private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			ExceptionLogger.ReportAndLogException(e.Exception);
			ShowMessage(e.Exception, 1);
		}

		private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			ExceptionLogger.ReportAndLogException(e.Exception);
			ShowMessage(e.Exception, 2);
		}

		private void ShowMessage(Exception ex, int exceptionCode)
		{
			InformationDialogBox.Show($"{ErrorStrings.EXCEPTION_CODE} - {exceptionCode:0000}\n{ex.Message}", ErrorStrings.ERROR,
				MessageType.Error);
			Environment.Exit(1);
		}
		public void ApplicationStartup()
		{
			Logger.LogApplicationVersion(s_LogSource);
			if (ShutdownIfRunning())
			{
				return;
			}

			if (Licence.HasHubClash())
			{
				Logger.Log("Old Hub licence found. Closing program.", "", ApplicationLogType.Error);
				ExitApplication(string.Format(ErrorStrings.INCOMPATIBLE_VERSION_OF_HUB_DETECTED, Shotcrete.ProductTerminologies.SoftwareName));
			}

			ValidateLicence();
		}

		public static void RevalidateLicence()
		{
			if (!Licence.FeatureCheck(out var errors))
			{
				Logger.Log("No valid licence found. Closing program.", s_LogSource, ApplicationLogType.Information);
				InformationDialogBox.Show(MessageStrings.REQUIRED_LICENCE_NO_LONGER_FOUND + " " + MessageStrings.THE_SOFTWARE_WILL_CLOSE, Shotcrete.ProductTerminologies.SoftwareName, MessageType.Warning);
				Current.Dispatcher.Invoke(() => Current.Shutdown(0));
				return;
			}
			ShowLicensedFeatures(errors);
		}

		private static bool LicenceCheck()
		{
			if (Licence.CheckLicence(out var potentialErrors))
			{
				var importantShownErrors = potentialErrors.Where(x => x.Type == LicenceError.ErrorType.Important);

				// Infrequent but important issues identified,
				// show them to the user
				if (importantShownErrors.Any())
				{
					var text = string.Join(Environment.NewLine, importantShownErrors.Select(x => x.ToString()));
					Logger.Log(text, s_LogSource, ApplicationLogType.Warning);
					InformationDialogBox.Show(text, ProductTerminologies.SoftwareName, MessageType.Warning);
				}

				// Important: Check for and warn the user about nearly expired licenses.
				var expiryErrors = potentialErrors.Where(x => x.HasNearlyExpired());
				if (expiryErrors.Any())
				{
					var text = string.Join(Environment.NewLine, expiryErrors.Select(x => x.ToString()));
					Logger.Log($"Licence is nearly expired. {text}", s_LogSource, ApplicationLogType.Warning);
					InformationDialogBox.Show(text, ProductTerminologies.SoftwareName, MessageType.Warning);
				}

				// At this point, the licensing model should have confirmed
				// that the user has the licenses expected
				// Everything is OK, show them what it_is they have
				if (Licence.ImportantFeatures.Count != 0 ? Licence.ImportantFeaturesLicensed : Licence.AnyFeaturesLicensed)
				{
					ShowLicensedFeatures(potentialErrors);
				}

				return true;
			}
			
			// They don't have the right features/errors detected
			var text1 = potentialErrors.All(x => x.Type == LicenceError.ErrorType.NoLicence) ? AnalyticsLicensingInfoDefaults.LicenceNotFoundErrorMessage : string.Join(Environment.NewLine, potentialErrors.Select(x => x.ToString()));
			return Licence.PromptAndRelicense(MessageStrings.OPEN_LICENCE_MANAGER, ProductTerminologies.SoftwareName, text1, ref potentialErrors);
		}
		private static void ShowLicensedFeatures(List<LicenceError> errors)
		{
			var titleText = string.Format(MessageStrings.LICENSED_FEATURES, string.Join(", ", Licence.LicensedFeatures.Select( x=>x.FeatureName)));
			var warnings = errors.Where(x => x.Type == LicenceError.ErrorType.ExpiredMaintenance);
			if (warnings.Any())
			{
				titleText = titleText + "\n" + string.Join(Environment.NewLine, warnings.Select(x => x.ToString()));
			}
            InformationDialogBox.Show(titleText, ProductTerminologies.SoftwareName, MessageType.Information);
        }
		public static bool CheckIfInternalVersion()
		{
			var executingAssemblyFile = FileVersionInfo.GetVersionInfo(s_Assembly.Location);
			var version = executingAssemblyFile.ProductVersion;
			var nameVersion = s_Assembly.GetName().Version;
			return !string.Equals($"{nameVersion.Major}.{nameVersion.Minor}.{nameVersion.Build}", version);
		}

		public static void ValidateLicence()
		{
			if (CheckIfInternalVersion())
			{
				DisplayInternalUseWarning();
			}

			if (!LicenceCheck())
			{
				Logger.Log("Application is not licensed, closing application", "", ApplicationLogType.Warning);
				InformationDialogBox.Show(MessageStrings.THE_SOFTWARE_WILL_CLOSE, Shotcrete.ProductTerminologies.SoftwareName, MessageType.Warning);

				Current.Dispatcher.Invoke(() => Current.Shutdown(0));
			}
		}

		public static string GetLicenceFeatureFriendlyName(string code)
		{
			return Licence.GetLicenceFriendlyName(code);
		}

		private static void DisplayInternalUseWarning()
		{
			Logger.Log("Internal usage warning given", s_LogSource, ApplicationLogType.Information);
			InformationDialogBox.Show(string.Format(MessageStrings.INTERNAL_USE_ONLY, s_CompanyShortName), ProductTerminologies.SoftwareName, MessageType.Information);
		}

		/// <summary>
		/// True when another instance is running and this one is shutting down.
		/// </summary>
		private bool ShutdownIfRunning()
		{
			var processRunning = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
			if (processRunning.Length > 1)
			{
				Logger.Log("The application is already running, this process will exit", s_LogSource, ApplicationLogType.Information);
				InformationDialogBox.Show(string.Format(MessageStrings.AN_INSTANCE_IS_ALREADY_RUNNING, s_LicensingInfo.SoftwareName) + " " + MessageStrings.THE_SOFTWARE_WILL_CLOSE, ProductTerminologies.SoftwareName, MessageType.Warning);
				Shutdown();
				return true;
			}
			return false;
		}

		private LanguageDefinition LoadLanguage()
		{
			string uiLanguage = ShotcreteAcquisitonSettings.Current.UILanguage;

			var languagesMap = SupportedLanguages.ToDictionary(l => l.Name);
			
			if (!languagesMap.TryGetValue(uiLanguage, out var language))
			{
				language = SupportedLanguages[0];
			}

			return language;
		}

		public void SetLanguage(LanguageDefinition language)
		{
			language = language ?? CurrentLanguage;

			var requestedCulture = CultureInfo.GetCultureInfo(language.Name);

			if (SupportedLanguages.Any(l => l.Name == requestedCulture.Name))
			{
				Thread.CurrentThread.CurrentUICulture = requestedCulture;
				Thread.CurrentThread.CurrentCulture = requestedCulture;

				if (m_currentLanguage.Name != language.Name)
				{
					m_currentLanguage = language;

					var settings = ShotcreteAcquisitonSettings.Current;
					settings.UILanguage = language.Name;
					settings.Save();

					LanguageChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void ExitApplication(string message)
		{
			InformationDialogBox.Show(message, ProductTerminologies.SoftwareName, MessageType.Error);
			Shutdown(1);
		}
	}
}
#endif
