/*
 * Orders Size and MinMax values field by field and tests MinMax equality in a NaN-aware way. It
 * also supplies octree routines together with the F# function objects (FSharpFunc subclasses) that
 * carry their captured arguments. The descent routines follow Tree nodes toward a position and
 * stop at the first non-Tree node or absent child. The collection routines walk the tree
 * depth-first with a bounds predicate, pruning subtrees that fail it and prepending each passing
 * non-Tree node to an immutable F# list; CollectIntersectingNodes and the CollectMatchingNodes
 * fold step call one another to do this. The find, collect and filter routines come in parallel
 * variants (Alt, B, C), and each variant's closures call back only into that variant's static
 * methods. No state is shared beyond per-TPoint singleton instances and the fields each closure
 * captures when it is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PointsLib.DataStructures.FSharpOctree;

namespace PointsLib.Closures
{
    internal static partial class OctreeFunctions
    {
        /// <summary>
        /// Orders two doubles as -1, 0 or 1. For example, (1.5, 2.0) returns -1 at the first test.
        /// The three direct tests cover every pair of ordinary numbers, including 0.0 against -0.0,
        /// which == treats as equal.
        /// </summary>
        private static int CompareDoubles(IComparer comparer, double first, double second)
        {
            if (first < second) return -1;
            if (first > second) return 1;
            if (first == second) return 0;
            // Reached only when one or both values are NaN, because every other pair satisfies one
            // of the three tests above. The outcome is left to the F# generic comparison with the
            // supplied comparer, so how NaN is ordered depends on that comparer.
            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic(comparer, first, second);
        }

        /// <summary>
        /// Equality that, unlike ==, treats NaN as equal to NaN. (NaN, NaN) returns true at the
        /// second test, (NaN, 1.0) returns false there, and (1.0, 2.0) falls through to false.
        /// </summary>
        private static bool EqualDoubles(double first, double second)
        {
            if (first == second) return true;
            // Reached only when first is NaN, since first != first holds for NaN alone. The result
            // is then true exactly when second is also NaN.
            if (first != first) return second != second;
            return false;
        }

        /// <summary>
        /// Lexicographic order of two Size values using the F# generic comparer. The unit argument
        /// is not read, and null is passed on as the unit value.
        /// </summary>
        internal static int CompareSizes(Size @this, Size obj, Unit unit)
        {
            return CompareSizesWithComparer(LanguagePrimitives.GenericComparer, @this, obj, null);
        }

        /// <summary>
        /// Compares x, then y, then z, and returns at the first axis that differs. For example,
        /// (1,5,0) against (1,2,9) ties on x and returns 1 at y without reading z.
        /// </summary>
        internal static int CompareSizesWithComparer(IComparer comp, Size @this, Size obj, Unit unit)
        {
            int result = CompareDoubles(comp, @this.x, obj.x);
            if (result != 0) return result;
            result = CompareDoubles(comp, @this.y, obj.y);
            if (result != 0) return result;
            return CompareDoubles(comp, @this.z, obj.z);
        }

        /// <summary>
        /// n must already hold the result of the xMin comparison of the two values. The generic
        /// comparer is supplied here, and the rest of the ordering is done by
        /// CompareMinMaxWithComparer.
        /// </summary>
        internal static int CompareMinMax(MinMax @this, MinMax obj, int n, Unit unit)
        {
            return CompareMinMaxWithComparer(LanguagePrimitives.GenericComparer, @this, obj, n, null);
        }

        /// <summary>
        /// Compares only yMax, zMin and zMax, using the generic comparer. xMin, xMax and yMin are
        /// never read on this path.
        /// </summary>
        internal static int CompareMinMaxRange(MinMax @this, MinMax obj, Unit unit)
        {
            return CompareMinMaxRangeWithComparer(LanguagePrimitives.GenericComparer, @this, obj, null);
        }

        /// <summary>
        /// n is the result of the xMin comparison: a non-zero n is returned as it is, before any
        /// field is read. Zero falls through to the field comparison.
        /// </summary>
        internal static int CompareMinMaxWithComparer(IComparer comp, MinMax @this, MinMax obj, int n, Unit unit)
        {
            if (n != 0) return n;
            // After xMin (carried in n) the order continues with xMax, then yMin, and hands the
            // last three fields on. The full field order is therefore xMin, xMax, yMin, yMax,
            // zMin, zMax.
            int result = CompareDoubles(comp, @this.xMax, obj.xMax);
            if (result != 0) return result;
            result = CompareDoubles(comp, @this.yMin, obj.yMin);
            if (result != 0) return result;
            return CompareMinMaxRangeWithComparer(comp, @this, obj, null);
        }

        internal static int CompareMinMaxRangeWithComparer(IComparer comp, MinMax @this, MinMax obj, Unit unit)
        {
            // Tail of the MinMax ordering: yMax, then zMin, then zMax. Each is decided by
            // CompareDoubles, so NaN fields fall through to the comparer.
            int result = CompareDoubles(comp, @this.yMax, obj.yMax);
            if (result != 0) return result;
            result = CompareDoubles(comp, @this.zMin, obj.zMin);
            if (result != 0) return result;
            return CompareDoubles(comp, @this.zMax, obj.zMax);
        }

        /// <summary>
        /// Field-by-field equality of all six bounds using EqualDoubles, so two boxes whose
        /// matching fields are both NaN count as equal. The &amp;&amp; chain stops at the first
        /// field that differs.
        /// </summary>
        internal static bool MinMaxEquals(MinMax @this, MinMax obj, Unit unit)
        {
            return EqualDoubles(@this.xMin, obj.xMin)
                && EqualDoubles(@this.xMax, obj.xMax)
                && EqualDoubles(@this.yMin, obj.yMin)
                && EqualDoubles(@this.yMax, obj.yMax)
                && EqualDoubles(@this.zMin, obj.zMin)
                && EqualDoubles(@this.zMax, obj.zMax);
        }

        /// <summary>
        /// Descends from oNode toward pos. A node whose nodeType is the Tree case is handed, with
        /// its TreeNode payload, to FindContainingNodeInTree; any other case is itself the answer.
        /// FindContainingNodeOption calls back here with a present child, which forms the recursive
        /// step.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNode<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode) where TPoint : I3DCoordinate
        {
            // The as-cast yields null for any case other than Tree, which leads to the early
            // return of oNode below.
            NodeType<TPoint>.Tree tree = oNode.nodeType as NodeType<TPoint>.Tree;
            if (tree != null)
            {
                return FindContainingNodeInTree(pos, oNode, tree.item);
            }
            return oNode;
        }

        /// <summary>
        /// Builds a box-overlap predicate suited to be passed as func to CollectIntersectingNodes.
        /// The six limits are doubles, so they are copied at this point and later changes to the
        /// caller's variables do not affect the predicate.
        /// </summary>
        internal static FSharpFunc<OctreeNode<TPoint>, bool> MakeBoundsPredicate<TPoint>(double minX, double maxX, double minY, double maxY, double minZ, double maxZ) where TPoint : I3DCoordinate
        {
            return new IntersectsBoundsPredicate<TPoint>(minX, maxX, minY, maxY, minZ, maxZ);
        }

        /// <summary>
        /// Lazily selects the points in lNode.contents whose SqDistanceToPoint value from pt is
        /// strictly below dist * dist. Nothing is evaluated until the result is enumerated, and
        /// each enumeration runs the filter again. With dist = 2, a point scoring exactly 4 is
        /// excluded. A negative dist acts like its absolute value because only its square is used.
        /// </summary>
        internal static IEnumerable<TPoint> PointsWithinDistance<TPoint>(I3DCoordinate pt, double dist, LeafNode<TPoint> lNode) where TPoint : I3DCoordinate
        {
            return SeqModule.Filter(new WithinDistanceFilter<TPoint>(pt, dist), lNode.contents);
        }

        /// <summary>
        /// Depth-first collection. A node failing func prunes its whole subtree and leaves results
        /// unchanged. A passing Tree node is not added itself, but its children are searched. A
        /// passing node of any other case is prepended. Because Cons prepends, the returned list
        /// holds the found nodes in reverse of the order they were reached.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectIntersectingNodes<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, OctreeNode<TPoint> node) where TPoint : I3DCoordinate
        {
            if (func.Invoke(node))
            {
                // Tree nodes are expanded rather than collected, so only non-Tree nodes ever reach
                // the list.
                NodeType<TPoint>.Tree tree = node.nodeType as NodeType<TPoint>.Tree;
                if (tree != null)
                {
                    return CollectNodesInTree(func, results, tree.item);
                }
                return FSharpList<OctreeNode<TPoint>>.Cons(node, results);
            }
            return results;
        }

        /// <summary>
        /// child is an F# option, so null stands for None. In that case the search stops at oNode.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeOption<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, FSharpOption<OctreeNode<TPoint>> child) where TPoint : I3DCoordinate
        {
            if (child == null)
            {
                return oNode;
            }
            return FindContainingNode(pos, child.Value);
        }

        /// <summary>
        /// Visits the daughter nodes in array order, skips absent ones, and threads the accumulated
        /// list through each child's search. For children [A, None, B], the fold computes
        /// CollectIntersectingNodes(func, CollectIntersectingNodes(func, results, A), B). B's
        /// matches therefore end up ahead of A's in the list.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectNodesInTree<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate
        {
            // Choose with an identity function keeps the payload of each Some and drops each None
            // (null), so the fold never sees an absent child.
            OctreeNode<TPoint>[] children = ArrayModule.Choose(IdentityOptionFunc<TPoint>.Instance, tNode.daughterNodes);
            // CollectMatchingNodes calls CollectIntersectingNodes for each child, which calls back
            // into this method for Tree children. This mutual recursion is the whole tree walk,
            // and it goes as deep as the tree does.
            return ArrayModule.Fold(new CollectMatchingNodes<TPoint>(func), results, children);
        }

        /// <summary>
        /// Same descent shape as FindContainingNode, but Tree nodes are routed to
        /// FindContainingNodeAltInTree. This keeps the Alt recursion within its own family of
        /// methods.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeAlt<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode) where TPoint : I3DCoordinate
        {
            NodeType<TPoint>.Tree tree = oNode.nodeType as NodeType<TPoint>.Tree;
            if (tree != null)
            {
                return FindContainingNodeAltInTree(pos, oNode, tree.item);
            }
            return oNode;
        }

        /// <summary>
        /// Alt counterpart of FindContainingNodeOption. A null option (None) stops the descent at
        /// oNode, and a present child restarts FindContainingNodeAlt from that child.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeAltOption<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, FSharpOption<OctreeNode<TPoint>> child) where TPoint : I3DCoordinate
        {
            if (child == null)
            {
                return oNode;
            }
            return FindContainingNodeAlt(pos, child.Value);
        }

        /// <summary>
        /// B variant of the descent: Tree nodes go to FindContainingNodeBInTree, and any other node
        /// is returned as found.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeB<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode) where TPoint : I3DCoordinate
        {
            NodeType<TPoint>.Tree tree = oNode.nodeType as NodeType<TPoint>.Tree;
            if (tree != null)
            {
                return FindContainingNodeBInTree(pos, oNode, tree.item);
            }
            return oNode;
        }

        /// <summary>
        /// Stops at oNode when child is None (null); otherwise the B descent continues from the
        /// child's value.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeBOption<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, FSharpOption<OctreeNode<TPoint>> child) where TPoint : I3DCoordinate
        {
            if (child == null)
            {
                return oNode;
            }
            return FindContainingNodeB(pos, child.Value);
        }

        /// <summary>
        /// C variant of the descent: Tree nodes go to FindContainingNodeCInTree, and every other
        /// case ends the search at oNode.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeC<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode) where TPoint : I3DCoordinate
        {
            NodeType<TPoint>.Tree tree = oNode.nodeType as NodeType<TPoint>.Tree;
            if (tree != null)
            {
                return FindContainingNodeCInTree(pos, oNode, tree.item);
            }
            return oNode;
        }

        /// <summary>
        /// Builds an IntersectsBoundsTest, which applies the same strict overlap test as the result
        /// of MakeBoundsPredicate. A NaN in any limit makes every node fail, because comparisons
        /// with NaN are false.
        /// </summary>
        internal static FSharpFunc<OctreeNode<TPoint>, bool> MakeBoundsPredicateAlt<TPoint>(double minX, double maxX, double minY, double maxY, double minZ, double maxZ) where TPoint : I3DCoordinate
        {
            return new IntersectsBoundsTest<TPoint>(minX, maxX, minY, maxY, minZ, maxZ);
        }

        /// <summary>
        /// Same lazy strict-radius filter as PointsWithinDistance, built on WithinDistanceSelector.
        /// An empty contents sequence yields an empty result.
        /// </summary>
        internal static IEnumerable<TPoint> PointsWithinRange<TPoint>(I3DCoordinate pt, double dist, LeafNode<TPoint> lNode) where TPoint : I3DCoordinate
        {
            return SeqModule.Filter(new WithinDistanceSelector<TPoint>(pt, dist), lNode.contents);
        }

        /// <summary>
        /// Alt version of the pruned depth-first collection. It recurses through
        /// CollectNodesInTreeAlt and CollectMatchingNodesAlt, so it follows the same pruning and
        /// reverse-order rules as CollectIntersectingNodes.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectIntersectingNodesAlt<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, OctreeNode<TPoint> node) where TPoint : I3DCoordinate
        {
            if (func.Invoke(node))
            {
                NodeType<TPoint>.Tree tree = node.nodeType as NodeType<TPoint>.Tree;
                if (tree != null)
                {
                    return CollectNodesInTreeAlt(func, results, tree.item);
                }
                return FSharpList<OctreeNode<TPoint>>.Cons(node, results);
            }
            return results;
        }

        /// <summary>
        /// C counterpart: None (null) returns oNode, and a present child continues
        /// FindContainingNodeC from it.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeCOption<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, FSharpOption<OctreeNode<TPoint>> child) where TPoint : I3DCoordinate
        {
            if (child == null)
            {
                return oNode;
            }
            return FindContainingNodeC(pos, child.Value);
        }

        /// <summary>
        /// Drops absent daughter nodes, then folds the remaining children left to right through
        /// CollectIntersectingNodesAlt, threading the accumulated list.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectNodesInTreeAlt<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate
        {
            OctreeNode<TPoint>[] children = ArrayModule.Choose(IdentityOptionFuncAlt<TPoint>.Instance, tNode.daughterNodes);
            return ArrayModule.Fold(new CollectMatchingNodesAlt<TPoint>(func), results, children);
        }

        /// <summary>
        /// B factory for the box-overlap test. The returned IntersectsBoundsCheck keeps its own
        /// copy of the six limits.
        /// </summary>
        internal static FSharpFunc<OctreeNode<TPoint>, bool> MakeBoundsPredicateB<TPoint>(double minX, double maxX, double minY, double maxY, double minZ, double maxZ) where TPoint : I3DCoordinate
        {
            return new IntersectsBoundsCheck<TPoint>(minX, maxX, minY, maxY, minZ, maxZ);
        }

        /// <summary>
        /// Lazy filter of lNode.contents by WithinRangeFilter. A point passes when its
        /// SqDistanceToPoint value from pt is below range * range, so with range = 3 a value of
        /// 8.99 passes and 9 does not.
        /// </summary>
        internal static IEnumerable<TPoint> PointsWithinRangeAlt<TPoint>(I3DCoordinate pt, double range, LeafNode<TPoint> lNode) where TPoint : I3DCoordinate
        {
            return SeqModule.Filter(new WithinRangeFilter<TPoint>(pt, range), lNode.contents);
        }

        /// <summary>
        /// B version of the pruned depth-first collection, recursing through CollectNodesInTreeB
        /// and CollectMatchingNodesB. Starting with an empty results list returns just the matches,
        /// in reverse order of discovery.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectIntersectingNodesB<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, OctreeNode<TPoint> node) where TPoint : I3DCoordinate
        {
            if (func.Invoke(node))
            {
                NodeType<TPoint>.Tree tree = node.nodeType as NodeType<TPoint>.Tree;
                if (tree != null)
                {
                    return CollectNodesInTreeB(func, results, tree.item);
                }
                return FSharpList<OctreeNode<TPoint>>.Cons(node, results);
            }
            return results;
        }

        /// <summary>
        /// Removes None daughter nodes, then folds the present ones in array order through
        /// CollectIntersectingNodesB.
        /// </summary>
        internal static FSharpList<OctreeNode<TPoint>> CollectNodesInTreeB<TPoint>(FSharpFunc<OctreeNode<TPoint>, bool> func, FSharpList<OctreeNode<TPoint>> results, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate
        {
            OctreeNode<TPoint>[] children = ArrayModule.Choose(IdentityOptionFuncB<TPoint>.Instance, tNode.daughterNodes);
            return ArrayModule.Fold(new CollectMatchingNodesB<TPoint>(func), results, children);
        }

        /// <summary>
        /// Singleton two-argument closure over FindContainingNode. As an OptimizedClosures function
        /// it can take both arguments in one call. Applying it to pos alone gives a partial
        /// application that waits for the node.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeFunc<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// There is one instance per TPoint, since each closed generic type has its own static
            /// field.
            /// </summary>
            internal static readonly ContainingNodeFunc<TPoint> Instance = new ContainingNodeFunc<TPoint>();

            internal ContainingNodeFunc()
            {
            }

            public override OctreeNode<TPoint> Invoke(I3DCoordinate pos, OctreeNode<TPoint> oNode)
            {
                return FindContainingNode(pos, oNode);
            }
        }

        [Serializable]
        internal sealed class ContainingNodeFactory
        {
            internal static readonly ContainingNodeFactory Instance = new ContainingNodeFactory();

            public ContainingNodeFactory()
            {
            }

            /// <summary>
            /// Returns the per-TPoint singleton typed as a curried function, so callers can supply
            /// the position first and the node later.
            /// </summary>
            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> DirectInvoke<TPoint>() where TPoint : I3DCoordinate
            {
                return ContainingNodeFunc<TPoint>.Instance;
            }
        }

        /// <summary>
        /// Forwards each call to Inner unchanged, giving the partially applied function a concrete
        /// FSharpFunc type.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeWrapper<TPoint> : FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Inner;

            internal ContainingNodeWrapper(FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<TPoint> Invoke(OctreeNode<TPoint> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Curried entry point. Applying a position casts the stored object to
        /// ContainingNodeFactory, fetches the two-argument closure for TPoint, applies pos, and
        /// wraps the result. The later node argument then completes a FindContainingNode call.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeCurry<TPoint> : FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Held as object and cast on each Invoke. An object of any other type makes that cast
            /// throw InvalidCastException.
            /// </summary>
            public object internalFindNodeContaining;

            internal ContainingNodeCurry(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Invoke(I3DCoordinate pos)
            {
                FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner = ((ContainingNodeFactory)internalFindNodeContaining).DirectInvoke<TPoint>().Invoke(pos);
                return new ContainingNodeWrapper<TPoint>(inner);
            }
        }

        /// <summary>
        /// Maps a point to its SqDistanceToPoint value measured from the captured pt.
        /// </summary>
        [Serializable]
        internal sealed class SquaredDistanceFunc<TPoint> : FSharpFunc<TPoint, double> where TPoint : I3DCoordinate
        {
            public I3DCoordinate pt;

            internal SquaredDistanceFunc(I3DCoordinate pt)
            {
                this.pt = pt;
            }

            public override double Invoke(TPoint point)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(pt, point);
            }
        }

        /// <summary>
        /// Predicate that is true when a point's SqDistanceToPoint value from Center is strictly
        /// below dist * dist. Squaring removes the sign of dist, and with dist = 0 only a negative
        /// value could pass.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistancePredicate<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double dist;

            internal WithinDistancePredicate(I3DCoordinate center, double dist)
            {
                this.Center = center;
                this.dist = dist;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Box-overlap predicate over a node's bounds using open intervals. On each axis, the
        /// node's min must be below the query max and the node's max must be above the query min.
        /// </summary>
        [Serializable]
        internal sealed class IntersectsBoundsPredicate<TPoint> : FSharpFunc<OctreeNode<TPoint>, bool> where TPoint : I3DCoordinate
        {
            public double minX;
            public double maxX;
            public double minY;
            public double maxY;
            public double minZ;
            public double maxZ;

            internal IntersectsBoundsPredicate(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
            {
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
                this.maxZ = maxZ;
            }

            public override bool Invoke(OctreeNode<TPoint> node)
            {
                // A node with x bounds [0, 10] and query minX = 10, maxX = 20 fails because 10 >
                // 10 is false, so boxes that only touch on a face are rejected. The && chain stops
                // at the first failing comparison.
                return node.getBounds().xMin < maxX && node.getBounds().xMax > minX
                    && node.getBounds().yMin < maxY && node.getBounds().yMax > minY
                    && node.getBounds().zMin < maxZ && node.getBounds().zMax > minZ;
            }
        }

        /// <summary>
        /// Point filter for PointsWithinDistance. Center and dist are fixed at construction and
        /// compared as SqDistanceToPoint(Center, pn) &lt; dist * dist.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceFilter<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double dist;

            internal WithinDistanceFilter(I3DCoordinate center, double dist)
            {
                this.Center = center;
                this.dist = dist;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Singleton that maps a node to Octree.containedPoints for that node, in a form F#
        /// collection functions accept as an argument.
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsSelector<TPoint> : FSharpFunc<OctreeNode<TPoint>, IEnumerable<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainedPointsSelector<TPoint> Instance = new ContainedPointsSelector<TPoint>();

            internal ContainedPointsSelector()
            {
            }

            public override IEnumerable<TPoint> Invoke(OctreeNode<TPoint> oNode)
            {
                return Octree.containedPoints(oNode);
            }
        }

        /// <summary>
        /// Fold step for CollectNodesInTree. It takes the accumulated list and one child and
        /// returns the list extended by that child's matches. It captures func so every level of
        /// the walk tests with the same predicate.
        /// </summary>
        [Serializable]
        internal sealed class CollectMatchingNodes<TPoint> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<TPoint>>, OctreeNode<TPoint>, FSharpList<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, bool> func;

            internal CollectMatchingNodes(FSharpFunc<OctreeNode<TPoint>, bool> func)
            {
                this.func = func;
            }

            public override FSharpList<OctreeNode<TPoint>> Invoke(FSharpList<OctreeNode<TPoint>> res, OctreeNode<TPoint> chld)
            {
                return CollectIntersectingNodes(func, res, chld);
            }
        }

        /// <summary>
        /// Identity on options, passed to ArrayModule.Choose so each Some child is unwrapped and
        /// each None is discarded.
        /// </summary>
        [Serializable]
        internal sealed class IdentityOptionFunc<TPoint> : FSharpFunc<FSharpOption<OctreeNode<TPoint>>, FSharpOption<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            internal static readonly IdentityOptionFunc<TPoint> Instance = new IdentityOptionFunc<TPoint>();

            internal IdentityOptionFunc()
            {
            }

            public override FSharpOption<OctreeNode<TPoint>> Invoke(FSharpOption<OctreeNode<TPoint>> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Two-argument closure singleton over FindContainingNodeAlt, the Alt counterpart of
        /// ContainingNodeFunc.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeAltFunc<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainingNodeAltFunc<TPoint> Instance = new ContainingNodeAltFunc<TPoint>();

            internal ContainingNodeAltFunc()
            {
            }

            public override OctreeNode<TPoint> Invoke(I3DCoordinate pos, OctreeNode<TPoint> oNode)
            {
                return FindContainingNodeAlt(pos, oNode);
            }
        }

        [Serializable]
        internal sealed class ContainingNodeAltFactory
        {
            internal static readonly ContainingNodeAltFactory Instance = new ContainingNodeAltFactory();

            public ContainingNodeAltFactory()
            {
            }

            /// <summary>
            /// Hands out the per-TPoint ContainingNodeAltFunc singleton typed as a curried
            /// function.
            /// </summary>
            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> DirectInvoke<TPoint>() where TPoint : I3DCoordinate
            {
                return ContainingNodeAltFunc<TPoint>.Instance;
            }
        }

        /// <summary>
        /// Forwards the node argument to Inner for the Alt family.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeAltWrapper<TPoint> : FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Inner;

            internal ContainingNodeAltWrapper(FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<TPoint> Invoke(OctreeNode<TPoint> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Alt curried entry point. On a position it casts the stored object to
        /// ContainingNodeAltFactory, applies pos to the Alt closure, and wraps the partial result.
        /// A stored object of any other type makes the cast throw.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeAltCurry<TPoint> : FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal ContainingNodeAltCurry(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Invoke(I3DCoordinate pos)
            {
                FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner = ((ContainingNodeAltFactory)internalFindNodeContaining).DirectInvoke<TPoint>().Invoke(pos);
                return new ContainingNodeAltWrapper<TPoint>(inner);
            }
        }

        /// <summary>
        /// Same mapping as SquaredDistanceFunc: a point to its SqDistanceToPoint value from the
        /// captured pt.
        /// </summary>
        [Serializable]
        internal sealed class SquaredDistanceFunc2<TPoint> : FSharpFunc<TPoint, double> where TPoint : I3DCoordinate
        {
            public I3DCoordinate pt;

            internal SquaredDistanceFunc2(I3DCoordinate pt)
            {
                this.pt = pt;
            }

            public override double Invoke(TPoint point)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(pt, point);
            }
        }

        /// <summary>
        /// Radius test that passes a point when SqDistanceToPoint(Center, pn) is below Radius *
        /// Radius. For example, Radius = 1.5 admits values under 2.25.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceTestAlt<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double Radius;

            internal WithinDistanceTestAlt(I3DCoordinate center, double radius)
            {
                this.Center = center;
                this.Radius = radius;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < Radius * Radius;
            }
        }

        /// <summary>
        /// B counterpart of ContainingNodeFunc, completing a FindContainingNodeB call once both the
        /// position and the node are supplied.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeBFunc<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainingNodeBFunc<TPoint> Instance = new ContainingNodeBFunc<TPoint>();

            internal ContainingNodeBFunc()
            {
            }

            public override OctreeNode<TPoint> Invoke(I3DCoordinate pos, OctreeNode<TPoint> oNode)
            {
                return FindContainingNodeB(pos, oNode);
            }
        }

        [Serializable]
        internal sealed class ContainingNodeBFactory
        {
            internal static readonly ContainingNodeBFactory Instance = new ContainingNodeBFactory();

            public ContainingNodeBFactory()
            {
            }

            /// <summary>
            /// Returns the per-TPoint ContainingNodeBFunc singleton typed as a curried function.
            /// </summary>
            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> DirectInvoke<TPoint>() where TPoint : I3DCoordinate
            {
                return ContainingNodeBFunc<TPoint>.Instance;
            }
        }

        /// <summary>
        /// Forwards the node argument to the wrapped partial application of the B closure.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeBWrapper<TPoint> : FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Inner;

            internal ContainingNodeBWrapper(FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<TPoint> Invoke(OctreeNode<TPoint> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// The stored object must be a ContainingNodeBFactory, or the cast below throws.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeBCurry<TPoint> : FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal ContainingNodeBCurry(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Invoke(I3DCoordinate pos)
            {
                // Each call applies pos afresh and allocates a new wrapper, so one curry instance
                // can serve many positions.
                FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner = ((ContainingNodeBFactory)internalFindNodeContaining).DirectInvoke<TPoint>().Invoke(pos);
                return new ContainingNodeBWrapper<TPoint>(inner);
            }
        }

        /// <summary>
        /// Same strict radius test as WithinDistanceTestAlt. A NaN Radius rejects every point
        /// because comparisons with NaN are false.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceTestB<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double Radius;

            internal WithinDistanceTestB(I3DCoordinate center, double radius)
            {
                this.Center = center;
                this.Radius = radius;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < Radius * Radius;
            }
        }

        /// <summary>
        /// C counterpart of ContainingNodeFunc, running FindContainingNodeC when both arguments
        /// arrive.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeCFunc<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainingNodeCFunc<TPoint> Instance = new ContainingNodeCFunc<TPoint>();

            internal ContainingNodeCFunc()
            {
            }

            public override OctreeNode<TPoint> Invoke(I3DCoordinate pos, OctreeNode<TPoint> oNode)
            {
                return FindContainingNodeC(pos, oNode);
            }
        }

        [Serializable]
        internal sealed class ContainingNodeCFactory
        {
            internal static readonly ContainingNodeCFactory Instance = new ContainingNodeCFactory();

            public ContainingNodeCFactory()
            {
            }

            /// <summary>
            /// Yields the per-TPoint ContainingNodeCFunc singleton typed as a curried function.
            /// </summary>
            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> DirectInvoke<TPoint>() where TPoint : I3DCoordinate
            {
                return ContainingNodeCFunc<TPoint>.Instance;
            }
        }

        /// <summary>
        /// Forwards to the wrapped partial application from the C closure.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeCWrapper<TPoint> : FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Inner;

            internal ContainingNodeCWrapper(FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<TPoint> Invoke(OctreeNode<TPoint> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// The stored object must be a ContainingNodeCFactory, or the cast below throws.
        /// </summary>
        [Serializable]
        internal sealed class ContainingNodeCCurry<TPoint> : FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal ContainingNodeCCurry(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> Invoke(I3DCoordinate pos)
            {
                // pos is applied before the wrapper is built, so the returned function only waits
                // for the starting node.
                FSharpFunc<OctreeNode<TPoint>, OctreeNode<TPoint>> inner = ((ContainingNodeCFactory)internalFindNodeContaining).DirectInvoke<TPoint>().Invoke(pos);
                return new ContainingNodeCWrapper<TPoint>(inner);
            }
        }

        /// <summary>
        /// Strict radius predicate that compares SqDistanceToPoint(Center, pn) against dist * dist,
        /// with both values fixed at construction.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceCheck<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double dist;

            internal WithinDistanceCheck(I3DCoordinate center, double dist)
            {
                this.Center = center;
                this.dist = dist;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Same open-interval overlap on all three axes as IntersectsBoundsPredicate;
        /// MakeBoundsPredicateAlt builds it.
        /// </summary>
        [Serializable]
        internal sealed class IntersectsBoundsTest<TPoint> : FSharpFunc<OctreeNode<TPoint>, bool> where TPoint : I3DCoordinate
        {
            public double minX;
            public double maxX;
            public double minY;
            public double maxY;
            public double minZ;
            public double maxZ;

            internal IntersectsBoundsTest(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
            {
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
                this.maxZ = maxZ;
            }

            public override bool Invoke(OctreeNode<TPoint> node)
            {
                // getBounds() is called separately for each comparison. The axes are checked in x,
                // y, z order, and the test stops at the first miss.
                return node.getBounds().xMin < maxX && node.getBounds().xMax > minX
                    && node.getBounds().yMin < maxY && node.getBounds().yMax > minY
                    && node.getBounds().zMin < maxZ && node.getBounds().zMax > minZ;
            }
        }

        /// <summary>
        /// Point filter for PointsWithinRange; it passes points whose SqDistanceToPoint value from
        /// Center is under dist * dist.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceSelector<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double dist;

            internal WithinDistanceSelector(I3DCoordinate center, double dist)
            {
                this.Center = center;
                this.dist = dist;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Per-TPoint singleton mapping a node to Octree.containedPoints(oNode).
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsFunc<TPoint> : FSharpFunc<OctreeNode<TPoint>, IEnumerable<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainedPointsFunc<TPoint> Instance = new ContainedPointsFunc<TPoint>();

            internal ContainedPointsFunc()
            {
            }

            public override IEnumerable<TPoint> Invoke(OctreeNode<TPoint> oNode)
            {
                return Octree.containedPoints(oNode);
            }
        }

        /// <summary>
        /// Fold step for CollectNodesInTreeAlt, extending the accumulated list with one child's
        /// matches through CollectIntersectingNodesAlt.
        /// </summary>
        [Serializable]
        internal sealed class CollectMatchingNodesAlt<TPoint> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<TPoint>>, OctreeNode<TPoint>, FSharpList<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, bool> func;

            internal CollectMatchingNodesAlt(FSharpFunc<OctreeNode<TPoint>, bool> func)
            {
                this.func = func;
            }

            public override FSharpList<OctreeNode<TPoint>> Invoke(FSharpList<OctreeNode<TPoint>> res, OctreeNode<TPoint> chld)
            {
                return CollectIntersectingNodesAlt(func, res, chld);
            }
        }

        /// <summary>
        /// Identity on options, used by CollectNodesInTreeAlt to drop None children and unwrap
        /// present ones.
        /// </summary>
        [Serializable]
        internal sealed class IdentityOptionFuncAlt<TPoint> : FSharpFunc<FSharpOption<OctreeNode<TPoint>>, FSharpOption<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            internal static readonly IdentityOptionFuncAlt<TPoint> Instance = new IdentityOptionFuncAlt<TPoint>();

            internal IdentityOptionFuncAlt()
            {
            }

            public override FSharpOption<OctreeNode<TPoint>> Invoke(FSharpOption<OctreeNode<TPoint>> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Box-overlap predicate built by MakeBoundsPredicateB. A NaN in any captured limit makes
        /// every node fail.
        /// </summary>
        [Serializable]
        internal sealed class IntersectsBoundsCheck<TPoint> : FSharpFunc<OctreeNode<TPoint>, bool> where TPoint : I3DCoordinate
        {
            public double minX;
            public double maxX;
            public double minY;
            public double maxY;
            public double minZ;
            public double maxZ;

            internal IntersectsBoundsCheck(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
            {
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
                this.maxZ = maxZ;
            }

            public override bool Invoke(OctreeNode<TPoint> node)
            {
                return node.getBounds().xMin < maxX && node.getBounds().xMax > minX
                    && node.getBounds().yMin < maxY && node.getBounds().yMax > minY
                    && node.getBounds().zMin < maxZ && node.getBounds().zMax > minZ;
            }
        }

        /// <summary>
        /// Point filter for PointsWithinRangeAlt. range is squared before the comparison, so its
        /// sign makes no difference.
        /// </summary>
        [Serializable]
        internal sealed class WithinRangeFilter<TPoint> : FSharpFunc<TPoint, bool> where TPoint : I3DCoordinate
        {
            public I3DCoordinate Center;
            public double range;

            internal WithinRangeFilter(I3DCoordinate center, double range)
            {
                this.Center = center;
                this.range = range;
            }

            public override bool Invoke(TPoint pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(Center, pn) < range * range;
            }
        }

        /// <summary>
        /// Another per-TPoint singleton mapping a node to Octree.containedPoints.
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsSelectorAlt<TPoint> : FSharpFunc<OctreeNode<TPoint>, IEnumerable<TPoint>> where TPoint : I3DCoordinate
        {
            internal static readonly ContainedPointsSelectorAlt<TPoint> Instance = new ContainedPointsSelectorAlt<TPoint>();

            internal ContainedPointsSelectorAlt()
            {
            }

            public override IEnumerable<TPoint> Invoke(OctreeNode<TPoint> oNode)
            {
                return Octree.containedPoints(oNode);
            }
        }

        /// <summary>
        /// Fold step for CollectNodesInTreeB, threading the list through CollectIntersectingNodesB
        /// for one child.
        /// </summary>
        [Serializable]
        internal sealed class CollectMatchingNodesB<TPoint> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<TPoint>>, OctreeNode<TPoint>, FSharpList<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<TPoint>, bool> func;

            internal CollectMatchingNodesB(FSharpFunc<OctreeNode<TPoint>, bool> func)
            {
                this.func = func;
            }

            public override FSharpList<OctreeNode<TPoint>> Invoke(FSharpList<OctreeNode<TPoint>> res, OctreeNode<TPoint> chld)
            {
                return CollectIntersectingNodesB(func, res, chld);
            }
        }

        /// <summary>
        /// Identity on options, letting ArrayModule.Choose in CollectNodesInTreeB drop None
        /// children.
        /// </summary>
        [Serializable]
        internal sealed class IdentityOptionFuncB<TPoint> : FSharpFunc<FSharpOption<OctreeNode<TPoint>>, FSharpOption<OctreeNode<TPoint>>> where TPoint : I3DCoordinate
        {
            internal static readonly IdentityOptionFuncB<TPoint> Instance = new IdentityOptionFuncB<TPoint>();

            internal IdentityOptionFuncB()
            {
            }

            public override FSharpOption<OctreeNode<TPoint>> Invoke(FSharpOption<OctreeNode<TPoint>> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Per-point insertion action bound to one root. Each Invoke calls Octree.insertElementAlt
        /// with the point, the argument 15 and the captured root, so the action can be applied to
        /// each point of a sequence in turn.
        /// </summary>
        [Serializable]
        internal sealed class InsertPointAction<TPoint> : FSharpFunc<TPoint, Unit> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Every point this instance handles goes into this one root node.
            /// </summary>
            public OctreeNode<TPoint> root;

            internal InsertPointAction(OctreeNode<TPoint> root)
            {
                this.root = root;
            }

            public override Unit Invoke(TPoint pt)
            {
                Octree.insertElementAlt(pt, 15, root);
                // null is how the F# unit value is represented, so this is the action's normal
                // return.
                return null;
            }
        }
    }
}
