namespace Shotcrete.Options
{
    /// <summary>
    /// How fine registration (ICP) aligns a scan: optimised uses the downsampling and final
    /// overlap of the project's GeneralisedICPNode, unoptimised uses all points and all pairs.
    /// </summary>
    public enum ICPAlignmentTypeOptions
    {
        Optimised,
        Unoptimised
    }
}
