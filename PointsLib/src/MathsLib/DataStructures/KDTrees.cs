namespace MathsLib.DataStructures
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathsLib.Geometry;
    using Microsoft.FSharp.Core;

    public static class KDTrees
    {
        /// <summary>
        /// A k-d tree of the points: each node holds a pivot and its split axis (chooseAxis of the
        /// depth); points below the pivot on that axis go left, the others right.
        /// </summary>
        public static BinaryTree<Tuple<VectorNd, int>> makeKDTree(FSharpFunc<int, int> chooseAxis, FSharpFunc<int, FSharpFunc<VectorNd[], VectorNd>> choosePivot, IEnumerable<VectorNd> points) =>
            make(chooseAxis, choosePivot, points, (pivot, axis, subtree) => Tuple.Create(pivot, axis));

        /// <summary>
        /// As makeKDTree, each node also holding the bounding box of the points of its subtree.
        /// </summary>
        public static BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> makeBoxedKDTree(int dimension, FSharpFunc<int, int> chooseAxis, FSharpFunc<int, FSharpFunc<VectorNd[], VectorNd>> choosePivot, IEnumerable<VectorNd> points) =>
            make(chooseAxis, choosePivot, points, (pivot, axis, subtree) => Tuple.Create(pivot, axis, new NDimensionalCuboid(
                Enumerable.Range(0, dimension).Select(i => new Interval(subtree.Min(p => p[i]), subtree.Max(p => p[i]))).ToArray())));

        private static BinaryTree<TValue> make<TValue>(FSharpFunc<int, int> chooseAxis, FSharpFunc<int, FSharpFunc<VectorNd[], VectorNd>> choosePivot, IEnumerable<VectorNd> points, Func<VectorNd, int, VectorNd[], TValue> value) =>
            BinaryTrees.unfold(FSharpFunc<Tuple<VectorNd[], int>, HowToSplit<Tuple<VectorNd[], int>, TValue>>.FromConverter(seed =>
            {
                VectorNd[] subtree = seed.Item1;
                if (subtree.Length == 0)
                {
                    return HowToSplit<Tuple<VectorNd[], int>, TValue>.End;
                }
                int axis = chooseAxis.Invoke(seed.Item2);
                VectorNd pivot = choosePivot.Invoke(axis).Invoke(subtree);
                int at = Array.IndexOf(subtree, pivot);
                VectorNd[] rest = subtree.Where((p, i) => i != at).ToArray();
                return HowToSplit<Tuple<VectorNd[], int>, TValue>.NewSerial(
                    Tuple.Create(rest.Where(p => p[axis] < pivot[axis]).ToArray(), seed.Item2 + 1),
                    value(pivot, axis, subtree),
                    Tuple.Create(rest.Where(p => p[axis] >= pivot[axis]).ToArray(), seed.Item2 + 1));
            }), Tuple.Create(points.ToArray(), 0));
    }
}
