/*
 * Four variants of one step of finding the octree node that contains a position. Each variant
 * hands pos, the current octree node and its tree node to Octree.applyToSubnode. Its converter
 * then passes the child option that applyToSubnode picks on to the matching
 * FindContainingNode…Option function. The four variants differ only in which Option function
 * continues the search.
 */
namespace PointsLib.Closures
{
    using Microsoft.FSharp.Core;
    using PointsLib.DataStructures.FSharpOctree;

    internal static partial class OctreeFunctions
    {
        /// <summary>
        /// An empty child reaches FindContainingNodeOption as an option and is handled there,
        /// unlike DescendToLeafInTree, which handles it itself.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeInTree<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate =>
            Octree.applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<TPoint>>, OctreeNode<TPoint>>.FromConverter(child => FindContainingNodeOption(pos, oNode, child)));

        internal static OctreeNode<TPoint> FindContainingNodeAltInTree<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate =>
            Octree.applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<TPoint>>, OctreeNode<TPoint>>.FromConverter(child => FindContainingNodeAltOption(pos, oNode, child)));

        /// <summary>
        /// Same as the variants above it, continuing with FindContainingNodeBOption.
        /// </summary>
        internal static OctreeNode<TPoint> FindContainingNodeBInTree<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate =>
            Octree.applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<TPoint>>, OctreeNode<TPoint>>.FromConverter(child => FindContainingNodeBOption(pos, oNode, child)));

        internal static OctreeNode<TPoint> FindContainingNodeCInTree<TPoint>(I3DCoordinate pos, OctreeNode<TPoint> oNode, TreeNode<TPoint> tNode) where TPoint : I3DCoordinate =>
            Octree.applyToSubnode(pos, oNode, tNode, FSharpFunc<FSharpOption<OctreeNode<TPoint>>, OctreeNode<TPoint>>.FromConverter(child => FindContainingNodeCOption(pos, oNode, child)));
    }
}
