namespace PointsLib.Monitoring.Technical
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathsLib;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Closures;
    using PointsLib.DataStructures;

    /// <summary>
    /// Measures how far the points of one scan stand from the surface of another, along the
    /// local normal of that surface.
    /// </summary>
    public class SpatialTreeChangeDetection
    {
        internal readonly FSharpFunc<Tuple<IMonitorable, Vector3d>, IDisplacedPoint> displacedPointCreator;

        /// <param name="neighbourhoodRadius">Radius of the neighbourhood a local normal is fitted to.</param>
        /// <param name="displacedPointCreator">Makes the result for a point and its displacement.</param>
        public SpatialTreeChangeDetection(double neighbourhoodRadius, FSharpFunc<Tuple<IMonitorable, Vector3d>, IDisplacedPoint> displacedPointCreator)
        {
            this.NeighbourhoodRadius = neighbourhoodRadius;
            this.displacedPointCreator = displacedPointCreator;
        }

        public double NeighbourhoodRadius { get; }

        /// <summary>
        /// For each monitored point with at least 8 points of the surface within the neighbourhood
        /// radius: the normal of the plane fitted to them, and the displacement along it from the
        /// point to the plane with that normal through the point's nearest neighbour on the surface.
        /// Points with sparser neighbourhoods are left out.
        /// </summary>
        public IReadOnlyList<Tuple<TPoint, IDisplacedPoint>> DetectChanges<TPoint, TTreePoint>(ISpatialTree<TTreePoint> surface, IEnumerable<TPoint> monitoredPoints)
            where TPoint : IMonitorable where TTreePoint : class, I3DCoordinate
        {
            TPoint[] points = monitoredPoints.ToArray();
            var normalAt = new NeighbourhoodClosures.NeighbourhoodNormalFactory(new NeighbourhoodClosures.FindPointNeighbourhoodFactory { @this = this }).DirectInvoke<TTreePoint, TPoint>().Invoke(surface);
            var normals = new Dictionary<TPoint, Vector3d>();
            foreach (Tuple<TPoint, Vector3d> normal in SeqModule.Choose(normalAt, points))
            {
                normals[normal.Item1] = normal.Item2;
            }
            var detection = new NeighbourhoodClosures.DisplacementDetectionFactory
            {
                @this = this,
                findNearestNeighbour = new NeighbourhoodClosures.FindNearestNeighbourFactory { @this = this },
                tryGetValue = NeighbourhoodClosures.DictionaryLookupTypeFunc.Instance,
            };
            return SeqModule.Choose(detection.DirectInvoke<TTreePoint, TPoint>().Invoke(surface).Invoke(normals), points).ToArray();
        }
    }
}
