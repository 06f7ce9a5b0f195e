namespace PointsLib.DataStructures
{
    using System;
    using System.Collections.Generic;
    using MathsLib;
    using MathsLib.DataStructures;
    using MathsLib.Geometry;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Closures;

    /// <summary>
    /// Randomised k-d trees over the embeddings of a set of items, searched by KDForests.approximateNN.
    /// </summary>
    public sealed class KDForest<T>
    {
        private readonly Dictionary<VectorNd, T> pointsByEmbedding = new Dictionary<VectorNd, T>();

        /// <summary>
        /// Indexes the items by their embedding (of the given dimension; of items with equal
        /// embeddings the last is kept) and builds numberOfTrees trees, each splitting on random
        /// axes at random median-of-three pivots.
        /// </summary>
        public KDForest(FSharpFunc<T, VectorNd> embedding, int dimension, int numberOfTrees, IEnumerable<T> items)
        {
            this.Embedding = embedding;
            SeqModule.Iterate(new KDTreeHelpers.PointIndexer<T>(embedding, this.pointsByEmbedding), items);
            this.Trees = ArrayModule.Initialize(numberOfTrees, KDTreeHelpers.CreateKDTreeFactory<T, int>(dimension, this.pointsByEmbedding, new MailBoxRandom()));
        }

        public FSharpFunc<T, VectorNd> Embedding { get; }

        public BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>[] Trees { get; }

        /// <summary>
        /// The item stored under an embedding.
        /// </summary>
        public T Item(VectorNd embedded) => this.pointsByEmbedding[embedded];
    }
}
