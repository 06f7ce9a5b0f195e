using System.ComponentModel;

namespace Shotcrete.Settings
{
    /// <summary>
    /// Where the scans were taken; each environment has its own registration settings.
    /// </summary>
    public enum ScanEnvironmentTypes
    {
        [Description("Tunnel")]
        Tunnel,
        [Description("Open Air")]
        OpenAir
    }

    /// <summary>
    /// Whether the report's change-map pictures carry thickness labels.
    /// </summary>
    public enum ReportTypes
    {
        [Description("With Labels")]
        WithLabels,
        [Description("Without Labels")]
        WithoutLabels
    }

    /// <summary>
    /// How strongly the report thins out the change map's points before drawing them.
    /// </summary>
    public enum DownSamplingOptions
    {
        [Description("Low")]
        Low,
        [Description("Medium")]
        Medium,
        [Description("High")]
        High
    }
}
