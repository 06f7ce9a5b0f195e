namespace PointsLib.DataStructures
{
    using System;
    using System.Collections.Generic;
    using MathsLib.DataStructures;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Closures;
    using static MathsLib.DataStructures.BinaryTrees;

    /// <summary>
    /// A set of 3-D points that can be searched by position.
    /// </summary>
    public interface ISpatialTree<T>
    {
        /// <summary>The nearest point to point; None for an empty set.</summary>
        FSharpOption<T> Nearest(I3DCoordinate point);

        /// <summary>The points strictly within radius of point.</summary>
        IEnumerable<T> WithinRadius(I3DCoordinate point, double radius);
    }

    /// <summary>
    /// A coordinate axis: X | Y | Z.
    /// </summary>
    [Serializable]
    public sealed class CoordinateDirection
    {
        private CoordinateDirection(int tag)
        {
            this.Tag = tag;
        }

        public int Tag { get; }

        public static CoordinateDirection X { get; } = new CoordinateDirection(0);

        public static CoordinateDirection Y { get; } = new CoordinateDirection(1);

        public static CoordinateDirection Z { get; } = new CoordinateDirection(2);

        /// <summary>The point's coordinate along this axis.</summary>
        public double Coord(I3DCoordinate point) => this.Tag == 0 ? point.X : this.Tag == 1 ? point.Y : point.Z;

        /// <summary>The axis after this one: X, Y, Z, then X again.</summary>
        public static CoordinateDirection Next(CoordinateDirection direction) => direction.Tag == 0 ? Y : direction.Tag == 1 ? Z : X;
    }

    /// <summary>
    /// A k-d tree of 3-D points split at the median on X, Y and Z in turn.
    /// </summary>
    public sealed class KDSpatialTree<T> : ISpatialTree<T> where T : I3DCoordinate
    {
        private readonly BinaryTree<Tuple<T, CoordinateDirection>> tree;

        public KDSpatialTree(IEnumerable<T> points)
        {
            this.tree = BinaryTrees.unfold(SearchClosureFactory.CreateSpatialSplitter<T>(), Tuple.Create(points, CoordinateDirection.X, 0));
        }

        /// <summary>
        /// The side of the node's splitting plane that target lies on (a tie goes right).
        /// </summary>
        internal DirectionChoice downruleTo(I3DCoordinate target, I3DCoordinate nodePoint, CoordinateDirection direction) =>
            direction.Coord(target) < direction.Coord(nodePoint) ? DirectionChoice.Left : DirectionChoice.Right;

        public FSharpOption<T> Nearest(I3DCoordinate point) =>
            first(this.search(new SearchClosureFactory.DirectionChoiceWrapper<T>(SearchClosureFactory.CreateDownruleFunction(this, point)), SearchClosureFactory.CreateNearestFolder<T, CoordinateDirection>(point),
                SearchClosureFactory.CreateNearestBranchPredicate<I3DCoordinate, T, CoordinateDirection, T>(), point, null, this.tree));

        public IEnumerable<T> WithinRadius(I3DCoordinate point, double radius) =>
            this.search(new SearchClosureFactory.DirectionChoiceAdapter<T>(SearchClosureFactory.CreateRadiusDownruleFunction(this, point)), SearchClosureFactory.CreateRadiusCollector<T, CoordinateDirection>(point, radius * radius),
                SearchClosureFactory.CreateRadiusBranchPredicate<I3DCoordinate, T, CoordinateDirection, FSharpList<T>>(point, radius * radius), point, FSharpList<T>.Empty, this.tree);

        /// <summary>
        /// The nearest point strictly within radius of point, if any.
        /// </summary>
        public FSharpOption<T> NearestWithinRadius(I3DCoordinate point, double radius) =>
            first(this.search(new SearchClosureFactory.DirectionChoiceForwarder<T>(SearchClosureFactory.CreateCutoffDownruleFunction(this, point)), SearchClosureFactory.CreateWithinRadiusFolder<T, CoordinateDirection>(point, radius * radius),
                SearchClosureFactory.CreateWithinRadiusBranchPredicate<I3DCoordinate, T, CoordinateDirection, T>(radius * radius), point, null, this.tree));

        /// <summary>
        /// The n points nearest to point, nearest first.
        /// </summary>
        public IEnumerable<T> NearestN(I3DCoordinate point, int n)
        {
            var box = SmallestNImperative<T>.Create(new SearchClosureFactory.SqDistanceFromPoint<T>(point), n);
            this.search(new SearchClosureFactory.TupleDirectionAdapter<T>(SearchClosureFactory.CreateSmallestNDownruleFunction(this, point)), SearchClosureFactory.CreateContainerAdder<T, Unit, CoordinateDirection>(box),
                SearchClosureFactory.CreateContainerCutoffPredicate<T, I3DCoordinate, T, CoordinateDirection, Unit>(box), point, null, this.tree);
            return box.Drain();
        }

        /// <summary>
        /// Of the points strictly within radius of point, the n nearest, nearest first.
        /// </summary>
        public IEnumerable<T> NearestNWithinRadius(I3DCoordinate point, int n, double radius)
        {
            var box = SmallestNImperative<T>.Create(new SearchClosureFactory.SqDistanceFunction<T>(point), n);
            this.search(new SearchClosureFactory.TupleDirectionForwarder<T>(SearchClosureFactory.CreateClosestDownruleFunction(this, point)), SearchClosureFactory.CreateRadiusContainerAdder<T, Unit, CoordinateDirection>(point, radius * radius, box),
                SearchClosureFactory.CreateRadiusContainerPredicate<T, I3DCoordinate, T, CoordinateDirection, Unit>(radius, box), point, null, this.tree);
            return box.Drain();
        }

        private static FSharpOption<T> first(FSharpOption<Tuple<T, double>> best) => best == null ? null : FSharpOption<T>.Some(best.Value.Item1);

        /// <summary>
        /// Depth-first search: at each node the side downrule picks is searched, the node is folded
        /// in, and the other side is searched when prune passes it. prune gets the displacement
        /// from the query to the node with the node's axis, so the displacement's coordinate on
        /// that axis is the query's signed distance to the splitting plane.
        /// </summary>
        private TState search<TState>(FSharpFunc<Tuple<T, CoordinateDirection>, DirectionChoice> downrule, FSharpFunc<TState, FSharpFunc<Tuple<T, CoordinateDirection>, TState>> folder,
            FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, FSharpFunc<BinaryTree<Tuple<T, CoordinateDirection>>, FSharpFunc<TState, bool>>> prune, I3DCoordinate point, TState state, BinaryTree<Tuple<T, CoordinateDirection>> node)
        {
            if (node is BinaryTree<Tuple<T, CoordinateDirection>>.Node n)
            {
                bool right = downrule.Invoke(n.Item2).IsRight;
                state = this.search(downrule, folder, prune, point, state, right ? n.Item3 : n.Item1);
                state = FSharpFunc<TState, Tuple<T, CoordinateDirection>>.InvokeFast(folder, state, n.Item2);
                var key = Tuple.Create<I3DCoordinate, CoordinateDirection>(new Point3D(n.Item2.Item1.AsVector3d() - point.AsVector3d()), n.Item2.Item2);
                BinaryTree<Tuple<T, CoordinateDirection>> other = right ? n.Item1 : n.Item3;
                if (FSharpFunc<Tuple<I3DCoordinate, CoordinateDirection>, BinaryTree<Tuple<T, CoordinateDirection>>>.InvokeFast(prune, key, other, state))
                {
                    state = this.search(downrule, folder, prune, point, state, other);
                }
            }
            return state;
        }
    }
}
