/*
 * Walks a set of wall edges one at a time, tries to build a triangle on the far side of each, and
 * folds that triangle into the running triangulation state. The state is a PassFail holding three
 * edge sets: all edges, wall edges still to visit, and outer edges. wallTriangleGenerator checks
 * that the state is a Pass with wall edges left, then hands it to ProcessEdgeCollections. Each
 * step returns an option of a pair: the value produced by this step and the state for the next
 * step, so a null (None) return ends the walk. A Fail carrying the offending edge ends it one step
 * later, because wallTriangleGenerator returns null for any Fail state.
 */
using static MathsLib.DataStructures.SignPostTrees;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PointsLib.Expressions;
using static PointsLib.PlanarGeometry;
using System;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.LanguagePrimitives.HashCompare;
using static Microsoft.FSharp.Core.Operators;
using static Microsoft.FSharp.Core.OptionModule;
using static PointsLib.Circumcircles;
using InTriangles = Microsoft.FSharp.Collections.FSharpSet<PointsLib.Triangle2DRecord>;
using QueueListEdges = Microsoft.FSharp.Collections.FSharpList<PointsLib.TwoDEdge>;
using SetQueue = System.Tuple<Microsoft.FSharp.Collections.FSharpSet<PointsLib.TwoDEdge>, PointsLib.Expressions.PassFail<System.Tuple<Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>>, PointsLib.TwoDEdge>>;
using TreeNode = MathsLib.DataStructures.SignPostTrees.SignPostNode<System.Tuple<PointsLib.Circumcircles.RectilinearRectangle, PointsLib.Expressions.PassFail<System.Tuple<Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>>, PointsLib.TwoDEdge>, PointsLib.Circumcircles.RectilinearRectangle>, PointsLib.PlanarGeometry.Bare2DPoint>;
using TreeType = MathsLib.DataStructures.SignPostTrees.SignPostTree<System.Tuple<PointsLib.Circumcircles.RectilinearRectangle, PointsLib.Expressions.PassFail<System.Tuple<Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>, Microsoft.FSharp.Collections.FSharpSet<PointsLib.Circumcircles.TriangulationEdge>>, PointsLib.TwoDEdge>, PointsLib.Circumcircles.RectilinearRectangle>, PointsLib.PlanarGeometry.Bare2DPoint>;

namespace PointsLib.Triangulations
{
    internal static partial class DelauneyGrapher
    {
        /// <summary>
        /// Takes the smallest wall edge, reversed, and asks tryMakeTriangle to find a triangle on
        /// it through the tree. Precondition: edgeCollectionsPassFail must be a Pass with a
        /// non-empty wall edge set, as wallTriangleGenerator checks; otherwise the cast or
        /// MinElement throws. The first item of the returned pair is Pass(edges, triangles, outer
        /// edges) or Fail(edge). The second item is the next state paired with the triangle set.
        /// The unit parameter is not read.
        /// </summary>
        internal static FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>> ProcessEdgeCollections<b, a>(FSharpOption<TwoDEdge> maybeUntilEdge, SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> tree, RectilinearRectangle firstbox, InTriangles triangles, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b> edgeCollectionsPassFail, Unit unit)
        {
            // Unconditional downcast: a Fail here throws InvalidCastException, so callers must
            // filter out Fail first.
            PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass passed = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass)edgeCollectionsPassFail;
            FSharpSet<TriangulationEdge> wallEdges = passed.item.Item2;
            FSharpSet<TriangulationEdge> outerEdges = passed.item.Item3;
            FSharpSet<TriangulationEdge> edgeSet = passed.item.Item1;
            // MinElement uses the set's comparison order on TriangulationEdge, so wall edges are
            // taken smallest first, and it throws on an empty set. For wall edges {e1 < e2}, this
            // call handles e1 and leaves e2 for a later step unless processTriangle changes the
            // set.
            TriangulationEdge minedge = SetModule.MinElement(wallEdges);
            TwoDEdge minTwoDEdge = asEdge(minedge);
            // The edge is flipped end-to-start before the search, so the triangle is sought on the
            // side opposite the edge's stored direction.
            FSharpOption<Triangle2DRecord> maybeTriangle = tryMakeTriangle<a>(tree, new TwoDEdge(minTwoDEdge.end, minTwoDEdge.start));
            // No triangle: the edge is dropped from the wall set and nothing else changes, so this
            // step emits the unchanged edges and triangles as a Pass and the next step moves on to
            // the next smallest wall edge.
            if (maybeTriangle == null)
            {
                return FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>>.Some(new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>(edgeSet, triangles, outerEdges)), new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>(edgeSet, SetModule.Remove(minedge,
                wallEdges), outerEdges)), triangles)));
            }
            // Stop condition: when an until-edge is given and matches the found triangle, both the
            // emitted value and the next state become Fail(min edge). Triangles are left
            // unchanged, and the walk ends at the following call.
            if (EdgeMatchesTriangle(maybeUntilEdge, maybeTriangle))
            {
                return FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>>.Some(new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewFail(asEdge(minedge)), new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewFail(asEdge(minedge)), triangles)));
            }
            if (maybeTriangle != null)
            {
                // The found triangle goes to processTriangle with the full, unaltered wall edge
                // set. Removing the min edge or adding new wall edges is left to the state that
                // processTriangle returns.
                Triangle2DRecord triangle = maybeTriangle.Value;
                Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>> processed = processTriangle(firstbox, triangle, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new
                Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>(edgeSet, wallEdges, outerEdges)), triangles);
                FSharpSet<Triangle2DRecord> updatedTriangles = processed.Item2;
                PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge> result = processed.Item1;
                // A Fail from processTriangle is forwarded as Fail in both slots, but paired with
                // updatedTriangles, so triangles it added before failing stay in the state.
                if (result as PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<
                    TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Fail != null)
                {
                    PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Fail failed = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Fail)result;
                    TwoDEdge failedEdge = failed.item;
                    return FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>>.Some(new Tuple<PassFail<Tuple<FSharpSet<
                        TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewFail(failedEdge), new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewFail(failedEdge), updatedTriangles)));
                }
                // On Pass, the emitted value swaps the wall edge set for the updated triangle set.
                // The next state reuses processTriangle's result as is, keeping its wall edges for
                // the following step.
                PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Pass passedResult = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>.Pass)result;
                FSharpSet<TriangulationEdge> resultOuterEdges = passedResult.item.Item3;
                FSharpSet<TriangulationEdge> resultEdgeSet = passedResult.item.Item1;
                return FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>>.Some(new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>(PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>.NewPass(new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>(resultEdgeSet, updatedTriangles, resultOuterEdges)), new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<
                    TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(result, updatedTriangles)));
            }
            throw new MatchFailureException("D:\\Analysis\\Source\\FSharpLibraries\\PointsFSharp\\DelauneyGrapher.fs", 372, 18);
        }
        /// <summary>
        /// True only when maybeUntilEdge is Some and the TriangleEdgeMatcher built from maybetri
        /// yields Some(true) for it. A None until-edge makes Bind return None, so the result is
        /// false, and Some(false) also gives false.
        /// </summary>
        internal static bool EdgeMatchesTriangle<c>(FSharpOption<TwoDEdge> maybeUntilEdge, FSharpOption<c> maybetri) where c : I2DTriangle
        {
            return GenericEqualityIntrinsic(Bind(new TriangleEdgeMatcher<c>(maybetri), maybeUntilEdge), FSharpOption<bool>.Some(true));
        }
        /// <summary>
        /// Linear search through an F# list using F# structural equality (GenericEqualityIntrinsic)
        /// rather than reference equality; returns false for an empty list.
        /// </summary>
        internal static bool ContainsItem<a>(a e, FSharpList<a> xs)
        {
            // The empty list node has a null tail, so the loop stops right after the last real
            // element. For example, for [1; 2] it checks 1, then 2, then stops at the empty node.
            while (xs.TailOrNull != null)
            {
                FSharpList<a> tail = xs.TailOrNull;
                a head = xs.HeadOrDefault;
                if (GenericEqualityIntrinsic(e, head))
                {
                    return true;
                }
                xs = tail;
            }
            return false;
        }
        /// <summary>
        /// Step function for the wall edge walk. It returns null when the state is Fail or the wall
        /// edge set is empty; otherwise it returns one step from ProcessEdgeCollections. Feeding
        /// the returned next state back in repeats this until null. Example with two wall edges, no
        /// triangles found and no until-edge: step 1 drops the first edge, step 2 drops the second,
        /// and step 3 sees an empty wall set and returns null.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 2 })]
        internal static FSharpOption<Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<Triangle2DRecord>, FSharpSet<TriangulationEdge>>, TwoDEdge>, Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>>> wallTriangleGenerator<a, b>(FSharpOption<TwoDEdge> maybeUntilEdge, SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> tree, RectilinearRectangle firstbox, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b> edgeCollectionsPassFail, InTriangles
            triangles)
        {
            if (edgeCollectionsPassFail as PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass != null)
            {
                PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass passed = (PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass)edgeCollectionsPassFail;
                // An empty wall set means nothing is left to visit, and returning here also keeps
                // MinElement in ProcessEdgeCollections from throwing.
                if (SetModule.IsEmpty(passed.item.Item2))
                {
                    return null;
                }
            }
            if (edgeCollectionsPassFail as PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, b>.Pass != null)
            {
                // Only reached with a Pass whose wall set is non-empty, which meets
                // ProcessEdgeCollections' preconditions. The null argument is the F# unit value.
                return ProcessEdgeCollections<b, a>(maybeUntilEdge, tree, firstbox, triangles, edgeCollectionsPassFail, null);
            }
            // A Fail state yields null, so a Fail emitted by the previous step ends the walk.
            return null;
        }
    }
}
