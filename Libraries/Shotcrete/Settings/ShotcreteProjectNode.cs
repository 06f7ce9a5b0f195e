using System;
using PointsLib.ColourMaps;
using PointsLib.Rendering;
using Shotcrete.Options;

namespace Shotcrete.Settings
{
    /// <summary>
    /// The project part of a project's settings: registration, the change-map colour map and the
    /// Align (georeferencing) settings and results.
    /// </summary>
    public class ShotcreteProjectNode
    {
        /// <summary>
        /// A node with the default settings and the default thickness colour map.
        /// </summary>
        public ShotcreteProjectNode()
        {
            SetColourMap(ColourMapFactory.CreateColourMap(ColourMapType.RedGreenBlue));
        }

        /// <summary>
        /// The smallest neutral zone, in metres, a colour map may have (set by the application and
        /// handed on to every ColourMap).
        /// </summary>
        public static double MinimumNeutralZone
        {
            get => ColourMap.MinimumNeutralZone;
            set => ColourMap.MinimumNeutralZone = value;
        }

        public ICPAlignmentTypeOptions ICPAlignmentType { get; set; } = ICPAlignmentTypeOptions.Optimised;

        public ScanEnvironmentTypes ScanEnvironmentType { get; set; } = ScanEnvironmentTypes.Tunnel;

        public RegistrationSettingsNode RegistrationSettings { get; set; } = new RegistrationSettingsNode();

        /// <summary>
        /// The file name of the system offset (calibration) matrix imported last.
        /// </summary>
        public string AlignProjectCalibrationMatrixName { get; set; }

        /// <summary>
        /// The file name of the target control file imported last.
        /// </summary>
        public string TargetControlFileName { get; set; }

        public byte AlignTargetIntensityLowerLimit { get; set; } = 200;

        public byte AlignTargetIntensityUpperLimit { get; set; } = 255;

        public int AlignMinimumNumberOfPixelsPerTarget { get; set; } = 20;

        /// <summary>
        /// Whether the last georeferencing succeeded.
        /// </summary>
        public bool LatestAlignResult { get; set; }

        public string AlignFailureReason { get; set; }

        /// <summary>
        /// The align scan the current georeferencing comes from; empty when there is none.
        /// </summary>
        public Guid ActiveAlignScanUniqueID { get; set; }

        public ColourMapType ColourMapType { get; set; }

        /// <summary>
        /// The colour map's range, neutral zone and midpoint (the required thickness), in metres.
        /// </summary>
        public double ColourMapMinimum { get; set; }

        public double ColourMapMaximum { get; set; }

        public double ColourMapNeutralZone { get; set; }

        /// <summary>
        /// Stores the colour map's type, range and neutral zone.
        /// </summary>
        public void SetColourMap(ColourMap colourMap)
        {
            ColourMapType = colourMap.Type;
            ColourMapMinimum = colourMap.Minimum;
            ColourMapMaximum = colourMap.Maximum;
            ColourMapNeutralZone = colourMap.NeutralZone;
        }

        /// <summary>
        /// A new colour map made from the stored settings.
        /// </summary>
        public ColourMap GetColourMap()
        {
            ColourMap colourMap = ColourMapFactory.CreateColourMap(ColourMapType);
            colourMap.ChangeLimits(ColourMapMinimum, ColourMapMaximum);
            colourMap.SetNeutralZone(ColourMapNeutralZone);
            return colourMap;
        }
    }
}
