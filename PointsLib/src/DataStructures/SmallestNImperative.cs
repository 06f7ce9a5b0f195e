/*
 * Keeps a bounded set of values in a PriorityQ, each value scored once by sizeFunc. While the
 * queue holds fewer than maxCount entries, every value is added. Once it is full, a value is
 * accepted only if its size is strictly below EntryCutoff(); it then overwrites the root and is
 * sunk.
 */
namespace PointsLib.DataStructures
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class SmallestNImperative<a>
    {
        /// <summary>
        /// Scores each value. The score is stored in the tuple with the value, so it is computed
        /// once per AddConditional call.
        /// </summary>
        internal FSharpFunc<a, double> sizeFunc;
        internal PriorityQ<a> queue;
        internal int maxCount;

        public void AddConditional(a inValue)
        {
            double inValSize = this.sizeFunc.Invoke(inValue);
            bool isFull = this.queue.count() >= this.maxCount;
            // The comparison is strict, so when the queue is full a value whose size equals the
            // cutoff is dropped. EntryCutoff() is called even when the queue is not full.
            bool beatsCutoff = inValSize < this.EntryCutoff();
            if (isFull)
            {
                if (beatsCutoff)
                {
                    Tuple<a, double> keyAndScore = new Tuple<a, double>(inValue, inValSize);
                    // These steps do the same work as PriorityQ.ReplaceRoot.
                    PriorityQ<a> queue = this.queue;
                    queue.inVector[0] = keyAndScore;  // replace the root with new value directly
                    queue.sink(0);
                }
            }
            else
            {
                this.queue.Add(new Tuple<a, double>(inValue, inValSize));
            }
        }

        /// <summary>
        /// Static helper that drains the wrapped queue.
        /// </summary>
        public static IEnumerable<a> Drained(SmallestNImperative<a> box) => 
            box.queue.Drain();
    }
}
