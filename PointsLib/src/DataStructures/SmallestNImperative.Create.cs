namespace PointsLib.DataStructures
{
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections.Generic;

    public partial class SmallestNImperative<a>
    {
        internal SmallestNImperative(FSharpFunc<a, double> sizeFunc, int maxCount)
        {
            this.sizeFunc = sizeFunc;
            this.queue = PriorityQ<a>.Empty;
            this.maxCount = maxCount;
        }

        /// <summary>
        /// An empty box that keeps the maxCount values of least size.
        /// </summary>
        public static SmallestNImperative<a> Create(FSharpFunc<a, double> sizeFunc, int maxCount) =>
            new SmallestNImperative<a>(sizeFunc, maxCount);

        /// <summary>
        /// The size a value must be below to get in: infinite while the box is filling, else the
        /// largest size kept (minus infinity for a box that keeps nothing).
        /// </summary>
        public double EntryCutoff()
        {
            if (this.queue.count() < this.maxCount)
            {
                return double.PositiveInfinity;
            }
            return this.queue.count() == 0 ? double.NegativeInfinity : this.queue.priority(0);
        }

        /// <summary>
        /// Static form of AddConditional.
        /// </summary>
        public static void ConditionalAdd(SmallestNImperative<a> box, a inValue) =>
            box.AddConditional(inValue);

        /// <summary>
        /// Empties the box, smallest size first.
        /// </summary>
        public IEnumerable<a> Drain() =>
            this.queue.Drain();
    }
}
