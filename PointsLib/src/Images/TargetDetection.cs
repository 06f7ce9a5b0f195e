namespace PointsLib.Images.ImageProcessing
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using MathsLib;
    using PointsLib.Images.PointClouds;
    using PointsLib.Monitoring;
    using PointsLib.ProcessExtensions.PointUIntensityValues;

    /// <summary>
    /// What makes a group of scanned points a target (a bright reflector) in an align scan.
    /// </summary>
    public class TargetDetectionOptions
    {
        /// <summary>The lowest intensity (0-255) of a target's points.</summary>
        public byte LowerIntensityThreshold { get; set; }

        /// <summary>The highest intensity (0-255) of a target's points.</summary>
        public byte UpperIntensityThreshold { get; set; }

        /// <summary>The fewest points (pixels) a target has; smaller bright regions are dropped.</summary>
        public int MinimumNumberOfPixelsPerTarget { get; set; }
    }

    /// <summary>
    /// Finds targets in a scan.
    /// </summary>
    public static class TargetDetection
    {
        /// <summary>
        /// The edge, in metres, of the voxels through which a target's points join.
        /// </summary>
        private const double TargetVoxelSize = 0.05;

        /// <summary>
        /// The centres of the targets among the points: the points whose intensity lies between
        /// the thresholds (both included) grouped into touching regions, regions of fewer points
        /// than the minimum dropped, and each centre the mean of its region's points.
        /// </summary>
        public static List<I3DCoordinate> detectTargets<T>(IEnumerable<T> points, TargetDetectionOptions options, CancellationToken cancellationToken = default) where T : IMonitorable =>
            ContiguousRegions.regions(points.WithIntensityBetween(options.LowerIntensityThreshold, options.UpperIntensityThreshold), TargetVoxelSize, cancellationToken)
                .Where(r => r.Count >= options.MinimumNumberOfPixelsPerTarget)
                .Select(r => (I3DCoordinate)new Point3D(new Vector3d(r.Average(p => p.X), r.Average(p => p.Y), r.Average(p => p.Z))))
                .ToList();
    }
}
