/*
 * Stores 3D points in an octree whose nodes are either leaves holding an F# list of points or
 * trees holding eight optional children, one per octant around the node centre. createOctree
 * builds a cubic root around a point set and fills it through insertElementAlt, which descends to
 * the containing node and turns an over-full leaf into a tree before reinserting its points;
 * insertElement instead creates children by size down to a scale. Queries walk the same nodes:
 * findNodeContaining descends by octant, searchUpwardForN climbs parent links, and the range and
 * k-nearest searches collect leaves whose boxes overlap a query cube, then filter or sort their
 * points by squared distance. Nodes are changed in place, so nodeType, leaf contents and daughter
 * slots are shared state read by every later insert and query. Recursion in the lookups runs
 * through F# closure classes and holder objects, some of which store a reference to themselves.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PointsLib;

namespace PointsLib.DataStructures.FSharpOctree
{
    internal static partial class Octree
    {
        /// <summary>
        /// Returns the matching coordinate of node.centre for the axis; any tag other than Y or Z
        /// falls through to X.
        /// </summary>
        internal static double positionOfNodeAlongAxis<a>(Axis axis, OctreeNode<a> node) where a : I3DCoordinate
        {
            // The value returned is the centre coordinate that booleanTripleFromPosition and the
            // octant index compare against with >=, so on the chosen axis it is the plane that
            // separates the lower children from the upper ones.
            switch (axis.Tag)
            {
                case Axis.Tags.Y:
                    return node.centre.Y;
                case Axis.Tags.Z:
                    return node.centre.Z;
                default:
                    return node.centre.X;
            }
        }

        /// <summary>
        /// Same axis dispatch as positionOfNodeAlongAxis, reading node.size: Y gives y, Z gives
        /// z, anything else gives x.
        /// </summary>
        internal static double dimensionOfNodeAlongAxis<a>(Axis axis, OctreeNode<a> node) where a : I3DCoordinate
        {
            // size holds the full extent of the node on each axis, not a half extent. The child
            // placement below divides it by 4 to reach a child centre and by 2 for the child size,
            // so a node spans centre ± size / 2. Example: size.x = 8 with centre.X = 0 spans -4 to
            // 4.
            switch (axis.Tag)
            {
                case Axis.Tags.Y:
                    return node.size.y;
                case Axis.Tags.Z:
                    return node.size.z;
                default:
                    return node.size.x;
            }
        }

        /// <summary>
        /// Each flag is true when pos is at or above node.centre on that axis, so a point exactly on
        /// the split plane counts as the upper side.
        /// </summary>
        internal static Tuple<bool, bool, bool> booleanTripleFromPosition<a, b>(a pos, OctreeNode<b> node) where a : I3DCoordinate where b : I3DCoordinate
        {
            // The tuple order is (X, Y, Z), the same order as the octant index bits from high to
            // low. Example: pos (1, -1, 0) against centre (0, 0, 0) gives (true, false, true),
            // because 0 >= 0 places Z on the upper side; the matching index is 5.
            return new Tuple<bool, bool, bool>(Operators.op_GreaterThanOrEqual(pos.X, node.centre.X), Operators.op_GreaterThanOrEqual(pos.Y, node.centre.Y), Operators.op_GreaterThanOrEqual(pos.Z, node.centre.Z));
        }

        /// <summary>
        /// The index packs the three comparisons as X in bit 2, Y in bit 1 and Z in bit 0. For
        /// example, X and Z at or above, Y below, gives 4 | 0 | 1 = 5. setSubnode, insertElement
        /// and InsertIntoTreeOctant must keep this same layout or lookups and inserts will
        /// disagree.
        /// </summary>
        internal static d applyToSubnode<a, b, c, d>(a pos, OctreeNode<b> oNode, TreeNode<c> tNode, FSharpFunc<FSharpOption<OctreeNode<c>>, d> func) where a : I3DCoordinate where b : I3DCoordinate where c : I3DCoordinate
        {
            // The subnode may be an empty option (null), so func has to handle the absent case.
            return func.Invoke(tNode.daughterNodes[Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.X, oNode.centre.X)) << 2 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.Y, oNode.centre.Y)) << 1 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.Z, oNode.centre.Z))]);
        }

        /// <summary>
        /// Writes the slot that applyToSubnode would read for the same pos, using the same bit
        /// order.
        /// </summary>
        internal static void setSubnode<a, b, c>(a pos, OctreeNode<b> oNode, TreeNode<c> tNode, FSharpOption<OctreeNode<c>> value) where a : I3DCoordinate where b : I3DCoordinate where c : I3DCoordinate
        {
            // Each comparison becomes 0 or 1 and is shifted into its bit, so the index is always 0
            // to 7 and daughterNodes must have eight slots. Writing null here empties the slot
            // again, and the lookups then treat that octant as unfilled and stop at this node.
            tNode.daughterNodes[Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.X, oNode.centre.X)) << 2 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.Y, oNode.centre.Y)) << 1 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(pos.Z, oNode.centre.Z))] = value;
        }

        /// <summary>
        /// Any NodeType that is not Tree is cast to Leaf, so a third case would throw
        /// InvalidCastException here.
        /// </summary>
        internal static b applyToLeafOrTree<a, b>(FSharpFunc<LeafNode<a>, b> leafFunc, FSharpFunc<TreeNode<a>, b> treeFunc, OctreeNode<a> node) where a : I3DCoordinate
        {
            NodeType<a> nodeType = node.nodeType;
            NodeType<a>.Tree tree = nodeType as NodeType<a>.Tree;
            if (tree == null)
            {
                return leafFunc.Invoke(((NodeType<a>.Leaf)nodeType).item);
            }
            return treeFunc.Invoke(tree.item);
        }

        /// <summary>
        /// Starts the recursive filter with an empty result list. Nodes failing func are pruned
        /// along with their whole subtree, and only passing leaves are returned.
        /// </summary>
        internal static IEnumerable<OctreeNode<a>> filterSubnodes<a>(FSharpFunc<OctreeNode<a>, bool> func, OctreeNode<a> node) where a : I3DCoordinate
        {
            // SubnodeFilterFunc is a shared stateless instance. It carries its own recursion by
            // handing itself to TreeNodeFilterFunc for each tree node, so no holder object is
            // needed, unlike findNodeContaining.
            FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpFunc<FSharpList<OctreeNode<a>>, FSharpFunc<OctreeNode<a>, FSharpList<OctreeNode<a>>>>> recursivefilterSubnodes = SubnodeFilterFunc<a>.Instance;
            // InvokeFast applies the predicate, the empty start list and the node in one call. The
            // F# list that comes back is already fully built, so enumerating the returned
            // IEnumerable more than once does not walk the tree again.
            return FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpList<OctreeNode<a>>>.InvokeFast<OctreeNode<a>, FSharpList<OctreeNode<a>>>(recursivefilterSubnodes, func, FSharpList<OctreeNode<a>>.Empty, node);
        }

        /// <summary>
        /// Returns None when pos lies on or outside the root box, because every comparison is
        /// strict. Otherwise it descends to the node the recursive lookup stops at.
        /// </summary>
        internal static FSharpOption<OctreeNode<b>> findNodeContaining<a, b>(a pos, OctreeNode<b> tree) where a : I3DCoordinate where b : I3DCoordinate
        {
            // The holder stores a reference to itself so the curried lookup closures can reach the
            // recursive function again at each level.
            var internalFindNodeContaining = new FindNodeHolder(null);
            // DirectInvoke hands this field to every FindNodeCurriedFunc it creates, and
            // FindNodeOptionInvoker casts what it receives back to FindNodeHolder before calling
            // DirectInvoke again. Left null, that second call would throw NullReferenceException
            // as soon as the lookup had to go below the first tree level.
            internalFindNodeContaining.internalFindNodeContaining = internalFindNodeContaining;
            // All six comparisons are strict, while takesPoint accepts the lower faces. Example:
            // with a root spanning 0 to 10 on X, pos.X = 0 can be inserted but returns None here,
            // and pos.X = 10 is rejected by both.
            if (pos.X > tree.MinX && pos.X < tree.MaxX && pos.Y > tree.MinY && pos.Y < tree.MaxY && pos.Z > tree.MinZ && pos.Z < tree.MaxZ)
            {
                // The outer closure takes pos and returns the lookup with pos fixed; InvokeFast
                // then applies it to tree. The result is wrapped in Some even when descent stops
                // at a tree node because the slot for pos is empty, so Some does not mean a leaf
                // was reached.
                return FSharpOption<OctreeNode<b>>.Some(FSharpFunc<a, OctreeNode<b>>.InvokeFast<OctreeNode<b>>(new FindNodeCurriedOuter<a, b>(internalFindNodeContaining), pos, tree));
            }
            // An F# option of None is represented by null, so callers compare the result with null
            // rather than reading a Value.
            return null;
        }

        /// <summary>
        /// Gives the split coordinate for one child along the axis: node.centre plus or minus a
        /// quarter of the node's extent on that axis. With centre.X = 0 and size.x = 8, the positive side
        /// gives 2 and the negative side gives -2.
        /// </summary>
        internal static double splitAlongAxis<a>(bool axisPositive, Axis axis, OctreeNode<a> node) where a : I3DCoordinate
        {
            // Each branch pairs the centre and the size of the same axis; the quarter-extent
            // offset is what places a child centre in the middle of its octant rather than on the
            // parent's split plane.
            switch (axis.Tag)
            {
                case Axis.Tags.Y:
                    return axisPositive ? node.centre.Y + node.size.y / 4.0 : node.centre.Y - node.size.y / 4.0;
                case Axis.Tags.Z:
                    return axisPositive ? node.centre.Z + node.size.z / 4.0 : node.centre.Z - node.size.z / 4.0;
                default:
                    return axisPositive ? node.centre.X + node.size.x / 4.0 : node.centre.X - node.size.x / 4.0;
            }
        }

        /// <summary>
        /// Builds one child of node. It sits a quarter of the extent away from node.centre on each
        /// axis and is half the size. Example: parent centre = (0,0,0) with size 8 and flags
        /// (true,false,true) gives a child at (2,-2,2) with size 4.
        /// </summary>
        internal static OctreeNode<a> generateSplitNode<a>(bool xaxis, bool yaxis, bool zaxis, double scale, OctreeNode<a> node) where a : I3DCoordinate
        {
            double pX = node.centre.X;
            // A quarter of the parent extent is also half of the child extent, so one face of the
            // child lies on the parent centre and the opposite face on the parent's own face.
            // Example: centre.X = 0 and size.x = 8 give length 2 and a child from 0 to 4 or from
            // -4 to 0.
            double length = node.size.x / 4.0;
            // AddAxisXCenter returns x + y and SubtractAxisXCenter x - y, so the xaxis flag only
            // picks the sign of the offset; the Y and Z lines below follow the same pattern with
            // their own closures.
            double x = FSharpFunc<double, double>.InvokeFast<double>(xaxis ? (FSharpFunc<double, FSharpFunc<double, double>>)AddAxisXCenter.Instance : SubtractAxisXCenter.Instance, pX, length);
            double pY = node.centre.Y;
            double height = node.size.y / 4.0;
            double y = FSharpFunc<double, double>.InvokeFast<double>(yaxis ? (FSharpFunc<double, FSharpFunc<double, double>>)AddAxisYCenter.Instance : SubtractAxisYCenter.Instance, pY, height);
            double pZ = node.centre.Z;
            double width = node.size.z / 4.0;
            double z = FSharpFunc<double, double>.InvokeFast<double>(zaxis ? (FSharpFunc<double, FSharpFunc<double, double>>)AddAxisZCenter.Instance : SubtractAxisZCenter.Instance, pZ, width);
            // The centre is created through CoordinateFactory3D here, while insertElement and
            // InsertIntoTreeOctant construct a Point3D from a Vector3d for their children.
            I3DCoordinate pos = CoordinateFactory3D.createCartesian(x, y, z);
            Size sz = new Size(node.size.x / 2.0, node.size.y / 2.0, node.size.z / 2.0);
            NodeType<a> childType;
            // The child becomes a leaf only when all three half sizes are at most scale; if any is
            // larger, it is a tree with eight empty slots. So scale is the largest leaf size per
            // axis.
            if (!Operators.op_GreaterThan(sz.x, scale) && !Operators.op_GreaterThan(sz.y, scale) && !Operators.op_GreaterThan(sz.z, scale))
            {
                childType = NodeType<a>.NewLeaf(new LeafNode<a>(FSharpList<a>.Empty));
            }
            else
            {
                // ArrayModule.Initialize calls EmptySubnodeFunc for indices 0 to 7 and it returns
                // null each time, so a new tree child starts with all eight slots empty.
                childType = NodeType<a>.NewTree(new TreeNode<a>(ArrayModule.Initialize<FSharpOption<OctreeNode<a>>>(8, EmptySubnodeFunc<a>.Instance)));
            }

            // The new child keeps node as its parent option; searchUpwardForN relies on that link
            // to climb.
            return new OctreeNode<a>(pos, sz, FSharpOption<OctreeNode<a>>.Some(node), childType, null);
        }

        /// <summary>
        /// For a leaf, this is its own element list. For a tree, it is gathered through treeContainedPoints from
        /// the tree item.
        /// </summary>
        internal static IEnumerable<a> containedPoints<a>(OctreeNode<a> oNode) where a : I3DCoordinate
        {
            NodeType<a> nodeType = oNode.nodeType;
            NodeType<a>.Tree tree = nodeType as NodeType<a>.Tree;
            if (tree == null)
            {
                // The leaf's list is returned as it is, without copying. F# lists are immutable
                // and inserts replace the contents field with a new consed list, so a list already
                // returned keeps the points it had when it was read.
                return ((NodeType<a>.Leaf)nodeType).item.contents;
            }
            return treeContainedPoints<a>(tree.item);
        }

        /// <summary>
        /// Returns oNode itself when it is already a leaf; otherwise descent continues through DescendToLeafInTree.
        /// </summary>
        internal static OctreeNode<c> DescendToLeaf<c>(I3DCoordinate pos, OctreeNode<c> oNode) where c : I3DCoordinate
        {
            NodeType<c> nodeType = oNode.nodeType;
            NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
            if (tree == null)
            {
                // A leaf ends descent at once with no octant test, so pos is not checked against
                // oNode's box here; insertElement and insertElementAlt run takesPoint before
                // reaching this.
                return oNode;
            }
            return DescendToLeafInTree<c>(pos, oNode, tree.item);
        }

        /// <summary>
        /// Whether a node with these bounds takes the point: on or above its lower faces and below
        /// its upper ones, as the octant rule puts a point on a split plane in the upper child.
        /// </summary>
        internal static bool takesPoint(MinMax bounds, I3DCoordinate element) =>
            element.X >= bounds.xMin && element.X < bounds.xMax && element.Y >= bounds.yMin && element.Y < bounds.yMax && element.Z >= bounds.zMin && element.Z < bounds.zMax;

        /// <summary>
        /// Inserts by depth, creating children down to leaf size set by scale. The element must lie
        /// inside the root box, as takesPoint reads it; otherwise an exception is thrown.
        /// </summary>
        internal static void insertElement<a>(a element, double scale, OctreeNode<a> tree) where a : I3DCoordinate
        {
            // Each pass descends from tree to the deepest existing node for element. If that is a
            // leaf, the element is added there. If not, one child is created in the matching
            // octant, and the loop continues from that child.
            while (true)
            {
                // found follows the option pattern of findNodeContaining: null (None) when element
                // is outside the current node by takesPoint, Some of the node descent reaches
                // otherwise.
                FSharpOption<OctreeNode<a>> found;
                if (takesPoint(tree.getBounds(), element))
                {
                    // InsertCurriedFunc reaches InsertElementFunc through the static
                    // InsertElementHolder, and that closure simply calls DescendToLeaf. No
                    // self-reference is set up, because the recursion lives in the static methods
                    // themselves.
                    found = FSharpOption<OctreeNode<a>>.Some(FSharpFunc<a, OctreeNode<a>>.InvokeFast<OctreeNode<a>>(new InsertCurriedFunc<a>(InsertElementHolder.Instance), element, tree));
                }
                else
                {
                    found = null;
                }
                if (found == null)
                {
                    throw new Exception("Outside bounds of root");
                }
                // Only the kind of the reached node is examined next, so the code handles both
                // outcomes of descent: a leaf that takes the element, or a tree node that gets a
                // new child.
                OctreeNode<a> deepest = found.Value;
                NodeType<a> nodeType = deepest.nodeType;
                NodeType<a>.Leaf leaf = nodeType as NodeType<a>.Leaf;
                // Leaf elements form an F# list, and the new element is put in front, so the
                // newest point comes first.
                if (leaf != null)
                {
                    leaf.item.contents = FSharpList<a>.Cons(element, leaf.item.contents);
                    return;
                }
                // The Leaf case returned above, so this cast only sees the Tree case. The child is
                // written into this TreeNode's slots, so the change is made in place on a node
                // that is already linked into the tree.
                TreeNode<a> treeNode = ((NodeType<a>.Tree)nodeType).item;
                // The child's coordinates use the same >= test as the octant index below, so a
                // point on the split plane goes to the upper child on both counts.
                double x = FSharpFunc<double, double>.InvokeFast<double>(element.X >= deepest.centre.X ? (FSharpFunc<double, FSharpFunc<double, double>>)AddInsertX.Instance : SubtractInsertX.Instance, deepest.centre.X, deepest.size.x / 4.0);
                double y = FSharpFunc<double, double>.InvokeFast<double>(element.Y >= deepest.centre.Y ? (FSharpFunc<double, FSharpFunc<double, double>>)AddInsertY.Instance : SubtractInsertY.Instance, deepest.centre.Y, deepest.size.y / 4.0);
                double z = FSharpFunc<double, double>.InvokeFast<double>(element.Z >= deepest.centre.Z ? (FSharpFunc<double, FSharpFunc<double, double>>)AddInsertZ.Instance : SubtractInsertZ.Instance, deepest.centre.Z, deepest.size.z / 4.0);
                // Each axis is halved on its own, so a non-cubic node keeps its proportions in its
                // children. Under createOctree the root is a cube, so every node stays cubic.
                Size sz = new Size(deepest.size.x / 2.0, deepest.size.y / 2.0, deepest.size.z / 2.0);
                // A child whose half sizes still exceed scale on any axis is made a tree with
                // eight empty slots (the default null options), so descent can carry on.
                NodeType<a> childType = sz.x > scale || sz.y > scale || sz.z > scale
                    ? NodeType<a>.NewTree(new TreeNode<a>(new FSharpOption<OctreeNode<a>>[8]))
                    : NodeType<a>.NewLeaf(new LeafNode<a>(FSharpList<a>.Empty));
                // The child records deepest as its parent, the link searchUpwardForN follows
                // upward. Example for the whole loop: a root of size 8 and scale 1 with no
                // children yet creates a tree of size 4, then a tree of size 2, then a leaf of
                // size 1, since 1 is not greater than 1.
                OctreeNode<a> child = new OctreeNode<a>(new Point3D(new MathsLib.Vector3d(x, y, z)), sz, FSharpOption<OctreeNode<a>>.Some(deepest), childType, null);
                // The created child is stored in the slot given by the X bit 2, Y bit 1, Z bit 0
                // layout.
                treeNode.daughterNodes[Convert.ToInt32(element.X >= deepest.centre.X) << 2 | Convert.ToInt32(element.Y >= deepest.centre.Y) << 1 | Convert.ToInt32(element.Z >= deepest.centre.Z)] = FSharpOption<OctreeNode<a>>.Some(child);
                // A leaf child takes the element directly, and the method returns without running
                // the lookup again. For a positive scale every pass halves the sizes, so after
                // enough passes all three are at most scale and this branch ends the loop.
                NodeType<a>.Leaf childLeaf = child.nodeType as NodeType<a>.Leaf;
                if (childLeaf != null)
                {
                    childLeaf.item.contents = FSharpList<a>.Cons(element, childLeaf.item.contents);
                    return;
                }
                // The new child is a tree, so the loop restarts from it; the bounds check is
                // repeated at that smaller node.
                tree = child;
            }
        }

        /// <summary>
        /// Same as DescendToLeaf, but the tree case goes through DescendToLeafAltInTree. insertElementAlt uses this
        /// one.
        /// </summary>
        internal static OctreeNode<c> DescendToLeafAlt<c>(I3DCoordinate pos, OctreeNode<c> oNode) where c : I3DCoordinate
        {
            NodeType<c> nodeType = oNode.nodeType;
            NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
            if (tree == null)
            {
                return oNode;
            }
            // DescendToLeafAltInTree handles the tree case; insertElementAlt accepts either a leaf
            // or a tree node as the result and has a branch for each.
            return DescendToLeafAltInTree<c>(pos, oNode, tree.item);
        }

        /// <summary>
        /// nodeType must be a Tree case, since the cast throws otherwise. It sets the octant slot
        /// for element to a new one-element leaf of half the parent's size, offset by a quarter
        /// size, and the slot is overwritten with that leaf.
        /// </summary>
        internal static void InsertIntoTreeOctant<a>(a element, OctreeNode<a> parentNode, NodeType<a> nodeType, Unit unit) where a : I3DCoordinate
        {
            // The offsets use the same >= choice per axis as the slot index at the end, so the new
            // leaf's box is exactly the octant its slot stands for. Example: parent centre
            // (0,0,0), size 8 and element (-1,3,0) give a leaf centred at (-2,2,2) with size 4,
            // stored in slot 0 | 2 | 1 = 3.
            TreeNode<a> treeNode = ((NodeType<a>.Tree)nodeType).item;
            double x = FSharpFunc<double, double>.InvokeFast<double>(element.X >= parentNode.centre.X ? (FSharpFunc<double, FSharpFunc<double, double>>)AddPushX.Instance : SubtractPushX.Instance, parentNode.centre.X, parentNode.size.x / 4.0);
            double y = FSharpFunc<double, double>.InvokeFast<double>(element.Y >= parentNode.centre.Y ? (FSharpFunc<double, FSharpFunc<double, double>>)AddPushY.Instance : SubtractPushY.Instance, parentNode.centre.Y, parentNode.size.y / 4.0);
            double z = FSharpFunc<double, double>.InvokeFast<double>(element.Z >= parentNode.centre.Z ? (FSharpFunc<double, FSharpFunc<double, double>>)AddPushZ.Instance : SubtractPushZ.Instance, parentNode.centre.Z, parentNode.size.z / 4.0);
            // The leaf is created already holding element in a one-item list and with parentNode
            // as its parent, so this path needs no separate cons after the slot is set.
            OctreeNode<a> leaf = new OctreeNode<a>(new Point3D(new MathsLib.Vector3d(x, y, z)), new Size(parentNode.size.x / 2.0, parentNode.size.y / 2.0, parentNode.size.z / 2.0), FSharpOption<OctreeNode<a>>.Some(parentNode), NodeType<a>.NewLeaf(new LeafNode<a>(FSharpList<a>.Cons(element, FSharpList<a>.Empty))), null);
            FSharpOption<OctreeNode<a>> someLeaf = FSharpOption<OctreeNode<a>>.Some(leaf);
            treeNode.daughterNodes[Convert.ToInt32(Operators.op_GreaterThanOrEqual(element.X, parentNode.centre.X)) << 2 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(element.Y, parentNode.centre.Y)) << 1 | Convert.ToInt32(Operators.op_GreaterThanOrEqual(element.Z, parentNode.centre.Z))] = someLeaf;
        }

        /// <summary>
        /// Inserts with a leaf capacity. A leaf takes new elements while it holds capacity or
        /// fewer, so it can grow to capacity + 1. The next insert turns the node into a tree and
        /// reinserts everything. With capacity = 15, as createOctree uses, the 17th point in one
        /// leaf triggers the split.
        /// </summary>
        internal static void insertElementAlt<a>(a element, int capacity, OctreeNode<a> oNode) where a : I3DCoordinate
        {
            FSharpOption<OctreeNode<a>> found;
            // A point outside oNode, as takesPoint reads its bounds, is rejected with an exception.
            if (takesPoint(oNode.getBounds(), element))
            {
                // InsertAltCurriedFunc reaches DescendToLeafAlt through
                // ContainingLeafDescenderHolder and ContainingLeafDescender, the same shape as the
                // lookup in insertElement but with the Alt descent.
                found = FSharpOption<OctreeNode<a>>.Some(FSharpFunc<a, OctreeNode<a>>.InvokeFast<OctreeNode<a>>(new InsertAltCurriedFunc<a>(ContainingLeafDescenderHolder.Instance), element, oNode));
            }
            else
            {
                found = null;
            }
            if (found == null)
            {
                throw new Exception("Cannot insert element which is outside the bounds of root");
            }
            OctreeNode<a> deepest = found.Value;
            NodeType<a> nodeType = deepest.nodeType;
            NodeType<a>.Leaf leaf = nodeType as NodeType<a>.Leaf;
            if (leaf != null)
            {
                // Note the <=. The comparison is against the count before the new element is
                // added. A leaf holding only copies of element takes it too, as no split could
                // part them.
                if (leaf.item.contents.Length <= capacity || ListModule.ForAll(FSharpFunc<a, bool>.FromConverter(p => p.X == element.X && p.Y == element.Y && p.Z == element.Z), leaf.item.contents))
                {
                    // With capacity 15, a leaf holding 15 points passes 15 <= 15 and grows to 16.
                    // The duplicate check is evaluated only when the count check fails, because ||
                    // stops at the first true operand, so most inserts do not scan the list with
                    // ForAll.
                    leaf.item.contents = FSharpList<a>.Cons(element, leaf.item.contents);
                    return;
                }
                // The old elements are read before nodeType is replaced. After the replacement,
                // deepest no longer exposes them.
                FSharpList<a> contents = leaf.item.contents;
                // The node keeps its centre, size and parent option; only its kind changes. The
                // slot in its parent still points at this same object, so the tree stays linked,
                // and the children built by the reinsertions below get it as their parent.
                deepest.nodeType = NodeType<a>.NewTree(new TreeNode<a>(new FSharpOption<OctreeNode<a>>[8]));
                // The new element is reinserted first, then the old ones in list order. Each goes
                // through insertElementAlt again, starting at the node that has just become a
                // tree.
                ListModule.Iterate<a>(new InsertAltElementFunc<a>(capacity, deepest), FSharpList<a>.Cons(element, contents));
            }
            else
            {
                // When descent ends on a tree node, the element is placed directly into a new leaf
                // in its octant.
                InsertIntoTreeOctant<a>(element, deepest, nodeType, null);
            }
        }

        /// <summary>
        /// Climbs from oNode through parent links until a node holds more than n points, and
        /// returns that node's points. At the root, it returns whatever the root holds even if that
        /// is n or fewer.
        /// </summary>
        internal static IEnumerable<a> searchUpwardForN<a>(int n, OctreeNode<a> oNode) where a : I3DCoordinate
        {
            for (; ; )
            {
                // containedPoints is called again at each level, so a tree node's points are
                // gathered anew from its subtree rather than reused from the child visited before.
                IEnumerable<a> points = containedPoints<a>(oNode);
                // Truncate to n + 1 means at most n + 1 points are counted, so big nodes are not
                // walked in full just to compare with n.
                if (SeqModule.Length<a>(SeqModule.Truncate<a>(n + 1, points)) > n)
                {
                    return points;
                }
                FSharpOption<OctreeNode<a>> parent = oNode.parent;
                // The root created by createOctree has a null parent (None), so the climb always
                // ends there at the latest. Example: n = 0 truncates to one point and returns the
                // first node, from oNode upward, that holds any point at all.
                if (parent == null)
                {
                    return points;
                }
                // Moving to the parent widens the box to twice the size on each axis, so each step
                // up covers the child and its seven siblings.
                oNode = parent.Value;
            }
        }

        /// <summary>
        /// On a leaf, the result is only the points strictly within range by true distance. On a
        /// tree, it is every point of each leaf whose box overlaps the cube of half-side range
        /// around element, with no distance filter, so callers must filter by distance themselves.
        /// </summary>
        internal static IEnumerable<b> containedPointsWithinRange<a, b>(a element, double range, OctreeNode<b> oNode) where a : I3DCoordinate where b : I3DCoordinate
        {
            // BoundsPredicateHolder.Instance is passed as object; RangeSearchTreeFunc casts it
            // back to BoundsPredicateHolder and builds the box test from its factory.
            object overlapsNode = BoundsPredicateHolder.Instance;
            FSharpFunc<LeafNode<b>, IEnumerable<b>> leafFunc = new LeafRangeFilter<a, b>(element, range);
            // Both closures are created before the node kind is known, and only the one that
            // matches nodeType is invoked. The tree closure receives oNode itself so that it can
            // start the filter from the node rather than from its TreeNode item.
            FSharpFunc<TreeNode<b>, IEnumerable<b>> treeFunc = new RangeSearchTreeFunc<a, b>(element, range, oNode, overlapsNode);
            NodeType<b> nodeType = oNode.nodeType;
            NodeType<b>.Tree tree = nodeType as NodeType<b>.Tree;
            if (tree == null)
            {
                // Example: element (0,0,0), range 2 and a leaf holding (1,1,1) and (2,0,0) give
                // squared distances 3 and 4 against 4, so only (1,1,1) is returned; the point at
                // exactly range is left out.
                return leafFunc.Invoke(((NodeType<b>.Leaf)nodeType).item);
            }
            return treeFunc.Invoke(tree.item);
        }

        /// <summary>
        /// Builds the strict box-overlap test used by FindRangeElements; boxes that only touch at a
        /// face do not overlap.
        /// </summary>
        internal static FSharpFunc<OctreeNode<c>, bool> MakeBoundsPredicate<c>(double minX, double maxX, double minY, double maxY, double minZ, double maxZ) where c : I3DCoordinate
        {
            return new BoundsOverlapPredicate<c>(minX, maxX, minY, maxY, minZ, maxZ);
        }

        /// <summary>
        /// Returns all points in leaves whose bounds overlap the axis-aligned cube element ± range.
        /// Points in corners of that cube, outside the sphere, are included, and the caller filters
        /// them.
        /// </summary>
        internal static IEnumerable<b> FindRangeElements<a, b>(a element, OctreeNode<b> tree, double range, TreeNode<b> tNode) where a : I3DCoordinate where b : I3DCoordinate
        {
            // The query box is a cube with half-side range on every axis, centred on element.
            // Example: element (1,1,1) and range 2 give -1 to 3 on each axis.
            double minX = element.X - range;
            double maxX = element.X + range;
            double minY = element.Y - range;
            double maxY = element.Y + range;
            double minZ = element.Z - range;
            double maxZ = element.Z + range;
            FSharpFunc<OctreeNode<b>, IEnumerable<b>> containedPointsFunc = RangeElementsContainedPointsFunc<b>.Instance;
            // This predicate is a BoundsOverlapPredicate, which reads node.getBounds();
            // RangeSearchTreeFunc instead builds a BoundsPredicate that reads the node's MinX,
            // MaxX and the other bound properties.
            FSharpFunc<OctreeNode<b>, bool> overlapsNode = MakeBoundsPredicate<b>(minX, maxX, minY, maxY, minZ, maxZ);
            // CollectOverlappingNodes yields leaf nodes only, so containedPoints here always reads
            // a leaf's own list.
            return SeqModule.Collect<OctreeNode<b>, IEnumerable<b>, b>(containedPointsFunc, CollectOverlappingNodes<b>(overlapsNode, FSharpList<OctreeNode<b>>.Empty, tree));
        }

        /// <summary>
        /// Depth-first. A node failing func is skipped with its whole subtree. Passing leaves are
        /// put at the front of results, so the output order is the reverse of the visit order.
        /// </summary>
        internal static FSharpList<OctreeNode<b>> CollectOverlappingNodes<b>(FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results, OctreeNode<b> node) where b : I3DCoordinate
        {
            // The starting node is tested too, so a query box that misses tree entirely returns
            // results unchanged, which from FindRangeElements means an empty list.
            if (!func.Invoke(node))
            {
                return results;
            }
            NodeType<b> nodeType = node.nodeType;
            NodeType<b>.Tree tree = nodeType as NodeType<b>.Tree;
            if (tree == null)
            {
                return FSharpList<OctreeNode<b>>.Cons(node, results);
            }
            // CollectOverlappingSubnodes calls back into this method for each child through
            // NodeAccumulator, so the two methods recurse into each other until every passing
            // branch ends at a leaf.
            return CollectOverlappingSubnodes<b>(func, results, tree.item);
        }

        /// <summary>
        /// Tree case of CollectOverlappingNodes. results is threaded through the fold, so leaves
        /// found in earlier slots end up further from the front of the list than leaves found in
        /// later slots.
        /// </summary>
        internal static FSharpList<OctreeNode<b>> CollectOverlappingSubnodes<b>(FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results, TreeNode<b> tNode) where b : I3DCoordinate
        {
            // Empty slots are dropped by Choose before the fold, so only existing children are
            // visited, in slot order 0 to 7.
            return ArrayModule.Fold<OctreeNode<b>, FSharpList<OctreeNode<b>>>(new NodeAccumulator<b>(func), results, ArrayModule.Choose<FSharpOption<OctreeNode<b>>, OctreeNode<b>>(OverlappingOptionPassThroughFunc<b>.Instance, tNode.daughterNodes));
        }

        /// <summary>
        /// Widens the search radius until at least k candidates lie within it or the radius reaches
        /// maxRange. The candidates may include points outside the sphere, since the tree path
        /// filters by box only; counting only those inside makes the k nearest all candidates.
        /// </summary>
        internal static IEnumerable<b> recursiveFindKNearestNeighboursWithinRange<a, b>(a element, int k, double range, double maxRange, OctreeNode<b> tree) where a : I3DCoordinate where b : I3DCoordinate
        {
            // k = 0 finishes on the first pass: truncating to 0 items gives count 0, and 0 >= 0
            // breaks, so one search at the starting radius runs and its candidates are returned.
            IEnumerable<b> result;
            for (; ; )
            {
                // The radius used is capped at maxRange, so the final pass searches exactly
                // maxRange rather than going beyond it.
                double radius = Math.Min(range, maxRange);
                NodeType<b> nodeType = tree.nodeType;
                NodeType<b>.Tree treeCase = nodeType as NodeType<b>.Tree;
                // The root's kind is read on each pass: a tree root goes through FindRangeElements
                // with radius as the cube's half-side, and a leaf root through LeafRangeElements
                // with the same radius.
                result = (treeCase != null) ? FindRangeElements<a, b>(element, tree, radius, treeCase.item) : LeafRangeElements<a, b>(element, radius, ((NodeType<b>.Leaf)nodeType).item);
                // Truncate to k stops the count at k, so count is at most k and the full result
                // is not enumerated. Only candidates within the radius count.
                int count = SeqModule.Length<b>(SeqModule.Truncate<b>(k, SeqModule.Filter<b>(new WithinRangeFilter<a, b>(element, radius), result)));
                // The loop stops once radius is no longer below maxRange, so it always ends when
                // maxRange is finite.
                if (count >= k || !Operators.op_LessThan(radius, maxRange))
                {
                    // Example: k = 1, range 1, maxRange 10 and no points near element give radii
                    // 1, 2, 4 and 8, then min(16, 10) = 10, after which the loop stops because 10
                    // is not below 10.
                    break;
                }
                // For k = 1, the radius doubles. Otherwise it grows by roughly the cube root of k
                // / count, based on point count scaling with volume. Example: k = 8, count = 1
                // gives a factor of about 2. count = 0 is treated as 1, so an empty search grows by
                // the cube root of k.
                range = radius * ((k == 1) ? 2.0 : Math.Pow(k / Math.Max(count, 1.0), 0.3333));
            }
            // result comes from the last pass only and is not sorted. With a tree root it can hold
            // points outside radius, so findKNearestNeighboursWithinRange applies its own maxRange
            // filter before sorting.
            return result;
        }

        /// <summary>
        /// Returns up to k points strictly closer than maxRange, nearest first by squared distance.
        /// It may return fewer than k when too few points are within maxRange.
        /// </summary>
        internal static IEnumerable<b> findKNearestNeighboursWithinRange<a, b>(a element, int k, double maxRange, OctreeNode<b> tree) where a : I3DCoordinate where b : I3DCoordinate
        {
            // Initial radius factor (k/15)^(1/3) / 2, where 15 matches the leaf capacity
            // createOctree passes. For k = 15, this is half the size of the leaf holding element;
            // for k = 120, it is about 1.0 times that size.
            double radiusFactor = Math.Pow(k / 15.0, 0.3333) / 2.0;
            var internalFindNodeContaining = new KNearestFindNodeHolder(null);
            // Same self-referencing holder as in findNodeContaining, for the KNearest closure
            // family: KNearestFindNodeOptionInvoker casts the field back to KNearestFindNodeHolder
            // each time it goes one level deeper.
            internalFindNodeContaining.internalFindNodeContaining = internalFindNodeContaining;
            FSharpOption<OctreeNode<b>> containing;
            // Same strict six-face test as findNodeContaining, so an element lying exactly on a
            // face of the root takes the outside branch and the search starts at maxRange.
            if (element.X > tree.MinX && element.X < tree.MaxX && element.Y > tree.MinY && element.Y < tree.MaxY && element.Z > tree.MinZ && element.Z < tree.MaxZ)
            {
                containing = FSharpOption<OctreeNode<b>>.Some(FSharpFunc<a, OctreeNode<b>>.InvokeFast<OctreeNode<b>>(new KNearestFindNodeCurriedOuter<a, b>(internalFindNodeContaining), element, tree));
            }
            else
            {
                containing = null;
            }
            double range;
            // When element is outside the root box, there is no leaf to size from, so the search
            // starts directly at maxRange.
            if (containing == null)
            {
                range = maxRange;
            }
            else
            {
                // Only size.x is read; the roots built by createOctree are cubes, so x equals y
                // and z there. Example: a containing node of size 4 and k = 15 give radiusFactor
                // 0.5 and a starting range of 2.
                range = containing.Value.size.x * radiusFactor;
            }
            // The exact maxRange filter runs before sorting, so box-only candidates beyond
            // maxRange never reach the sort. SortBy is stable, so equal distances keep candidate
            // order.
            return SeqModule.Truncate<b>(k, SeqModule.SortBy<b, double>(new DistanceSquaredFunc<a, b>(element), SeqModule.Filter<b>(new WithinMaxRangeFilter<a, b>(element, maxRange), recursiveFindKNearestNeighboursWithinRange<a, b>(element, k, range, maxRange, tree))));
        }

        /// <summary>
        /// Builds a cubic root around the point set's bounding box and inserts every point with
        /// leaf capacity 15.
        /// </summary>
        internal static OctreeNode<b> createOctree<a, b>(a scale, I3DPointSet<b> pointSet) where b : I3DCoordinate
        {
            // The cube side is the largest extent plus 0.1, so the outermost points sit 0.05
            // inside the cube on that axis. Insertion rejects points on the upper faces, and this
            // margin keeps them inside. Example: X from 0 to 10 gives side 10.1 and faces at -0.05
            // and 10.05. For a single point, or an empty extent, the side is 0.1.
            double side = ListModule.Max<double>(FSharpList<double>.Cons(pointSet.MaxX - pointSet.MinX + 0.1, FSharpList<double>.Cons(pointSet.MaxY - pointSet.MinY + 0.1, FSharpList<double>.Cons(pointSet.MaxZ - pointSet.MinZ + 0.1, FSharpList<double>.Empty))));
            // The centre is the midpoint of the bounding box on each axis; the cube is equal in
            // all three dimensions even when the box is not.
            I3DCoordinate center = CoordinateFactory3D.createCartesian((pointSet.MaxX + pointSet.MinX) / 2.0, (pointSet.MaxY + pointSet.MinY) / 2.0, (pointSet.MaxZ + pointSet.MinZ) / 2.0);
            // All three sides are equal, and each split halves every axis, so every node below
            // this root is a cube as well.
            Size sz = new Size(side, side, side);
            // The root starts as a tree with eight empty slots, so the first insert goes through
            // InsertIntoTreeOctant and creates a leaf in an octant.
            NodeType<b> rootType = NodeType<b>.NewTree(new TreeNode<b>(ArrayModule.Initialize<FSharpOption<OctreeNode<b>>>(8, EmptyRootSubnodeFunc<b>.Instance)));
            // The root is created with a null parent option (None); every node created by the
            // insert methods gets Some of its parent, so this is where searchUpwardForN stops.
            OctreeNode<b> tree = new OctreeNode<b>(center, sz, null, rootType, null);
            // Every point is inserted in the point set's enumeration order with capacity 15. A
            // point that lies outside the cube throws, leaving the tree partly filled.
            SeqModule.Iterate<b>(new InsertAllPointsFunc<b>(tree), pointSet);
            // The same root object is returned that the inserts filled. Its kind never changes,
            // because insertElementAlt only turns leaves into trees and the root starts as a tree.
            return tree;
        }

        /// <summary>
        /// Leaf case of the subnode filter: adds the leaf node itself, not its points, to the front
        /// of results.
        /// </summary>
        [Serializable]
        internal sealed class LeafNodeCollector<a> : FSharpFunc<LeafNode<a>, FSharpList<OctreeNode<a>>> where a : I3DCoordinate
        {
            /// <summary>
            /// The list collected before this leaf was reached. The returned list shares it as its
            /// tail, since consing onto an F# list does not copy it.
            /// </summary>
            public FSharpList<OctreeNode<a>> results;

            public OctreeNode<a> node;

            internal LeafNodeCollector(FSharpList<OctreeNode<a>> results, OctreeNode<a> node)
            {
                this.results = results;
                this.node = node;
            }

            /// <summary>
            /// Returns results with the captured node in front; the result depends only on the two
            /// fields set at construction.
            /// </summary>
            public override FSharpList<OctreeNode<a>> Invoke(LeafNode<a> lNode)
            {
                return FSharpList<OctreeNode<a>>.Cons(node, results);
            }
        }

        /// <summary>
        /// Fold step that passes each child back into the recursive filter, carrying the
        /// accumulated list.
        /// </summary>
        [Serializable]
        internal sealed class RecursiveSubnodeFilter<a> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<a>>, OctreeNode<a>, FSharpList<OctreeNode<a>>> where a : I3DCoordinate
        {
            /// <summary>
            /// The recursive filter itself, a SubnodeFilterFunc, so each child gets the same
            /// predicate test and the same leaf-or-tree handling as its parent.
            /// </summary>
            public FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpFunc<FSharpList<OctreeNode<a>>, FSharpFunc<OctreeNode<a>, FSharpList<OctreeNode<a>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<a>, bool> func;

            internal RecursiveSubnodeFilter(FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpFunc<FSharpList<OctreeNode<a>>, FSharpFunc<OctreeNode<a>, FSharpList<OctreeNode<a>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<a>, bool> func)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
            }

            /// <summary>
            /// res is the list folded so far and chld the current child, in the state-first order
            /// that ArrayModule.Fold passes them.
            /// </summary>
            public override FSharpList<OctreeNode<a>> Invoke(FSharpList<OctreeNode<a>> res, OctreeNode<a> chld)
            {
                return FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpList<OctreeNode<a>>>.InvokeFast<OctreeNode<a>, FSharpList<OctreeNode<a>>>(recursivefilterSubnodes, func, res, chld);
            }
        }

        /// <summary>
        /// Chooser for ArrayModule.Choose. Returning the option unchanged makes Choose keep the
        /// Some values and drop the None slots, which turns daughterNodes into the array of
        /// existing children only.
        /// </summary>
        [Serializable]
        internal sealed class OptionIdentityFunc<a> : FSharpFunc<FSharpOption<OctreeNode<a>>, FSharpOption<OctreeNode<a>>> where a : I3DCoordinate
        {
            internal static readonly OptionIdentityFunc<a> Instance = new OptionIdentityFunc<a>();

            internal OptionIdentityFunc()
            {
            }

            public override FSharpOption<OctreeNode<a>> Invoke(FSharpOption<OctreeNode<a>> x)
            {
                return Operators.Identity<FSharpOption<OctreeNode<a>>>(x);
            }
        }

        /// <summary>
        /// Tree case of the subnode filter: folds over the existing children only, skipping empty
        /// options, in slot order.
        /// </summary>
        [Serializable]
        internal sealed class TreeNodeFilterFunc<a> : FSharpFunc<TreeNode<a>, FSharpList<OctreeNode<a>>> where a : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpFunc<FSharpList<OctreeNode<a>>, FSharpFunc<OctreeNode<a>, FSharpList<OctreeNode<a>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<a>, bool> func;

            /// <summary>
            /// The list captured when this tree node passed the predicate. It seeds the fold, so
            /// leaves found among the children are added in front of what had been collected
            /// before.
            /// </summary>
            public FSharpList<OctreeNode<a>> results;

            internal TreeNodeFilterFunc(FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpFunc<FSharpList<OctreeNode<a>>, FSharpFunc<OctreeNode<a>, FSharpList<OctreeNode<a>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<a>, bool> func, FSharpList<OctreeNode<a>> results)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
                this.results = results;
            }

            public override FSharpList<OctreeNode<a>> Invoke(TreeNode<a> tNode)
            {
                return ArrayModule.Fold<OctreeNode<a>, FSharpList<OctreeNode<a>>>(new RecursiveSubnodeFilter<a>(recursivefilterSubnodes, func), results, ArrayModule.Choose<FSharpOption<OctreeNode<a>>, OctreeNode<a>>(OptionIdentityFunc<a>.Instance, tNode.daughterNodes));
            }
        }

        /// <summary>
        /// A node failing func ends the branch there. A leaf that passes is added to the result,
        /// and a tree that passes has its children filtered in turn.
        /// </summary>
        [Serializable]
        internal sealed class SubnodeFilterFunc<a> : OptimizedClosures.FSharpFunc<FSharpFunc<OctreeNode<a>, bool>, FSharpList<OctreeNode<a>>, OctreeNode<a>, FSharpList<OctreeNode<a>>> where a : I3DCoordinate
        {
            /// <summary>
            /// One shared instance serves every call, since the predicate and the list arrive as
            /// arguments and the class holds no state.
            /// </summary>
            internal static readonly SubnodeFilterFunc<a> Instance = new SubnodeFilterFunc<a>();

            internal SubnodeFilterFunc()
            {
            }

            public override FSharpList<OctreeNode<a>> Invoke(FSharpFunc<OctreeNode<a>, bool> func, FSharpList<OctreeNode<a>> results, OctreeNode<a> node)
            {
                if (!func.Invoke(node))
                {
                    return results;
                }
                // leafFunc and treeFunc both capture the same results list; only the one that
                // matches the node's kind runs, so the other is discarded.
                FSharpFunc<LeafNode<a>, FSharpList<OctreeNode<a>>> leafFunc = new LeafNodeCollector<a>(results, node);
                // Passes this instance as the recursive function, so the children are filtered by
                // the same predicate.
                FSharpFunc<TreeNode<a>, FSharpList<OctreeNode<a>>> treeFunc = new TreeNodeFilterFunc<a>(this, func, results);
                NodeType<a> nodeType = node.nodeType;
                NodeType<a>.Tree tree = nodeType as NodeType<a>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<a>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Leaf case of the findNodeContaining lookup: returns the node it was built with, so
        /// descent ends at the leaf that was reached.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLeafNodeFunc<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal ConstantLeafNodeFunc(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        /// <summary>
        /// An empty slot ends the search at oNode, so a lookup in an unfilled octant returns the
        /// nearest existing parent rather than a leaf.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeOptionInvoker<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Holds the FindNodeHolder typed as object. Invoke casts it back to recurse, so any
            /// other object here makes the cast throw InvalidCastException.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeOptionInvoker(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                if (child == null)
                {
                    return oNode;
                }
                // Recursion restarts at the child with the same pos, through a new
                // FindNodeCurriedFunc obtained from the holder, which repeats the leaf-or-tree
                // choice at that level.
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((FindNodeHolder)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class FindNodeTreeInvoker<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Same three captures as FindNodeOptionInvoker: the holder as object, the lookup
            /// position and the tree node being looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeTreeInvoker(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Two-argument lookup step used by findNodeContaining: it takes pos and the node to
        /// examine, and carries the holder so the tree case can build its own closures.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedFunc<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedFunc(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            /// <summary>
            /// Returns oNode when it is a leaf; otherwise the tree case decides whether to go
            /// deeper.
            /// </summary>
            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new ConstantLeafNodeFunc<c>(oNode);
                // Both closures are created at every step, and only the one matching oNode's kind
                // is invoked.
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new FindNodeTreeInvoker<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Carries the recursion for findNodeContaining. DirectInvoke builds a new lookup closure
        /// from the stored field, which findNodeContaining points at the holder itself.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeHolder
        {
            public object internalFindNodeContaining;

            public FindNodeHolder(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new FindNodeCurriedFunc<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Wraps the partly applied lookup as a plain one-argument function from node to node;
        /// Invoke just forwards to Inner.
        /// </summary>
        [Serializable]
        internal sealed class ComposedNodeFunc<b> : FSharpFunc<OctreeNode<b>, OctreeNode<b>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, OctreeNode<b>> Inner;

            internal ComposedNodeFunc(FSharpFunc<OctreeNode<b>, OctreeNode<b>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<b> Invoke(OctreeNode<b> node)
            {
                return Inner.Invoke(node);
            }
        }

        [Serializable]
        internal sealed class FindNodeCurriedOuter<a, b> : FSharpFunc<a, FSharpFunc<OctreeNode<b>, OctreeNode<b>>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedOuter(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            /// <summary>
            /// Wraps the curried lookup for pos so it can be applied to a node with InvokeFast.
            /// </summary>
            public override FSharpFunc<OctreeNode<b>, OctreeNode<b>> Invoke(a pos)
            {
                // DirectInvoke builds the two-argument lookup, and Invoke(pos) on it returns that
                // lookup with pos fixed, waiting for the node.
                FSharpFunc<OctreeNode<b>, OctreeNode<b>> func = ((FindNodeHolder)internalFindNodeContaining).DirectInvoke<b>().Invoke(pos);
                return new ComposedNodeFunc<b>(func);
            }
        }

        /// <summary>
        /// Curried x + y; SubtractAxisX below is the matching x - y. Both are stateless and shared
        /// through Instance.
        /// </summary>
        [Serializable]
        internal sealed class AddAxisX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddAxisX Instance = new AddAxisX();

            internal AddAxisX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractAxisX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractAxisX Instance = new SubtractAxisX();

            internal SubtractAxisX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        /// <summary>
        /// generateSplitNode uses this pair to move a child centre up or down by a quarter of the
        /// parent size on X; the Y and Z pairs below do the same on their axes.
        /// </summary>
        [Serializable]
        internal sealed class AddAxisXCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddAxisXCenter Instance = new AddAxisXCenter();

            internal AddAxisXCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractAxisXCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractAxisXCenter Instance = new SubtractAxisXCenter();

            internal SubtractAxisXCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddAxisYCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddAxisYCenter Instance = new AddAxisYCenter();

            internal AddAxisYCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractAxisYCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractAxisYCenter Instance = new SubtractAxisYCenter();

            internal SubtractAxisYCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddAxisZCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddAxisZCenter Instance = new AddAxisZCenter();

            internal AddAxisZCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractAxisZCenter : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractAxisZCenter Instance = new SubtractAxisZCenter();

            internal SubtractAxisZCenter()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        /// <summary>
        /// Initializer for ArrayModule.Initialize in generateSplitNode: it returns None for every
        /// index, so each of the eight slots starts empty.
        /// </summary>
        [Serializable]
        internal sealed class EmptySubnodeFunc<a> : FSharpFunc<int, FSharpOption<OctreeNode<a>>> where a : I3DCoordinate
        {
            internal static readonly EmptySubnodeFunc<a> Instance = new EmptySubnodeFunc<a>();

            internal EmptySubnodeFunc()
            {
            }

            public override FSharpOption<OctreeNode<a>> Invoke(int i)
            {
                return null;
            }
        }

        /// <summary>
        /// Another curried x + y; SubtractSizeX and the Y and Z pairs below follow the same
        /// pattern, adding or subtracting their two arguments.
        /// </summary>
        [Serializable]
        internal sealed class AddSizeX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddSizeX Instance = new AddSizeX();

            internal AddSizeX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractSizeX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractSizeX Instance = new SubtractSizeX();

            internal SubtractSizeX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddSizeY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddSizeY Instance = new AddSizeY();

            internal AddSizeY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractSizeY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractSizeY Instance = new SubtractSizeY();

            internal SubtractSizeY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddSizeZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddSizeZ Instance = new AddSizeZ();

            internal AddSizeZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractSizeZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractSizeZ Instance = new SubtractSizeZ();

            internal SubtractSizeZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        /// <summary>
        /// Wraps containedPoints as an F# function so it can be passed where a node-to-points
        /// mapping is expected.
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsFunc<a> : FSharpFunc<OctreeNode<a>, IEnumerable<a>> where a : I3DCoordinate
        {
            internal static readonly ContainedPointsFunc<a> Instance = new ContainedPointsFunc<a>();

            internal ContainedPointsFunc()
            {
            }

            public override IEnumerable<a> Invoke(OctreeNode<a> oNode)
            {
                return Octree.containedPoints<a>(oNode);
            }
        }

        /// <summary>
        /// Returns the option as given; used as a Choose chooser it keeps present children and
        /// drops empty slots.
        /// </summary>
        [Serializable]
        internal sealed class OptionPassThroughFunc<a> : FSharpFunc<FSharpOption<OctreeNode<a>>, FSharpOption<OctreeNode<a>>> where a : I3DCoordinate
        {
            internal static readonly OptionPassThroughFunc<a> Instance = new OptionPassThroughFunc<a>();

            internal OptionPassThroughFunc()
            {
            }

            public override FSharpOption<OctreeNode<a>> Invoke(FSharpOption<OctreeNode<a>> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Two-argument step used by insertElement's lookup. It forwards to DescendToLeaf, so the
        /// descent logic itself lives in that static method.
        /// </summary>
        [Serializable]
        internal sealed class InsertElementFunc<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            internal static readonly InsertElementFunc<c> Instance = new InsertElementFunc<c>();

            internal InsertElementFunc()
            {
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                return Octree.DescendToLeaf<c>(pos, oNode);
            }
        }

        /// <summary>
        /// Stateless holder; DirectInvoke returns the shared InsertElementFunc, so insertElement
        /// needs no self-reference as findNodeContaining does.
        /// </summary>
        [Serializable]
        internal sealed class InsertElementHolder
        {
            internal static readonly InsertElementHolder Instance = new InsertElementHolder();

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return InsertElementFunc<c>.Instance;
            }
        }

        /// <summary>
        /// Forwards a node to the lookup that already has the element fixed.
        /// </summary>
        [Serializable]
        internal sealed class ComposedInsertNodeFunc<a> : FSharpFunc<OctreeNode<a>, OctreeNode<a>> where a : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<a>, OctreeNode<a>> Inner;

            internal ComposedInsertNodeFunc(FSharpFunc<OctreeNode<a>, OctreeNode<a>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<a> Invoke(OctreeNode<a> node)
            {
                return Inner.Invoke(node);
            }
        }

        [Serializable]
        internal sealed class InsertCurriedFunc<a> : FSharpFunc<a, FSharpFunc<OctreeNode<a>, OctreeNode<a>>> where a : I3DCoordinate
        {
            /// <summary>
            /// Despite its name, this field holds the InsertElementHolder; Invoke casts it to that
            /// type, so any other object would throw InvalidCastException.
            /// </summary>
            public object internalFindNodeContaining;

            internal InsertCurriedFunc(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<a>, OctreeNode<a>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<a>, OctreeNode<a>> func = ((InsertElementHolder)internalFindNodeContaining).DirectInvoke<a>().Invoke(pos);
                return new ComposedInsertNodeFunc<a>(func);
            }
        }

        /// <summary>
        /// insertElement picks this for the upper side on X to place a new child's centre a quarter
        /// of the parent size above the parent centre; SubtractInsertX and the Y and Z pairs cover
        /// the other sides and axes.
        /// </summary>
        [Serializable]
        internal sealed class AddInsertX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddInsertX Instance = new AddInsertX();

            internal AddInsertX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractInsertX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractInsertX Instance = new SubtractInsertX();

            internal SubtractInsertX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddInsertY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddInsertY Instance = new AddInsertY();

            internal AddInsertY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractInsertY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractInsertY Instance = new SubtractInsertY();

            internal SubtractInsertY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddInsertZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddInsertZ Instance = new AddInsertZ();

            internal AddInsertZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractInsertZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractInsertZ Instance = new SubtractInsertZ();

            internal SubtractInsertZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        /// <summary>
        /// Forwards to DescendToLeafAlt; insertElementAlt reaches it through
        /// ContainingLeafDescenderHolder and InsertAltCurriedFunc.
        /// </summary>
        [Serializable]
        internal sealed class ContainingLeafDescender<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            internal static readonly ContainingLeafDescender<c> Instance = new ContainingLeafDescender<c>();

            internal ContainingLeafDescender()
            {
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                return Octree.DescendToLeafAlt<c>(pos, oNode);
            }
        }

        /// <summary>
        /// Stateless singleton whose DirectInvoke returns the shared ContainingLeafDescender.
        /// </summary>
        [Serializable]
        internal sealed class ContainingLeafDescenderHolder
        {
            internal static readonly ContainingLeafDescenderHolder Instance = new ContainingLeafDescenderHolder();

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return ContainingLeafDescender<c>.Instance;
            }
        }

        /// <summary>
        /// Forwards a node to the Alt lookup with the element already fixed.
        /// </summary>
        [Serializable]
        internal sealed class ComposedInsertAltNodeFunc<a> : FSharpFunc<OctreeNode<a>, OctreeNode<a>> where a : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<a>, OctreeNode<a>> Inner;

            internal ComposedInsertAltNodeFunc(FSharpFunc<OctreeNode<a>, OctreeNode<a>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<a> Invoke(OctreeNode<a> node)
            {
                return Inner.Invoke(node);
            }
        }

        [Serializable]
        internal sealed class InsertAltCurriedFunc<a> : FSharpFunc<a, FSharpFunc<OctreeNode<a>, OctreeNode<a>>> where a : I3DCoordinate
        {
            /// <summary>
            /// Holds the ContainingLeafDescenderHolder as object; Invoke casts it to that type
            /// before building the lookup.
            /// </summary>
            public object internalFindNodeContaining;

            internal InsertAltCurriedFunc(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<a>, OctreeNode<a>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<a>, OctreeNode<a>> func = ((ContainingLeafDescenderHolder)internalFindNodeContaining).DirectInvoke<a>().Invoke(pos);
                return new ComposedInsertAltNodeFunc<a>(func);
            }
        }

        /// <summary>
        /// Iterate step for a leaf split: each element goes through insertElementAlt again,
        /// starting at the node that was just turned into a tree and with the same capacity.
        /// </summary>
        [Serializable]
        internal sealed class InsertAltElementFunc<a> : FSharpFunc<a, Unit> where a : I3DCoordinate
        {
            public int capacity;

            public OctreeNode<a> parentNode;

            internal InsertAltElementFunc(int capacity, OctreeNode<a> parentNode)
            {
                this.capacity = capacity;
                this.parentNode = parentNode;
            }

            public override Unit Invoke(a elem)
            {
                Octree.insertElementAlt<a>(elem, capacity, parentNode);
                // null is the F# Unit value; Iterate only needs the side effect of the insert.
                return null;
            }
        }

        /// <summary>
        /// InsertIntoTreeOctant uses this pair to offset a new leaf's centre on X; the Y and Z
        /// pairs below do the same on their axes.
        /// </summary>
        [Serializable]
        internal sealed class AddPushX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddPushX Instance = new AddPushX();

            internal AddPushX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractPushX : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractPushX Instance = new SubtractPushX();

            internal SubtractPushX()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddPushY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddPushY Instance = new AddPushY();

            internal AddPushY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractPushY : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractPushY Instance = new SubtractPushY();

            internal SubtractPushY()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        [Serializable]
        internal sealed class AddPushZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly AddPushZ Instance = new AddPushZ();

            internal AddPushZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x + y;
            }
        }

        [Serializable]
        internal sealed class SubtractPushZ : OptimizedClosures.FSharpFunc<double, double, double>
        {
            internal static readonly SubtractPushZ Instance = new SubtractPushZ();

            internal SubtractPushZ()
            {
            }

            public override double Invoke(double x, double y)
            {
                return x - y;
            }
        }

        /// <summary>
        /// Curried factory: it takes five bounds here and maxZ in the next call, then the node.
        /// RangeSearchTreeFunc relies on this exact argument order.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateFactory<c> : OptimizedClosures.FSharpFunc<double, double, double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>> where c : I3DCoordinate
        {
            /// <summary>
            /// The factory holds no state and is shared; each application creates a new
            /// BoundsPredicate holding the first five bounds.
            /// </summary>
            internal static readonly BoundsPredicateFactory<c> Instance = new BoundsPredicateFactory<c>();

            internal BoundsPredicateFactory()
            {
            }

            public override FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>> Invoke(double minX, double maxX, double minY, double maxY, double minZ)
            {
                return new BoundsPredicate<c>(this, minX, maxX, minY, maxY, minZ);
            }
        }

        /// <summary>
        /// Holds minX to minZ and a back reference to its factory; applying maxZ and then a node
        /// runs the strict overlap test.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicate<c> : OptimizedClosures.FSharpFunc<double, OctreeNode<c>, bool> where c : I3DCoordinate
        {
            public BoundsPredicateFactory<c> Factory;

            public double minX;

            public double maxX;

            public double minY;

            public double maxY;

            public double minZ;

            internal BoundsPredicate(BoundsPredicateFactory<c> factory, double minX, double maxX, double minY, double maxY, double minZ)
            {
                this.Factory = factory;
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
            }

            /// <summary>
            /// Strict box overlap: nodes that only touch the query box at a face are excluded. maxZ
            /// comes in as an argument rather than a field, because the factory applies it last.
            /// </summary>
            public override bool Invoke(double maxZ, OctreeNode<c> node)
            {
                return node.MinX < maxX && node.MaxX > minX && node.MinY < maxY && node.MaxY > minY && node.MinZ < maxZ && node.MaxZ > minZ;
            }
        }

        /// <summary>
        /// Stateless wrapper passed as object into RangeSearchTreeFunc; DirectInvoke returns the
        /// shared factory typed as a six-step curried function ending in the node test.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateHolder
        {
            internal static readonly BoundsPredicateHolder Instance = new BoundsPredicateHolder();

            internal FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>>>>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return BoundsPredicateFactory<c>.Instance;
            }
        }

        [Serializable]
        internal sealed class WithinRangeFilter<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            /// <summary>
            /// The query point; distances are measured from it to each candidate point.
            /// </summary>
            public a element;

            public double range;

            internal WithinRangeFilter(a element, double range)
            {
                this.element = element;
                this.range = range;
            }

            /// <summary>
            /// Compares squared distances, so no square root is needed. A point at exactly range is
            /// excluded, and a negative range acts like its absolute value.
            /// </summary>
            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < range * range;
            }
        }

        /// <summary>
        /// Leaf case of containedPointsWithinRange. It filters the leaf's own list through
        /// WithinRangeFilter, keeping list order; the filter is lazy and runs when the result is
        /// enumerated, over the list read at the call.
        /// </summary>
        [Serializable]
        internal sealed class LeafRangeFilter<a, b> : FSharpFunc<LeafNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double range;

            internal LeafRangeFilter(a element, double range)
            {
                this.element = element;
                this.range = range;
            }

            public override IEnumerable<b> Invoke(LeafNode<b> lNode)
            {
                return SeqModule.Filter<b>(new WithinRangeFilter<a, b>(element, range), lNode.contents);
            }
        }

        /// <summary>
        /// Range-search counterpart of LeafNodeCollector: puts a passing leaf node in front of
        /// results.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchLeafNodeCollector<b> : FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpList<OctreeNode<b>> results;

            public OctreeNode<b> node;

            internal RangeSearchLeafNodeCollector(FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                this.results = results;
                this.node = node;
            }

            public override FSharpList<OctreeNode<b>> Invoke(LeafNode<b> lNode)
            {
                return FSharpList<OctreeNode<b>>.Cons(node, results);
            }
        }

        /// <summary>
        /// Fold step for RangeSearchTreeNodeFilterFunc, feeding each child back into
        /// RangeSearchSubnodeFilterFunc with the same box test.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchRecursiveSubnodeFilter<b> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            internal RangeSearchRecursiveSubnodeFilter(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpList<OctreeNode<b>> res, OctreeNode<b> chld)
            {
                return FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, res, chld);
            }
        }

        /// <summary>
        /// Chooser that keeps present children and drops empty slots before the fold.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchOptionIdentityFunc<b> : FSharpFunc<FSharpOption<OctreeNode<b>>, FSharpOption<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly RangeSearchOptionIdentityFunc<b> Instance = new RangeSearchOptionIdentityFunc<b>();

            internal RangeSearchOptionIdentityFunc()
            {
            }

            public override FSharpOption<OctreeNode<b>> Invoke(FSharpOption<OctreeNode<b>> x)
            {
                return Operators.Identity<FSharpOption<OctreeNode<b>>>(x);
            }
        }

        /// <summary>
        /// Tree case of the range-search filter: folds existing children in slot order 0 to 7,
        /// starting from the list captured when the tree node passed.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchTreeNodeFilterFunc<b> : FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            public FSharpList<OctreeNode<b>> results;

            internal RangeSearchTreeNodeFilterFunc(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
                this.results = results;
            }

            public override FSharpList<OctreeNode<b>> Invoke(TreeNode<b> tNode)
            {
                return ArrayModule.Fold<OctreeNode<b>, FSharpList<OctreeNode<b>>>(new RangeSearchRecursiveSubnodeFilter<b>(recursivefilterSubnodes, func), results, ArrayModule.Choose<FSharpOption<OctreeNode<b>>, OctreeNode<b>>(RangeSearchOptionIdentityFunc<b>.Instance, tNode.daughterNodes));
            }
        }

        /// <summary>
        /// Same prune-or-collect recursion as SubnodeFilterFunc, used by RangeSearchTreeFunc: a
        /// node whose box misses the query cube is dropped with its whole subtree.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchSubnodeFilterFunc<b> : OptimizedClosures.FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly RangeSearchSubnodeFilterFunc<b> Instance = new RangeSearchSubnodeFilterFunc<b>();

            internal RangeSearchSubnodeFilterFunc()
            {
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                if (!func.Invoke(node))
                {
                    return results;
                }
                FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> leafFunc = new RangeSearchLeafNodeCollector<b>(results, node);
                FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> treeFunc = new RangeSearchTreeNodeFilterFunc<b>(this, func, results);
                NodeType<b> nodeType = node.nodeType;
                NodeType<b>.Tree tree = nodeType as NodeType<b>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<b>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Maps each collected leaf node to its points through containedPoints.
        /// </summary>
        [Serializable]
        internal sealed class RangeSearchContainedPointsFunc<b> : FSharpFunc<OctreeNode<b>, IEnumerable<b>> where b : I3DCoordinate
        {
            internal static readonly RangeSearchContainedPointsFunc<b> Instance = new RangeSearchContainedPointsFunc<b>();

            internal RangeSearchContainedPointsFunc()
            {
            }

            public override IEnumerable<b> Invoke(OctreeNode<b> oNode)
            {
                return Octree.containedPoints<b>(oNode);
            }
        }

        [Serializable]
        internal sealed class RangeSearchTreeFunc<a, b> : FSharpFunc<TreeNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double range;

            public OctreeNode<b> oNode;

            /// <summary>
            /// Stored as object and cast to BoundsPredicateHolder in Invoke, so any other holder
            /// type here makes the cast throw.
            /// </summary>
            public object overlapsNode;

            internal RangeSearchTreeFunc(a element, double range, OctreeNode<b> oNode, object overlapsNode)
            {
                this.element = element;
                this.range = range;
                this.oNode = oNode;
                this.overlapsNode = overlapsNode;
            }

            /// <summary>
            /// Range search on a tree: the query box is the cube element ± range. All points of
            /// overlapping leaves are returned without a distance check, so this can return more
            /// points than the leaf path does.
            /// </summary>
            public override IEnumerable<b> Invoke(TreeNode<b> tNode)
            {
                double minX = element.X - range;
                double maxX = element.X + range;
                double minY = element.Y - range;
                double maxY = element.Y + range;
                double minZ = element.Z - range;
                double maxZ = element.Z + range;
                FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>>>>> factory = ((BoundsPredicateHolder)overlapsNode).DirectInvoke<b>();
                // The factory takes the first five bounds in one InvokeFast call and maxZ in a
                // separate Invoke, matching how BoundsPredicateFactory splits its arguments.
                FSharpFunc<OctreeNode<b>, bool> func = FSharpFunc<double, double>.InvokeFast<double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>(factory, minX, maxX, minY, maxY, minZ).Invoke(maxZ);
                FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes = RangeSearchSubnodeFilterFunc<b>.Instance;
                // The filter starts from oNode, the node given to containedPointsWithinRange, not
                // from the tree item passed in.
                FSharpList<OctreeNode<b>> nodes = FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, FSharpList<OctreeNode<b>>.Empty, oNode);
                // Collect joins the leaves' point lists in list order, which is the reverse of the
                // order the leaves were visited, since each passing leaf is consed in front.
                return SeqModule.Collect<OctreeNode<b>, IEnumerable<b>, b>(RangeSearchContainedPointsFunc<b>.Instance, nodes);
            }
        }

        /// <summary>
        /// Leaf case for the FindNodeHolder2 lookup family: returns the captured node unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLeafNodeFunc2<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal ConstantLeafNodeFunc2(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        [Serializable]
        internal sealed class FindNodeOptionInvoker2<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Cast to FindNodeHolder2 in Invoke, so this family only works when given that holder
            /// type.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeOptionInvoker2(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                // An empty slot ends descent at the node captured here, as in
                // FindNodeOptionInvoker.
                if (child == null)
                {
                    return oNode;
                }
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((FindNodeHolder2)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class FindNodeTreeInvoker2<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Captures the FindNodeHolder2 as object, the lookup position and the tree node being
            /// looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeTreeInvoker2(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Lookup step of the FindNodeHolder2 family: a leaf returns itself, a tree goes through
        /// FindNodeTreeInvoker2.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedFunc2<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedFunc2(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new ConstantLeafNodeFunc2<c>(oNode);
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new FindNodeTreeInvoker2<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Holder for the second lookup family; DirectInvoke builds a FindNodeCurriedFunc2 from the
        /// stored field, so that field must hold the holder itself for recursion to reach it.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeHolder2
        {
            public object internalFindNodeContaining;

            public FindNodeHolder2(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new FindNodeCurriedFunc2<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Forwards a node to the partly applied lookup of the FindNodeHolder2 family.
        /// </summary>
        [Serializable]
        internal sealed class ComposedNodeFunc2<c> : FSharpFunc<OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<c>, OctreeNode<c>> Inner;

            internal ComposedNodeFunc2(FSharpFunc<OctreeNode<c>, OctreeNode<c>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<c> Invoke(OctreeNode<c> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Fixes pos in the FindNodeHolder2 lookup and wraps the result as a node-to-node function.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedOuter2<a, c> : FSharpFunc<a, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> where a : I3DCoordinate where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedOuter2(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<c>, OctreeNode<c>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<c>, OctreeNode<c>> func = ((FindNodeHolder2)internalFindNodeContaining).DirectInvoke<c>().Invoke(pos);
                return new ComposedNodeFunc2<c>(func);
            }
        }

        /// <summary>
        /// Built by MakeBoundsPredicate with all six bounds at once, unlike the curried
        /// BoundsPredicate, which receives maxZ separately.
        /// </summary>
        [Serializable]
        internal sealed class BoundsOverlapPredicate<c> : FSharpFunc<OctreeNode<c>, bool> where c : I3DCoordinate
        {
            public double minX;

            public double maxX;

            public double minY;

            public double maxY;

            public double minZ;

            public double maxZ;

            internal BoundsOverlapPredicate(double minX, double maxX, double minY, double maxY, double minZ, double maxZ)
            {
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
                this.maxZ = maxZ;
            }

            public override bool Invoke(OctreeNode<c> node)
            {
                // Same strict overlap as BoundsPredicate, but read through getBounds; node extents
                // equal to the query edge do not count.
                return node.getBounds().xMin < maxX && node.getBounds().xMax > minX && node.getBounds().yMin < maxY && node.getBounds().yMax > minY && node.getBounds().zMin < maxZ && node.getBounds().zMax > minZ;
            }
        }

        [Serializable]
        internal sealed partial class RangeFilterBase<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            /// <summary>
            /// Query point and radius captured for a per-point test over b.
            /// </summary>
            public a element;

            public double range;

            internal RangeFilterBase(a element, double range)
            {
                this.element = element;
                this.range = range;
            }
        }

        /// <summary>
        /// Used by FindRangeElements to map each overlapping leaf node to its points through
        /// containedPoints.
        /// </summary>
        [Serializable]
        internal sealed class RangeElementsContainedPointsFunc<b> : FSharpFunc<OctreeNode<b>, IEnumerable<b>> where b : I3DCoordinate
        {
            internal static readonly RangeElementsContainedPointsFunc<b> Instance = new RangeElementsContainedPointsFunc<b>();

            internal RangeElementsContainedPointsFunc()
            {
            }

            public override IEnumerable<b> Invoke(OctreeNode<b> oNode)
            {
                return Octree.containedPoints<b>(oNode);
            }
        }

        /// <summary>
        /// Carries only the predicate; the list and the child are supplied by ArrayModule.Fold on
        /// each step.
        /// </summary>
        [Serializable]
        internal sealed class NodeAccumulator<b> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, bool> func;

            internal NodeAccumulator(FSharpFunc<OctreeNode<b>, bool> func)
            {
                this.func = func;
            }

            /// <summary>
            /// Fold step for CollectOverlappingSubnodes: each child is tested and, if it passes,
            /// added or descended into.
            /// </summary>
            public override FSharpList<OctreeNode<b>> Invoke(FSharpList<OctreeNode<b>> res, OctreeNode<b> chld)
            {
                return Octree.CollectOverlappingNodes<b>(func, res, chld);
            }
        }

        /// <summary>
        /// Chooser for CollectOverlappingSubnodes: returns each slot's option unchanged, so Choose
        /// keeps the children that exist.
        /// </summary>
        [Serializable]
        internal sealed class OverlappingOptionPassThroughFunc<b> : FSharpFunc<FSharpOption<OctreeNode<b>>, FSharpOption<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly OverlappingOptionPassThroughFunc<b> Instance = new OverlappingOptionPassThroughFunc<b>();

            internal OverlappingOptionPassThroughFunc()
            {
            }

            public override FSharpOption<OctreeNode<b>> Invoke(FSharpOption<OctreeNode<b>> x)
            {
                return x;
            }
        }

        /// <summary>
        /// Leaf case of the k-nearest start lookup: the reached leaf is the node whose size sets
        /// the first radius.
        /// </summary>
        [Serializable]
        internal sealed class KNearestConstantLeafNodeFunc<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal KNearestConstantLeafNodeFunc(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        [Serializable]
        internal sealed class KNearestFindNodeOptionInvoker<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Cast to KNearestFindNodeHolder in Invoke; findKNearestNeighboursWithinRange sets the
            /// holder's field to the holder itself so this cast finds it.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal KNearestFindNodeOptionInvoker(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                if (child == null)
                {
                    // An empty slot stops descent at oNode, and the starting radius is then taken
                    // from that node's size, which is larger than the missing child's would be.
                    return oNode;
                }
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((KNearestFindNodeHolder)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class KNearestFindNodeTreeInvoker<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Captures the KNearestFindNodeHolder as object, the element position and the tree
            /// node being looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal KNearestFindNodeTreeInvoker(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Lookup step of the k-nearest family: a leaf returns itself, a tree goes through
        /// KNearestFindNodeTreeInvoker.
        /// </summary>
        [Serializable]
        internal sealed class KNearestFindNodeCurriedFunc<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal KNearestFindNodeCurriedFunc(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new KNearestConstantLeafNodeFunc<c>(oNode);
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new KNearestFindNodeTreeInvoker<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Holder for the k-nearest lookup; DirectInvoke builds a KNearestFindNodeCurriedFunc from
        /// the stored field, which the caller points back at this holder.
        /// </summary>
        [Serializable]
        internal sealed class KNearestFindNodeHolder
        {
            public object internalFindNodeContaining;

            public KNearestFindNodeHolder(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new KNearestFindNodeCurriedFunc<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Forwards a node to the k-nearest lookup with the element already fixed.
        /// </summary>
        [Serializable]
        internal sealed class KNearestComposedNodeFunc<b> : FSharpFunc<OctreeNode<b>, OctreeNode<b>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, OctreeNode<b>> Inner;

            internal KNearestComposedNodeFunc(FSharpFunc<OctreeNode<b>, OctreeNode<b>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<b> Invoke(OctreeNode<b> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Fixes pos in the k-nearest lookup and wraps it, so InvokeFast can then apply it to the
        /// root.
        /// </summary>
        [Serializable]
        internal sealed class KNearestFindNodeCurriedOuter<a, b> : FSharpFunc<a, FSharpFunc<OctreeNode<b>, OctreeNode<b>>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal KNearestFindNodeCurriedOuter(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<b>, OctreeNode<b>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<b>, OctreeNode<b>> func = ((KNearestFindNodeHolder)internalFindNodeContaining).DirectInvoke<b>().Invoke(pos);
                return new KNearestComposedNodeFunc<b>(func);
            }
        }

        /// <summary>
        /// Sort key for the k-nearest result. Squared distance orders points the same way as
        /// distance for non-negative values, so no square root is taken. Example: distances 1 and 2
        /// sort by keys 1 and 4.
        /// </summary>
        [Serializable]
        internal sealed class DistanceSquaredFunc<a, b> : FSharpFunc<b, double> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            internal DistanceSquaredFunc(a element)
            {
                this.element = element;
            }

            public override double Invoke(b pt)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pt);
            }
        }

        [Serializable]
        internal sealed class WithinMaxRangeFilter<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            /// <summary>
            /// The query point that every candidate's squared distance is measured from.
            /// </summary>
            public a element;

            public double maxRange;

            internal WithinMaxRangeFilter(a element, double maxRange)
            {
                this.element = element;
                this.maxRange = maxRange;
            }

            public override bool Invoke(b pn)
            {
                // Strict: a point at exactly maxRange is left out, matching the < comparisons
                // elsewhere.
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < maxRange * maxRange;
            }
        }

        /// <summary>
        /// Leaf case for the FindNodeHolder4 lookup family: returns the captured node unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLeafNodeFunc4<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal ConstantLeafNodeFunc4(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        [Serializable]
        internal sealed class FindNodeOptionInvoker4<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Cast to FindNodeHolder4 in Invoke, so this family only works when given that holder
            /// type.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeOptionInvoker4(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                if (child == null)
                {
                    return oNode;
                }
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((FindNodeHolder4)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class FindNodeTreeInvoker4<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Captures the FindNodeHolder4 as object, the lookup position and the tree node being
            /// looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeTreeInvoker4(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Lookup step of the FindNodeHolder4 family, with the same leaf-or-tree choice as
        /// FindNodeCurriedFunc.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedFunc4<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedFunc4(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new ConstantLeafNodeFunc4<c>(oNode);
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new FindNodeTreeInvoker4<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Holder for the fourth lookup family; DirectInvoke builds a FindNodeCurriedFunc4 from the
        /// stored field.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeHolder4
        {
            public object internalFindNodeContaining;

            public FindNodeHolder4(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new FindNodeCurriedFunc4<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Forwards a node to the partly applied lookup of the FindNodeHolder4 family.
        /// </summary>
        [Serializable]
        internal sealed class ComposedNodeFunc4<b> : FSharpFunc<OctreeNode<b>, OctreeNode<b>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, OctreeNode<b>> Inner;

            internal ComposedNodeFunc4(FSharpFunc<OctreeNode<b>, OctreeNode<b>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<b> Invoke(OctreeNode<b> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Fixes pos in the FindNodeHolder4 lookup and wraps the result as a node-to-node function.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedOuter4<a, b> : FSharpFunc<a, FSharpFunc<OctreeNode<b>, OctreeNode<b>>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedOuter4(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<b>, OctreeNode<b>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<b>, OctreeNode<b>> func = ((FindNodeHolder4)internalFindNodeContaining).DirectInvoke<b>().Invoke(pos);
                return new ComposedNodeFunc4<b>(func);
            }
        }

        /// <summary>
        /// Squared distance with pt passed first and element second, the reverse argument order of
        /// DistanceSquaredFunc.
        /// </summary>
        [Serializable]
        internal sealed class DistanceFromElementFunc<a, b> : FSharpFunc<b, double> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            internal DistanceFromElementFunc(a element)
            {
                this.element = element;
            }

            public override double Invoke(b pt)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(pt, element);
            }
        }

        /// <summary>
        /// Squared distance from element to each point, in the same argument order as
        /// DistanceSquaredFunc.
        /// </summary>
        [Serializable]
        internal sealed class SquaredDistanceFunc2<a, b> : FSharpFunc<b, double> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            internal SquaredDistanceFunc2(a element)
            {
                this.element = element;
            }

            public override double Invoke(b pt)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pt);
            }
        }

        /// <summary>
        /// Keeps points strictly closer than dist by squared distance. Example: dist 3 keeps a
        /// point at squared distance 8 and drops one at 9.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceFilter<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal WithinDistanceFilter(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Stateless factory of the second bounds family; it takes five bounds and returns a
        /// BoundsPredicate2 waiting for maxZ and the node.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateFactory2<c> : OptimizedClosures.FSharpFunc<double, double, double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>> where c : I3DCoordinate
        {
            internal static readonly BoundsPredicateFactory2<c> Instance = new BoundsPredicateFactory2<c>();

            internal BoundsPredicateFactory2()
            {
            }

            public override FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>> Invoke(double minX, double maxX, double minY, double maxY, double minZ)
            {
                return new BoundsPredicate2<c>(this, minX, maxX, minY, maxY, minZ);
            }
        }

        /// <summary>
        /// Same strict face test as BoundsPredicate, over node.MinX and the other bound properties,
        /// with maxZ supplied as the first Invoke argument.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicate2<c> : OptimizedClosures.FSharpFunc<double, OctreeNode<c>, bool> where c : I3DCoordinate
        {
            public BoundsPredicateFactory2<c> Factory;

            public double minX;

            public double maxX;

            public double minY;

            public double maxY;

            public double minZ;

            internal BoundsPredicate2(BoundsPredicateFactory2<c> factory, double minX, double maxX, double minY, double maxY, double minZ)
            {
                this.Factory = factory;
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
            }

            public override bool Invoke(double maxZ, OctreeNode<c> node)
            {
                return node.MinX < maxX && node.MaxX > minX && node.MinY < maxY && node.MaxY > minY && node.MinZ < maxZ && node.MaxZ > minZ;
            }
        }

        /// <summary>
        /// Wrapper passed as object into DistanceRangeSearchFunc, which casts it back and calls
        /// DirectInvoke to reach the shared factory.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateHolder2
        {
            internal static readonly BoundsPredicateHolder2 Instance = new BoundsPredicateHolder2();

            internal FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>>>>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return BoundsPredicateFactory2<c>.Instance;
            }
        }

        /// <summary>
        /// Strict squared-distance test used by LeafDistanceFilter; a point at exactly dist is left
        /// out.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceFilter2<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal WithinDistanceFilter2(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Leaf case of a distance search: filters the leaf's own list lazily, keeping list order.
        /// </summary>
        [Serializable]
        internal sealed class LeafDistanceFilter<a, b> : FSharpFunc<LeafNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal LeafDistanceFilter(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override IEnumerable<b> Invoke(LeafNode<b> lNode)
            {
                return SeqModule.Filter<b>(new WithinDistanceFilter2<a, b>(element, dist), lNode.contents);
            }
        }

        /// <summary>
        /// Maps each collected leaf node to its points for DistanceRangeSearchFunc.
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsFunc4<b> : FSharpFunc<OctreeNode<b>, IEnumerable<b>> where b : I3DCoordinate
        {
            internal static readonly ContainedPointsFunc4<b> Instance = new ContainedPointsFunc4<b>();

            internal ContainedPointsFunc4()
            {
            }

            public override IEnumerable<b> Invoke(OctreeNode<b> oNode)
            {
                return Octree.containedPoints<b>(oNode);
            }
        }

        /// <summary>
        /// Puts a passing leaf node in front of the collected list, sharing the old list as its
        /// tail.
        /// </summary>
        [Serializable]
        internal sealed class LeafNodeCollector3<b> : FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpList<OctreeNode<b>> results;

            public OctreeNode<b> node;

            internal LeafNodeCollector3(FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                this.results = results;
                this.node = node;
            }

            public override FSharpList<OctreeNode<b>> Invoke(LeafNode<b> lNode)
            {
                return FSharpList<OctreeNode<b>>.Cons(node, results);
            }
        }

        /// <summary>
        /// Fold step that sends each child back into SubnodeFilterFunc3 with the same box test.
        /// </summary>
        [Serializable]
        internal sealed class RecursiveSubnodeFilter3<b> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            internal RecursiveSubnodeFilter3(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpList<OctreeNode<b>> res, OctreeNode<b> chld)
            {
                return FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, res, chld);
            }
        }

        /// <summary>
        /// Chooser that keeps present children and drops empty slots.
        /// </summary>
        [Serializable]
        internal sealed class OptionIdentityFunc3<b> : FSharpFunc<FSharpOption<OctreeNode<b>>, FSharpOption<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly OptionIdentityFunc3<b> Instance = new OptionIdentityFunc3<b>();

            internal OptionIdentityFunc3()
            {
            }

            public override FSharpOption<OctreeNode<b>> Invoke(FSharpOption<OctreeNode<b>> x)
            {
                return Operators.Identity<FSharpOption<OctreeNode<b>>>(x);
            }
        }

        /// <summary>
        /// Tree case of the third filter family: folds existing children in slot order, seeded with
        /// the list captured when the tree node passed.
        /// </summary>
        [Serializable]
        internal sealed class TreeNodeFilterFunc3<b> : FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            public FSharpList<OctreeNode<b>> results;

            internal TreeNodeFilterFunc3(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
                this.results = results;
            }

            public override FSharpList<OctreeNode<b>> Invoke(TreeNode<b> tNode)
            {
                return ArrayModule.Fold<OctreeNode<b>, FSharpList<OctreeNode<b>>>(new RecursiveSubnodeFilter3<b>(recursivefilterSubnodes, func), results, ArrayModule.Choose<FSharpOption<OctreeNode<b>>, OctreeNode<b>>(OptionIdentityFunc3<b>.Instance, tNode.daughterNodes));
            }
        }

        /// <summary>
        /// Prune-or-collect recursion for DistanceRangeSearchFunc: a node failing the box test is
        /// dropped with its subtree, a passing leaf is collected and a passing tree is searched
        /// further.
        /// </summary>
        [Serializable]
        internal sealed class SubnodeFilterFunc3<b> : OptimizedClosures.FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly SubnodeFilterFunc3<b> Instance = new SubnodeFilterFunc3<b>();

            internal SubnodeFilterFunc3()
            {
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                if (!func.Invoke(node))
                {
                    return results;
                }
                FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> leafFunc = new LeafNodeCollector3<b>(results, node);
                FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> treeFunc = new TreeNodeFilterFunc3<b>(this, func, results);
                NodeType<b> nodeType = node.nodeType;
                NodeType<b>.Tree tree = nodeType as NodeType<b>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<b>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        [Serializable]
        internal sealed class DistanceRangeSearchFunc<a, b> : FSharpFunc<TreeNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            /// <summary>
            /// The node the search starts from; Invoke starts the filter here, not at the TreeNode
            /// it receives.
            /// </summary>
            public OctreeNode<b> tree;

            public double dist;

            /// <summary>
            /// Stored as object and cast to BoundsPredicateHolder2 in Invoke.
            /// </summary>
            public object overlapsNode;

            internal DistanceRangeSearchFunc(a element, OctreeNode<b> tree, double dist, object overlapsNode)
            {
                this.element = element;
                this.tree = tree;
                this.dist = dist;
                this.overlapsNode = overlapsNode;
            }

            /// <summary>
            /// Same box-only search as RangeSearchTreeFunc, starting at the stored tree node and
            /// using dist as the half-side.
            /// </summary>
            public override IEnumerable<b> Invoke(TreeNode<b> tNode)
            {
                double minX = element.X - dist;
                double maxX = element.X + dist;
                double minY = element.Y - dist;
                double maxY = element.Y + dist;
                double minZ = element.Z - dist;
                double maxZ = element.Z + dist;
                FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>>>>> factory = ((BoundsPredicateHolder2)overlapsNode).DirectInvoke<b>();
                FSharpFunc<OctreeNode<b>, bool> func = FSharpFunc<double, double>.InvokeFast<double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>(factory, minX, maxX, minY, maxY, minZ).Invoke(maxZ);
                FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes = SubnodeFilterFunc3<b>.Instance;
                // Collect concatenates the leaves' point lists in reverse visit order, because
                // each passing leaf is consed in front of the list.
                return SeqModule.Collect<OctreeNode<b>, IEnumerable<b>, b>(ContainedPointsFunc4<b>.Instance, FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, FSharpList<OctreeNode<b>>.Empty, tree));
            }
        }

        /// <summary>
        /// Leaf case for the FindNodeHolder5 lookup family: returns the captured node unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLeafNodeFunc5<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal ConstantLeafNodeFunc5(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        [Serializable]
        internal sealed class FindNodeOptionInvoker5<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Cast to FindNodeHolder5 in Invoke, so this family only works when given that holder
            /// type.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeOptionInvoker5(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                if (child == null)
                {
                    // An empty slot ends descent at the captured node.
                    return oNode;
                }
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((FindNodeHolder5)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class FindNodeTreeInvoker5<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Captures the FindNodeHolder5 as object, the lookup position and the tree node being
            /// looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeTreeInvoker5(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Lookup step of the FindNodeHolder5 family, with the same leaf-or-tree choice as
        /// FindNodeCurriedFunc.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedFunc5<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedFunc5(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new ConstantLeafNodeFunc5<c>(oNode);
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new FindNodeTreeInvoker5<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Holder for the fifth lookup family; DirectInvoke builds a FindNodeCurriedFunc5 from the
        /// stored field.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeHolder5
        {
            public object internalFindNodeContaining;

            public FindNodeHolder5(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new FindNodeCurriedFunc5<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Forwards a node to the partly applied lookup of the FindNodeHolder5 family.
        /// </summary>
        [Serializable]
        internal sealed class ComposedNodeFunc5<b> : FSharpFunc<OctreeNode<b>, OctreeNode<b>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, OctreeNode<b>> Inner;

            internal ComposedNodeFunc5(FSharpFunc<OctreeNode<b>, OctreeNode<b>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<b> Invoke(OctreeNode<b> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Fixes pos in the FindNodeHolder5 lookup and wraps the result as a node-to-node function.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedOuter5<a, b> : FSharpFunc<a, FSharpFunc<OctreeNode<b>, OctreeNode<b>>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedOuter5(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<b>, OctreeNode<b>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<b>, OctreeNode<b>> func = ((FindNodeHolder5)internalFindNodeContaining).DirectInvoke<b>().Invoke(pos);
                return new ComposedNodeFunc5<b>(func);
            }
        }

        /// <summary>
        /// Strict squared-distance test against maxRange. Example: maxRange 2 keeps a point at
        /// squared distance 3.9 and drops one at 4.
        /// </summary>
        [Serializable]
        internal sealed class WithinMaxRangeFilter2<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double maxRange;

            internal WithinMaxRangeFilter2(a element, double maxRange)
            {
                this.element = element;
                this.maxRange = maxRange;
            }

            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < maxRange * maxRange;
            }
        }

        /// <summary>
        /// Squared distance from element to each point, usable as a sort key.
        /// </summary>
        [Serializable]
        internal sealed class SquaredDistanceFunc3<a, b> : FSharpFunc<b, double> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            internal SquaredDistanceFunc3(a element)
            {
                this.element = element;
            }

            public override double Invoke(b pt)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pt);
            }
        }

        /// <summary>
        /// Leaf case for the FindNodeHolder6 lookup family: returns the captured node unchanged.
        /// </summary>
        [Serializable]
        internal sealed class ConstantLeafNodeFunc6<c> : FSharpFunc<LeafNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public OctreeNode<c> oNode;

            internal ConstantLeafNodeFunc6(OctreeNode<c> oNode)
            {
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(LeafNode<c> lNode)
            {
                return oNode;
            }
        }

        [Serializable]
        internal sealed class FindNodeOptionInvoker6<c> : FSharpFunc<FSharpOption<OctreeNode<c>>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Cast to FindNodeHolder6 in Invoke, so this family only works when given that holder
            /// type.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeOptionInvoker6(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }

            public override OctreeNode<c> Invoke(FSharpOption<OctreeNode<c>> child)
            {
                if (child == null)
                {
                    return oNode;
                }
                return FSharpFunc<I3DCoordinate, OctreeNode<c>>.InvokeFast<OctreeNode<c>>(((FindNodeHolder6)internalFindNodeContaining).DirectInvoke<c>(), pos, child.Value);
            }
        }

        [Serializable]
        internal sealed partial class FindNodeTreeInvoker6<c> : FSharpFunc<TreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            /// <summary>
            /// Captures the FindNodeHolder6 as object, the lookup position and the tree node being
            /// looked at.
            /// </summary>
            public object internalFindNodeContaining;

            public I3DCoordinate pos;

            public OctreeNode<c> oNode;

            internal FindNodeTreeInvoker6(object internalFindNodeContaining, I3DCoordinate pos, OctreeNode<c> oNode)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
                this.pos = pos;
                this.oNode = oNode;
            }
        }

        /// <summary>
        /// Lookup step of the FindNodeHolder6 family, with the same leaf-or-tree choice as
        /// FindNodeCurriedFunc.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedFunc6<c> : OptimizedClosures.FSharpFunc<I3DCoordinate, OctreeNode<c>, OctreeNode<c>> where c : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedFunc6(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override OctreeNode<c> Invoke(I3DCoordinate pos, OctreeNode<c> oNode)
            {
                FSharpFunc<LeafNode<c>, OctreeNode<c>> leafFunc = new ConstantLeafNodeFunc6<c>(oNode);
                FSharpFunc<TreeNode<c>, OctreeNode<c>> treeFunc = new FindNodeTreeInvoker6<c>(internalFindNodeContaining, pos, oNode);
                NodeType<c> nodeType = oNode.nodeType;
                NodeType<c>.Tree tree = nodeType as NodeType<c>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<c>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Holder for the sixth lookup family; DirectInvoke builds a FindNodeCurriedFunc6 from the
        /// stored field.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeHolder6
        {
            public object internalFindNodeContaining;

            public FindNodeHolder6(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            internal FSharpFunc<I3DCoordinate, FSharpFunc<OctreeNode<c>, OctreeNode<c>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return new FindNodeCurriedFunc6<c>(internalFindNodeContaining);
            }
        }

        /// <summary>
        /// Forwards a node to the partly applied lookup of the FindNodeHolder6 family.
        /// </summary>
        [Serializable]
        internal sealed class ComposedNodeFunc6<b> : FSharpFunc<OctreeNode<b>, OctreeNode<b>> where b : I3DCoordinate
        {
            public FSharpFunc<OctreeNode<b>, OctreeNode<b>> Inner;

            internal ComposedNodeFunc6(FSharpFunc<OctreeNode<b>, OctreeNode<b>> inner)
            {
                this.Inner = inner;
            }

            public override OctreeNode<b> Invoke(OctreeNode<b> node)
            {
                return Inner.Invoke(node);
            }
        }

        /// <summary>
        /// Fixes pos in the FindNodeHolder6 lookup and wraps the result as a node-to-node function.
        /// </summary>
        [Serializable]
        internal sealed class FindNodeCurriedOuter6<a, b> : FSharpFunc<a, FSharpFunc<OctreeNode<b>, OctreeNode<b>>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public object internalFindNodeContaining;

            internal FindNodeCurriedOuter6(object internalFindNodeContaining)
            {
                this.internalFindNodeContaining = internalFindNodeContaining;
            }

            public override FSharpFunc<OctreeNode<b>, OctreeNode<b>> Invoke(a pos)
            {
                FSharpFunc<OctreeNode<b>, OctreeNode<b>> func = ((FindNodeHolder6)internalFindNodeContaining).DirectInvoke<b>().Invoke(pos);
                return new ComposedNodeFunc6<b>(func);
            }
        }

        /// <summary>
        /// Strict squared-distance test; a point at exactly dist is excluded.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceFilter3<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal WithinDistanceFilter3(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Stateless factory of the third bounds family; it takes five bounds and returns a
        /// BoundsPredicate3 waiting for maxZ and the node.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateFactory3<c> : OptimizedClosures.FSharpFunc<double, double, double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>> where c : I3DCoordinate
        {
            internal static readonly BoundsPredicateFactory3<c> Instance = new BoundsPredicateFactory3<c>();

            internal BoundsPredicateFactory3()
            {
            }

            public override FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>> Invoke(double minX, double maxX, double minY, double maxY, double minZ)
            {
                return new BoundsPredicate3<c>(this, minX, maxX, minY, maxY, minZ);
            }
        }

        /// <summary>
        /// Same strict face test as BoundsPredicate: a node that only touches the query cube at a
        /// face fails, so it and its subtree are skipped.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicate3<c> : OptimizedClosures.FSharpFunc<double, OctreeNode<c>, bool> where c : I3DCoordinate
        {
            public BoundsPredicateFactory3<c> Factory;

            public double minX;

            public double maxX;

            public double minY;

            public double maxY;

            public double minZ;

            internal BoundsPredicate3(BoundsPredicateFactory3<c> factory, double minX, double maxX, double minY, double maxY, double minZ)
            {
                this.Factory = factory;
                this.minX = minX;
                this.maxX = maxX;
                this.minY = minY;
                this.maxY = maxY;
                this.minZ = minZ;
            }

            public override bool Invoke(double maxZ, OctreeNode<c> node)
            {
                return node.MinX < maxX && node.MaxX > minX && node.MinY < maxY && node.MaxY > minY && node.MinZ < maxZ && node.MaxZ > minZ;
            }
        }

        /// <summary>
        /// Wrapper passed as object into DistanceRangeSearchFunc2, which casts it back to reach the
        /// shared factory.
        /// </summary>
        [Serializable]
        internal sealed class BoundsPredicateHolder3
        {
            internal static readonly BoundsPredicateHolder3 Instance = new BoundsPredicateHolder3();

            internal FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<c>, bool>>>>>>> DirectInvoke<c>() where c : I3DCoordinate
            {
                return BoundsPredicateFactory3<c>.Instance;
            }
        }

        /// <summary>
        /// Strict squared-distance test used by LeafDistanceFilter2.
        /// </summary>
        [Serializable]
        internal sealed class WithinDistanceFilter4<a, b> : FSharpFunc<b, bool> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal WithinDistanceFilter4(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override bool Invoke(b pn)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pn) < dist * dist;
            }
        }

        /// <summary>
        /// Leaf case of a distance search: filters the leaf's own list lazily through
        /// WithinDistanceFilter4, keeping list order.
        /// </summary>
        [Serializable]
        internal sealed class LeafDistanceFilter2<a, b> : FSharpFunc<LeafNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public double dist;

            internal LeafDistanceFilter2(a element, double dist)
            {
                this.element = element;
                this.dist = dist;
            }

            public override IEnumerable<b> Invoke(LeafNode<b> lNode)
            {
                return SeqModule.Filter<b>(new WithinDistanceFilter4<a, b>(element, dist), lNode.contents);
            }
        }

        /// <summary>
        /// Maps each collected leaf node to its points for DistanceRangeSearchFunc2.
        /// </summary>
        [Serializable]
        internal sealed class ContainedPointsFunc5<b> : FSharpFunc<OctreeNode<b>, IEnumerable<b>> where b : I3DCoordinate
        {
            internal static readonly ContainedPointsFunc5<b> Instance = new ContainedPointsFunc5<b>();

            internal ContainedPointsFunc5()
            {
            }

            public override IEnumerable<b> Invoke(OctreeNode<b> oNode)
            {
                return Octree.containedPoints<b>(oNode);
            }
        }

        /// <summary>
        /// Puts a passing leaf node in front of the collected list.
        /// </summary>
        [Serializable]
        internal sealed class LeafNodeCollector4<b> : FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpList<OctreeNode<b>> results;

            public OctreeNode<b> node;

            internal LeafNodeCollector4(FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                this.results = results;
                this.node = node;
            }

            public override FSharpList<OctreeNode<b>> Invoke(LeafNode<b> lNode)
            {
                return FSharpList<OctreeNode<b>>.Cons(node, results);
            }
        }

        /// <summary>
        /// Fold step that sends each child back into SubnodeFilterFunc4 with the same box test.
        /// </summary>
        [Serializable]
        internal sealed class RecursiveSubnodeFilter4<b> : OptimizedClosures.FSharpFunc<FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            internal RecursiveSubnodeFilter4(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpList<OctreeNode<b>> res, OctreeNode<b> chld)
            {
                return FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, res, chld);
            }
        }

        /// <summary>
        /// Chooser that keeps present children and drops empty slots.
        /// </summary>
        [Serializable]
        internal sealed class OptionIdentityFunc4<b> : FSharpFunc<FSharpOption<OctreeNode<b>>, FSharpOption<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly OptionIdentityFunc4<b> Instance = new OptionIdentityFunc4<b>();

            internal OptionIdentityFunc4()
            {
            }

            public override FSharpOption<OctreeNode<b>> Invoke(FSharpOption<OctreeNode<b>> x)
            {
                return Operators.Identity<FSharpOption<OctreeNode<b>>>(x);
            }
        }

        /// <summary>
        /// Tree case of the fourth filter family: folds existing children in slot order, seeded
        /// with the list captured when the tree node passed.
        /// </summary>
        [Serializable]
        internal sealed class TreeNodeFilterFunc4<b> : FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            public FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes;

            public FSharpFunc<OctreeNode<b>, bool> func;

            public FSharpList<OctreeNode<b>> results;

            internal TreeNodeFilterFunc4(FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes, FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results)
            {
                this.recursivefilterSubnodes = recursivefilterSubnodes;
                this.func = func;
                this.results = results;
            }

            public override FSharpList<OctreeNode<b>> Invoke(TreeNode<b> tNode)
            {
                return ArrayModule.Fold<OctreeNode<b>, FSharpList<OctreeNode<b>>>(new RecursiveSubnodeFilter4<b>(recursivefilterSubnodes, func), results, ArrayModule.Choose<FSharpOption<OctreeNode<b>>, OctreeNode<b>>(OptionIdentityFunc4<b>.Instance, tNode.daughterNodes));
            }
        }

        /// <summary>
        /// Prune-or-collect recursion for DistanceRangeSearchFunc2, matching SubnodeFilterFunc3 but
        /// built on the fourth family of closures.
        /// </summary>
        [Serializable]
        internal sealed class SubnodeFilterFunc4<b> : OptimizedClosures.FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>, OctreeNode<b>, FSharpList<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly SubnodeFilterFunc4<b> Instance = new SubnodeFilterFunc4<b>();

            internal SubnodeFilterFunc4()
            {
            }

            public override FSharpList<OctreeNode<b>> Invoke(FSharpFunc<OctreeNode<b>, bool> func, FSharpList<OctreeNode<b>> results, OctreeNode<b> node)
            {
                if (!func.Invoke(node))
                {
                    return results;
                }
                FSharpFunc<LeafNode<b>, FSharpList<OctreeNode<b>>> leafFunc = new LeafNodeCollector4<b>(results, node);
                FSharpFunc<TreeNode<b>, FSharpList<OctreeNode<b>>> treeFunc = new TreeNodeFilterFunc4<b>(this, func, results);
                NodeType<b> nodeType = node.nodeType;
                NodeType<b>.Tree tree = nodeType as NodeType<b>.Tree;
                if (tree == null)
                {
                    return leafFunc.Invoke(((NodeType<b>.Leaf)nodeType).item);
                }
                return treeFunc.Invoke(tree.item);
            }
        }

        /// <summary>
        /// Box-only search from the stored tree node with dist as the cube's half-side; it returns
        /// every point of each overlapping leaf without a distance check.
        /// </summary>
        [Serializable]
        internal sealed class DistanceRangeSearchFunc2<a, b> : FSharpFunc<TreeNode<b>, IEnumerable<b>> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            public OctreeNode<b> tree;

            public double dist;

            public object overlapsNode;

            internal DistanceRangeSearchFunc2(a element, OctreeNode<b> tree, double dist, object overlapsNode)
            {
                this.element = element;
                this.tree = tree;
                this.dist = dist;
                this.overlapsNode = overlapsNode;
            }

            public override IEnumerable<b> Invoke(TreeNode<b> tNode)
            {
                double minX = element.X - dist;
                double maxX = element.X + dist;
                double minY = element.Y - dist;
                double maxY = element.Y + dist;
                double minZ = element.Z - dist;
                double maxZ = element.Z + dist;
                // The cast requires a BoundsPredicateHolder3; the first five bounds are applied
                // together and maxZ separately, as BoundsPredicateFactory3 expects.
                FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>>>>> factory = ((BoundsPredicateHolder3)overlapsNode).DirectInvoke<b>();
                FSharpFunc<OctreeNode<b>, bool> func = FSharpFunc<double, double>.InvokeFast<double, double, double, FSharpFunc<double, FSharpFunc<OctreeNode<b>, bool>>>(factory, minX, maxX, minY, maxY, minZ).Invoke(maxZ);
                FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpFunc<FSharpList<OctreeNode<b>>, FSharpFunc<OctreeNode<b>, FSharpList<OctreeNode<b>>>>> recursivefilterSubnodes = SubnodeFilterFunc4<b>.Instance;
                return SeqModule.Collect<OctreeNode<b>, IEnumerable<b>, b>(ContainedPointsFunc5<b>.Instance, FSharpFunc<FSharpFunc<OctreeNode<b>, bool>, FSharpList<OctreeNode<b>>>.InvokeFast<OctreeNode<b>, FSharpList<OctreeNode<b>>>(recursivefilterSubnodes, func, FSharpList<OctreeNode<b>>.Empty, tree));
            }
        }

        /// <summary>
        /// Squared distance from element to each point, usable as a sort key.
        /// </summary>
        [Serializable]
        internal sealed class SquaredDistanceFunc4<a, b> : FSharpFunc<b, double> where a : I3DCoordinate where b : I3DCoordinate
        {
            public a element;

            internal SquaredDistanceFunc4(a element)
            {
                this.element = element;
            }

            public override double Invoke(b pt)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(element, pt);
            }
        }

        /// <summary>
        /// Initializer for the root's slots in createOctree: returns None for each of the eight
        /// indices, so the root starts with no children.
        /// </summary>
        [Serializable]
        internal sealed class EmptyRootSubnodeFunc<b> : FSharpFunc<int, FSharpOption<OctreeNode<b>>> where b : I3DCoordinate
        {
            internal static readonly EmptyRootSubnodeFunc<b> Instance = new EmptyRootSubnodeFunc<b>();

            internal EmptyRootSubnodeFunc()
            {
            }

            public override FSharpOption<OctreeNode<b>> Invoke(int i)
            {
                return null;
            }
        }

        /// <summary>
        /// Iterate step for createOctree: each point of the set goes into the captured root. A
        /// point outside the root makes insertElementAlt throw, which ends the iteration with the
        /// earlier points already inserted.
        /// </summary>
        [Serializable]
        internal sealed class InsertAllPointsFunc<b> : FSharpFunc<b, Unit> where b : I3DCoordinate
        {
            public OctreeNode<b> root;

            internal InsertAllPointsFunc(OctreeNode<b> root)
            {
                this.root = root;
            }

            public override Unit Invoke(b pt)
            {
                // Capacity 15 here sets leaf size for the whole tree. The /15 in
                // findKNearestNeighboursWithinRange assumes this value, so change both together.
                Octree.insertElementAlt<b>(pt, 15, root);
                return null;
            }
        }
    }
}
