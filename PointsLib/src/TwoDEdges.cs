namespace PointsLib
{
    using System;
    using System.Collections;
    using MathsLib;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Bare2DPoint = PointsLib.PlanarGeometry.Bare2DPoint;

    /// <summary>
    /// A directed edge between two planar points; ordered and compared by its start, then its end.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    public sealed class TwoDEdge : IEquatable<TwoDEdge>, IStructuralEquatable, IComparable<TwoDEdge>, IComparable, IStructuralComparable
    {
        internal readonly Bare2DPoint start;
        internal readonly Bare2DPoint end;

        internal TwoDEdge(Bare2DPoint start, Bare2DPoint end)
        {
            this.start = start;
            this.end = end;
        }

        internal Bare2DPoint StartPoint => this.start;
        internal Bare2DPoint EndPoint => this.end;

        public int CompareTo(TwoDEdge o) => o == null ? 1 : this.CompareTo(o, LanguagePrimitives.GenericComparer);

        public int CompareTo(object o) => this.CompareTo(o as TwoDEdge);

        public int CompareTo(object o, IComparer comp)
        {
            TwoDEdge e = (TwoDEdge)o;
            int c = this.start.CompareTo(e.start, comp);
            return c != 0 ? c : this.end.CompareTo(e.end, comp);
        }

        public bool Equals(TwoDEdge o) => o != null && this.start.Equals(o.start) && this.end.Equals(o.end);

        public bool Equals(object o, IEqualityComparer comp) =>
            o is TwoDEdge e && this.start.Equals(e.start, comp) && this.end.Equals(e.end, comp);

        public override bool Equals(object o) => this.Equals(o as TwoDEdge);

        public int GetHashCode(IEqualityComparer comp) => HashCode.Combine(this.start.GetHashCode(comp), this.end.GetHashCode(comp));

        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public override string ToString() => $"{this.start} -> {this.end}";
    }

    /// <summary>
    /// A planar triangle held by its three bare corners; ordered and compared corner by corner.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType | SourceConstructFlags.NonPublicRepresentation)]
    public sealed class Triangle2DRecord : I2DTriangle, IEquatable<Triangle2DRecord>, IStructuralEquatable, IComparable<Triangle2DRecord>, IComparable, IStructuralComparable
    {
        internal readonly Bare2DPoint v1;
        internal readonly Bare2DPoint v2;
        internal readonly Bare2DPoint v3;

        internal Triangle2DRecord(Bare2DPoint v1, Bare2DPoint v2, Bare2DPoint v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }

        I2DCoordinate I2DTriangle.Vertex1 => this.v1;
        I2DCoordinate I2DTriangle.Vertex2 => this.v2;
        I2DCoordinate I2DTriangle.Vertex3 => this.v3;

        public int CompareTo(Triangle2DRecord o) => o == null ? 1 : this.CompareTo(o, LanguagePrimitives.GenericComparer);

        public int CompareTo(object o) => this.CompareTo(o as Triangle2DRecord);

        public int CompareTo(object o, IComparer comp)
        {
            Triangle2DRecord t = (Triangle2DRecord)o;
            int c = this.v1.CompareTo(t.v1, comp);
            c = c != 0 ? c : this.v2.CompareTo(t.v2, comp);
            return c != 0 ? c : this.v3.CompareTo(t.v3, comp);
        }

        public bool Equals(Triangle2DRecord o) => o != null && this.v1.Equals(o.v1) && this.v2.Equals(o.v2) && this.v3.Equals(o.v3);

        public bool Equals(object o, IEqualityComparer comp) =>
            o is Triangle2DRecord t && this.v1.Equals(t.v1, comp) && this.v2.Equals(t.v2, comp) && this.v3.Equals(t.v3, comp);

        public override bool Equals(object o) => this.Equals(o as Triangle2DRecord);

        public int GetHashCode(IEqualityComparer comp) =>
            HashCode.Combine(this.v1.GetHashCode(comp), this.v2.GetHashCode(comp), this.v3.GetHashCode(comp));

        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

        public override string ToString() => $"[{this.v1}; {this.v2}; {this.v3}]";
    }

    /// <summary>
    /// Functions on planar edges.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class TwoDEdges
    {
        /// <summary>
        /// The point halfway along the edge.
        /// </summary>
        internal static Bare2DPoint midpoint(TwoDEdge edge) =>
            new Bare2DPoint((edge.start.xCoordinate + edge.end.xCoordinate) * 0.5, (edge.start.yCoordinate + edge.end.yCoordinate) * 0.5);

        /// <summary>
        /// True when the edges join the same two points, in either direction.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static bool setEqual(TwoDEdge edge1, TwoDEdge edge2) => edge1.Equals(edge2) || (edge1.start.Equals(edge2.end) && edge1.end.Equals(edge2.start));

        /// <summary>
        /// The point where the line crosses the edge, ends included; None when it misses the edge or
        /// runs parallel to it.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<I2DCoordinate> tryIntersectLine(PlanarGeometry.Line line, TwoDEdge edge)
        {
            FSharpOption<I2DCoordinate> crossing = PlanarGeometry.tryIntersection(line, PlanarGeometry.lineThrough(edge.start, edge.end));
            if (crossing == null)
            {
                return null;
            }
            Vector2d along = PlanarGeometry.displacement(edge.start, edge.end);
            double t = PlanarGeometry.displacement(edge.start, crossing.Value).Dot(along) / along.Dot(along);
            return t >= 0.0 && t <= 1.0 ? crossing : null;
        }
    }

    public static partial class Triangles2D
    {
        /// <summary>
        /// The triangle's edges v1→v2, v2→v3 and v3→v1.
        /// </summary>
        public static FSharpList<TwoDEdge> edges(I2DTriangle triangle)
        {
            Triangle2DRecord t = toRecord(triangle);
            return ListModule.OfArray(new[] { new TwoDEdge(t.v1, t.v2), new TwoDEdge(t.v2, t.v3), new TwoDEdge(t.v3, t.v1) });
        }

        /// <summary>
        /// The signed distance of the point from the line through a and b, positive on the left of
        /// a→b; 0 when a and b coincide.
        /// </summary>
        internal static double signedDistancePerp(Bare2DPoint a, Bare2DPoint b, I2DCoordinate point)
        {
            Vector2d along = PlanarGeometry.displacement(a, b);
            double length = along.Magnitude;
            return length == 0.0 ? 0.0 : along.Perp.Dot(PlanarGeometry.displacement(a, point)) / length;
        }

        internal sealed partial class EdgeListHolder
        {
            /// <summary>
            /// True when the edge joins the same two points as one of the held edges.
            /// </summary>
            public override bool Invoke(TwoDEdge edge) => ListModule.Exists(new SameEdgeTest(edge), this.edges);
        }
    }
}
