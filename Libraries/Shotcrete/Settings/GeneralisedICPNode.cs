namespace Shotcrete.Settings
{
    /// <summary>
    /// The fine registration (generalised ICP) settings of one scan environment: how much the
    /// scans are downsampled and what share of the closest pairs is kept at the end.
    /// </summary>
    public class GeneralisedICPNode
    {
        /// <summary>
        /// Downsampling keeps a percentage of the points (the only way Shotcrete downsamples).
        /// </summary>
        public bool IsDownsamplingByPercentage { get; set; } = true;

        public bool EnableDownsampling { get; set; } = true;

        /// <summary>
        /// The percentage of points kept when downsampling (5 to 100, in steps of 5).
        /// </summary>
        public double DownsamplingPercentageOfPoints { get; set; } = 25;

        public bool EnableFinalOverlap { get; set; } = true;

        /// <summary>
        /// The percentage of closest point pairs kept in the final iterations (10 to 100, in
        /// steps of 10): the area expected to be unchanged between the scans.
        /// </summary>
        public double FinalOverlapPercentage { get; set; } = 80;
    }

    /// <summary>
    /// The registration settings of each scan environment.
    /// </summary>
    public class RegistrationSettingsNode
    {
        /// <summary>
        /// Settings for ScanEnvironmentTypes.Tunnel.
        /// </summary>
        public GeneralisedICPNode ClosedTunnel { get; set; } = new GeneralisedICPNode();

        /// <summary>
        /// Settings for ScanEnvironmentTypes.OpenAir.
        /// </summary>
        public GeneralisedICPNode OpenTunnel { get; set; } = new GeneralisedICPNode();
    }

    /// <summary>
    /// The scanner's settings of a project.
    /// </summary>
    public class ScannerNode
    {
        /// <summary>
        /// The report type offered first when a report is generated.
        /// </summary>
        public ReportTypes ReportType { get; set; } = ReportTypes.WithLabels;
    }
}
