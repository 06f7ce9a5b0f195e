// STAND-IN for the licence system's helpers (GarviTor.Licensing.Utilities): licence features, the friendly-name
// lookup, the licence found, and the external licence-manager program. The licence manager can't be had: it can't be
// opened, and says so.
using System.Collections.Generic;
using System.Linq;

namespace GarviTor.Licensing.Utilities
{
	/// <summary>
	/// A feature a licence can hold.
	/// </summary>
	public class LicenceFeature
	{
		public LicenceFeature(string featureCode, string featureName)
		{
			FeatureCode = featureCode;
			FeatureName = featureName;
		}

		public string FeatureCode { get; }
		public string FeatureName { get; }
	}

	/// <summary>
	/// Maps feature codes to the names shown to the user.
	/// </summary>
	public class LicenceFriendlyNameLookup
	{
		private readonly Dictionary<string, string> m_Names = new Dictionary<string, string>();

		public LicenceFriendlyNameLookup(IEnumerable<string> featureCodes, IEnumerable<string> featureNames)
		{
			foreach (var (code, name) in featureCodes.Zip(featureNames))
			{
				m_Names[code] = name;
			}
		}

		/// <summary>
		/// The name for a code, or the code itself when it is unknown.
		/// </summary>
		public string GetFriendlyName(string featureCode) => featureCode != null && m_Names.TryGetValue(featureCode, out var name) ? name : featureCode;
	}

	/// <summary>
	/// What a licence found holds: the codes of its features.
	/// </summary>
	public class LicenceInfo
	{
		public LicenceInfo(IEnumerable<string> featureCodes)
		{
			FeatureCodes = featureCodes.ToList();
		}

		public IReadOnlyList<string> FeatureCodes { get; }
	}

	/// <summary>
	/// Controls the external licence-manager program. The stand-in has none: it can't be opened, is never running,
	/// and there is nothing to close.
	/// </summary>
	public class LicenceManagerApplication
	{
		public bool DisplayLicenceManager(out string message)
		{
			message = "The licence manager can't be opened: this build carries a stand-in for the licence system, which has no licence manager.";
			return false;
		}

		public bool IsRunning() => false;

		/// <summary>
		/// Closes the licence manager if it runs; the stand-in never starts it.
		/// </summary>
		public void Close()
		{
		}
	}
}
