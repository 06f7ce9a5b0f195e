/*
 * Sorts triangulation edges into three sets: edges inside a first box, wall edges, and edges of a
 * second box. The work is threaded through F# options and a pass/fail state. A folder walks the
 * edges and, while the state is Pass, builds a processor for each edge that runs the shared
 * processEdge step on the current triple. The first edge whose step yields None turns the state
 * into Fail carrying that edge, and every later edge is skipped. The other closures build triangle
 * predicates for an optional stopping edge, and the last holds the captured state for splitting a
 * sign-post tree of box pairs.
 */
namespace PointsLib.Triangulations
{
    using static MathsLib.DataStructures.SignPostTrees;
    using static PointsLib.Circumcircles;
    using static PointsLib.PlanarGeometry;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using System;
    using PointsLib.Expressions;

    static partial class DelauneyGrapher
    {
        internal sealed partial class BoxEdgePartitioner : FSharpFunc<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>>
        {
            /// <summary>
            /// Places one edge from the triEdge field into one of the three sets. The choice
            /// depends on where its end points lie relative to firstbox. toggle may return None,
            /// and Bind then yields None for the whole call.
            /// </summary>
            public override FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> Invoke(Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> edgeSets)
            {
                // The incoming triple is ordered first-box edges, wall edges, second-box edges.
                var wallEdges = edgeSets.Item2;
                var secondBoxEdges = edgeSets.Item3;
                var firstBoxEdges = edgeSets.Item1;
                // Only Generic edges carry start and end points, so every other case goes to the
                // wall set on the last line.
                if (triEdge is TriangulationEdge.Generic)
                {
                    var generic = (TriangulationEdge.Generic)triEdge;
                    Bare2DPoint p1 = generic.item.start;
                    Bare2DPoint p2 = generic.item.end;
                    // Both end points must lie inside the half-open box for the edge to count as
                    // inside the first box. This test runs before the isInBox test, so an edge
                    // that passes it never reaches the wall branch.
                    if (Circumcircles.isInHalfOpen(firstbox, p1) && Circumcircles.isInHalfOpen(firstbox, p2))
                    {
                        return OptionModule.Bind(new TupleWithWallAndSecond(wallEdges, secondBoxEdges), toggle(triEdge, firstBoxEdges));
                    }
                    // One end point inside the box, but not both inside the half-open form, makes
                    // the edge a wall edge.
                    if (Circumcircles.isInBox(firstbox, p1) || Circumcircles.isInBox(firstbox, p2))
                    {
                        return OptionModule.Bind(new FirstBoxEdgeTupler(secondBoxEdges, firstBoxEdges), toggle(triEdge, wallEdges));
                    }
                    // An edge with neither end point in firstbox goes to the second box's set.
                    return OptionModule.Bind(new TupleWithFirstAndWall(wallEdges, firstBoxEdges), toggle(triEdge, secondBoxEdges));
                }
                return OptionModule.Bind(new SecondBoxEdgeTupler(secondBoxEdges, firstBoxEdges), toggle(triEdge, wallEdges));
            }
        }

        /// <summary>
        /// Folding step over edges with firstbox fixed. Pass carries the current edge triple, and
        /// Fail carries the edge that could not be placed.
        /// </summary>
        [Serializable]
        internal sealed class PassFailEdgeFolder : OptimizedClosures.FSharpFunc<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, TriangulationEdge, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>>
        {
            public RectilinearRectangle firstbox;

            internal PassFailEdgeFolder(RectilinearRectangle firstbox)
            {
                this.firstbox = firstbox;
            }

            public override PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge> Invoke(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge> state, TriangulationEdge edge)
            {
                // Only a Pass state is processed. A Fail state falls through to return itself
                // unchanged, so later edges are skipped and the first failing edge is the one
                // reported.
                if (state is PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Pass)
                {
                    var pass = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Pass)state;
                    var onPass = pass.item;
                    var processor = CreateEdgeProcessor(firstbox, edge);
                    // The triple is wrapped in Some because the processor takes and returns an
                    // option. The processor goes through OptionModule.Bind, so None is returned
                    // only when the edge step itself fails.
                    var output = processor.Invoke(FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>.Some(onPass));
                    // F# represents None as null, so a null output means the edge step failed.
                    if (output != null)
                    { return PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(output.Value); }
                    else
                    {
                        // The failing TriangulationEdge is converted to a TwoDEdge with asEdge,
                        // because that is the Fail payload type.
                        return PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewFail(Circumcircles.asEdge(edge));
                    }
                }
                else
                {
                    return state;
                }
            }
        }

        /// <summary>
        /// Stateless continuation bound after processEdge. It has a single shared Instance because
        /// it holds no fields.
        /// </summary>
        [Serializable]
        internal sealed class EdgeSetRotation : FSharpFunc<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>>
        {
            internal static readonly EdgeSetRotation Instance = new EdgeSetRotation();

            internal EdgeSetRotation()
            {
            }

            public override FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> Invoke(Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> edgeSets)
            {
                var wallEdges = edgeSets.Item2;
                var secondBoxEdges = edgeSets.Item3;
                var firstBoxEdges = edgeSets.Item1;
                // Rebuilds a tuple from the same three sets in the same positions and always wraps
                // it in Some. Binding it therefore never turns Some into None.
                return FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>.Some(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>(firstBoxEdges, wallEdges, secondBoxEdges));
            }
        }

        /// <summary>
        /// Captures firstbox and one edge so that processing can run as a function over an optional
        /// triple.
        /// </summary>
        [Serializable]
        internal sealed class EdgeProcessorFunc : FSharpFunc<FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>, FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>>
        {
            public RectilinearRectangle firstbox;
            public TriangulationEdge edge;

            internal EdgeProcessorFunc(
              RectilinearRectangle firstbox,
              TriangulationEdge edge)
            {
                this.firstbox = firstbox;
                this.edge = edge;
            }

            public override FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> Invoke(FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> maybeedgecollections)
            {
                // processEdge receives the optional triple directly. Its result is passed through
                // EdgeSetRotation, so None stays None and Some yields a rebuilt triple.
                return OptionModule.Bind(EdgeSetRotation.Instance, processEdge(firstbox, maybeedgecollections, edge));
            }
        }

        /// <summary>
        /// Predicate on an optional triangle that defers to EdgeMatchesTriangle with the captured
        /// optional stopping edge.
        /// </summary>
        [Serializable]
        internal sealed class TriangleUntilEdgeTest<TTriangle> : FSharpFunc<FSharpOption<TTriangle>, bool>
            where TTriangle : I2DTriangle
        {
            public FSharpOption<TwoDEdge> maybeUntilEdge;

            internal TriangleUntilEdgeTest(FSharpOption<TwoDEdge> maybeUntilEdge)
            {
                this.maybeUntilEdge = maybeUntilEdge;
            }

            public override bool Invoke(FSharpOption<TTriangle> maybetri)
            {
                return EdgeMatchesTriangle<TTriangle>(maybeUntilEdge, maybetri);
            }
        }

        /// <summary>
        /// Holds the optional stopping edge without a triangle type, so that one capture can
        /// produce predicates for any triangle type.
        /// </summary>
        [Serializable]
        internal sealed class UntilEdgeClosure
        {
            public FSharpOption<TwoDEdge> maybeUntilEdge;

            public UntilEdgeClosure(FSharpOption<TwoDEdge> maybeUntilEdge)
            {
                this.maybeUntilEdge = maybeUntilEdge;
            }

            internal FSharpFunc<FSharpOption<TTriangle>, bool> DirectInvoke<TTriangle>()
                where TTriangle : I2DTriangle
            {
                // Each call builds a new predicate object for the requested TTriangle, sharing the
                // same captured edge.
                return new TriangleUntilEdgeTest<TTriangle>(maybeUntilEdge);
            }
        }

        /// <summary>
        /// Tests whether the captured edge is one of a triangle's edges. The result is always Some,
        /// which lets it serve as a Bind target.
        /// </summary>
        [Serializable]
        internal sealed class TriangleContainsEdge<TTriangle> : FSharpFunc<TTriangle, FSharpOption<bool>>
            where TTriangle : I2DTriangle
        {
            public TwoDEdge edge;

            internal TriangleContainsEdge(TwoDEdge edge)
            {
                this.edge = edge;
            }

            public override FSharpOption<bool> Invoke(TTriangle triangle)
            {
                // Triangles2D.edges supplies the triangle's edges, and ContainsItem checks the
                // captured edge against them.
                var edges = Triangles2D.edges(triangle);
                return FSharpOption<bool>.Some(ContainsItem<TwoDEdge>(edge, edges));
            }
        }

        /// <summary>
        /// Checks a given stopping edge against an optional triangle captured in advance.
        /// </summary>
        [Serializable]
        internal sealed class TriangleEdgeMatcher<TTriangle> : FSharpFunc<TwoDEdge, FSharpOption<bool>>
            where TTriangle : I2DTriangle
        {
            public FSharpOption<TTriangle> maybetri;

            internal TriangleEdgeMatcher(FSharpOption<TTriangle> maybetri)
            {
                this.maybetri = maybetri;
            }

            public override FSharpOption<bool> Invoke(TwoDEdge untilEdge)
            {
                // A None triangle gives None, and a Some triangle gives Some of the containment
                // result. Callers can therefore tell a missing triangle apart from a triangle that
                // lacks the edge.
                return OptionModule.Bind(new TriangleContainsEdge<TTriangle>(untilEdge), maybetri);
            }
        }

        [Serializable]
        internal sealed partial class TreeSplitter<TNode> : FSharpFunc<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>, FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>>>
        {
            /// <summary>
            /// Optional stopping edge, of the same kind tested by the predicates above.
            /// </summary>
            public FSharpOption<TwoDEdge> maybeUntilEdge;
            /// <summary>
            /// Sign-post tree whose payloads are a node of type TNode between two rectangles, with
            /// Bare2DPoint signposts.
            /// </summary>
            public SignPostTree<Tuple<RectilinearRectangle, TNode, RectilinearRectangle>, Bare2DPoint> tree;
            /// <summary>
            /// Box used as the first box when edges are partitioned. It is the same role firstbox
            /// has in the edge closures above.
            /// </summary>
            public RectilinearRectangle firstbox;

            internal TreeSplitter(FSharpOption<TwoDEdge> maybeUntilEdge, SignPostTree<Tuple<RectilinearRectangle, TNode, RectilinearRectangle>, Bare2DPoint> tree, RectilinearRectangle firstbox)
            {
                this.maybeUntilEdge = maybeUntilEdge;
                this.tree = tree;
                this.firstbox = firstbox;
            }
        }
    }
}
