namespace MathsLib.DataStructures
{
    using System;
    using System.Collections;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// A binary tree: Empty | Node of left * value * right.
    /// </summary>
    [Serializable]
    public abstract class BinaryTree<T>
    {
        public static class Tags
        {
            public const int Empty = 0;
            public const int Node = 1;
        }

        public abstract int Tag { get; }

        public bool IsEmpty => this.Tag == Tags.Empty;

        public bool IsNode => this.Tag == Tags.Node;

        public static BinaryTree<T> Empty { get; } = new EmptyTree();

        public static BinaryTree<T> NewNode(BinaryTree<T> item1, T item2, BinaryTree<T> item3) => new Node(item1, item2, item3);

        /// <summary>
        /// Structural equality, comparing node values with comp.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            if (!(obj is BinaryTree<T> other) || other.Tag != this.Tag)
            {
                return false;
            }
            if (this is Node a)
            {
                Node b = (Node)other;
                return comp.Equals(a.Item2, b.Item2) && a.Item1.Equals(b.Item1, comp) && a.Item3.Equals(b.Item3, comp);
            }
            return true;
        }

        private sealed class EmptyTree : BinaryTree<T>
        {
            public override int Tag => Tags.Empty;
        }

        [Serializable]
        public sealed class Node : BinaryTree<T>
        {
            internal Node(BinaryTree<T> item1, T item2, BinaryTree<T> item3)
            {
                this.Item1 = item1;
                this.Item2 = item2;
                this.Item3 = item3;
            }

            public override int Tag => Tags.Node;

            /// <summary>The left subtree.</summary>
            public BinaryTree<T> Item1 { get; }

            /// <summary>The node's value.</summary>
            public T Item2 { get; }

            /// <summary>The right subtree.</summary>
            public BinaryTree<T> Item3 { get; }
        }
    }

    /// <summary>
    /// One step of an unfold: End (an empty tree), or a value with two seeds for its subtrees,
    /// built one after the other (Serial) or at the same time (Parallel).
    /// </summary>
    [Serializable]
    public abstract class HowToSplit<TSeed, TValue>
    {
        public static class Tags
        {
            public const int End = 0;
            public const int Serial = 1;
            public const int Parallel = 2;
        }

        public abstract int Tag { get; }

        public static HowToSplit<TSeed, TValue> End { get; } = new EndCase();

        public static HowToSplit<TSeed, TValue> NewSerial(TSeed item1, TValue item2, TSeed item3) => new Serial(item1, item2, item3);

        public static HowToSplit<TSeed, TValue> NewParallel(TSeed item1, TValue item2, TSeed item3) => new Parallel(item1, item2, item3);

        private sealed class EndCase : HowToSplit<TSeed, TValue>
        {
            public override int Tag => Tags.End;
        }

        public abstract class Split : HowToSplit<TSeed, TValue>
        {
            internal Split(TSeed item1, TValue item2, TSeed item3)
            {
                this.Item1 = item1;
                this.Item2 = item2;
                this.Item3 = item3;
            }

            public TSeed Item1 { get; }

            public TValue Item2 { get; }

            public TSeed Item3 { get; }
        }

        public sealed class Serial : Split
        {
            internal Serial(TSeed item1, TValue item2, TSeed item3) : base(item1, item2, item3) { }

            public override int Tag => Tags.Serial;
        }

        public sealed class Parallel : Split
        {
            internal Parallel(TSeed item1, TValue item2, TSeed item3) : base(item1, item2, item3) { }

            public override int Tag => Tags.Parallel;
        }
    }

    public static class BinaryTrees
    {
        /// <summary>
        /// Which subtree to take first: Left | Right (Tag 1 = Right).
        /// </summary>
        [Serializable]
        public sealed class DirectionChoice
        {
            private DirectionChoice(int tag)
            {
                this.Tag = tag;
            }

            public int Tag { get; }

            public bool IsLeft => this.Tag == 0;

            public bool IsRight => this.Tag == 1;

            public static DirectionChoice Left { get; } = new DirectionChoice(0);

            public static DirectionChoice Right { get; } = new DirectionChoice(1);
        }

        /// <summary>
        /// Grows a tree from a seed: each step gives End, or a node value and the seeds of its left
        /// and right subtrees; the subtrees of a Parallel step are built concurrently.
        /// </summary>
        public static BinaryTree<TValue> unfold<TSeed, TValue>(FSharpFunc<TSeed, HowToSplit<TSeed, TValue>> splitter, TSeed seed)
        {
            if (!(splitter.Invoke(seed) is HowToSplit<TSeed, TValue>.Split split))
            {
                return BinaryTree<TValue>.Empty;
            }
            if (split is HowToSplit<TSeed, TValue>.Parallel)
            {
                Task<BinaryTree<TValue>> left = Task.Run(() => unfold(splitter, split.Item1));
                BinaryTree<TValue> right = unfold(splitter, split.Item3);
                return BinaryTree<TValue>.NewNode(left.Result, split.Item2, right);
            }
            return BinaryTree<TValue>.NewNode(unfold(splitter, split.Item1), split.Item2, unfold(splitter, split.Item3));
        }

        /// <summary>
        /// Folds a tree bottom-up: an empty tree gives seed, a node gives folder(left result, value,
        /// right result). The two subtrees of nodes above parallelDepth are folded concurrently.
        /// </summary>
        public static FSharpFunc<BinaryTree<T>, T> foldBinary<T>(FSharpFunc<T, FSharpFunc<T, FSharpFunc<T, T>>> folder, T seed, int parallelDepth) =>
            FSharpFunc<BinaryTree<T>, T>.FromConverter(tree => fold(folder, seed, parallelDepth, tree));

        private static T fold<T>(FSharpFunc<T, FSharpFunc<T, FSharpFunc<T, T>>> folder, T seed, int parallelDepth, BinaryTree<T> tree)
        {
            if (!(tree is BinaryTree<T>.Node node))
            {
                return seed;
            }
            T left, right;
            if (parallelDepth > 0)
            {
                Task<T> leftTask = Task.Run(() => fold(folder, seed, parallelDepth - 1, node.Item1));
                right = fold(folder, seed, parallelDepth - 1, node.Item3);
                left = leftTask.Result;
            }
            else
            {
                left = fold(folder, seed, 0, node.Item1);
                right = fold(folder, seed, 0, node.Item3);
            }
            return FSharpFunc<T, T>.InvokeFast(folder, left, node.Item2, right);
        }
    }
}
