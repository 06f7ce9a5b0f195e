// STAND-IN for the licence system the app checks at start-up (AnalyticsLicensingExtensions: ApplicationLicence,
// FeatureError, SmartScanDesktopLicensingInfo, AnalyticsLicensingInfoDefaults). The real system and its licence
// manager can't be had, so this one ALWAYS REFUSES: it finds no licence, licenses no feature, and no setting, file,
// key or date makes it pass.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using GarviTor.Licensing.Utilities;

namespace AnalyticsLicensingExtensions
{
	/// <summary>
	/// Texts shared by the licensing dialogs.
	/// </summary>
	public static class AnalyticsLicensingInfoDefaults
	{
		/// <summary>
		/// Shown when no licence at all was found.
		/// </summary>
		public static string LicenceNotFoundErrorMessage => "No licence was found for this software.";
	}

	/// <summary>
	/// A problem found with the licence of one feature, or with the licence as a whole.
	/// </summary>
	public class FeatureError
	{
		public enum ErrorType { NoLicence, Important, NearlyExpired, ExpiredMaintenance }

		private readonly string m_Message;

		public FeatureError(ErrorType type, string message)
		{
			Type = type;
			m_Message = message;
		}

		public ErrorType Type { get; }

		/// <summary>
		/// True when the licence still holds but runs out soon.
		/// </summary>
		public bool HasNearlyExpired() => Type == ErrorType.NearlyExpired;

		public override string ToString() => m_Message;
	}

	/// <summary>
	/// The product's licensing description: company and software names, and the features it can license.
	/// </summary>
	public class SmartScanDesktopLicensingInfo
	{
		public string CompanyShortName => "Shotcrete Analysis";
		public string CompanyLongName => "Shotcrete Analysis";
		public string SoftwareName => "Shotcrete Analysis";
		public LicenceFeature SmartScanDesktopFeature { get; } = new LicenceFeature("ShotcreteAnalysis", "Shotcrete Analysis");
		public LicenceFeature SmartScanDesktopAlignFeature { get; } = new LicenceFeature("ShotcreteAnalysisAlign", "Shotcrete Analysis - Align");
		public IEnumerable<LicenceFeature> LicensableFeatures => new[] { SmartScanDesktopFeature, SmartScanDesktopAlignFeature };

		/// <summary>
		/// Days of maintenance a licence carries.
		/// </summary>
		public int MaintenancePeriodDays => 365;
	}

	/// <summary>
	/// The application's licence. The stand-in looks in no store, file or key for a licence, so it never finds one:
	/// every check fails with a NoLicence error and no feature is licensed.
	/// </summary>
	public class ApplicationLicence
	{
		/// <summary>
		/// Takes what the real system takes; no licensing info, assembly, flag or build date can make the stand-in pass.
		/// </summary>
		public ApplicationLicence(SmartScanDesktopLicensingInfo licensingInfo, Assembly assembly, bool checkMaintenance, DateTime softwareBuildDate)
		{
		}

		public ICollection<LicenceFeature> RequestedFeatures { get; } = new List<LicenceFeature>();
		public ICollection<LicenceFeature> ImportantFeatures { get; } = new List<LicenceFeature>();
		public LicenceFriendlyNameLookup FriendlyNameLookup { get; set; }
		public int MaintenancePeriodDays { get; set; }

		/// <summary>
		/// The licence found: none, so it holds no feature.
		/// </summary>
		public LicenceInfo LicenceInfo { get; } = new LicenceInfo(Enumerable.Empty<string>());

		public LicenceManagerApplication LicenceManagerApplication { get; } = new LicenceManagerApplication();

		/// <summary>
		/// The requested features the licence holds.
		/// </summary>
		public IEnumerable<LicenceFeature> LicensedFeatures => RequestedFeatures.Where(f => LicenceInfo.FeatureCodes.Contains(f.FeatureCode));

		public bool ImportantFeaturesLicensed => ImportantFeatures.All(f => LicensedFeatures.Contains(f));
		public bool AnyFeaturesLicensed => LicensedFeatures.Any();

		/// <summary>
		/// No licence hub is installed with the stand-in, so no old one can clash.
		/// </summary>
		public bool HasHubClash() => false;

		/// <summary>
		/// Checks the licence: no licence is found, so this fails with a NoLicence error.
		/// </summary>
		public bool CheckLicence(out List<FeatureError> errors)
		{
			errors = new List<FeatureError> { new FeatureError(FeatureError.ErrorType.NoLicence, AnalyticsLicensingInfoDefaults.LicenceNotFoundErrorMessage) };
			return false;
		}

		/// <summary>
		/// Rechecks the features after the licence manager was used.
		/// </summary>
		public bool FeatureCheck(out List<FeatureError> errors) => CheckLicence(out errors);

		/// <summary>
		/// Shows the message and offers to open the licence manager, then checks the licence again.
		/// </summary>
		public bool PromptAndRelicense(string buttonText, string caption, string message, ref List<FeatureError> errors)
		{
			if (MessageBox.Show($"{message}\n\n{buttonText}?", caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes
				&& !LicenceManagerApplication.DisplayLicenceManager(out var reason))
			{
				MessageBox.Show(reason, caption, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return CheckLicence(out errors);
		}

		/// <summary>
		/// The friendly name of a feature code, as the lookup gives it.
		/// </summary>
		public string GetLicenceFriendlyName(string featureCode) => FriendlyNameLookup?.GetFriendlyName(featureCode) ?? featureCode;
	}
}
