using System;
using System.Collections.Generic;
using System.IO;
using PointsLib.ColourMaps;

namespace Shotcrete
{
    /// <summary>
    /// The user's machine-wide Shotcrete settings (System Settings > Shotcrete Acquisition
    /// Settings): the UI language and the colour-map range presets, kept as a JSON file in the
    /// user's application-data folder.
    /// </summary>
    public class ShotcreteAcquisitonSettings
    {
        private const string s_DefaultLanguage = "en";
        private static ShotcreteAcquisitonSettings s_Current;
        private string m_FilePath;
        private string m_UILanguage;

        /// <summary>
        /// The file the current user's settings are kept in.
        /// </summary>
        public static string DefaultFilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                             "Shotcrete", "ShotcreteAcquisitonSettings.json");

        /// <summary>
        /// The current user's settings, read from DefaultFilePath on first use.
        /// </summary>
        public static ShotcreteAcquisitonSettings Current => s_Current ??= Load(DefaultFilePath);

        /// <summary>
        /// The culture name of the UI language; "en" when none is set.
        /// </summary>
        public string UILanguage
        {
            get => string.IsNullOrEmpty(m_UILanguage) ? s_DefaultLanguage : m_UILanguage;
            set => m_UILanguage = value;
        }

        public List<ColourMapRangePreset> ColourMapRangePresets { get; set; } = new List<ColourMapRangePreset>();

        /// <summary>
        /// Replaces the colour-map range presets (saved by Save).
        /// </summary>
        public void SetColourMapRangePresets(List<ColourMapRangePreset> presets)
        {
            ColourMapRangePresets = new List<ColourMapRangePreset>(presets);
        }

        /// <summary>
        /// Writes the settings to the file they were read from, creating its folder.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(m_FilePath));
            ShotcreteJson.Write(m_FilePath, this);
        }

        /// <summary>
        /// Reads the settings kept in the file; a missing file gives the defaults, which Save
        /// writes there.
        /// </summary>
        public static ShotcreteAcquisitonSettings Load(string filePath)
        {
            var settings = File.Exists(filePath) ? ShotcreteJson.Read<ShotcreteAcquisitonSettings>(filePath) : new ShotcreteAcquisitonSettings();
            settings.m_FilePath = filePath;
            return settings;
        }
    }
}
