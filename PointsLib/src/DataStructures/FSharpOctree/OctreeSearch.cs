/*
 * Search helpers for the octree. They collect the points under a tree node, descend from a node
 * towards the leaf for a position, filter a leaf's points by distance, and build invokers that
 * link the levels of a node search. applyToSubnode picks the child of a tree node for a position
 * and passes that child, as an option, to a function. That function decides what happens when the
 * child is empty: the descents stop at the parent node, while the find-node invokers hand the
 * option on.
 */
namespace PointsLib.DataStructures.FSharpOctree
{
    using System.Collections.Generic;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    internal static partial class Octree
    {
        /// <summary>
        /// Every point held in the leaves under a tree node.
        /// </summary>
        internal static IEnumerable<a> treeContainedPoints<a>(TreeNode<a> tNode) where a : I3DCoordinate =>
            SeqModule.Collect<OctreeNode<a>, IEnumerable<a>, a>(ContainedPointsFunc<a>.Instance, ArrayModule.Choose(OptionPassThroughFunc<a>.Instance, tNode.daughterNodes));

        /// <summary>
        /// Follows the octant of pos below oNode; an empty octant ends the descent at oNode.
        /// </summary>
        internal static OctreeNode<c> DescendToLeafInTree<c>(I3DCoordinate pos, OctreeNode<c> oNode, TreeNode<c> tNode) where c : I3DCoordinate =>
            applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>>.FromConverter(child => child == null ? oNode : DescendToLeaf(pos, child.Value)));

        /// <summary>
        /// As DescendToLeafInTree, continuing through DescendToLeafAlt.
        /// </summary>
        internal static OctreeNode<c> DescendToLeafAltInTree<c>(I3DCoordinate pos, OctreeNode<c> oNode, TreeNode<c> tNode) where c : I3DCoordinate =>
            applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>>.FromConverter(child => child == null ? oNode : DescendToLeafAlt(pos, child.Value)));

        /// <summary>
        /// The leaf's points strictly within range of element.
        /// </summary>
        internal static IEnumerable<b> LeafRangeElements<a, b>(a element, double range, LeafNode<b> lNode) where a : I3DCoordinate where b : I3DCoordinate =>
            SeqModule.Filter(new RangeFilterBase<a, b>(element, range), lNode.contents);

        internal sealed partial class RangeFilterBase<a, b>
        {
            /// <summary>
            /// Compares squared distances, so no square root is needed. The test is strict, so a
            /// point exactly at range is left out: with range 2, a point at squared distance 4 is
            /// dropped and one at 3.99 is kept.
            /// </summary>
            public override bool Invoke(b pn) => CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < range * range;
        }

        internal sealed partial class FindNodeTreeInvoker<c>
        {
            /// <summary>
            /// Wraps internalFindNodeContaining, pos and oNode in an option invoker, so the next
            /// level carries on with the same search function and the same starting parent.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new FindNodeOptionInvoker<c>(internalFindNodeContaining, pos, oNode));
        }


        internal sealed partial class FindNodeTreeInvoker2<c>
        {
            /// <summary>
            /// Same as FindNodeTreeInvoker, continuing through FindNodeOptionInvoker2.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new FindNodeOptionInvoker2<c>(internalFindNodeContaining, pos, oNode));
        }


        internal sealed partial class KNearestFindNodeTreeInvoker<c>
        {
            /// <summary>
            /// Same pattern, continuing through KNearestFindNodeOptionInvoker.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new KNearestFindNodeOptionInvoker<c>(internalFindNodeContaining, pos, oNode));
        }


        internal sealed partial class FindNodeTreeInvoker4<c>
        {
            /// <summary>
            /// Same pattern, continuing through FindNodeOptionInvoker4.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new FindNodeOptionInvoker4<c>(internalFindNodeContaining, pos, oNode));
        }


        internal sealed partial class FindNodeTreeInvoker5<c>
        {
            /// <summary>
            /// Same pattern, continuing through FindNodeOptionInvoker5.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new FindNodeOptionInvoker5<c>(internalFindNodeContaining, pos, oNode));
        }


        internal sealed partial class FindNodeTreeInvoker6<c>
        {
            /// <summary>
            /// Same pattern, continuing through FindNodeOptionInvoker6.
            /// </summary>
            public override OctreeNode<c> Invoke(TreeNode<c> tNode) =>
                applyToSubnode(pos, oNode, tNode, new FindNodeOptionInvoker6<c>(internalFindNodeContaining, pos, oNode));
        }
    }
}
