namespace PointsLib.Triangulations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathsLib;
    using MathsLib.DataStructures;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Expressions;
    using static MathsLib.DataStructures.SignPostTrees;
    using static PointsLib.Circumcircles;
    using static PointsLib.PlanarGeometry;
    using EdgeSets = System.Tuple<Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>>;
    using PassFailTriangles = PointsLib.Expressions.PassFail<Microsoft.FSharp.Collections.FSharpSet<PointsLib.Triangle2DRecord>, PointsLib.TwoDEdge>;
    using PointTree = MathsLib.DataStructures.SignPostTrees.SignPostTree<System.Tuple<PointsLib.Circumcircles.RectilinearRectangle, PointsLib.Circumcircles.RectilinearOrientation, PointsLib.Circumcircles.RectilinearRectangle>, PointsLib.PlanarGeometry.Bare2DPoint>;
    using WallSeed = System.Tuple<MathsLib.DataStructures.SignPostTrees.SignPostTree<System.Tuple<PointsLib.Circumcircles.RectilinearRectangle, PointsLib.Circumcircles.RectilinearOrientation, PointsLib.Circumcircles.RectilinearRectangle>, PointsLib.PlanarGeometry.Bare2DPoint>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, int>;

    internal static partial class DelauneyGrapher
    {
        /// <summary>
        /// Triangulates the points of a sign-post tree wall by wall, starting from the clockwise
        /// starting edge: Pass with the triangles, or Fail with the edges where construction stopped.
        /// </summary>
        internal static PassFail<FSharpSet<Triangle2DRecord>, FSharpList<TwoDEdge>> tryTriangulateFromTree(PointTree tree) =>
            CollectCavityEdges(tree, FSharpList<TwoDEdge>.Empty, null);

        /// <summary>
        /// One unfold step of the point tree: no points give Empty, one a leaf; more are sorted along
        /// the axis the orientation splits (x then y for yUp, y then x for Right) and halved, the
        /// halves to be split the other way.
        /// </summary>
        internal static SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint> splitOrLeaf(FSharpList<Bare2DPoint> pointlist, RectilinearOrientation direction)
        {
            if (pointlist.IsEmpty)
            {
                return SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>.Empty;
            }
            if (pointlist.Tail.IsEmpty)
            {
                return SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>.NewLeaf(pointlist.Head);
            }
            Bare2DPoint[] sorted = ListModule.ToArray(pointlist);
            Array.Sort(sorted, (p, q) => alongAxis(direction, p, q));
            RectilinearOrientation next = direction.IsRight ? RectilinearOrientation.yUp : RectilinearOrientation.Right;
            return SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>.NewSplit(Tuple.Create(ListModule.OfArray(sorted[..(sorted.Length / 2)]), next), direction, Tuple.Create(ListModule.OfArray(sorted[(sorted.Length / 2)..]), next));
        }

        private static int alongAxis(RectilinearOrientation direction, Bare2DPoint p, Bare2DPoint q)
        {
            int c = direction.IsRight ? p.Y.CompareTo(q.Y) : p.X.CompareTo(q.X);
            return c != 0 ? c : direction.IsRight ? p.X.CompareTo(q.X) : p.Y.CompareTo(q.Y);
        }

        /// <summary>
        /// The lower common tangent of the two halves of the tree's first (x) split, running from the
        /// right half to the left: a hull edge of the whole set, walked clockwise. Found by alternate
        /// steepest-descent searches in the halves, from their leftmost points, until the edge stays.
        /// </summary>
        internal static TwoDEdge makeClockwiseStartingEdge(PointTree tree)
        {
            if (!(tree is PointTree.Branch branch))
            {
                throw new ArgumentException("a tree with fewer than 2 points has no starting edge");
            }
            BeginOrConsecutive<TwoDEdge> begin = BeginOrConsecutive<TwoDEdge>.NewBegin(new TwoDEdge(leftmost(branch.item.Right), leftmost(branch.item.Left)));
            return SeqModule.Last(SeqModule.Unfold(FSharpFunc<BeginOrConsecutive<TwoDEdge>, FSharpOption<Tuple<TwoDEdge, BeginOrConsecutive<TwoDEdge>>>>.FromConverter(s => startEdgeGenerator(tree, s)), begin));
        }

        /// <summary>
        /// The circle mirrored in the line of the edge.
        /// </summary>
        internal static I2DCircle reflectCircle(TwoDEdge edge, I2DCircle circle)
        {
            Vector2d along = displacement(edge.StartPoint, edge.EndPoint);
            Vector2d toCentre = displacement(edge.StartPoint, circle.Centre);
            Vector2d offset = toCentre - along * (toCentre.Dot(along) / along.Dot(along));
            return new Circle(toBare(displaceByVector(offset * -2.0, circle.Centre)), circle.SquareRadius);
        }

        /// <summary>
        /// The cross product of the edge with start→point: positive when the point is on the left of
        /// the edge, 0 on its line or within rounding of it. It is worked out on the three points
        /// taken in (x, y) order from the least, so each of them gets the same answer.
        /// </summary>
        internal static double unnormalisedSignedDistanceToLeft(TwoDEdge edge, Bare2DPoint point)
        {
            Bare2DPoint s = edge.StartPoint, e = edge.EndPoint, q = point;
            if (before(e, s) && !before(q, e))
            {
                (s, e, q) = (e, q, s);
            }
            else if (before(q, s) && before(q, e))
            {
                (s, e, q) = (q, s, e);
            }
            bool swapped = before(q, e);
            if (swapped)
            {
                (e, q) = (q, e);
            }
            double ax = e.X - s.X, ay = e.Y - s.Y, bx = q.X - s.X, by = q.Y - s.Y, cross = ax * by - ay * bx;
            return Math.Abs(cross) <= 1e-15 * (Math.Abs(ax * by) + Math.Abs(ay * bx)) ? 0.0 : swapped ? -cross : cross;
        }

        private static bool before(Bare2DPoint a, Bare2DPoint b) => a.X < b.X || a.X == b.X && a.Y < b.Y;

        /// <summary>
        /// The incircle determinant of the four points, worked out on them in (x, y) order and signed
        /// by that order's parity, so that it is the same whichever of them asks: positive when the
        /// last is inside the circle through the first three taken anticlockwise.
        /// </summary>
        internal static double inCircle(Bare2DPoint a, Bare2DPoint b, Bare2DPoint c, Bare2DPoint d)
        {
            Bare2DPoint[] p = { a, b, c, d };
            int[] order = { 0, 1, 2, 3 };
            Array.Sort(p, order);
            double ax = p[0].X - p[3].X, ay = p[0].Y - p[3].Y, bx = p[1].X - p[3].X, by = p[1].Y - p[3].Y, cx = p[2].X - p[3].X, cy = p[2].Y - p[3].Y;
            double det = (ax * ax + ay * ay) * (bx * cy - by * cx) + (bx * bx + by * by) * (cx * ay - cy * ax) + (cx * cx + cy * cy) * (ax * by - ay * bx);
            return Enumerable.Range(0, 4).Sum(i => order.Skip(i + 1).Count(j => j < order[i])) % 2 == 0 ? det : -det;
        }

        /// <summary>
        /// True when the point's foot on the edge's line lies on the edge, ends included.
        /// </summary>
        internal static bool projectsOntoEdge(TwoDEdge edge, Bare2DPoint point)
        {
            Vector2d along = displacement(edge.StartPoint, edge.EndPoint);
            double t = displacement(edge.StartPoint, point).Dot(along);
            return t >= 0.0 && t <= along.Dot(along);
        }

        /// <summary>
        /// The angle at the point between the directions to the edge's two ends, 0 to π.
        /// </summary>
        internal static Angle subtendedAngle(TwoDEdge edge, Bare2DPoint point)
        {
            Vector2d a = displacement(point, edge.StartPoint);
            Vector2d b = displacement(point, edge.EndPoint);
            return new Angle(Math.Atan2(Math.Abs(a.X * b.Y - a.Y * b.X), a.Dot(b)));
        }

        /// <summary>
        /// How far down the direction from one point to another points (the sine of its angle below
        /// the horizontal), then its nearness (minus the distance); larger is more downward.
        /// Infinite for the point itself.
        /// </summary>
        internal static Tuple<double, double> downwardsnessFrom(Bare2DPoint point, Bare2DPoint other)
        {
            double length = dist(point, other);
            return length == 0.0 ? Tuple.Create(double.PositiveInfinity, double.PositiveInfinity) : Tuple.Create((point.Y - other.Y) / length, -length);
        }

        /// <summary>
        /// True when a is more downward from the point than b: points the side test finds in line
        /// with the point, on the same side of it, go by nearness, so the nearer is more downward.
        /// </summary>
        internal static bool moreDownward(Bare2DPoint point, Bare2DPoint a, Bare2DPoint b) =>
            unnormalisedSignedDistanceToLeft(new TwoDEdge(point, b), a) == 0.0 && displacement(point, a).Dot(displacement(point, b)) > 0.0
                ? sqDist(point, a) < sqDist(point, b)
                : downwardsnessFrom(point, a).Item1 > downwardsnessFrom(point, b).Item1;

        /// <summary>
        /// The triangle's edges, anticlockwise so the triangle lies on their left; Degenerate edges
        /// when twice its area is within tol of 0.
        /// </summary>
        internal static FSharpList<TriangulationEdge> classifiedEdges(double tol, Triangle2DRecord triangle)
        {
            double area = unnormalisedSignedDistanceToLeft(new TwoDEdge(triangle.v1, triangle.v2), triangle.v3);
            Bare2DPoint[] ring = area < -tol ? new[] { triangle.v1, triangle.v3, triangle.v2 } : new[] { triangle.v1, triangle.v2, triangle.v3 };
            Func<TwoDEdge, TriangulationEdge> make = Math.Abs(area) <= tol ? TriangulationEdge.NewDegenerate : TriangulationEdge.NewGeneric;
            return ListModule.OfArray(new[] { make(new TwoDEdge(ring[0], ring[1])), make(new TwoDEdge(ring[1], ring[2])), make(new TwoDEdge(ring[2], ring[0])) });
        }

        /// <summary>
        /// Adds a front edge to the set, or removes its reverse (Generic or Hull) when that is there:
        /// the side beyond is filled. None when the edge itself is already there (a second triangle
        /// on one side).
        /// </summary>
        internal static FSharpOption<FSharpSet<TriangulationEdge>> toggle(TriangulationEdge edge, FSharpSet<TriangulationEdge> edges)
        {
            TwoDEdge reverse = new TwoDEdge(edge.item.end, edge.item.start);
            foreach (TriangulationEdge twin in edge is TriangulationEdge.Degenerate ? new[] { TriangulationEdge.NewDegenerate(reverse) } : new[] { TriangulationEdge.NewGeneric(reverse), TriangulationEdge.NewHull(reverse) })
            {
                if (edges.Contains(twin))
                {
                    return FSharpOption<FSharpSet<TriangulationEdge>>.Some(edges.Remove(twin));
                }
            }
            return edges.Contains(edge) ? null : FSharpOption<FSharpSet<TriangulationEdge>>.Some(edges.Add(edge));
        }

        internal sealed partial class MidpointSideTest
        {
            /// <summary>
            /// True when the point comes before the mid value along the axis the orientation splits.
            /// </summary>
            public override bool Invoke(Bare2DPoint point) => alongAxis(this.direction, point, this.midvalue) < 0;
        }

        internal sealed partial class CirclePointTest
        {
            /// <summary>
            /// True when the point is inside the circle.
            /// </summary>
            public override bool Invoke(Bare2DPoint point) => this.circle.Contains(point);
        }

        internal sealed partial class CornerOnEdgeSide
        {
            /// <summary>
            /// True when the corner is strictly on the right of the edge, the side not searched.
            /// </summary>
            public override bool Invoke(Bare2DPoint corner) => unnormalisedSignedDistanceToLeft(this.edge, corner) < 0.0;
        }

        internal sealed partial class TreeSplitter<TNode>
        {
            /// <summary>
            /// One step of the wall: triangulates across the smallest wall edge left.
            /// </summary>
            public override FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<EdgeSets, TwoDEdge>, FSharpSet<Triangle2DRecord>>>> Invoke(Tuple<PassFail<EdgeSets, TwoDEdge>, FSharpSet<Triangle2DRecord>> state) =>
                wallTriangleGenerator<TNode, TwoDEdge>(this.maybeUntilEdge, this.tree, this.firstbox, state.Item1, state.Item2);
        }

        internal sealed partial class BoxEdgePartitioner
        {
            public RectilinearRectangle firstbox;
            public TriangulationEdge triEdge;

            internal BoxEdgePartitioner(RectilinearRectangle firstbox, TriangulationEdge triEdge)
            {
                this.firstbox = firstbox;
                this.triEdge = triEdge;
            }
        }

        internal abstract partial class BeginOrConsecutive<a>
        {
            public bool Equals(BeginOrConsecutive<a> obj) => this.Equals(obj, LanguagePrimitives.GenericEqualityComparer);

            public override bool Equals(object obj) => this.Equals(obj as BeginOrConsecutive<a>);

            public bool Equals(object obj, System.Collections.IEqualityComparer comp) => obj is BeginOrConsecutive<a> o && this.Tag == o.Tag && (this is Begin b
                ? comp.Equals(b.item, ((Begin)o).item)
                : comp.Equals(((Consecutive)this).item1, ((Consecutive)o).item1) && comp.Equals(((Consecutive)this).item2, ((Consecutive)o).item2));

            internal sealed class Begin : BeginOrConsecutive<a>
            {
                internal readonly a item;

                internal Begin(a item)
                {
                    this.item = item;
                }
            }

            internal sealed class Consecutive : BeginOrConsecutive<a>
            {
                internal readonly a item1;
                internal readonly a item2;

                internal Consecutive(a item1, a item2)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                }
            }
        }

        [Serializable]
        internal sealed class NaNPointTest : FSharpFunc<Bare2DPoint, bool>
        {
            internal static readonly NaNPointTest Instance = new NaNPointTest();

            /// <summary>
            /// True when either coordinate is NaN.
            /// </summary>
            public override bool Invoke(Bare2DPoint point) => double.IsNaN(point.X) || double.IsNaN(point.Y);
        }

        [Serializable]
        internal sealed class PassFailTreeFolder : OptimizedClosures.FSharpFunc<PassFailTriangles, PassFailTriangles, PassFailTriangles, PassFailTriangles>
        {
            internal static readonly PassFailTreeFolder Instance = new PassFailTreeFolder();

            /// <summary>
            /// Joins a wall's triangles with those of the walls on either side; any Fail fails.
            /// </summary>
            public override PassFailTriangles Invoke(PassFailTriangles left, PassFailTriangles node, PassFailTriangles right) => union(union(node, left), right);
        }

        [Serializable]
        internal sealed class WallTreeUnfolder : FSharpFunc<WallSeed, HowToSplit<WallSeed, PassFailTriangles>>
        {
            public FSharpOption<TwoDEdge> maybeUntilEdge;

            internal WallTreeUnfolder(FSharpOption<TwoDEdge> maybeUntilEdge)
            {
                this.maybeUntilEdge = maybeUntilEdge;
            }

            /// <summary>
            /// A branch of the point tree becomes a wall with its two halves as seeds; a leaf or an
            /// empty tree ends the unfold. With no edge to stop at, the whole tree's front is its hull
            /// edges, so each wall below meets the front wherever it crosses the hull.
            /// </summary>
            public override HowToSplit<WallSeed, PassFailTriangles> Invoke(WallSeed seed) =>
                seed.Item1 is PointTree.Branch branch
                    ? SplitWallTree(this.maybeUntilEdge, seed.Item1, this.maybeUntilEdge == null && seed.Item3 == 0 ? withHullEdges(seed.Item2, seed.Item1) : seed.Item2, seed.Item3, branch.item.Left, branch.item.Right, FSharpOption<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>>.Some(branch.item.Signpost), null)
                    : HowToSplit<WallSeed, PassFailTriangles>.End;
        }

        /// <summary>
        /// The front for the whole tree: its convex hull edges, running clockwise so the hull's inside
        /// is on their right, the starting edge among them kept Generic and the rest Hull. The hull
        /// is built from its strict corners, with the points that lie on a side within the rounding
        /// of their coordinates put back in their order along it. A starting edge that its own
        /// search found off these edges is left out.
        /// </summary>
        internal static FSharpSet<TriangulationEdge> withHullEdges(FSharpSet<TriangulationEdge> edges, PointTree tree)
        {
            List<Bare2DPoint> points = new List<Bare2DPoint>();
            addLeaves(tree, points);
            points = points.Distinct().OrderBy(p => p).ToList();
            List<Bare2DPoint> ring = new List<Bare2DPoint>();
            for (int chain = 0; chain < 2; chain++)
            {
                int start = ring.Count;
                foreach (Bare2DPoint p in points)
                {
                    while (ring.Count >= start + 2 && unnormalisedSignedDistanceToLeft(new TwoDEdge(ring[ring.Count - 2], ring[ring.Count - 1]), p) <= 0.0)
                    {
                        ring.RemoveAt(ring.Count - 1);
                    }
                    ring.Add(p);
                }
                ring.RemoveAt(ring.Count - 1);
                points.Reverse();
            }
            double rounding = 1e-15 * points.Max(p => Math.Max(Math.Abs(p.X), Math.Abs(p.Y)));
            var sides = ring.Select((c, i) => (Edge: new TwoDEdge(c, ring[(i + 1) % ring.Count]), Reach: rounding * dist(c, ring[(i + 1) % ring.Count]))).ToList();
            ring = sides.SelectMany(side => points.Where(p => Math.Abs(unnormalisedSignedDistanceToLeft(side.Edge, p)) <= side.Reach && projectsOntoEdge(side.Edge, p) && !p.Equals(side.Edge.EndPoint)).OrderBy(p => sqDist(side.Edge.StartPoint, p))).ToList();
            IEnumerable<TwoDEdge> hull = ring.Select((p, i) => new TwoDEdge(ring[(i + 1) % ring.Count], p));
            return SetModule.OfSeq(hull.Select(e => edges.Contains(TriangulationEdge.NewGeneric(e)) ? TriangulationEdge.NewGeneric(e) : TriangulationEdge.NewHull(e)));
        }

        private static void addLeaves(PointTree tree, List<Bare2DPoint> points)
        {
            if (tree is PointTree.Leaf leaf)
            {
                points.Add(leaf.item);
            }
            else if (tree is PointTree.Branch branch)
            {
                addLeaves(branch.item.Left, points);
                addLeaves(branch.item.Right, points);
            }
        }

        [Serializable]
        internal sealed class EdgeTriangleFinder : FSharpFunc<Bare2DPoint, FSharpOption<Triangle2DRecord>>
        {
            public TwoDEdge edge;

            internal EdgeTriangleFinder(TwoDEdge edge)
            {
                this.edge = edge;
            }

            /// <summary>
            /// The anticlockwise triangle of the edge and a point on its left; None for a point on the
            /// edge's line.
            /// </summary>
            public override FSharpOption<Triangle2DRecord> Invoke(Bare2DPoint point) =>
                unnormalisedSignedDistanceToLeft(this.edge, point) > 0.0 ? FSharpOption<Triangle2DRecord>.Some(new Triangle2DRecord(this.edge.start, this.edge.end, point)) : null;
        }

        [Serializable]
        internal sealed class EdgeInFirstBoxTest : FSharpFunc<TriangulationEdge, bool>
        {
            public RectilinearRectangle firstbox;

            internal EdgeInFirstBoxTest(RectilinearRectangle firstbox)
            {
                this.firstbox = firstbox;
            }

            /// <summary>
            /// True for an edge that is not Degenerate with both ends in the half-open first box, as
            /// BoxEdgePartitioner sorts it.
            /// </summary>
            public override bool Invoke(TriangulationEdge edge) =>
                !(edge is TriangulationEdge.Degenerate) && isInHalfOpen(this.firstbox, edge.item.start) && isInHalfOpen(this.firstbox, edge.item.end);
        }

        [Serializable]
        internal sealed class EdgeInSecondBoxTest : FSharpFunc<TriangulationEdge, bool>
        {
            public RectilinearRectangle firstbox;

            internal EdgeInSecondBoxTest(RectilinearRectangle firstbox)
            {
                this.firstbox = firstbox;
            }

            /// <summary>
            /// For an edge not in the first box: true when it is a wall edge (not wholly in the second
            /// box), that is Degenerate or with an end in the closed first box, as BoxEdgePartitioner
            /// sorts it.
            /// </summary>
            public override bool Invoke(TriangulationEdge edge) =>
                edge is TriangulationEdge.Degenerate || isInBox(this.firstbox, edge.item.start) || isInBox(this.firstbox, edge.item.end);
        }

        [Serializable]
        internal sealed class AddElementBinder<a, b> : FSharpFunc<FSharpSet<a>, PassFail<FSharpSet<a>, b>>
        {
            public a element;

            internal AddElementBinder(a element)
            {
                this.element = element;
            }

            public override PassFail<FSharpSet<a>, b> Invoke(FSharpSet<a> set) => PassFail<FSharpSet<a>, b>.NewPass(set.Add(this.element));
        }

        /// <summary>
        /// Puts a toggled edge set back in its place (0 first box, 1 wall, 2 second box) in the triple,
        /// the other two sets around it in their order.
        /// </summary>
        [Serializable]
        internal abstract class EdgeSetPlacer : FSharpFunc<FSharpSet<TriangulationEdge>, FSharpOption<EdgeSets>>
        {
            private readonly int place;
            private readonly FSharpSet<TriangulationEdge> earlier;
            private readonly FSharpSet<TriangulationEdge> later;

            private protected EdgeSetPlacer(int place, FSharpSet<TriangulationEdge> earlier, FSharpSet<TriangulationEdge> later)
            {
                this.place = place;
                this.earlier = earlier;
                this.later = later;
            }

            public override FSharpOption<EdgeSets> Invoke(FSharpSet<TriangulationEdge> toggled) => FSharpOption<EdgeSets>.Some(
                this.place == 0 ? Tuple.Create(toggled, this.earlier, this.later) : this.place == 1 ? Tuple.Create(this.earlier, toggled, this.later) : Tuple.Create(this.earlier, this.later, toggled));
        }

        [Serializable]
        internal sealed class TupleWithWallAndSecond : EdgeSetPlacer
        {
            internal TupleWithWallAndSecond(FSharpSet<TriangulationEdge> wallEdges, FSharpSet<TriangulationEdge> secondBoxEdges) : base(0, wallEdges, secondBoxEdges) { }
        }

        [Serializable]
        internal sealed class FirstBoxEdgeTupler : EdgeSetPlacer
        {
            internal FirstBoxEdgeTupler(FSharpSet<TriangulationEdge> secondBoxEdges, FSharpSet<TriangulationEdge> firstBoxEdges) : base(1, firstBoxEdges, secondBoxEdges) { }
        }

        [Serializable]
        internal sealed class TupleWithFirstAndWall : EdgeSetPlacer
        {
            internal TupleWithFirstAndWall(FSharpSet<TriangulationEdge> wallEdges, FSharpSet<TriangulationEdge> firstBoxEdges) : base(2, firstBoxEdges, wallEdges) { }
        }

        [Serializable]
        internal sealed class SecondBoxEdgeTupler : EdgeSetPlacer
        {
            internal SecondBoxEdgeTupler(FSharpSet<TriangulationEdge> secondBoxEdges, FSharpSet<TriangulationEdge> firstBoxEdges) : base(1, firstBoxEdges, secondBoxEdges) { }
        }
    }
}
