namespace PointsLib
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public static class PointSetExtensions
    {
        /// <summary>
        /// The points as a point set with its count, means and bounds (taken once, here).
        /// An empty set has NaN means, +∞ minima and −∞ maxima.
        /// </summary>
        public static I3DPointSet<T> AsI3DPointSet<T>(this IEnumerable<T> points) where T : I3DCoordinate =>
            new PointSet<T>(points.ToArray());

        private sealed class PointSet<T> : I3DPointSet<T> where T : I3DCoordinate
        {
            private readonly T[] points;

            internal PointSet(T[] points)
            {
                this.points = points;
                this.MinX = this.MinY = this.MinZ = double.PositiveInfinity;
                this.MaxX = this.MaxY = this.MaxZ = double.NegativeInfinity;
                double x = 0.0, y = 0.0, z = 0.0;
                foreach (T p in points)
                {
                    x += p.X;
                    y += p.Y;
                    z += p.Z;
                    this.MinX = Math.Min(this.MinX, p.X);
                    this.MaxX = Math.Max(this.MaxX, p.X);
                    this.MinY = Math.Min(this.MinY, p.Y);
                    this.MaxY = Math.Max(this.MaxY, p.Y);
                    this.MinZ = Math.Min(this.MinZ, p.Z);
                    this.MaxZ = Math.Max(this.MaxZ, p.Z);
                }
                this.MeanX = x / points.Length;
                this.MeanY = y / points.Length;
                this.MeanZ = z / points.Length;
            }

            public int Count => this.points.Length;
            public double MeanX { get; }
            public double MeanY { get; }
            public double MeanZ { get; }
            public double MinX { get; }
            public double MaxX { get; }
            public double MinY { get; }
            public double MaxY { get; }
            public double MinZ { get; }
            public double MaxZ { get; }

            public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this.points).GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
    }
}
