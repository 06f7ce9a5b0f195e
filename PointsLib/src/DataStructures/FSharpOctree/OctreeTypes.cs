namespace PointsLib.DataStructures.FSharpOctree
{
    using System;
    using System.Collections.Generic;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// The three coordinate axes (F# union X | Y | Z).
    /// </summary>
    [Serializable]
    internal sealed class Axis
    {
        internal static class Tags
        {
            public const int X = 0;
            public const int Y = 1;
            public const int Z = 2;
        }

        private Axis(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static Axis X { get; } = new Axis(Tags.X);

        public static Axis Y { get; } = new Axis(Tags.Y);

        public static Axis Z { get; } = new Axis(Tags.Z);
    }

    /// <summary>
    /// Extent of a node along x, y and z.
    /// </summary>
    [Serializable]
    internal sealed class Size
    {
        internal readonly double x;
        internal readonly double y;
        internal readonly double z;

        public Size(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    /// <summary>
    /// Axis-aligned bounds of a node.
    /// </summary>
    [Serializable]
    internal sealed class MinMax
    {
        internal readonly double xMin;
        internal readonly double xMax;
        internal readonly double yMin;
        internal readonly double yMax;
        internal readonly double zMin;
        internal readonly double zMax;

        public MinMax(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax)
        {
            this.xMin = xMin;
            this.xMax = xMax;
            this.yMin = yMin;
            this.yMax = yMax;
            this.zMin = zMin;
            this.zMax = zMax;
        }
    }

    /// <summary>
    /// A leaf's points (a mutable record field).
    /// </summary>
    [Serializable]
    internal sealed class LeafNode<T>
    {
        internal FSharpList<T> contents;

        public LeafNode(FSharpList<T> contents)
        {
            this.contents = contents;
        }
    }

    /// <summary>
    /// The eight octant slots of an inner node, indexed (x≥cx)&lt;&lt;2 | (y≥cy)&lt;&lt;1 | (z≥cz).
    /// </summary>
    [Serializable]
    internal sealed class TreeNode<T> where T : I3DCoordinate
    {
        internal readonly FSharpOption<OctreeNode<T>>[] daughterNodes;

        public TreeNode(FSharpOption<OctreeNode<T>>[] daughterNodes)
        {
            this.daughterNodes = daughterNodes;
        }
    }

    /// <summary>
    /// What a node holds: points (Leaf) or octants (Tree).
    /// </summary>
    [Serializable]
    internal abstract class NodeType<T> where T : I3DCoordinate
    {
        internal static class Tags
        {
            public const int Leaf = 0;
            public const int Tree = 1;
        }

        public abstract int Tag { get; }

        public static NodeType<T> NewLeaf(LeafNode<T> item) => new Leaf(item);

        public static NodeType<T> NewTree(TreeNode<T> item) => new Tree(item);

        internal sealed class Leaf : NodeType<T>
        {
            internal readonly LeafNode<T> item;

            internal Leaf(LeafNode<T> item)
            {
                this.item = item;
            }

            public override int Tag => Tags.Leaf;
        }

        internal sealed class Tree : NodeType<T>
        {
            internal readonly TreeNode<T> item;

            internal Tree(TreeNode<T> item)
            {
                this.item = item;
            }

            public override int Tag => Tags.Tree;
        }
    }

    /// <summary>
    /// A cubic cell of an octree: its centre, size, parent and contents (nodeType); bounds caches its bounds.
    /// </summary>
    [Serializable]
    public sealed class OctreeNode<T> where T : I3DCoordinate
    {
        internal readonly I3DCoordinate centre;
        internal readonly Size size;
        internal readonly FSharpOption<OctreeNode<T>> parent;
        internal NodeType<T> nodeType;
        internal MinMax bounds;

        internal OctreeNode(I3DCoordinate centre, Size size, FSharpOption<OctreeNode<T>> parent, NodeType<T> type, MinMax bounds)
        {
            this.centre = centre;
            this.size = size;
            this.parent = parent;
            this.nodeType = type;
            this.bounds = bounds;
        }

        internal double MinX => this.centre.X - this.size.x / 2.0;

        internal double MaxX => this.centre.X + this.size.x / 2.0;

        internal double MinY => this.centre.Y - this.size.y / 2.0;

        internal double MaxY => this.centre.Y + this.size.y / 2.0;

        internal double MinZ => this.centre.Z - this.size.z / 2.0;

        internal double MaxZ => this.centre.Z + this.size.z / 2.0;

        internal MinMax getBounds() =>
            this.bounds ?? (this.bounds = new MinMax(this.MinX, this.MaxX, this.MinY, this.MaxY, this.MinZ, this.MaxZ));

        /// <summary>
        /// Builds an octree over the points, with leaves of up to 16 points.
        /// </summary>
        public static OctreeNode<T> Create(I3DPointSet<T> points) => Octree.createOctree<Unit, T>(null, points);

        /// <summary>
        /// Up to k points strictly closer than maxRange to point, nearest first.
        /// </summary>
        public IEnumerable<T> FindKNearestNeighboursWithinRange(I3DCoordinate point, int k, double maxRange) =>
            Octree.findKNearestNeighboursWithinRange(point, k, maxRange, this);
    }
}
