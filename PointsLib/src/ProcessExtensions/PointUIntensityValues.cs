namespace PointsLib.ProcessExtensions.PointUIntensityValues
{
    using System.Collections.Generic;
    using System.Linq;
    using PointsLib.Monitoring;

    /// <summary>
    /// Selections of scanned points by their intensity values.
    /// </summary>
    public static class IntensityBands
    {
        /// <summary>
        /// The points whose intensity lies between lower and upper, both included.
        /// </summary>
        public static IEnumerable<T> WithIntensityBetween<T>(this IEnumerable<T> points, double lower, double upper) where T : IMonitorable =>
            points.Where(p => p.Intensity >= lower && p.Intensity <= upper);
    }
}
