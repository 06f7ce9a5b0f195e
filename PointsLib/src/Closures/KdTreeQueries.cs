/*
 * Builds and queries a k-d tree of VectorNd points stored in BinaryTree nodes, where each node's
 * payload pairs a point with the axis it splits on. Item1 is the left child and Item3 the right.
 * Pivot selection draws up to three vectors, using RandomSubsample when there are more, and
 * returns their median along the split axis. CollectNearest and CollectWithinRadius first search
 * the child on the query point's side of the split. They then visit the other child only when the
 * splitting plane lies close enough to the query point. The nested FSharpFunc classes are the
 * closure objects these queries and the tree code pass around: point-to-value lookups, squared
 * lengths, absolute components, dictionary filling, axis cycling and pivot choosing.
 */
namespace PointsLib.Closures
{
    using Tree = MathsLib.DataStructures.BinaryTree<System.Tuple<MathsLib.VectorNd, int>>;

    internal static class KdTreeQueries
    {
        /// <summary>
        /// Picks a split pivot along axis. With one or two vectors it returns the first. With
        /// exactly three it returns their median. With more, it takes the median of three randomly
        /// chosen vectors. A fresh MailBoxRandom is created on every call.
        /// </summary>
        internal static MathsLib.VectorNd SelectMedianPivot(int axis, System.Collections.Generic.IEnumerable<MathsLib.VectorNd> vectors)
        {
            MathsLib.MailBoxRandom random = new MathsLib.MailBoxRandom();
            // An empty input is rejected before any indexing, because candidates[0] below needs at
            // least one element.
            if (Microsoft.FSharp.Collections.SeqModule.IsEmpty(vectors))
            {
                throw new System.ArgumentException("Sequence can't be empty");
            }
            MathsLib.VectorNd[] candidates;
            MathsLib.VectorNd[] all = Microsoft.FSharp.Collections.SeqModule.ToArray(vectors);
            MathsLib.VectorNd[] sample;
            // With three or fewer vectors, every vector becomes a candidate. Only larger inputs go
            // through random subsampling, so RandomSubsample always has more items than it must
            // pick.
            if (3 >= all.Length)
            {
                sample = all;
            }
            else
            {
                sample = RandomSubsample(random, all, new MathsLib.VectorNd[0], 3);
            }
            candidates = Microsoft.FSharp.Collections.SeqModule.ToArray(Microsoft.FSharp.Collections.ArrayModule.ToSeq(sample));
            // For example, with two candidates the median branch is skipped and candidates[0] is
            // returned unchanged.
            if (candidates.Length == 3)
            {
                return MedianOfThree(new KdTreeQueries.AxisLessThan(axis), candidates[0], candidates[1], candidates[2]);
            }
            return candidates[0];
        }
        /// <summary>
        /// Returns whichever argument lies between the other two under lessthan. The function is
        /// curried, so lessthan.Invoke(a).Invoke(b) means a &lt; b. For example, with axis values
        /// 5, 2, 8, the first test fails because 2 &lt; 5. The second test sees that 5 &lt; 2 is
        /// false, then finds 8 &lt; 5 false, so 5 is returned.
        /// </summary>
        internal static T MedianOfThree<T>(Microsoft.FSharp.Core.FSharpFunc<T, Microsoft.FSharp.Core.FSharpFunc<T, bool>> lessthan, T first, T second, T third)
        {
            bool firstIsMedian;
            // First is the median when third <= first <= second. It is also the median, in the
            // else-if branch, when second <= first <= third.
            if (!lessthan.Invoke(second).Invoke(first) && !lessthan.Invoke(first).Invoke(third))
            {
                firstIsMedian = true;
            }
            else if (!lessthan.Invoke(first).Invoke(second))
            {
                firstIsMedian = !lessthan.Invoke(third).Invoke(first);
            }
            else
            {
                firstIsMedian = false;
            }
            // When all three compare equal, the first test already succeeds, so first is returned.
            if (firstIsMedian)
            {
                return first;
            }
            bool secondIsMedian;
            // Second is the median when third <= second <= first, or first <= second <= third. If
            // neither first nor second qualifies, third must be the median.
            if (!lessthan.Invoke(first).Invoke(second) && !lessthan.Invoke(second).Invoke(third))
            {
                secondIsMedian = true;
            }
            else if (!lessthan.Invoke(second).Invoke(first))
            {
                secondIsMedian = !lessthan.Invoke(third).Invoke(second);
            }
            else
            {
                secondIsMedian = false;
            }
            if (secondIsMedian)
            {
                return second;
            }
            return third;
        }
        /// <summary>
        /// Picks exactly stillToChoose elements from possible by repeated random filtering and
        /// returns keepAccumulator followed by the picks. A new filter is built on each pass, so
        /// the random bound tracks the current array length. The loop can only finish with
        /// stillToChoose no larger than possible.Length, which SelectMedianPivot ensures.
        /// </summary>
        internal static T[] RandomSubsample<T>(MathsLib.MailBoxRandom ran, T[] possible, T[] keepAccumulator, int stillToChoose)
        {
            while (true)
            {
                System.Tuple<T[], T[]> parts = Microsoft.FSharp.Collections.ArrayModule.Partition(new KdTreeQueries.RandomSelectionFilter<T>(ran, possible, stillToChoose), possible);
                T[] rejected = parts.Item2;
                T[] chosen = parts.Item1;
                // Example: from 10 items needing 3, a pass might keep 5, so the next pass filters
                // only those 5. If that pass keeps 1, it goes into the accumulator and the
                // remaining 2 are sought among the 4 rejected items.
                if (chosen.Length == stillToChoose)
                {
                    return Microsoft.FSharp.Collections.ArrayModule.Concat(Microsoft.FSharp.Collections.FSharpList<T[]>.Cons(keepAccumulator, Microsoft.FSharp.Collections.FSharpList<T[]>.Cons(chosen, Microsoft.FSharp.Collections.FSharpList<T[]>.Empty)));
                }
                if (chosen.Length > stillToChoose)
                {
                    // With too many picks, the count stays the same and the search narrows to the
                    // chosen elements.
                    possible = chosen;
                }
                else
                {
                    // With too few picks, they are kept for good and the rest are drawn from the
                    // rejected elements. If nothing was chosen, this pass changes nothing and the
                    // loop simply retries.
                    keepAccumulator = Microsoft.FSharp.Collections.ArrayModule.Concat(Microsoft.FSharp.Collections.FSharpList<T[]>.Cons(keepAccumulator, Microsoft.FSharp.Collections.FSharpList<T[]>.Cons(chosen, Microsoft.FSharp.Collections.FSharpList<T[]>.Empty)));
                    stillToChoose = stillToChoose - chosen.Length;
                    possible = rejected;
                }
            }
        }
        /// <summary>
        /// Offers tree points to boxForFarnesses, visiting the near side first so the box's cutoff
        /// tightens before the far side is tested. The loop replaces the final recursive call into
        /// the far child.
        /// </summary>
        internal static void CollectNearest(MathsLib.VectorNd point, PointsLib.DataStructures.SmallestNImperative<MathsLib.VectorNd> boxForFarnesses, Tree tree)
        {
            while (tree is Tree.Node)
            {
                Tree.Node node = (Tree.Node)tree;
                MathsLib.VectorNd value = node.Item2.Item1;
                int axis = node.Item2.Item2;
                Tree near;
                Tree far;
                // With only one child there is nothing to prune, so that child is searched and no
                // far side is kept.
                if (node.Item3.IsEmpty)
                {
                    near = node.Item1;
                    far = Tree.Empty;
                }
                else if (node.Item1.IsEmpty)
                {
                    near = node.Item3;
                    far = Tree.Empty;
                }
                else if (value[axis] - point[axis] > 0)
                {
                    near = node.Item1;
                    far = node.Item3;
                }
                else
                {
                    near = node.Item3;
                    far = node.Item1;
                }
                CollectNearest(point, boxForFarnesses, near);
                boxForFarnesses.AddConditional(value);
                // A node with an empty child has no far side left to visit.
                if (node.Item1.IsEmpty || node.Item3.IsEmpty)
                {
                    return;
                }
                double offset = value[axis] - point[axis];
                // The far side can hold a closer point only if the squared gap to the splitting
                // plane is below the box's current cutoff. For example, coordinates 5 and 3 give a
                // gap of 4, so the far side is searched only while EntryCutoff() exceeds 4.
                if (!(offset * offset < boxForFarnesses.EntryCutoff()))
                {
                    return;
                }
                tree = far;
            }
        }
        /// <summary>
        /// Returns the points whose squareLength from point is strictly below sqRadius, consed onto
        /// neighbours. Subtrees are chosen as in CollectNearest, and the loop handles the far child
        /// in place of a second recursive call.
        /// </summary>
        internal static Microsoft.FSharp.Collections.FSharpList<MathsLib.VectorNd> CollectWithinRadius(Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double> squareLength, MathsLib.VectorNd point, double sqRadius, Tree tree, Microsoft.FSharp.Collections.FSharpList<MathsLib.VectorNd> neighbours)
        {
            while (!tree.IsEmpty)
            {
                Tree.Node node = tree as Tree.Node;
                Tree near;
                Tree far;
                // A tree that is neither empty nor a Node contributes nothing. Both sides are
                // empty, so the recursive call just hands back neighbours.
                if (node == null)
                {
                    near = Tree.Empty;
                    far = Tree.Empty;
                }
                else if (node.Item3.IsEmpty)
                {
                    near = node.Item1;
                    far = Tree.Empty;
                }
                else if (node.Item1.IsEmpty)
                {
                    near = node.Item3;
                    far = Tree.Empty;
                }
                else if (node.Item2.Item1[node.Item2.Item2] - point[node.Item2.Item2] > 0)
                {
                    near = node.Item1;
                    far = node.Item3;
                }
                else
                {
                    near = node.Item3;
                    far = node.Item1;
                }
                Microsoft.FSharp.Collections.FSharpList<MathsLib.VectorNd> found = CollectWithinRadius(squareLength, point, sqRadius, near, neighbours);
                // The comparison is strict, so a point exactly at the radius is left out.
                // squareLength is applied to the difference vector, for example through
                // SquaredLengthFunc or DotSelfFunc.
                if (node != null && squareLength.Invoke(point - node.Item2.Item1) < sqRadius)
                {
                    found = Microsoft.FSharp.Collections.FSharpList<MathsLib.VectorNd>.Cons(node.Item2.Item1, found);
                }
                // When only Item3 is empty, far is Empty. The next loop test then ends the loop
                // and returns found through neighbours.
                if (node == null || node.Item1.IsEmpty)
                {
                    return found;
                }
                int axis = node.Item2.Item2;
                double offset = node.Item2.Item1[axis] - point[axis];
                // The far side is skipped when the splitting plane is at least the radius away
                // along this axis, since every point there is at least that far away.
                if (!(offset * offset < sqRadius))
                {
                    return found;
                }
                // found becomes the accumulator for the far side, so results from both sides and
                // the node end up in one list.
                neighbours = found;
                tree = far;
            }
            return neighbours;
        }
        /// <summary>
        /// Turns a point into the value stored for it in the KDTree's dic, so a list of found
        /// points can be mapped back to their values.
        /// </summary>
        [System.Serializable]
        internal sealed class PointToValueLookup<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Squared Euclidean length via SqMagnitude. It holds no state, so the single Instance is
        /// shared.
        /// </summary>
        [System.Serializable]
        internal sealed class SquaredLengthFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SquaredLengthFunc()
            {
            }
            public override double Invoke(MathsLib.VectorNd vector)
            {
                return vector.SqMagnitude;
            }
            internal static readonly KdTreeQueries.SquaredLengthFunc Instance = new KdTreeQueries.SquaredLengthFunc();
        }
        /// <summary>
        /// Same dic lookup as PointToValueLookup, keyed on the point itself.
        /// </summary>
        [System.Serializable]
        internal sealed class PointValueSelector<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Returns the absolute value of component i of the captured vector. For example, for (3,
        /// -4, 0) and i = 1 it returns 4.
        /// </summary>
        [System.Serializable]
        internal sealed class AbsoluteCoordinateFunc : Microsoft.FSharp.Core.FSharpFunc<int, double>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MathsLib.VectorNd vec;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AbsoluteCoordinateFunc(MathsLib.VectorNd vec)
            {
                this.vec = vec;
            }
            public override double Invoke(int i)
            {
                return System.Math.Abs(vec[i]);
            }
        }
        /// <summary>
        /// Another closure mapping a point to its value through the KDTree's dic.
        /// </summary>
        [System.Serializable]
        internal sealed class PointToValueMapper<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Absolute value of one component of the captured vector, indexed by the integer argument.
        /// </summary>
        [System.Serializable]
        internal sealed class AbsoluteComponentFunc : Microsoft.FSharp.Core.FSharpFunc<int, double>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MathsLib.VectorNd vector;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AbsoluteComponentFunc(MathsLib.VectorNd vector)
            {
                this.vector = vector;
            }
            public override double Invoke(int i)
            {
                return System.Math.Abs(vector[i]);
            }
        }
        /// <summary>
        /// Resolves a point to its stored value through the KDTree's dic.
        /// </summary>
        [System.Serializable]
        internal sealed class PointToValueResolver<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Squared length as the vector's dot product with itself. Stateless, so the static
        /// Instance is reused.
        /// </summary>
        [System.Serializable]
        internal sealed class DotSelfFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DotSelfFunc()
            {
            }
            public override double Invoke(MathsLib.VectorNd vector)
            {
                return vector.Dot(vector);
            }
            internal static readonly KdTreeQueries.DotSelfFunc Instance = new KdTreeQueries.DotSelfFunc();
        }
        /// <summary>
        /// Looks up the value stored under a point in the KDTree's dic.
        /// </summary>
        [System.Serializable]
        internal sealed class PointToValueFinder<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Reads the absolute value of component i of the captured vector.
        /// </summary>
        [System.Serializable]
        internal sealed class AbsoluteComponentSelector : Microsoft.FSharp.Core.FSharpFunc<int, double>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MathsLib.VectorNd vector;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AbsoluteComponentSelector(MathsLib.VectorNd vector)
            {
                this.vector = vector;
            }
            public override double Invoke(int i)
            {
                return System.Math.Abs(vector[i]);
            }
        }
        /// <summary>
        /// Fetches the value recorded for a point in the KDTree's dic.
        /// </summary>
        [System.Serializable]
        internal sealed class PointToValueGetter<T> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, T>
        {
            public PointsLib.DataStructures.KDTree<T> @this;
            public override T Invoke(MathsLib.VectorNd v)
            {
                return this.@this.dic[v];
            }
        }
        /// <summary>
        /// Returns the absolute value of the captured vector's component at index i.
        /// </summary>
        [System.Serializable]
        internal sealed class AbsoluteComponentReader : Microsoft.FSharp.Core.FSharpFunc<int, double>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MathsLib.VectorNd vector;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AbsoluteComponentReader(MathsLib.VectorNd vector)
            {
                this.vector = vector;
            }
            public override double Invoke(int i)
            {
                return System.Math.Abs(vector[i]);
            }
        }
        /// <summary>
        /// Adds each item to Dictionary under its embedded point, keeping the first item seen for
        /// each point. Later items with an equal point are ignored rather than raising a
        /// duplicate-key error.
        /// </summary>
        [System.Serializable]
        internal sealed class DictionaryBuilder<T> : Microsoft.FSharp.Core.FSharpFunc<T, Microsoft.FSharp.Core.Unit>
        {
            public Microsoft.FSharp.Core.FSharpFunc<T, MathsLib.VectorNd> embedding;
            public System.Collections.Generic.Dictionary<MathsLib.VectorNd, T> Dictionary;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DictionaryBuilder(Microsoft.FSharp.Core.FSharpFunc<T, MathsLib.VectorNd> embedding, System.Collections.Generic.Dictionary<MathsLib.VectorNd, T> dictionary)
            {
                this.embedding = embedding;
                this.Dictionary = dictionary;
            }
            public override Microsoft.FSharp.Core.Unit Invoke(T item)
            {
                // embedding runs twice for a newly added item, once for the check and once for the
                // key.
                if (!Dictionary.ContainsKey(embedding.Invoke(item)))
                {
                    Dictionary.Add(embedding.Invoke(item), item);
                    // Null is how an F# unit value is returned from C#.
                    return null;
                }
                return null;
            }
        }
        [System.Serializable]
        internal sealed class DimensionCycler : Microsoft.FSharp.Core.FSharpFunc<int, int>
        {
            public int dimension;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DimensionCycler(int dimension)
            {
                this.dimension = dimension;
            }
            /// <summary>
            /// Cycles an integer into an axis index. For example, with dimension 3, an input of 4
            /// gives axis 1. A dimension of zero throws DivideByZeroException, and a negative n
            /// gives a negative result under C# remainder rules.
            /// </summary>
            public override int Invoke(int n)
            {
                return n % dimension;
            }
        }
        /// <summary>
        /// Embeds any I3DCoordinate as a three-component VectorNd in X, Y, Z order. It is
        /// stateless, so there is one shared Instance per T.
        /// </summary>
        [System.Serializable]
        internal sealed class CoordinateEmbedding<T> : Microsoft.FSharp.Core.FSharpFunc<T, MathsLib.VectorNd>
            where T : PointsLib.I3DCoordinate
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal CoordinateEmbedding()
            {
            }
            public override MathsLib.VectorNd Invoke(T point)
            {
                double[] coordinates = new double[3];
                coordinates[0] = point.X;
                coordinates[1] = point.Y;
                coordinates[2] = point.Z;
                return new MathsLib.VectorNd(coordinates);
            }
            internal static readonly KdTreeQueries.CoordinateEmbedding<T> Instance = new KdTreeQueries.CoordinateEmbedding<T>();
        }
        /// <summary>
        /// Fixes an axis so pivot selection can be passed as a function of the vector array alone.
        /// </summary>
        [System.Serializable]
        internal sealed class PivotChooser : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd[], MathsLib.VectorNd>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Axis;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal PivotChooser(int axis)
            {
                this.Axis = axis;
            }
            public override MathsLib.VectorNd Invoke(MathsLib.VectorNd[] vectors)
            {
                return KdTreeQueries.SelectMedianPivot(Axis, vectors);
            }
        }
        /// <summary>
        /// Curried form of pivot selection: given an axis, it returns a PivotChooser for that axis.
        /// </summary>
        [System.Serializable]
        internal sealed class PivotChooserFactory : Microsoft.FSharp.Core.FSharpFunc<int, Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd[], MathsLib.VectorNd>>
        {
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal PivotChooserFactory()
            {
            }
            public override Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd[], MathsLib.VectorNd> Invoke(int axis)
            {
                return new KdTreeQueries.PivotChooser(axis);
            }
            internal static readonly KdTreeQueries.PivotChooserFactory Instance = new KdTreeQueries.PivotChooserFactory();
        }
        /// <summary>
        /// Orders two vectors by one component, taking Axis modulo 3. For example, Axis 4 compares
        /// component 1, so it assumes vectors with at least three components.
        /// </summary>
        [System.Serializable]
        internal sealed class AxisLessThan : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<MathsLib.VectorNd, MathsLib.VectorNd, bool>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int Axis;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AxisLessThan(int axis)
            {
                this.Axis = axis;
            }
            public override bool Invoke(MathsLib.VectorNd left, MathsLib.VectorNd right)
            {
                return left[Axis % 3] < right[Axis % 3];
            }
        }
        /// <summary>
        /// Keeps an element when Random.Next(possible.Length) falls below stillToChoose. possible
        /// and stillToChoose are fixed for the pass in which the filter was built.
        /// </summary>
        [System.Serializable]
        internal sealed class RandomSelectionFilter<T> : Microsoft.FSharp.Core.FSharpFunc<T, bool>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public MathsLib.MailBoxRandom Random;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public T[] possible;
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int stillToChoose;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RandomSelectionFilter(MathsLib.MailBoxRandom random, T[] possible, int stillToChoose)
            {
                this.Random = random;
                this.possible = possible;
                this.stillToChoose = stillToChoose;
            }
            public override bool Invoke(T item)
            {
                return Random.Next(possible.Length) < stillToChoose;
            }
        }
        /// <summary>
        /// Measures otherpoint from the captured point by applying squareDistance to the difference
        /// point - otherpoint.
        /// </summary>
        [System.Serializable]
        internal sealed class SquareDistanceFromPoint : Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double>
        {
            public Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double> squareDistance;
            public MathsLib.VectorNd point;
            [System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal SquareDistanceFromPoint(Microsoft.FSharp.Core.FSharpFunc<MathsLib.VectorNd, double> squareDistance, MathsLib.VectorNd point)
            {
                this.squareDistance = squareDistance;
                this.point = point;
            }
            public override double Invoke(MathsLib.VectorNd otherpoint)
            {
                return squareDistance.Invoke(point - otherpoint);
            }
        }
    }
}
