using System;
using System.IO;

namespace Shotcrete.Settings
{
    /// <summary>
    /// The settings of one project, kept as a JSON file in the project's directory.
    /// </summary>
    public class ShotcreteProjectSettings
    {
        /// <summary>
        /// The name of the settings file in the project directory.
        /// </summary>
        public const string FileName = "ProjectSettings.json";

        /// <summary>
        /// The project's registration, colour map and align settings.
        /// </summary>
        public ShotcreteProjectNode Project { get; set; } = new ShotcreteProjectNode();

        public ScannerNode Scanner { get; set; } = new ScannerNode();

        /// <summary>
        /// The comparison scan is fine registered (ICP) to the reference before the change map.
        /// </summary>
        public bool IsFineRegistration { get; set; } = true;

        /// <summary>
        /// The scans are coarsely registered first; Shotcrete turns this off when a project opens.
        /// </summary>
        public bool IsCoarseRegistration { get; set; }

        /// <summary>
        /// The registration settings of the environment: Tunnel gives ClosedTunnel, OpenAir gives
        /// OpenTunnel.
        /// </summary>
        public GeneralisedICPNode GetGeneralisedICPSettings(ScanEnvironmentTypes scanEnvironmentType)
        {
            switch (scanEnvironmentType)
            {
                case ScanEnvironmentTypes.Tunnel:
                    return Project.RegistrationSettings.ClosedTunnel;
                case ScanEnvironmentTypes.OpenAir:
                    return Project.RegistrationSettings.OpenTunnel;
                default:
                    throw new ArgumentException($"Scan environment type is unrecognised: {scanEnvironmentType}");
            }
        }

        /// <summary>
        /// A deep copy, which can be changed without changing these settings.
        /// </summary>
        public ShotcreteProjectSettings Copy() => ShotcreteJson.Deserialize<ShotcreteProjectSettings>(ShotcreteJson.Serialize(this));

        /// <summary>
        /// Writes the settings to the project directory; a missing directory throws an IOException.
        /// </summary>
        public void Save(string projectDirectory) => ShotcreteJson.Write(Path.Combine(projectDirectory, FileName), this);

        /// <summary>
        /// Reads the settings saved in the project directory; a missing, unreadable or malformed
        /// file throws.
        /// </summary>
        public static ShotcreteProjectSettings Load(string projectDirectory) => ShotcreteJson.Read<ShotcreteProjectSettings>(Path.Combine(projectDirectory, FileName));
    }
}
