namespace MathsLib.DataStructures
{
    using System;
    using System.Collections;
    using System.Threading.Tasks;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Trees whose leaves hold values and whose branches hold sign posts telling a search which way
    /// to go: Empty | Leaf of leaf | Branch of SignPostNode.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class SignPostTrees
    {
        /// <summary>
        /// Which subtree of a branch to take: Left | Right (Tag 1 = Right).
        /// </summary>
        [Serializable]
        public sealed class DirectionChoice
        {
            private DirectionChoice(int tag)
            {
                this.Tag = tag;
            }

            public int Tag { get; }

            public bool IsRight => this.Tag == 1;

            public static DirectionChoice Left { get; } = new DirectionChoice(0);

            public static DirectionChoice Right { get; } = new DirectionChoice(1);
        }

        /// <summary>
        /// A branch: the left subtree, the sign post between the subtrees, and the right subtree.
        /// </summary>
        [Serializable]
        public sealed class SignPostNode<TSignpost, TLeaf>
        {
            public SignPostNode(SignPostTree<TSignpost, TLeaf> left, TSignpost signpost, SignPostTree<TSignpost, TLeaf> right)
            {
                this.Left = left;
                this.Signpost = signpost;
                this.Right = right;
            }

            public SignPostTree<TSignpost, TLeaf> Left { get; }

            public TSignpost Signpost { get; }

            public SignPostTree<TSignpost, TLeaf> Right { get; }
        }

        /// <summary>
        /// Empty | Leaf of TLeaf | Branch of SignPostNode.
        /// </summary>
        [Serializable]
        public abstract class SignPostTree<TSignpost, TLeaf>
        {
            public static SignPostTree<TSignpost, TLeaf> Empty { get; } = new EmptyTree();

            public static SignPostTree<TSignpost, TLeaf> NewLeaf(TLeaf item) => new Leaf(item);

            public static SignPostTree<TSignpost, TLeaf> NewBranch(SignPostNode<TSignpost, TLeaf> item) => new Branch(item);

            /// <summary>
            /// Structural equality, comparing leaves and sign posts with comp.
            /// </summary>
            public bool Equals(object obj, IEqualityComparer comp)
            {
                if (obj is Leaf b && this is Leaf a)
                {
                    return comp.Equals(a.item, b.item);
                }
                if (obj is Branch d && this is Branch c)
                {
                    return comp.Equals(c.item.Signpost, d.item.Signpost) && c.item.Left.Equals(d.item.Left, comp) && c.item.Right.Equals(d.item.Right, comp);
                }
                return obj is EmptyTree && this is EmptyTree;
            }

            private sealed class EmptyTree : SignPostTree<TSignpost, TLeaf>
            {
            }

            [Serializable]
            public sealed class Leaf : SignPostTree<TSignpost, TLeaf>
            {
                internal readonly TLeaf item;

                internal Leaf(TLeaf item)
                {
                    this.item = item;
                }
            }

            [Serializable]
            public sealed class Branch : SignPostTree<TSignpost, TLeaf>
            {
                internal readonly SignPostNode<TSignpost, TLeaf> item;

                internal Branch(SignPostNode<TSignpost, TLeaf> item)
                {
                    this.item = item;
                }
            }
        }

        /// <summary>
        /// One step of an unfold: Split of left seed * sign post * right seed | Leaf of a value | Empty.
        /// </summary>
        [Serializable]
        public abstract class SplitOrLeafValue<TSeed, TSplit, TLeaf>
        {
            public static SplitOrLeafValue<TSeed, TSplit, TLeaf> Empty { get; } = new EmptyValue();

            public static SplitOrLeafValue<TSeed, TSplit, TLeaf> NewLeaf(TLeaf item) => new Leaf(item);

            public static SplitOrLeafValue<TSeed, TSplit, TLeaf> NewSplit(TSeed item1, TSplit item2, TSeed item3) => new Split(item1, item2, item3);

            private sealed class EmptyValue : SplitOrLeafValue<TSeed, TSplit, TLeaf>
            {
            }

            [Serializable]
            public sealed class Leaf : SplitOrLeafValue<TSeed, TSplit, TLeaf>
            {
                internal readonly TLeaf item;

                internal Leaf(TLeaf item)
                {
                    this.item = item;
                }
            }

            [Serializable]
            public sealed class Split : SplitOrLeafValue<TSeed, TSplit, TLeaf>
            {
                internal readonly TSeed item1;
                internal readonly TSplit item2;
                internal readonly TSeed item3;

                internal Split(TSeed item1, TSplit item2, TSeed item3)
                {
                    this.item1 = item1;
                    this.item2 = item2;
                    this.item3 = item3;
                }
            }
        }

        /// <summary>
        /// Grows a tree from a seed: a Split step gives a branch whose subtrees grow from its two seeds.
        /// </summary>
        public static SignPostTree<TSplit, TLeaf> unfold<TSeed, TSplit, TLeaf>(FSharpFunc<TSeed, SplitOrLeafValue<TSeed, TSplit, TLeaf>> splitter, TSeed seed)
        {
            switch (splitter.Invoke(seed))
            {
                case SplitOrLeafValue<TSeed, TSplit, TLeaf>.Split s:
                    return SignPostTree<TSplit, TLeaf>.NewBranch(new SignPostNode<TSplit, TLeaf>(unfold(splitter, s.item1), s.item2, unfold(splitter, s.item3)));
                case SplitOrLeafValue<TSeed, TSplit, TLeaf>.Leaf l:
                    return SignPostTree<TSplit, TLeaf>.NewLeaf(l.item);
                default:
                    return SignPostTree<TSplit, TLeaf>.Empty;
            }
        }

        /// <summary>
        /// Rebuilds the sign posts bottom-up: each leaf is annotated by leafAnnotation, and each branch
        /// gets its new sign post and its own annotation from its old sign post and its subtrees'
        /// annotations. The subtrees of branches above parallelDepth are done concurrently.
        /// </summary>
        public static SignPostTree<TNewSplit, TLeaf> reannotate<TLeaf, TAnnot, TSplit, TNewSplit>(FSharpFunc<TLeaf, TAnnot> leafAnnotation, FSharpFunc<TSplit, FSharpFunc<TAnnot, FSharpFunc<TAnnot, Tuple<TNewSplit, TAnnot>>>> branchAnnotation, int parallelDepth, SignPostTree<TSplit, TLeaf> tree) =>
            tree is SignPostTree<TSplit, TLeaf>.Leaf || tree is SignPostTree<TSplit, TLeaf>.Branch ? annotate(leafAnnotation, branchAnnotation, parallelDepth, tree).Item1 : SignPostTree<TNewSplit, TLeaf>.Empty;

        private static Tuple<SignPostTree<TNewSplit, TLeaf>, TAnnot> annotate<TLeaf, TAnnot, TSplit, TNewSplit>(FSharpFunc<TLeaf, TAnnot> leafAnnotation, FSharpFunc<TSplit, FSharpFunc<TAnnot, FSharpFunc<TAnnot, Tuple<TNewSplit, TAnnot>>>> branchAnnotation, int parallelDepth, SignPostTree<TSplit, TLeaf> tree)
        {
            if (tree is SignPostTree<TSplit, TLeaf>.Leaf leaf)
            {
                return Tuple.Create(SignPostTree<TNewSplit, TLeaf>.NewLeaf(leaf.item), leafAnnotation.Invoke(leaf.item));
            }
            if (!(tree is SignPostTree<TSplit, TLeaf>.Branch branch))
            {
                throw new ArgumentException("an Empty subtree has no annotation");
            }
            Tuple<SignPostTree<TNewSplit, TLeaf>, TAnnot> left, right;
            if (parallelDepth > 0)
            {
                Task<Tuple<SignPostTree<TNewSplit, TLeaf>, TAnnot>> leftTask = Task.Run(() => annotate(leafAnnotation, branchAnnotation, parallelDepth - 1, branch.item.Left));
                right = annotate(leafAnnotation, branchAnnotation, parallelDepth - 1, branch.item.Right);
                left = leftTask.Result;
            }
            else
            {
                left = annotate(leafAnnotation, branchAnnotation, 0, branch.item.Left);
                right = annotate(leafAnnotation, branchAnnotation, 0, branch.item.Right);
            }
            Tuple<TNewSplit, TAnnot> annotated = FSharpFunc<TSplit, TAnnot>.InvokeFast(branchAnnotation, branch.item.Signpost, left.Item2, right.Item2);
            return Tuple.Create(SignPostTree<TNewSplit, TLeaf>.NewBranch(new SignPostNode<TNewSplit, TLeaf>(left.Item1, annotated.Item1, right.Item1)), annotated.Item2);
        }

        /// <summary>
        /// Folds the leaves of a search: at each branch the subtree downrule picks is searched first;
        /// the other is searched only if prune(sign post, its direction, state so far) is true.
        /// </summary>
        public static TState firstAttemptThenPrune<TSignpost, TState, TLeaf>(FSharpFunc<TSignpost, DirectionChoice> downrule, FSharpFunc<TState, FSharpFunc<TLeaf, TState>> folder, FSharpFunc<TSignpost, FSharpFunc<DirectionChoice, FSharpFunc<TState, bool>>> prune, TState seed, SignPostTree<TSignpost, TLeaf> tree)
        {
            if (tree is SignPostTree<TSignpost, TLeaf>.Leaf leaf)
            {
                return FSharpFunc<TState, TLeaf>.InvokeFast(folder, seed, leaf.item);
            }
            if (!(tree is SignPostTree<TSignpost, TLeaf>.Branch branch))
            {
                return seed;
            }
            SignPostNode<TSignpost, TLeaf> node = branch.item;
            bool right = downrule.Invoke(node.Signpost).IsRight;
            TState state = firstAttemptThenPrune(downrule, folder, prune, seed, right ? node.Right : node.Left);
            DirectionChoice other = right ? DirectionChoice.Left : DirectionChoice.Right;
            return FSharpFunc<TSignpost, DirectionChoice>.InvokeFast(prune, node.Signpost, other, state)
                ? firstAttemptThenPrune(downrule, folder, prune, state, right ? node.Left : node.Right)
                : state;
        }

        /// <summary>
        /// The active pattern (|Leaf|Branch|Empty|): the leaf value, the branch's (left, sign post,
        /// right), or unit.
        /// </summary>
        public static FSharpChoice<TLeaf, Tuple<SignPostTree<TSignpost, TLeaf>, TSignpost, SignPostTree<TSignpost, TLeaf>>, Unit> LeafBranchEmpty<TSignpost, TLeaf>(SignPostTree<TSignpost, TLeaf> tree)
        {
            if (tree is SignPostTree<TSignpost, TLeaf>.Leaf leaf)
            {
                return FSharpChoice<TLeaf, Tuple<SignPostTree<TSignpost, TLeaf>, TSignpost, SignPostTree<TSignpost, TLeaf>>, Unit>.NewChoice1Of3(leaf.item);
            }
            return tree is SignPostTree<TSignpost, TLeaf>.Branch branch
                ? FSharpChoice<TLeaf, Tuple<SignPostTree<TSignpost, TLeaf>, TSignpost, SignPostTree<TSignpost, TLeaf>>, Unit>.NewChoice2Of3(Tuple.Create(branch.item.Left, branch.item.Signpost, branch.item.Right))
                : FSharpChoice<TLeaf, Tuple<SignPostTree<TSignpost, TLeaf>, TSignpost, SignPostTree<TSignpost, TLeaf>>, Unit>.NewChoice3Of3(null);
        }
    }
}
