/*
 * Holds an in-memory point set that copies its points into a list once and works out their means
 * and axis bounds in the constructor. The extension reuses a sequence that already is an
 * I3DPointSet and wraps any other sequence in a new PointSet.
 */
namespace PointsLib
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PointsLib.Monitoring;

    /// <summary>
    /// An in-memory point set; its means and bounds are worked out once, when it is made.
    /// </summary>
    public class PointSet<T> : I3DPointSet<T>, IDisplacedPointSet<T> where T : I3DCoordinate
    {
        private readonly List<T> m_Points;

        public PointSet(IEnumerable<T> points)
        {
            // The copy means later changes to the source sequence never show in this set or its
            // statistics.
            m_Points = points.ToList();
            if (m_Points.Count == 0)
            {
                // Average, Min and Max throw on an empty sequence, so an empty set leaves every
                // statistic at 0.0.
                return;
            }
            // Points with x of 1 and 3 give MeanX 2, MinX 1 and MaxX 3, and each statistic is a
            // separate pass over the list.
            this.MeanX = m_Points.Average(p => p.X);
            this.MeanY = m_Points.Average(p => p.Y);
            this.MeanZ = m_Points.Average(p => p.Z);
            this.MinX = m_Points.Min(p => p.X);
            this.MaxX = m_Points.Max(p => p.X);
            this.MinY = m_Points.Min(p => p.Y);
            this.MaxY = m_Points.Max(p => p.Y);
            this.MinZ = m_Points.Min(p => p.Z);
            this.MaxZ = m_Points.Max(p => p.Z);
        }

        public int Count => m_Points.Count;
        public double MeanX { get; }
        public double MeanY { get; }
        public double MeanZ { get; }
        public double MinX { get; }
        public double MaxX { get; }
        public double MinY { get; }
        public double MaxY { get; }
        public double MinZ { get; }
        public double MaxZ { get; }

        public IEnumerator<T> GetEnumerator() => m_Points.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    public static class PointSetExtensions
    {
        /// <summary>
        /// An existing I3DPointSet is returned as itself without recomputing anything, while any
        /// other sequence is enumerated once into a new PointSet.
        /// </summary>
        public static I3DPointSet<T> AsI3DPointSet<T>(this IEnumerable<T> points) where T : I3DCoordinate =>
            points as I3DPointSet<T> ?? new PointSet<T>(points);
    }
}
