/*
 * Builds the callbacks that a k-d tree search and a k-d tree build hand to generic fold and unfold
 * routines, each as an F# function object. Searches take three parts. A folder or adder merges
 * each visited node's point into the search state. A branch predicate decides from the signed
 * offset to a splitting plane whether a subtree may still hold a better point. A downrule function
 * delegates the first-descent choice to the tree. The container-based adders and predicates share
 * one mutable container, so pruning tightens as points are added. SpatialSplitter drives
 * construction by sorting on the current axis, taking a median and cycling axes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using static MathsLib.DataStructures.BinaryTrees;
using PointsLib;
using MathsLib.DataStructures;
using PointsLib.DataStructures;

namespace PointsLib.Closures
{
    internal static partial class SearchClosureFactory
    {
        /// <summary>
        /// Returns a folder that keeps the single closest point seen so far together with its
        /// squared distance to the query.
        /// </summary>
        internal static FSharpFunc<FSharpOption<Tuple<TPoint, double>>, FSharpFunc<Tuple<TPoint, TData>, FSharpOption<Tuple<TPoint, double>>>> CreateNearestFolder<TPoint, TData>(I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new NearestPointFolder<TPoint, TData>(point);
        }

        /// <summary>
        /// Returns one shared instance because the predicate holds no per-query state; the pruning
        /// bound comes from the current best result passed in at each call.
        /// </summary>
        internal static FSharpFunc<Tuple<TKey, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<TPoint, TData>>, FSharpFunc<FSharpOption<Tuple<TResult, double>>, bool>>> CreateNearestBranchPredicate<TKey, TPoint, TData, TResult>() where TPoint : I3DCoordinate
        {
            return NearestBranchPredicate<TKey, TPoint, TData, TResult>.Instance;
        }

        /// <summary>
        /// Captures the tree and the query so that, at each node, the descent direction is chosen
        /// by the tree's own downruleTo for this query point.
        /// </summary>
        internal static FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> CreateDownruleFunction<TPoint>(KDSpatialTree<TPoint> @this, I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new NearestDownruleFunction<TPoint>(@this, point);
        }

        /// <summary>
        /// The threshold is a squared radius, so a caller with radius r must pass r*r.
        /// </summary>
        internal static FSharpFunc<FSharpList<TPoint>, FSharpFunc<Tuple<TPoint, TData>, FSharpList<TPoint>>> CreateRadiusCollector<TPoint, TData>(I3DCoordinate point, double sqRadius) where TPoint : I3DCoordinate
        {
            return new RadiusNeighbourCollector<TPoint, TData>(point, sqRadius);
        }

        /// <summary>
        /// Uses the same squared radius as CreateRadiusCollector so that pruning and collection
        /// agree on the boundary.
        /// </summary>
        internal static FSharpFunc<Tuple<TKey, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<TPoint, TData>>, FSharpFunc<TState, bool>>> CreateRadiusBranchPredicate<TKey, TPoint, TData, TState>(I3DCoordinate point, double sqRadius) where TPoint : I3DCoordinate
        {
            return new RadiusBranchPredicate<TKey, TPoint, TData, TState>(point, sqRadius);
        }

        internal static FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> CreateRadiusDownruleFunction<TPoint>(KDSpatialTree<TPoint> @this, I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new RadiusDownruleFunction<TPoint>(@this, point);
        }

        /// <summary>
        /// The result stays None when no visited point lies strictly within the squared radius.
        /// </summary>
        internal static FSharpFunc<FSharpOption<Tuple<TPoint, double>>, FSharpFunc<Tuple<TPoint, TData>, FSharpOption<Tuple<TPoint, double>>>> CreateWithinRadiusFolder<TPoint, TData>(I3DCoordinate point, double sqRadius) where TPoint : I3DCoordinate
        {
            return new WithinRadiusFolder<TPoint, TData>(point, sqRadius);
        }

        /// <summary>
        /// Only the squared radius is captured; the query point is not needed because branch keys
        /// already carry the offset from the query.
        /// </summary>
        internal static FSharpFunc<Tuple<TKey, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<TPoint, TData>>, FSharpFunc<FSharpOption<Tuple<TResult, double>>, bool>>> CreateWithinRadiusBranchPredicate<TKey, TPoint, TData, TResult>(double sqRadius) where TPoint : I3DCoordinate
        {
            return new WithinRadiusBranchPredicate<TKey, TPoint, TData, TResult>(sqRadius);
        }

        internal static FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> CreateCutoffDownruleFunction<TPoint>(KDSpatialTree<TPoint> @this, I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new CutoffDownruleFunction<TPoint>(@this, point);
        }

        /// <summary>
        /// When this container is also passed to CreateContainerCutoffPredicate, that predicate's
        /// cutoff reflects every point this adder has inserted.
        /// </summary>
        internal static FSharpFunc<TState, FSharpFunc<Tuple<TPoint, TData>, Unit>> CreateContainerAdder<TPoint, TState, TData>(SmallestNImperative<TPoint> containerForNeighbours) where TPoint : I3DCoordinate
        {
            return new ContainerAddAction<TPoint, TState, TData>(containerForNeighbours);
        }

        /// <summary>
        /// The container is shared rather than copied, so each call reads the cutoff as it stands
        /// at that moment of the search.
        /// </summary>
        internal static FSharpFunc<Tuple<TKey, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<TNode, TData>>, FSharpFunc<TState, bool>>> CreateContainerCutoffPredicate<TPoint, TKey, TNode, TData, TState>(SmallestNImperative<TPoint> containerForNeighbours) where TPoint : I3DCoordinate where TNode : I3DCoordinate
        {
            return new ContainerCutoffPredicate<TPoint, TKey, TNode, TData, TState>(containerForNeighbours);
        }

        internal static FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> CreateSmallestNDownruleFunction<TPoint>(KDSpatialTree<TPoint> @this, I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new SmallestNDownruleFunction<TPoint>(@this, point);
        }

        /// <summary>
        /// A point is offered to the container only when it lies strictly inside the squared
        /// radius; the container then applies its own admission rule.
        /// </summary>
        internal static FSharpFunc<TState, FSharpFunc<Tuple<TPoint, TData>, Unit>> CreateRadiusContainerAdder<TPoint, TState, TData>(I3DCoordinate point, double sqRadius, SmallestNImperative<TPoint> containerForNeighbours) where TPoint : I3DCoordinate
        {
            return new RadiusContainerAdder<TPoint, TState, TData>(point, sqRadius, containerForNeighbours);
        }

        /// <summary>
        /// Unlike the other radius factories, this one takes the plain radius and compares it with
        /// the absolute plane offset, not with a squared value.
        /// </summary>
        internal static FSharpFunc<Tuple<TKey, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<TNode, TData>>, FSharpFunc<TState, bool>>> CreateRadiusContainerPredicate<TPoint, TKey, TNode, TData, TState>(double radius, SmallestNImperative<TPoint> containerForNeighbours) where TPoint : I3DCoordinate where TNode : I3DCoordinate
        {
            return new RadiusContainerPredicate<TPoint, TKey, TNode, TData, TState>(radius, containerForNeighbours);
        }

        internal static FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> CreateClosestDownruleFunction<TPoint>(KDSpatialTree<TPoint> @this, I3DCoordinate point) where TPoint : I3DCoordinate
        {
            return new ClosestDownruleFunction<TPoint>(@this, point);
        }

        /// <summary>
        /// Returns a shared stateless splitter; the seed carries the points, the axis to split on
        /// and the current depth.
        /// </summary>
        internal static FSharpFunc<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>>> CreateSpatialSplitter<TPoint>() where TPoint : I3DCoordinate
        {
            return SpatialSplitter<TPoint>.Instance;
        }

        /// <summary>
        /// Lets a function written against I3DCoordinate accept node values typed as the concrete
        /// point type, by repacking the point as the interface before forwarding.
        /// </summary>
        [Serializable]
        internal sealed class DirectionChoiceWrapper<TPoint> : FSharpFunc<Tuple<TPoint, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// The interface-typed function that receives every call.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> Inner;

            [DebuggerNonUserCode]
            internal DirectionChoiceWrapper(FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Builds a fresh interface-typed tuple for each call and returns the inner function's
            /// choice unchanged.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<TPoint, CoordinateDirection> nodeValue)
            {
                TPoint nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.Inner.Invoke(new Tuple<I3DCoordinate, CoordinateDirection>(nodePoint, direction));
            }
        }

        /// <summary>
        /// Fold step for nearest-point search. The state is None before any point is seen,
        /// otherwise Some of the best point and its squared distance.
        /// </summary>
        [Serializable]
        internal sealed class NearestPointFolder<TPoint, TData> : OptimizedClosures.FSharpFunc<FSharpOption<Tuple<TPoint, double>>, Tuple<TPoint, TData>, FSharpOption<Tuple<TPoint, double>>> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// The query point every candidate is measured against.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            [DebuggerNonUserCode]
            internal NearestPointFolder(I3DCoordinate point)
            {
                this.point = point;
            }

            /// <summary>
            /// With no current best, the candidate wins outright. Otherwise it must be strictly
            /// closer: with a best of 4.0, a candidate at squared distance 4.0 leaves the state
            /// unchanged, so on a tie the point visited first is kept.
            /// </summary>
            public override FSharpOption<Tuple<TPoint, double>> Invoke(FSharpOption<Tuple<TPoint, double>> current, Tuple<TPoint, TData> nodeValue)
            {
                TPoint candidate = nodeValue.Item1;

                double sqDistance = CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate);

                if (current != null)
                {
                    double bestSqDistance = current.Value.Item2;

                    if (CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate) >= bestSqDistance)
                    {
                        return current;
                    }
                }

                return FSharpOption<Tuple<TPoint, double>>.Some(new Tuple<TPoint, double>(candidate, sqDistance));
            }
        }

        /// <summary>
        /// Pruning rule for nearest search. A subtree is worth visiting only if the splitting plane
        /// lies closer to the query than the best point found so far.
        /// </summary>
        [Serializable]
        internal sealed class NearestBranchPredicate<TKey, TPoint, TData, TResult> : OptimizedClosures.FSharpFunc<Tuple<TKey, CoordinateDirection>, BinaryTree<Tuple<TPoint, TData>>, FSharpOption<Tuple<TResult, double>>, bool> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Shared singleton, since the predicate captures nothing.
            /// </summary>
            internal static readonly NearestBranchPredicate<TKey, TPoint, TData, TResult> Instance = new NearestBranchPredicate<TKey, TPoint, TData, TResult>();

            [DebuggerNonUserCode]
            internal NearestBranchPredicate()
            {
            }

            /// <summary>
            /// Returns false for any branch that is not a Node case, true for a Node when no best
            /// exists yet, and otherwise compares the squared plane offset with the best squared
            /// distance.
            /// </summary>
            public override bool Invoke(Tuple<TKey, CoordinateDirection> keyAndDirection, BinaryTree<Tuple<TPoint, TData>> branch, FSharpOption<Tuple<TResult, double>> current)
            {
                CoordinateDirection direction = keyAndDirection.Item2;

                if (branch is BinaryTree<Tuple<TPoint, TData>>.Node)
                {
                    if (current != null)
                    {
                        double bestSqDistance = current.Value.Item2;

                        // The key is the displacement from the query to the splitting node, so
                        // its coordinate along the splitting axis is the query's distance to the
                        // splitting plane. It is squared so it can be compared with a squared
                        // distance without taking a root. For example, an offset of 3 gives 9, so
                        // the branch is visited only if the best squared distance is above 9.
                        double offset = direction.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                        // The comparison is strict, so a plane exactly as far away as the best
                        // point is not crossed.
                        return offset * offset < bestSqDistance;
                    }
                    else
                        return true;
                }
                else
                {
                    // A branch that is not a Node case holds no points and is never entered.
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed partial class NearestDownruleFunction<TPoint> : FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// The tree whose downruleTo picks the direction; it is read on every invocation.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KDSpatialTree<TPoint> @this;

            /// <summary>
            /// The query point passed unchanged to downruleTo.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Unpacks the node's point and splitting axis and asks the tree which side the query
            /// belongs on.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<I3DCoordinate, CoordinateDirection> nodeValue)
            {
                I3DCoordinate nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.@this.downruleTo(point, nodePoint, direction);
            }
        }

        /// <summary>
        /// Same repacking as DirectionChoiceWrapper: converts a point-typed node value into the
        /// interface-typed tuple the inner function expects.
        /// </summary>
        [Serializable]
        internal sealed class DirectionChoiceAdapter<TPoint> : FSharpFunc<Tuple<TPoint, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> Inner;

            [DebuggerNonUserCode]
            internal DirectionChoiceAdapter(FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Forwards the node point and axis as an I3DCoordinate tuple and returns the inner
            /// result without change.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<TPoint, CoordinateDirection> nodeValue)
            {
                TPoint nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.Inner.Invoke(new Tuple<I3DCoordinate, CoordinateDirection>(nodePoint, direction));
            }
        }

        /// <summary>
        /// Fold step for a radius query that accumulates matching points into an immutable F# list.
        /// </summary>
        [Serializable]
        internal sealed class RadiusNeighbourCollector<TPoint, TData> : OptimizedClosures.FSharpFunc<FSharpList<TPoint>, Tuple<TPoint, TData>, FSharpList<TPoint>> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Squared radius; comparisons are made against squared distances, so no square root is
            /// taken.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double sqRadius;

            [DebuggerNonUserCode]
            internal RadiusNeighbourCollector(I3DCoordinate point, double sqRadius)
            {
                this.point = point;
                this.sqRadius = sqRadius;
            }

            /// <summary>
            /// Points strictly inside the radius are consed onto the front, so the final list holds
            /// them in reverse visit order. With sqRadius 9, a point at squared distance 9 is left
            /// out and one at 8.99 is kept.
            /// </summary>
            public override FSharpList<TPoint> Invoke(FSharpList<TPoint> list, Tuple<TPoint, TData> nodeValue)
            {
                TPoint candidate = nodeValue.Item1;

                if (CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate) < sqRadius)
                {
                    return FSharpList<TPoint>.Cons(candidate, list);
                }
                else
                    return list;
            }
        }

        /// <summary>
        /// Pruning rule for radius queries that ignores the search state entirely and depends only
        /// on the fixed radius.
        /// </summary>
        [Serializable]
        internal sealed class RadiusBranchPredicate<TKey, TPoint, TData, TState> : OptimizedClosures.FSharpFunc<Tuple<TKey, CoordinateDirection>, BinaryTree<Tuple<TPoint, TData>>, TState, bool> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double sqRadius;

            [DebuggerNonUserCode]
            internal RadiusBranchPredicate(I3DCoordinate point, double sqRadius)
            {
                this.point = point;
                this.sqRadius = sqRadius;
            }

            /// <summary>
            /// A branch is entered only when the splitting plane lies strictly inside the radius:
            /// the key is the displacement from the query to the splitting node. The search state
            /// is not consulted. Empty branches are never entered.
            /// </summary>
            public override bool Invoke(Tuple<TKey, CoordinateDirection> keyAndDirection, BinaryTree<Tuple<TPoint, TData>> branch, TState state)
            {
                if (branch is BinaryTree<Tuple<TPoint, TData>>.Node)
                {
                    // The key is cast through object because TKey is unconstrained; the axis then
                    // reads the offset component. With sqRadius 4, an offset of -1.5 gives 2.25,
                    // so the branch is entered.
                    double offset = keyAndDirection.Item2.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                    return offset * offset < sqRadius;
                }
                else
                {
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed partial class RadiusDownruleFunction<TPoint> : FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Tree used to decide the first descent for a radius query.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KDSpatialTree<TPoint> @this;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Delegates to downruleTo in the same way as the nearest-search downrule, so both
            /// query kinds descend identically.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<I3DCoordinate, CoordinateDirection> nodeValue)
            {
                I3DCoordinate nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.@this.downruleTo(point, nodePoint, direction);
            }
        }

        /// <summary>
        /// A further repacking adapter, identical in behaviour to DirectionChoiceWrapper, that
        /// exposes an interface-typed direction function over concrete point tuples.
        /// </summary>
        [Serializable]
        internal sealed class DirectionChoiceForwarder<TPoint> : FSharpFunc<Tuple<TPoint, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> Inner;

            [DebuggerNonUserCode]
            internal DirectionChoiceForwarder(FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Repacks the point as I3DCoordinate and returns the inner function's choice.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<TPoint, CoordinateDirection> nodeValue)
            {
                TPoint nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.Inner.Invoke(new Tuple<I3DCoordinate, CoordinateDirection>(nodePoint, direction));
            }
        }

        /// <summary>
        /// Fold step that finds the closest point, but only among points strictly inside a squared
        /// radius. The state has the same shape as in NearestPointFolder.
        /// </summary>
        [Serializable]
        internal sealed class WithinRadiusFolder<TPoint, TData> : OptimizedClosures.FSharpFunc<FSharpOption<Tuple<TPoint, double>>, Tuple<TPoint, TData>, FSharpOption<Tuple<TPoint, double>>> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double sqRadius;

            [DebuggerNonUserCode]
            internal WithinRadiusFolder(I3DCoordinate point, double sqRadius)
            {
                this.point = point;
                this.sqRadius = sqRadius;
            }

            /// <summary>
            /// A candidate replaces the current best only if it is strictly closer than that best
            /// and strictly inside the radius. With sqRadius 9 and no best, a point at 10 leaves
            /// the state None, while one at 5 becomes Some(point, 5).
            /// </summary>
            public override FSharpOption<Tuple<TPoint, double>> Invoke(FSharpOption<Tuple<TPoint, double>> current, Tuple<TPoint, TData> nodeValue)
            {
                TPoint candidate = nodeValue.Item1;

                double sqDistance = CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate);

                if (current != null)
                {
                    double bestSqDistance = current.Value.Item2;

                    if (CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate) >= bestSqDistance)
                    {
                        return current;
                    }
                }

                // The radius check runs after the best check, so a candidate already rejected for
                // not improving on the best is never tested against the radius.
                if (CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate) >= sqRadius)
                {
                    return current;
                }

                return FSharpOption<Tuple<TPoint, double>>.Some(new Tuple<TPoint, double>(candidate, sqDistance));
            }
        }

        /// <summary>
        /// Pruning rule for the radius-limited nearest search: the radius bounds the search until a
        /// best exists, and after that the best squared distance does.
        /// </summary>
        [Serializable]
        internal sealed class WithinRadiusBranchPredicate<TKey, TPoint, TData, TResult> : OptimizedClosures.FSharpFunc<Tuple<TKey, CoordinateDirection>, BinaryTree<Tuple<TPoint, TData>>, FSharpOption<Tuple<TResult, double>>, bool> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double sqRadius;

            [DebuggerNonUserCode]
            internal WithinRadiusBranchPredicate(double sqRadius)
            {
                this.sqRadius = sqRadius;
            }

            /// <summary>
            /// For a Node, the squared plane offset is compared with the best squared distance when
            /// one exists, otherwise with the squared radius; branches that are not a Node case are
            /// skipped.
            /// </summary>
            public override bool Invoke(Tuple<TKey, CoordinateDirection> keyAndDirection, BinaryTree<Tuple<TPoint, TData>> branch, FSharpOption<Tuple<TResult, double>> current)
            {
                CoordinateDirection direction = keyAndDirection.Item2;

                double offset;

                if (branch is BinaryTree<Tuple<TPoint, TData>>.Node)
                {
                    if (current != null)
                    {
                        double bestSqDistance = current.Value.Item2;

                        // Once a best exists, the radius is no longer consulted here, because the
                        // folder admits only points inside it and so the best distance is already
                        // below the radius.
                        double bestOffset = direction.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                        return bestOffset * bestOffset < bestSqDistance;
                    }
                    else
                    {
                        offset = direction.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                        // No best yet: with sqRadius 16 and an offset of 3, 9 < 16, so the branch
                        // is entered.
                        return offset * offset < sqRadius;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed partial class CutoffDownruleFunction<TPoint> : FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Tree used for the first descent of the container-based nearest-N search.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KDSpatialTree<TPoint> @this;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Delegates the side choice to the tree's downruleTo for this query.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<I3DCoordinate, CoordinateDirection> nodeValue)
            {
                I3DCoordinate nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.@this.downruleTo(point, nodePoint, direction);
            }
        }

        /// <summary>
        /// Maps a candidate point to its squared distance from the captured query, giving a value
        /// that can serve as a sort or comparison key without taking roots.
        /// </summary>
        [Serializable]
        internal sealed class SqDistanceFromPoint<TPoint> : FSharpFunc<TPoint, double> where TPoint : I3DCoordinate
        {
            public I3DCoordinate point;

            [DebuggerNonUserCode]
            internal SqDistanceFromPoint(I3DCoordinate point)
            {
                this.point = point;
            }

            /// <summary>
            /// Delegates to SqDistanceToPoint with the query as the first argument.
            /// </summary>
            public override double Invoke(TPoint candidate)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate);
            }
        }

        /// <summary>
        /// Another repacking adapter with the same behaviour as DirectionChoiceWrapper.
        /// </summary>
        [Serializable]
        internal sealed class TupleDirectionAdapter<TPoint> : FSharpFunc<Tuple<TPoint, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> Inner;

            [DebuggerNonUserCode]
            internal TupleDirectionAdapter(FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Converts the node value to the interface-typed tuple and forwards it.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<TPoint, CoordinateDirection> nodeValue)
            {
                TPoint nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.Inner.Invoke(new Tuple<I3DCoordinate, CoordinateDirection>(nodePoint, direction));
            }
        }

        /// <summary>
        /// Fold step for searches that collect into a shared SmallestNImperative container; the
        /// fold state is ignored and all effects go to the container.
        /// </summary>
        [Serializable]
        internal sealed class ContainerAddAction<TPoint, TState, TData> : OptimizedClosures.FSharpFunc<TState, Tuple<TPoint, TData>, Unit> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public SmallestNImperative<TPoint> containerForNeighbours;

            [DebuggerNonUserCode]
            internal ContainerAddAction(SmallestNImperative<TPoint> containerForNeighbours)
            {
                this.containerForNeighbours = containerForNeighbours;
            }

            /// <summary>
            /// Every visited point is offered to the container, and the container decides whether
            /// to keep it. Returning null is how F# unit is represented.
            /// </summary>
            public override Unit Invoke(TState state, Tuple<TPoint, TData> nodeValue)
            {
                this.containerForNeighbours.AddConditional(nodeValue.Item1);

                return null;
            }
        }

        /// <summary>
        /// Pruning rule driven by the shared container: a subtree is entered only while its
        /// splitting plane is closer than the container's current entry cutoff.
        /// </summary>
        [Serializable]
        internal sealed class ContainerCutoffPredicate<TPoint, TKey, TNode, TData, TState> : OptimizedClosures.FSharpFunc<Tuple<TKey, CoordinateDirection>, BinaryTree<Tuple<TNode, TData>>, TState, bool> where TPoint : I3DCoordinate where TNode : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public SmallestNImperative<TPoint> containerForNeighbours;

            [DebuggerNonUserCode]
            internal ContainerCutoffPredicate(SmallestNImperative<TPoint> containerForNeighbours)
            {
                this.containerForNeighbours = containerForNeighbours;
            }

            /// <summary>
            /// The fold state is ignored. For a Node, the squared plane offset is compared with
            /// EntryCutoff; branches that are not a Node case are never entered.
            /// </summary>
            public override bool Invoke(Tuple<TKey, CoordinateDirection> keyAndDirection, BinaryTree<Tuple<TNode, TData>> branch, TState state)
            {
                CoordinateDirection direction = keyAndDirection.Item2;

                if (branch is BinaryTree<Tuple<TNode, TData>>.Node)
                {
                    double offset = direction.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                    // EntryCutoff is read on every call, so the bound changes as the adder inserts
                    // points. With a cutoff of 10 and an offset of 3, 10 > 9 and the branch is
                    // entered; with an offset of 4 it is pruned.
                    return this.containerForNeighbours.EntryCutoff() > offset * offset;
                }
                else
                {
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed partial class SmallestNDownruleFunction<TPoint> : FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Tree used for the first descent of the smallest-N search.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KDSpatialTree<TPoint> @this;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Forwards the query, node point and axis to downruleTo.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<I3DCoordinate, CoordinateDirection> nodeValue)
            {
                I3DCoordinate nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.@this.downruleTo(point, nodePoint, direction);
            }
        }

        /// <summary>
        /// Same mapping as SqDistanceFromPoint: a candidate's squared distance to the captured
        /// query.
        /// </summary>
        [Serializable]
        internal sealed class SqDistanceFunction<TPoint> : FSharpFunc<TPoint, double> where TPoint : I3DCoordinate
        {
            public I3DCoordinate point;

            [DebuggerNonUserCode]
            internal SqDistanceFunction(I3DCoordinate point)
            {
                this.point = point;
            }

            /// <summary>
            /// Returns the squared distance from the query to the candidate.
            /// </summary>
            public override double Invoke(TPoint candidate)
            {
                return CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate);
            }
        }

        /// <summary>
        /// Another repacking adapter with the same behaviour as DirectionChoiceWrapper.
        /// </summary>
        [Serializable]
        internal sealed class TupleDirectionForwarder<TPoint> : FSharpFunc<Tuple<TPoint, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> Inner;

            [DebuggerNonUserCode]
            internal TupleDirectionForwarder(FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> inner)
            {
                this.Inner = inner;
            }

            /// <summary>
            /// Repacks the point as I3DCoordinate and returns the inner result.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<TPoint, CoordinateDirection> nodeValue)
            {
                TPoint nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.Inner.Invoke(new Tuple<I3DCoordinate, CoordinateDirection>(nodePoint, direction));
            }
        }

        /// <summary>
        /// Fold step that combines a radius filter with the shared container; the fold state is
        /// ignored.
        /// </summary>
        [Serializable]
        internal sealed class RadiusContainerAdder<TPoint, TState, TData> : OptimizedClosures.FSharpFunc<TState, Tuple<TPoint, TData>, Unit> where TPoint : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double sqRadius;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public SmallestNImperative<TPoint> containerForNeighbours;

            [DebuggerNonUserCode]
            internal RadiusContainerAdder(I3DCoordinate point, double sqRadius, SmallestNImperative<TPoint> containerForNeighbours)
            {
                this.point = point;
                this.sqRadius = sqRadius;
                this.containerForNeighbours = containerForNeighbours;
            }

            /// <summary>
            /// Only points strictly inside the squared radius are offered to the container. Both
            /// paths return null, the F# unit value.
            /// </summary>
            public override Unit Invoke(TState state, Tuple<TPoint, TData> nodeValue)
            {
                TPoint candidate = nodeValue.Item1;

                if (CoordinateExtensionsFSharp.SqDistanceToPoint(point, candidate) < sqRadius)
                {
                    this.containerForNeighbours.AddConditional(candidate);

                    return null;
                }

                return null;
            }
        }

        /// <summary>
        /// Pruning rule for the radius-limited smallest-N search, which applies two tests: a plain
        /// radius bound and the container's cutoff.
        /// </summary>
        [Serializable]
        internal sealed class RadiusContainerPredicate<TPoint, TKey, TNode, TData, TState> : OptimizedClosures.FSharpFunc<Tuple<TKey, CoordinateDirection>, BinaryTree<Tuple<TNode, TData>>, TState, bool> where TPoint : I3DCoordinate where TNode : I3DCoordinate
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public double radius;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public SmallestNImperative<TPoint> containerForNeighbours;

            [DebuggerNonUserCode]
            internal RadiusContainerPredicate(double radius, SmallestNImperative<TPoint> containerForNeighbours)
            {
                this.radius = radius;
                this.containerForNeighbours = containerForNeighbours;
            }

            /// <summary>
            /// For a Node, the branch is rejected first when the plane is at or beyond the radius,
            /// and otherwise it is entered only if the container's cutoff exceeds the squared
            /// offset.
            /// </summary>
            public override bool Invoke(Tuple<TKey, CoordinateDirection> keyAndDirection, BinaryTree<Tuple<TNode, TData>> branch, TState state)
            {
                CoordinateDirection direction = keyAndDirection.Item2;

                if (branch is BinaryTree<Tuple<TNode, TData>>.Node)
                {
                    double offset = direction.Coord((I3DCoordinate)(object)keyAndDirection.Item1);

                    // The radius here is not squared, so the absolute offset is compared directly.
                    // With a radius of 2 and an offset of -2, the branch is rejected; with -1.5
                    // the cutoff test decides, for example 4 > 2.25 enters.
                    if (Math.Abs(offset) >= radius)
                    {
                        return false;
                    }
                    else
                        return this.containerForNeighbours.EntryCutoff() > offset * offset;
                }
                else
                {
                    return false;
                }
            }
        }

        [Serializable]
        internal sealed partial class ClosestDownruleFunction<TPoint> : FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, DirectionChoice> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// Tree used for the first descent of the closest-point search.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public KDSpatialTree<TPoint> @this;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public I3DCoordinate point;

            /// <summary>
            /// Delegates the side choice to downruleTo for the captured query.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<I3DCoordinate, CoordinateDirection> nodeValue)
            {
                I3DCoordinate nodePoint = nodeValue.Item1;

                CoordinateDirection direction = nodeValue.Item2;

                return this.@this.downruleTo(point, nodePoint, direction);
            }
        }

        /// <summary>
        /// Sort key that reads one coordinate, selected by the axis, from a point.
        /// </summary>
        [Serializable]
        internal sealed class CoordinateValueFunction<TPoint> : FSharpFunc<TPoint, double> where TPoint : I3DCoordinate
        {
            public CoordinateDirection coordDir;

            [DebuggerNonUserCode]
            internal CoordinateValueFunction(CoordinateDirection coordDir)
            {
                this.coordDir = coordDir;
            }

            public override double Invoke(TPoint coordinate)
            {
                // Returns the point's coordinate along the captured axis.
                return coordDir.Coord(coordinate);
            }
        }

        /// <summary>
        /// Unfold step for building the tree: each seed holds the points still to place, the axis
        /// to split on and the depth, and yields either End or a node with two child seeds.
        /// </summary>
        [Serializable]
        internal sealed class SpatialSplitter<TPoint> : FSharpFunc<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>>> where TPoint : I3DCoordinate
        {
            internal static readonly SpatialSplitter<TPoint> Instance = new SpatialSplitter<TPoint>();

            [DebuggerNonUserCode]
            internal SpatialSplitter()
            {
            }

            /// <summary>
            /// An empty point set ends the branch. Otherwise the points are sorted along the axis,
            /// the first point of the upper half becomes the node, and the lower half and the rest
            /// of the upper half become child seeds on the next axis.
            /// </summary>
            public override HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>> Invoke(Tuple<IEnumerable<TPoint>, CoordinateDirection, int> seed)
            {
                IEnumerable<TPoint> points = seed.Item1;

                CoordinateDirection direction = seed.Item2;

                int depth = seed.Item3;

                if (SeqModule.IsEmpty(points))
                {
                    return HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>>.End;
                }
                else
                {
                    // Sorting is by the current axis coordinate only, so points tied on that axis
                    // keep no guaranteed relative order.
                    IEnumerable<TPoint> sorted = SeqModule.SortBy(new CoordinateValueFunction<TPoint>(direction), points);

                    Tuple<IEnumerable<TPoint>, IEnumerable<TPoint>> halves;

                    FSharpList<TPoint> sortedList = SeqModule.ToList(sorted);

                    FSharpList<TPoint> longerList;

                    TPoint median;

                    // A list with a non-null tail is non-empty; with exactly one element, that
                    // element is placed in the upper half so that it becomes the median.
                    if (sortedList.TailOrNull != null)
                    {
                        longerList = sortedList;

                        if (longerList.TailOrNull.TailOrNull == null)
                        {
                            median = longerList.HeadOrDefault;

                            halves = new Tuple<IEnumerable<TPoint>, IEnumerable<TPoint>>(SeqModule.Empty<TPoint>(), FSharpList<TPoint>.Cons(median, FSharpList<TPoint>.Empty));
                        }
                        else
                        {
                            // Chunks of size (n+1)/2 always give exactly two chunks for n of at
                            // least 2, which ExactlyOne relies on. For n=5 the size is 3, giving
                            // lower [a,b,c] and upper [d,e], so d becomes the node and e the right
                            // child seed.
                            FSharpList<FSharpList<TPoint>> chunks = ListModule.ChunkBySize((sortedList.Length + 1) / 2, sortedList);

                            halves = new Tuple<IEnumerable<TPoint>, IEnumerable<TPoint>>(ListModule.Head(chunks), ListModule.ExactlyOne(ListModule.Tail(chunks)));
                        }
                    }
                    else
                        halves = new Tuple<IEnumerable<TPoint>, IEnumerable<TPoint>>(SeqModule.Empty<TPoint>(), SeqModule.Empty<TPoint>());

                    IEnumerable<TPoint> upper = halves.Item2;

                    IEnumerable<TPoint> lower = halves.Item1;

                    // The median is the first element of the upper half, so the lower child can be
                    // one larger than the right child, as in the n=5 case.
                    median = SeqModule.Head(upper);

                    IEnumerable<TPoint> rest = SeqModule.Tail(upper);

                    // Children split on the next axis, so the splitting axes cycle with depth.
                    CoordinateDirection nextDirection = CoordinateDirection.Next(direction);

                    // Seeds below depth 4 are expanded as Parallel and deeper ones as Serial, so
                    // parallel work is confined to the top levels of the tree.
                    if (depth < 4)
                    {
                        return HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>>.NewParallel(new Tuple<IEnumerable<TPoint>, CoordinateDirection, int>(lower, nextDirection, depth + 1), new Tuple<TPoint, CoordinateDirection>(median, direction), new Tuple<IEnumerable<TPoint>, CoordinateDirection, int>(rest, nextDirection, depth + 1));
                    }
                    else
                        return HowToSplit<Tuple<IEnumerable<TPoint>, CoordinateDirection, int>, Tuple<TPoint, CoordinateDirection>>.NewSerial(new Tuple<IEnumerable<TPoint>, CoordinateDirection, int>(lower, nextDirection, depth + 1), new Tuple<TPoint, CoordinateDirection>(median, direction), new Tuple<IEnumerable<TPoint>, CoordinateDirection, int>(rest, nextDirection, depth + 1));
                }
            }
        }
    }
}
