namespace PointsLib.DataStructures
{
    using System;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// A priority queue that several threads may push to and pop from; the highest priority pops first.
    /// </summary>
    public sealed class SharedPQImperative<T>
    {
        private readonly PriorityQ<T> queue = PriorityQ<T>.Empty;

        public void Push(T item, double priority)
        {
            lock (this.queue)
            {
                this.queue.Add(Tuple.Create(item, priority));
            }
        }

        /// <summary>
        /// Removes and returns the entry of highest priority; None when the queue is empty.
        /// </summary>
        public FSharpOption<T> Pop()
        {
            lock (this.queue)
            {
                FSharpOption<T> top = this.queue.Peek();
                if (top != null)
                {
                    this.queue.Pop();
                }
                return top;
            }
        }
    }
}
