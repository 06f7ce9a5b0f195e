namespace PointsLib.Registration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using MathsLib;
    using Microsoft.FSharp.Core;
    using PointsLib.DataStructures;
    using PointsLib.Maths;

    /// <summary>
    /// Fine registration of one scan to another by iterative closest points.
    /// </summary>
    public static class IterativeClosestPoint
    {
        /// <summary>
        /// The most iterations a registration takes.
        /// </summary>
        public const int MaximumIterations = 100;

        /// <summary>
        /// Iterations stop once one moves the points by less than this (metres, and radians of rotation).
        /// </summary>
        public const double Tolerance = 1e-7;

        /// <summary>
        /// The rigid transform that takes the moving points onto the surface. A random
        /// samplePercentage % of the moving points is used; in each iteration each is paired with
        /// the nearest surface point, the overlapPercentage % closest pairs are kept (the part
        /// expected to be unchanged between the scans), and the least-squares transform of those
        /// pairs is applied. Throws OperationCanceledException when cancelled.
        /// </summary>
        public static RigidTransform Register<TPoint, TTreePoint>(IEnumerable<TPoint> moving, ISpatialTree<TTreePoint> surface, double samplePercentage, double overlapPercentage, CancellationToken cancellationToken)
            where TPoint : I3DCoordinate where TTreePoint : I3DCoordinate
        {
            I3DCoordinate[] points = moving.Cast<I3DCoordinate>().ToArray();
            I3DCoordinate[] sample = SampleExtensions.Sample(points, (int)Math.Ceiling(points.Length * samplePercentage / 100.0)).ToArray();
            var total = new RigidTransform(new Quaternion(1.0, 0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 0.0));
            for (int iteration = 0; iteration < MaximumIterations; iteration++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var pairs = new List<Tuple<I3DCoordinate, I3DCoordinate>>(sample.Length);
                foreach (I3DCoordinate point in sample)
                {
                    I3DCoordinate moved = total.Apply(point);
                    FSharpOption<TTreePoint> nearest = surface.Nearest(moved);
                    if (nearest != null)
                    {
                        pairs.Add(Tuple.Create(moved, (I3DCoordinate)nearest.Value));
                    }
                }
                var kept = pairs.OrderBy(pair => CoordinateExtensionsFSharp.SqDistanceToPoint(pair.Item1, pair.Item2))
                    .Take((int)Math.Ceiling(pairs.Count * overlapPercentage / 100.0)).ToList();
                if (kept.Count < 3)
                {
                    break;
                }
                RigidTransform step = RigidTransform.FromCors(kept);
                total = step.Compose(total);
                Quaternion rotation = step.rotation.Versor();
                if (step.translation.Magnitude < Tolerance && 2.0 * new Vector3d(rotation.X, rotation.Y, rotation.Z).Magnitude < Tolerance)
                {
                    break;
                }
            }
            return total;
        }
    }
}
