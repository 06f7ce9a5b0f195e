namespace PointsLib.DataStructures
{
    using System;
    using System.Collections.Generic;
    using MathsLib;
    using MathsLib.DataStructures;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Closures;

    /// <summary>
    /// A k-d tree over the embeddings of a set of items, splitting on the axes in turn.
    /// </summary>
    public sealed class KDTree<T>
    {
        internal readonly Dictionary<VectorNd, T> dic = new Dictionary<VectorNd, T>();
        private readonly BinaryTree<Tuple<VectorNd, int>> tree;

        /// <summary>
        /// Of items with equal embeddings, the first is kept.
        /// </summary>
        public KDTree(FSharpFunc<T, VectorNd> embedding, int dimension, IEnumerable<T> items)
        {
            SeqModule.Iterate(new KdTreeQueries.DictionaryBuilder<T>(embedding, this.dic), items);
            this.tree = KDTrees.makeKDTree(new KdTreeQueries.DimensionCycler(dimension), KdTreeQueries.PivotChooserFactory.Instance, this.dic.Keys);
        }

        /// <summary>
        /// The n items whose embeddings are nearest to point, nearest first.
        /// </summary>
        public IEnumerable<T> Nearest(VectorNd point, int n)
        {
            var box = SmallestNImperative<VectorNd>.Create(new KdTreeQueries.SquareDistanceFromPoint(KdTreeQueries.SquaredLengthFunc.Instance, point), n);
            KdTreeQueries.CollectNearest(point, box, this.tree);
            return SeqModule.Map(new KdTreeQueries.PointToValueLookup<T> { @this = this }, box.Drain());
        }

        /// <summary>
        /// The items whose embeddings lie strictly within radius of point.
        /// </summary>
        public IEnumerable<T> WithinRadius(VectorNd point, double radius) =>
            SeqModule.Map(new KdTreeQueries.PointValueSelector<T> { @this = this }, KdTreeQueries.CollectWithinRadius(KdTreeQueries.DotSelfFunc.Instance, point, radius * radius, this.tree, FSharpList<VectorNd>.Empty));
    }

    public static class KDTree
    {
        /// <summary>
        /// A k-d tree of 3-D points, embedded as (X, Y, Z).
        /// </summary>
        public static KDTree<T> Create<T>(IEnumerable<T> points) where T : I3DCoordinate =>
            new KDTree<T>(KdTreeQueries.CoordinateEmbedding<T>.Instance, 3, points);
    }
}
