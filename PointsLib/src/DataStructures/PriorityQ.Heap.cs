namespace PointsLib.DataStructures
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;

    public partial class PriorityQ<a>
    {
        /// <summary>
        /// Takes the list as its storage and orders it into a heap, highest priority at the root.
        /// </summary>
        internal PriorityQ(List<Tuple<a, double>> inVector)
        {
            this.inVector = inVector;
            for (int i = this.parentIndex(inVector.Count - 1); i >= 0; i--)
            {
                this.sink(i);
            }
        }

        /// <summary>
        /// Moves the entry at index down, swapping with its larger child, until no child outranks it.
        /// </summary>
        internal void sink(int index)
        {
            while (this.hasLeftChild(index))
            {
                int child = this.leftChildIndex(index);
                if (this.hasRightChild(index) && this.priority(child + 1) > this.priority(child))
                {
                    child++;
                }
                if (!(this.priority(child) > this.priority(index)))
                {
                    return;
                }
                this.Swap(index, child);
                index = child;
            }
        }

        /// <summary>
        /// Moves the entry at index up while it outranks its parent.
        /// </summary>
        internal void swim(int index)
        {
            while (index > 0 && this.priority(index) > this.priority(this.parentIndex(index)))
            {
                this.Swap(index, this.parentIndex(index));
                index = this.parentIndex(index);
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class QueueOperations
    {
        /// <summary>
        /// Pops every entry onto the front of acc, so the queue ends empty and the result runs from
        /// the lowest priority to the highest.
        /// </summary>
        public static IEnumerable<a> Drain<a>(PriorityQ<a> q, FSharpList<a> acc)
        {
            while (q.count() > 0)
            {
                acc = FSharpList<a>.Cons(q.value(0), acc);
                q.Pop();
            }
            return acc;
        }
    }
}
