using System;
using System.Linq;
using PointsLib.Triangulations;
using MathsLib;
using System.Collections.Concurrent;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

namespace PointsLib
{
    /// <summary>
    /// Module containing functions for interacting with 2D triangulations.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static partial class Triangles2D
    {
        internal static Triangle2DRecord toRecord<a>(a triangle) where a : I2DTriangle
        {
            return new Triangle2DRecord(PlanarGeometry.toBare(triangle.Vertex1)
                                        , PlanarGeometry.toBare(triangle.Vertex2)
                                        , PlanarGeometry.toBare(triangle.Vertex3));
        }
        /// <summary>
        /// <para>triangle ***  Triangle under consideration. </para> 
        /// <para>point ***  Point to check whether or not is given on boundary or inside. </para>
        /// <para>Returns true if the point is strictly inside the triangle and false if the point is outside or on its boundary.</para>
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
        public static bool contains(I2DTriangle triangle, I2DCoordinate point)
        {
            Triangle2DRecord tr = Triangles2D.toRecord<I2DTriangle>(triangle);
            PlanarGeometry.Bare2DPoint v1 = tr.v1;
            PlanarGeometry.Bare2DPoint v2 = tr.v2;
            PlanarGeometry.Bare2DPoint v3 = tr.v3;

            // Each sign tells which side of one edge's line the point lies on, with 0 meaning on
            // that line.
            int t1 = Math.Sign(signedDistancePerp(v3, v2, point));
            int t2 = Math.Sign(signedDistancePerp(v2, v1, point));
            int t3 = Math.Sign(signedDistancePerp(v1, v3, point));
            
            // Strictly inside means all three signs agree and none is zero, so the test holds for
            // either winding order of the vertices. Any zero sign, from a point on an edge or a
            // vertex, gives false.
            if ((((t1 == -1) && (t2 == -1)) && (t3 == -1)) || (((t1 == 1) && (t2 == 1)) && (t3 == 1)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// <para> triangle ***  Triangle under consideration. </para> 
        /// <para>point ***  Point that may or may not be on the triangle. </para>
        /// <para>Returns true if the point is inside or on the edge of the triangle and false if the point is outside the triangle.</para>
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
        public static bool containsInclusive(I2DTriangle triangle, I2DCoordinate point)
        {
            Triangle2DRecord tr = toRecord(triangle);
            PlanarGeometry.Bare2DPoint v1 = tr.v1;
            PlanarGeometry.Bare2DPoint v2 = tr.v2;
            PlanarGeometry.Bare2DPoint v3 = tr.v3;
            // The same three edge orderings as in contains, so both tests agree on which side each
            // edge sees.
            int t1 = Math.Sign(signedDistancePerp(v3, v2, point));
            int t2 = Math.Sign(signedDistancePerp(v2, v1, point));
            int t3 = Math.Sign(signedDistancePerp(v1, v3, point));
            // The point is on the triangle when no two edges see it on opposite sides,
            // and at least one edge sees it off its line.
            bool anyNegative = (t1 == -1) || (t2 == -1) || (t3 == -1);
            bool anyPositive = (t1 == 1) || (t2 == 1) || (t3 == 1);
            if (anyNegative && anyPositive)
            {
                return false;
            }
            // Three zero signs mean no edge sees the point off its line, which gives false. A
            // point on an edge or a vertex gives a zero sign with the others agreeing, and is
            // counted as on the triangle.
            return anyNegative || anyPositive;
        }

        /// <summary>
        /// Builds the crossing segment from the distinct points where the line meets each edge.
        /// None gives the empty option, one point gives a segment of zero length, two give those
        /// two points, and three give the furthest-apart pair.
        /// </summary>
        internal static FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>> SegmentFromEdges(PlanarGeometry.Line line, FSharpList<TwoDEdge> triangleEdges, Unit unit)
        {
            // Distinct removes the repeated point produced when the line passes through a vertex
            // shared by two edges.
            FSharpList<I2DCoordinate> crossings = ListModule.Distinct(ListModule.Choose(new LineIntersectionFunc(line), triangleEdges));
            if (crossings.TailOrNull!=null)
            {
                FSharpList<I2DCoordinate> fromSecond;
                FSharpList<I2DCoordinate> fromThird;
                // There are at least 2 points in the list.
                if (crossings.TailOrNull.TailOrNull != null)
                {
                    fromSecond = crossings.TailOrNull;
                    // There are at least 3 points in the list.
                    if (fromSecond.TailOrNull.TailOrNull != null)
                    {
                        fromThird= fromSecond.TailOrNull;
                        // Exactly 3 points: the two furthest apart bound the segment.
                        if (fromThird.TailOrNull.TailOrNull == null)
                        {
                            I2DCoordinate a = crossings.HeadOrDefault;
                            I2DCoordinate b = fromSecond.HeadOrDefault;
                            I2DCoordinate c = fromThird.HeadOrDefault;
                            // The ties use >=, so when two distances are equal the earlier pair in
                            // this order wins. One of the three pairs always holds the greatest
                            // distance, so one branch always returns.
                            if (PlanarGeometry.dist(a, b) >= PlanarGeometry.dist(a, c)
                                    && PlanarGeometry.dist(a, b) >= PlanarGeometry.dist(b, c))
                            {
                                return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(a, b));
                            }
                            if (PlanarGeometry.dist(a, c) >= PlanarGeometry.dist(a, b)
                                    && PlanarGeometry.dist(a, c) >= PlanarGeometry.dist(c, b))
                            {
                                return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(a, c));
                            }
                            if (PlanarGeometry.dist(b, c) >= PlanarGeometry.dist(b, a)
                                    && PlanarGeometry.dist(b, c) >= PlanarGeometry.dist(c, a))
                            {
                                return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(b, c));
                            }
                        }
                        // 4 or more points cannot come from the edges of a single triangle.
                        throw new Exception("This should be impossible. There is a mistake in this function");
                    }
                    // There are 2 points in the list.
                    else
                    {
                        return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(crossings.HeadOrDefault, fromSecond.HeadOrDefault));
                    }
                }
                else {
                    // The line touches the triangle at a single point, reported as a segment whose
                    // ends coincide.
                    I2DCoordinate e = crossings.HeadOrDefault;
                    return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(e, e));
                }
            }
            else
            {
                // The F# empty option is represented by null.
                return null;
            }
        }
        /// <summary>
        /// <para>triangle ***  The triangle that the line could or couldn't be passing through. </para>
        /// <para>line *** The line being queried about intersecting the triangle. </para>
        /// <para>Either returns the tuple with the two points that the line intersects the triangle at or the 
        /// empty option. </para>
        /// </summary>
        [Microsoft.FSharp.Core.CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>> tryIntersectLine(I2DTriangle triangle, PlanarGeometry.Line line)
        {
            // Any edge list whose length is not exactly three skips the collinear-edge checks and
            // goes straight to SegmentFromEdges.
            FSharpList<TwoDEdge> triangleEdges = edges(triangle);
            if (triangleEdges.TailOrNull != null) {
                if (triangleEdges.TailOrNull.TailOrNull != null)
                {
                    FSharpList<TwoDEdge> fromSecond = triangleEdges.TailOrNull;
                    if (fromSecond.TailOrNull.TailOrNull != null)
                    {
                        FSharpList<TwoDEdge> fromThird = fromSecond.TailOrNull;
                        if (fromThird.TailOrNull.TailOrNull == null)
                        {
                            TwoDEdge edge = triangleEdges.HeadOrDefault;
                            // A line lying along an edge is checked first, and that edge is
                            // returned whole as the segment. The crossing points of such a line
                            // with its own edge cannot bound the segment.
                            if (!PlanarGeometry.lineThrough(edge.StartPoint, edge.EndPoint).Equals(line, LanguagePrimitives.GenericEqualityComparer))
                            {
                                edge = fromSecond.HeadOrDefault;
                                if (!PlanarGeometry.lineThrough(edge.StartPoint, edge.EndPoint).Equals(line, LanguagePrimitives.GenericEqualityComparer))
                                {
                                    edge = fromThird.HeadOrDefault;
                                    if (!PlanarGeometry.lineThrough(edge.StartPoint, edge.EndPoint).Equals(line, LanguagePrimitives.GenericEqualityComparer))
                                    {
                                        // The line lies along none of the three edges, so the
                                        // segment comes only from the points where it crosses
                                        // them.
                                        return SegmentFromEdges(line, triangleEdges, null);
                                    }
                                    else
                                    {
                                        return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(edge.StartPoint, edge.EndPoint));
                                    }
                                }
                                else
                                {
                                    return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(edge.StartPoint, edge.EndPoint));
                                }
                            }
                            else
                            {
                                return new FSharpOption<Tuple<I2DCoordinate, I2DCoordinate>>(new Tuple<I2DCoordinate, I2DCoordinate>(edge.StartPoint, edge.EndPoint));
                            }

                        }
                    }
                }
            }
            return SegmentFromEdges(line, triangleEdges, null);
        }

        [System.Serializable]
        internal sealed class SameEdgeTest : FSharpFunc<TwoDEdge, bool>
        {
            public TwoDEdge edge;
            internal SameEdgeTest(TwoDEdge edge)
            {
                this.edge = edge;
            }
            public override bool Invoke(TwoDEdge other)
            {
                return TwoDEdges.setEqual(edge, other);
            }
        }

        [System.Serializable]
        internal sealed partial class EdgeListHolder : FSharpFunc<TwoDEdge, bool>
        {
            public FSharpList<TwoDEdge> edges;
            internal EdgeListHolder(FSharpList<TwoDEdge> edges)
            {
                this.edges = edges;
            }
        }

        [System.Serializable]
        internal sealed class LineIntersectionFunc : FSharpFunc<TwoDEdge, FSharpOption<I2DCoordinate>>
        {
            public PlanarGeometry.Line line;
            internal LineIntersectionFunc(PlanarGeometry.Line line)
            {
                this.line = line;
            }
            public override FSharpOption<I2DCoordinate> Invoke(TwoDEdge edge)
            {
                return TwoDEdges.tryIntersectLine(line, edge);
            }
        }
    }
}
