/*
 * Splits a signpost tree of rectangles into a binary tree whose nodes hold PassFail results: a set
 * of triangles on success, or an edge on failure. tryMakeTreeOfWalls starts a BinaryTrees.unfold
 * from the whole tree, a one-edge set built from a clockwise starting edge, and depth 0.
 * SplitWallTree shapes a single node's split. It partitions the incoming edges against the node's
 * rectangle, runs a TreeSplitter unfold when outgoing edges exist, and hands the resulting edge
 * sets to the left and right subtrees at the next depth. union and add combine PassFail-wrapped
 * sets, and a Fail takes precedence over a Pass.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using MathsLib.DataStructures;
using static MathsLib.DataStructures.SignPostTrees;
using static PointsLib.PlanarGeometry;
using static PointsLib.Circumcircles;
using static PointsLib.Triangles;
using static MathsLib.DataStructures.BinaryTrees;
using PointsLib.Expressions;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;


namespace PointsLib.Triangulations
{
    static partial class DelauneyGrapher
    {
        /// <summary>
        /// Builds one node's split as three parts: the left child with the edges it inherits and
        /// depth + 1, a middle PassFail of the triangles finished at this node, and the right child
        /// likewise. The type a is the signpost's middle item and is carried through untouched.
        /// maybeSignpost must be Some.
        /// </summary>
        internal static HowToSplit<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>> SplitWallTree<a>(FSharpOption<TwoDEdge> maybeUntilEdge, SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> tree, FSharpSet<TriangulationEdge> incomingEdges, int depth, SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> leftchild, SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> rightchild, FSharpOption<Tuple<RectilinearRectangle, a, RectilinearRectangle>> maybeSignpost, Unit unit)
        {
            // maybeSignpost must be Some; reading Value on None throws.
            RectilinearRectangle partitionRectangle = maybeSignpost.Value.Item1;

            // partition sorts incomingEdges against the rectangle into three sets, read below as
            // incoming (Item1), outgoing (Item2) and residual (Item3).
            Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> partitioned = partition(partitionRectangle, incomingEdges);

            FSharpSet<TriangulationEdge> outgoingTriangulationEdges = partitioned.Item2;
              
            FSharpSet<TriangulationEdge> residualEdges = partitioned.Item3;

            FSharpSet<TriangulationEdge> incomingTriangulationEdges = partitioned.Item1;
              
            PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge> stepResult;

            // With no outgoing edges nothing is triangulated here. The step passes with an empty
            // triangle set, and the incoming and residual edges go unchanged to the left and right
            // children.
            if (outgoingTriangulationEdges.Equals(SetModule.Empty<TriangulationEdge>()))
            {
                stepResult = PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>(incomingTriangulationEdges, SetModule.Empty<Triangle2DRecord>(), residualEdges));
            }
            else
            {
                // Unfolds TreeSplitter from the state (Pass(incoming, outgoing, residual), no
                // triangles) and keeps only the final value. That value is either Pass(left edges,
                // triangles, right edges) or a Fail carrying an edge. SeqModule.Last throws if the
                // unfold yields nothing.
                stepResult = SeqModule.Last<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>>(SeqModule.Unfold<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>>(new TreeSplitter<a>(maybeUntilEdge, tree, partitionRectangle), new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>(incomingTriangulationEdges, outgoingTriangulationEdges, residualEdges)), SetModule.Empty<Triangle2DRecord>())));
            }

            
            Tuple<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>, Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>> split;
            // On Fail the edge is passed up as the middle Fail. Both children are still produced
            // at depth + 1, but they start with empty edge sets.
            if (stepResult is PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Fail)
            {
                var failure = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Fail)stepResult;
                TwoDEdge untilEdge = failure.item;
                split = new Tuple<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>, Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>>(new Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>(leftchild, SetModule.Empty<TriangulationEdge>(), depth + 1), PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.NewFail(untilEdge), new Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>(rightchild, SetModule.Empty<TriangulationEdge>(), depth + 1));
            }
            else
            {
                // On Pass, Item1 goes to the left child, Item2 becomes the middle Pass, and Item3
                // goes to the right child. When outgoing was empty these are exactly the incoming
                // and residual sets.
                var passTriple = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Pass)stepResult;
                var triangleSet = passTriple.item.Item2;
                var rightEdges = passTriple.item.Item3;
                var leftEdges = passTriple.item.Item1;

                split = new Tuple<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>, Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>>(new Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>(leftchild, leftEdges, depth + 1), PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.NewPass(triangleSet), new Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>(rightchild, rightEdges, depth + 1));
            }
                                                                                    

            // The three parts are the same on either branch; only the HowToSplit case differs. For
            // example, depth 0 gives Serial and depth -1 gives Parallel.
            if (!(depth < 0))
            {
                return HowToSplit<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>>.NewSerial(split.Item1, split.Item2, split.Item3);
            }
            else
            {
                return HowToSplit<Tuple<SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>>.NewParallel(split.Item1, split.Item2, split.Item3);
            }

        }

        /// <summary>   generates a non-uniform dycotomic binary tree of PassFails.  The unfold at a particular node divides that node's signpost tree into
        ///             three parts, and splits the node in two. One of the these parts will finalize the triangles in its direction, these 
        ///             are returned as a new pass; while the left sign post tree and right trees go into the left and right sub nodes.
        ///     </summary>
        ///   
        /// <param name="maybeUntilEdge">   Edge to work from.  If this is None,
        ///                             then it will go until it has passed a rectangle with three vertices to make a starting edge
        ///                             from those three vertices. </param>
        /// <param name="signpostTree"> The sign post tree to unfold. </param>
        ///
        /// <returns>   An unfolded instance of Binary Tree of PassFail Triangles, labelled with Edges. </returns>

        internal static BinaryTree<PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>> tryMakeTreeOfWalls
        (
            FSharpOption<TwoDEdge> maybeUntilEdge,
            SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> signpostTree
        )
        {
            /* Make a Clockwise starting edge giving the signpost tree */

            TwoDEdge startEdge = DelauneyGrapher.makeClockwiseStartingEdge(signpostTree);

                             
            // The unfold begins with a singleton set holding the start edge wrapped as a Generic
            // triangulation edge.
            FSharpSet <TriangulationEdge> incoming =
                new FSharpSet<TriangulationEdge>
                    (
                    new FSharpList<TriangulationEdge>
                        (TriangulationEdge.NewGeneric(startEdge),
                        FSharpList<TriangulationEdge>.Empty
                        )
                    );

            // The seed keeps maybeUntilEdge and maps each (tree, edge set, depth) state to a
            // HowToSplit that labels the node and gives its two child states.
            FSharpFunc
            <
            Tuple
                <SignPostTree
                <Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>,
                FSharpSet<TriangulationEdge>,
                int
                >,
            HowToSplit
                <Tuple
                    <SignPostTree
                    <Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>,
                    FSharpSet<TriangulationEdge>,
                    int
                    >,
                PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>
                >
            > seed = new WallTreeUnfolder(maybeUntilEdge);

            // The root state pairs the whole signpost tree with the starting edge set at depth 0.
            return BinaryTrees.unfold (seed, new Tuple<SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>, FSharpSet<TriangulationEdge>, int>(signpostTree, incoming, 0));

        }


        /// <summary>
        /// Merges two PassFail sets. Two Passes give the union of their sets; otherwise the result
        /// is the first Fail found, checking pfSet1 before pfSet2.
        /// </summary>
        internal static PassFail<FSharpSet<a>, b>
            union<a, b>
                (
                PassFail<FSharpSet<a>, b> pfSet1,
                PassFail<FSharpSet<a>, b> pfSet2
                )
        {
            b untilEdge ;

            // pfSet1's Fail wins even when pfSet2 also fails. For example, Fail e1 with Fail e2
            // gives Fail e1, and Pass {A} with Fail e2 gives Fail e2.
            if (pfSet1 is PassFail<FSharpSet<a>, b>.Fail)
            {
                untilEdge = ((PassFail<FSharpSet<a>, b>.Fail)pfSet1).item;

            }
            else if (pfSet2 is PassFail<FSharpSet<a>, b>.Fail)
            {
                untilEdge = ((PassFail<FSharpSet<a>, b>.Fail)pfSet2).item;
            }
            else
            {
                PassFail<FSharpSet<a>, b>.Pass second = (PassFail<FSharpSet<a>, b>.Pass)pfSet2;

                FSharpSet<a> set2 = second.item;
                PassFail<FSharpSet<a>, b>.Pass first = (PassFail<FSharpSet<a>, b>.Pass)pfSet1;

                FSharpSet<a> set1 = first.item;

                // On FSharpSet, + is set union, so shared elements appear once: Pass {A, B} with
                // Pass {B, C} gives Pass {A, B, C}.
                return PassFail<FSharpSet<a>, b>.NewPass(set1 + set2);


            }

            // This is reached only from the two Fail branches, because the both-Pass branch has
            // already returned.
            return PassFail<FSharpSet<a>, b>.NewFail(untilEdge);


        }

       
        internal static PassFail<FSharpSet<a>, b>
            add<a, b>
            (
             a element,
            PassFail<FSharpSet<a>, b> pfSet
            )

        {
            // Delegates to passfail.Bind with an AddElementBinder holding element, so the result's
            // shape depends on how Bind treats pfSet.
            return passfail.Bind<FSharpSet<a>, b, FSharpSet<a>>(pfSet, new AddElementBinder<a, b>(element));

        }
    }
}
