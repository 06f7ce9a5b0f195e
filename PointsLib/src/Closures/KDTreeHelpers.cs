/*
 * Builds k-d trees over the keys of a dictionary of embedded points, using F# closure objects that
 * KDTrees.makeBoxedKDTree calls back into. The tree builder asks a RandomDimensionPicker for each
 * split axis and a MedianPointPickerFactory for a pivot picker on that axis. That picker calls
 * SelectPivot, which samples three points with SampleRandomSubset when there are more than three,
 * then takes their median with MedianOfThree through a CoordinateComparer. The closures of one
 * build share a single MailBoxRandom, so they draw from the same random stream. PointIndexer is a
 * separate closure that fills such a dictionary keyed by embedding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

using MathsLib;
using MathsLib.DataStructures;
using MathsLib.Geometry;

namespace PointsLib.Closures
{
    internal static class KDTreeHelpers
    {
        //just makes a kdtree out of a dictionary
        internal static FSharpFunc<TArg, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> CreateKDTreeFactory<TValue, TArg>(int dimension, Dictionary<VectorNd, TValue> pointsByEmbedding, MailBoxRandom rand) =>
        new KDTreeFactory<TValue, TArg>(dimension, pointsByEmbedding, rand);
        
        //chooses the pivot as the median along the axis of up to three random points
        internal static VectorNd SelectPivot(MailBoxRandom rand, int axis, IEnumerable<VectorNd> points)
        {
            // Empty input throws rather than producing a default pivot.
            if (Microsoft.FSharp.Collections.SeqModule.IsEmpty(points))
            {
                throw new System.ArgumentException("Sequence can't be empty");
            }
            var pointArray = Microsoft.FSharp.Collections.SeqModule.ToArray(points);
            VectorNd[] sample;
            // Sampling happens only above three points; with one to three the whole array is used
            // as it is.
            if (3 < pointArray.Length)
            {
                sample = SampleRandomSubset(rand, pointArray, new VectorNd[0], 3);
            }
            else { sample = pointArray; }

            // With exactly three candidates the median along axis is returned. With one or two,
            // the first is returned with no comparison: for axis coordinates 7 and 2, the pivot is
            // the point at 7.
            var candidates = Microsoft.FSharp.Collections.SeqModule.ToArray(Microsoft.FSharp.Collections.ArrayModule.ToSeq(sample));
            if (3 == candidates.Length)
            {
                return MedianOfThree<VectorNd>(new CoordinateComparer(axis), candidates[0], candidates[1], candidates[2]);
            }
            else
            {
                return candidates[0];
            }
        }

        //returns the median out of three
        internal static T MedianOfThree<T>(FSharpFunc<T, FSharpFunc<T, bool>> lessthan, T first, T second, T third)
        {
            // lessthan is curried, so lessthan.Invoke(x).Invoke(y) asks whether x < y. The first
            // test returns first when third <= first <= second or second <= first <= third, and
            // the second test does the same for second. For 5, 2, 9, 2 <= 5 <= 9 holds, so 5 is
            // returned. Ties count as between, so 4, 4, 1 returns first.
            if ((!lessthan.Invoke(second).Invoke(first) &&
                    !lessthan.Invoke(first).Invoke(third)) ||
                (!lessthan.Invoke(first).Invoke(second) &&
                    !lessthan.Invoke(third).Invoke(first)))
                { return first; }
            else if ((!lessthan.Invoke(first).Invoke(second) &&
                    !lessthan.Invoke(second).Invoke(third)) ||
                (!lessthan.Invoke(second).Invoke(first) &&
                    !lessthan.Invoke(third).Invoke(second)))
                { return second; }
            else
                { return third; }
        }

        //picks n random points out of a set
        internal static T[] SampleRandomSubset<T>(MailBoxRandom rand, T[] possible, T[] keepAccumulator, int stillToChoose)
        {
            // Each pass keeps an element when rand.Next(possible.Length) falls below
            // stillToChoose, so the kept count varies from pass to pass. The loop narrows or tops
            // up the choice until the count matches exactly.
            for (; ; )
            {
                // A new selector is built on each pass so that it sees the current possible and
                // stillToChoose. Partition keeps the original order in both halves.
                var arrays = Microsoft.FSharp.Collections.ArrayModule.Partition(new RandomSubsetSelector<T>(rand, possible, stillToChoose), possible);
                var choose = arrays.Item1;
                var leftOver = arrays.Item2;
                // Too many picks: for 10 candidates with 3 wanted, a pass that picks 5 makes those
                // 5 the new candidates and keeps nothing yet.
                if (choose.Length == stillToChoose)
                {
                    // The result is the elements kept on earlier passes followed by this pass's
                    // picks.
                    return Microsoft.FSharp.Collections.ArrayModule.Concat(new[] { keepAccumulator, choose }.AsEnumerable());
                }
                else if (choose.Length > stillToChoose)
                {
                    // The loop plays the part of a tail call: this reassignment sets the
                    // argument for the next pass.
                    possible = choose;
                }
                else
                {
                    // Too few picks: they are kept for good, the count shrinks by how many were
                    // taken, and only the leftovers remain candidates, so no element is chosen
                    // twice. For 10 candidates with 3 wanted, 1 pick leaves 2 to choose from 9.
                    keepAccumulator = Microsoft.FSharp.Collections.ArrayModule.Concat(new[] { keepAccumulator, choose }.AsEnumerable());

                    stillToChoose = stillToChoose - choose.Length;
                    possible = leftOver;
                }
            }
        }

        /// <summary>
        /// Records a point under its embedding vector. A later point whose embedding is equal under
        /// the dictionary's comparer overwrites the earlier entry.
        /// </summary>
        [Serializable]
        internal sealed class PointIndexer<T> : FSharpFunc<T, Unit>
        {
            public FSharpFunc<T, VectorNd> embedding;
            public Dictionary<VectorNd, T> pointsByEmbedding;
            [System.Diagnostics.DebuggerNonUserCode]
            internal PointIndexer(FSharpFunc<T, VectorNd> embedding, Dictionary<VectorNd, T> pointsByEmbedding)
            {
                this.embedding = embedding;
                this.pointsByEmbedding = pointsByEmbedding;
            }

            public override Unit Invoke(T point)
            {
                pointsByEmbedding[embedding.Invoke(point)] = point;
                // null is how F# unit is represented at run time.
                return null;
            }
        }

        /// <summary>
        /// Picks the split axis for a tree level. It ignores the depth argument, so axes do not
        /// cycle with depth and each call draws anew from rand.
        /// </summary>
        [Serializable]
        internal sealed class RandomDimensionPicker : FSharpFunc<int, int>
        {
            public int dimension;
            public MailBoxRandom rand;
            [System.Diagnostics.DebuggerNonUserCode]
            internal RandomDimensionPicker(int dimension, MailBoxRandom rand)
            {
                this.dimension = dimension;
                this.rand = rand;
            }

            public override int Invoke(int depth)
            {
                return rand.Next(dimension);
            }
        }

        /// <summary>
        /// Binds one axis so that the tree builder can ask for a pivot with only the points at a
        /// node.
        /// </summary>
        [Serializable]
        internal sealed class MedianPointPicker : FSharpFunc<VectorNd[], VectorNd>
        {
            public MailBoxRandom rand;
            public int axis;
            [System.Diagnostics.DebuggerNonUserCode]
            internal MedianPointPicker(MailBoxRandom rand, int axis)
            {
                this.rand = rand;
                this.axis = axis;
            }

            public override VectorNd Invoke(VectorNd[] points)
            {
                return KDTreeHelpers.SelectPivot(rand, axis, points);
            }
        }

        /// <summary>
        /// Curried step that turns an axis into a pivot picker; every picker it makes shares this
        /// rand.
        /// </summary>
        [Serializable]
        internal sealed class MedianPointPickerFactory : FSharpFunc<int, FSharpFunc<VectorNd[], VectorNd>>
        {
            public MailBoxRandom rand;
            [System.Diagnostics.DebuggerNonUserCode]
            internal MedianPointPickerFactory(MailBoxRandom rand)
            {
                this.rand = rand;
            }

            public override FSharpFunc<VectorNd[], VectorNd> Invoke(int axis)
            {
                return new KDTreeHelpers.MedianPointPicker(rand, axis);
            }
        }

        /// <summary>
        /// Its argument is ignored: each call builds a fresh tree from the dictionary's keys as
        /// they are at that moment, and the values are never read.
        /// </summary>
        [Serializable]
        internal sealed class KDTreeFactory<TValue, TArg> : FSharpFunc<TArg, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>
        {
            public int dimension;
            public Dictionary<VectorNd, TValue> pointsByEmbedding;
            public MailBoxRandom rand;
            [System.Diagnostics.DebuggerNonUserCode]
            internal KDTreeFactory(int dimension, Dictionary<VectorNd, TValue> pointsByEmbedding, MailBoxRandom rand)
            {
                this.dimension = dimension;
                this.pointsByEmbedding = pointsByEmbedding;
                this.rand = rand;
            }

            public override BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> Invoke(TArg index)
            {
                return KDTrees.makeBoxedKDTree(dimension, new RandomDimensionPicker(dimension, rand), new MedianPointPickerFactory(rand), pointsByEmbedding.Keys);
            }
        }

        /// <summary>
        /// Strict less-than on one coordinate, so equal coordinates compare false both ways. As an
        /// OptimizedClosures function it can also be called in curried form, as MedianOfThree does.
        /// </summary>
        [Serializable]
        internal sealed class CoordinateComparer : OptimizedClosures.FSharpFunc<VectorNd, VectorNd, bool>
        {
            public int coordinateIndex;
            [System.Diagnostics.DebuggerNonUserCode]
            internal CoordinateComparer(int coordinateIndex)
            {
                this.coordinateIndex = coordinateIndex;
            }

            public override bool Invoke(VectorNd a, VectorNd b)
            {
                return a[coordinateIndex] < b[coordinateIndex];
            }
        }

        /// <summary>
        /// Selection test for Partition. It ignores the element and decides only from rand together
        /// with the possible.Length and stillToChoose fixed at construction.
        /// </summary>
        [Serializable]
        internal sealed class RandomSubsetSelector<T> : FSharpFunc<T, bool>
        {
            public MailBoxRandom rand;
            public T[] possible;
            public int stillToChoose;
            [System.Diagnostics.DebuggerNonUserCode]
            internal RandomSubsetSelector(MailBoxRandom rand, T[] possible, int stillToChoose)
            {
                this.rand = rand;
                this.possible = possible;
                this.stillToChoose = stillToChoose;
            }

            public override bool Invoke(T element)
            {
                return rand.Next(possible.Length) < stillToChoose;
            }
        }
    }
}
