namespace PointsLib
{
    using System;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Bare2DPoint = PointsLib.PlanarGeometry.Bare2DPoint;

    /// <summary>
    /// Axis-aligned boxes, wall orientations and the edges of a triangulation front, as the Delaunay
    /// construction uses them.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    internal static class Circumcircles
    {
        /// <summary>
        /// An axis-aligned box, bounds included.
        /// </summary>
        [Serializable]
        internal sealed record RectilinearRectangle(double XMinimum, double YMinimum, double XMaximum, double YMaximum);

        /// <summary>
        /// The way a wall between two halves of a point set runs: yUp for a split along x (the left
        /// half has the smaller x), Right for a split along y (the left half has the smaller y).
        /// </summary>
        [Serializable]
        internal sealed class RectilinearOrientation
        {
            private RectilinearOrientation(int tag)
            {
                this.Tag = tag;
            }

            internal int Tag { get; }

            internal bool IsRight => this.Tag == 0;

            internal bool IsDown => this.Tag == 1;

            internal bool IsyUp => this.Tag == 2;

            internal static RectilinearOrientation Right { get; } = new RectilinearOrientation(0);

            internal static RectilinearOrientation Down { get; } = new RectilinearOrientation(1);

            internal static RectilinearOrientation yUp { get; } = new RectilinearOrientation(2);

            /// <summary>
            /// The orientation of a split along x: the wall runs up the y axis.
            /// </summary>
            internal static RectilinearOrientation X => yUp;
        }

        /// <summary>
        /// A directed edge of the triangulation front, the side still to fill on its right: Generic (a
        /// triangle's edge), Hull (a hull edge the front starts from) or Degenerate (an edge of a
        /// triangle of no area). Ordered by case, then by edge.
        /// </summary>
        [Serializable]
        internal abstract class TriangulationEdge : IComparable<TriangulationEdge>, IComparable, IEquatable<TriangulationEdge>
        {
            internal readonly TwoDEdge item;

            private TriangulationEdge(TwoDEdge item)
            {
                this.item = item;
            }

            internal abstract int Tag { get; }

            internal static TriangulationEdge NewGeneric(TwoDEdge item) => new Generic(item);

            internal static TriangulationEdge NewHull(TwoDEdge item) => new Hull(item);

            internal static TriangulationEdge NewDegenerate(TwoDEdge item) => new Degenerate(item);

            public int CompareTo(TriangulationEdge o) => o == null ? 1 : this.Tag != o.Tag ? this.Tag.CompareTo(o.Tag) : this.item.CompareTo(o.item);

            public int CompareTo(object o) => this.CompareTo((TriangulationEdge)o);

            public bool Equals(TriangulationEdge o) => o != null && this.Tag == o.Tag && this.item.Equals(o.item);

            public override bool Equals(object o) => this.Equals(o as TriangulationEdge);

            public override int GetHashCode() => HashCode.Combine(this.Tag, this.item);

            internal sealed class Generic : TriangulationEdge
            {
                internal Generic(TwoDEdge item) : base(item) { }

                internal override int Tag => 0;
            }

            internal sealed class Hull : TriangulationEdge
            {
                internal Hull(TwoDEdge item) : base(item) { }

                internal override int Tag => 1;
            }

            internal sealed class Degenerate : TriangulationEdge
            {
                internal Degenerate(TwoDEdge item) : base(item) { }

                internal override int Tag => 2;
            }
        }

        /// <summary>
        /// The corners (xmin,ymin), (xmax,ymin), (xmax,ymax), (xmin,ymax).
        /// </summary>
        internal static FSharpList<Bare2DPoint> corners(RectilinearRectangle box) => ListModule.OfArray(new[]
        {
            new Bare2DPoint(box.XMinimum, box.YMinimum), new Bare2DPoint(box.XMaximum, box.YMinimum),
            new Bare2DPoint(box.XMaximum, box.YMaximum), new Bare2DPoint(box.XMinimum, box.YMaximum),
        });

        /// <summary>
        /// The box of no size at the point.
        /// </summary>
        internal static RectilinearRectangle singleton(Bare2DPoint point) => new RectilinearRectangle(point.X, point.Y, point.X, point.Y);

        /// <summary>
        /// The smallest box holding both boxes.
        /// </summary>
        internal static RectilinearRectangle unionBound(RectilinearRectangle a, RectilinearRectangle b) =>
            new RectilinearRectangle(Math.Min(a.XMinimum, b.XMinimum), Math.Min(a.YMinimum, b.YMinimum), Math.Max(a.XMaximum, b.XMaximum), Math.Max(a.YMaximum, b.YMaximum));

        /// <summary>
        /// The squared distance from the point to the nearest point of the box; 0 inside it.
        /// </summary>
        internal static double squareDistancePointToBox<T>(T point, RectilinearRectangle box) where T : I2DCoordinate
        {
            double dx = Math.Max(Math.Max(box.XMinimum - point.X, point.X - box.XMaximum), 0.0);
            double dy = Math.Max(Math.Max(box.YMinimum - point.Y, point.Y - box.YMaximum), 0.0);
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// True when the point is in the box, bounds included.
        /// </summary>
        internal static bool isInBox(RectilinearRectangle box, Bare2DPoint point) =>
            point.X >= box.XMinimum && point.X <= box.XMaximum && point.Y >= box.YMinimum && point.Y <= box.YMaximum;

        /// <summary>
        /// True when the point is in the box without its upper bounds: a point on the box's right or
        /// top side is not in it.
        /// </summary>
        internal static bool isInHalfOpen(RectilinearRectangle box, Bare2DPoint point) =>
            point.X >= box.XMinimum && point.X < box.XMaximum && point.Y >= box.YMinimum && point.Y < box.YMaximum;

        /// <summary>
        /// The edge a front edge stands for.
        /// </summary>
        internal static TwoDEdge asEdge(TriangulationEdge edge) => edge.item;
    }
}
