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
    /// Extent of a node along x, y and z; ahy, ahz and aia are the record's backing fields.
    /// </summary>
    [Serializable]
    internal sealed class Size
    {
        internal readonly double ahy;
        internal readonly double ahz;
        internal readonly double aia;

        public Size(double x, double y, double z)
        {
            this.ahy = x;
            this.ahz = y;
            this.aia = z;
        }

        public double x => this.ahy;

        public double y => this.ahz;

        public double z => this.aia;
    }

    /// <summary>
    /// Axis-aligned bounds of a node; aib..aig are xMin, xMax, yMin, yMax, zMin, zMax.
    /// </summary>
    [Serializable]
    internal sealed class MinMax
    {
        internal readonly double aib;
        internal readonly double aic;
        internal readonly double aid;
        internal readonly double aie;
        internal readonly double aif;
        internal readonly double aig;

        public MinMax(double xMin, double xMax, double yMin, double yMax, double zMin, double zMax)
        {
            this.aib = xMin;
            this.aic = xMax;
            this.aid = yMin;
            this.aie = yMax;
            this.aif = zMin;
            this.aig = zMax;
        }

        public double xMin => this.aib;

        public double xMax => this.aic;

        public double yMin => this.aid;

        public double yMax => this.aie;

        public double zMin => this.aif;

        public double zMax => this.aig;
    }

    /// <summary>
    /// A leaf's points (mutable record field ain).
    /// </summary>
    [Serializable]
    internal sealed class LeafNode<T>
    {
        internal FSharpList<T> ain;

        public LeafNode(FSharpList<T> elements)
        {
            this.ain = elements;
        }

        public FSharpList<T> Elements
        {
            get => this.ain;
            set => this.ain = value;
        }

        public FSharpList<T> contents => this.ain;
    }

    /// <summary>
    /// The eight octant slots of an inner node, indexed (x≥cx)&lt;&lt;2 | (y≥cy)&lt;&lt;1 | (z≥cz).
    /// </summary>
    [Serializable]
    internal sealed class TreeNode<T> where T : I3DCoordinate
    {
        internal readonly FSharpOption<OctreeNode<T>>[] aim;

        public TreeNode(FSharpOption<OctreeNode<T>>[] daughterNodes)
        {
            this.aim = daughterNodes;
        }

        public FSharpOption<OctreeNode<T>>[] daughterNodes => this.aim;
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
    /// A cubic cell of an octree: centre aih, size aii, parent aij and contents aik; ail caches the bounds.
    /// </summary>
    [Serializable]
    public sealed class OctreeNode<T> where T : I3DCoordinate
    {
        internal readonly I3DCoordinate aih;
        internal readonly Size aii;
        internal readonly FSharpOption<OctreeNode<T>> aij;
        internal NodeType<T> aik;
        internal MinMax ail;

        internal OctreeNode(I3DCoordinate centre, Size size, FSharpOption<OctreeNode<T>> parent, NodeType<T> type, MinMax bounds)
        {
            this.aih = centre;
            this.aii = size;
            this.aij = parent;
            this.aik = type;
            this.ail = bounds;
        }

        internal NodeType<T> NodeType
        {
            get => this.aik;
            set => this.aik = value;
        }

        internal NodeType<T> type => this.aik;

        internal double MinX => this.aih.X - this.aii.ahy / 2.0;

        internal double MaxX => this.aih.X + this.aii.ahy / 2.0;

        internal double MinY => this.aih.Y - this.aii.ahz / 2.0;

        internal double MaxY => this.aih.Y + this.aii.ahz / 2.0;

        internal double MinZ => this.aih.Z - this.aii.aia / 2.0;

        internal double MaxZ => this.aih.Z + this.aii.aia / 2.0;

        internal MinMax getBounds() =>
            this.ail ?? (this.ail = new MinMax(this.MinX, this.MaxX, this.MinY, this.MaxY, this.MinZ, this.MaxZ));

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
