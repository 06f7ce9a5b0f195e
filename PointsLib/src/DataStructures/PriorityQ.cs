/*
 * Stores values with double priorities as an array-backed binary heap in one List, with the root
 * at index 0. Add appends a tuple and calls swim on the new last slot, while Pop and ReplaceRoot
 * put an element at the root and call sink on it; swim and sink set the ordering. Peek and
 * TopPriority read slot 0, and the index helpers map between parent and child slots.
 */
namespace PointsLib.DataStructures
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Quotations;
    using PointsLib.Closures;
    using PointsLib.Utility;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class PriorityQ<a>
    {
        /// <summary>
        /// Heap storage: slot i has its children at 2i+1 and 2i+2. Every member uses this list, and
        /// SmallestNImperative reads and writes it directly.
        /// </summary>
        internal List<Tuple<a, double>> inVector;

        public int Count() => 
            this.count();

        /// <summary>
        /// Returns None (null for an F# option) when the queue is empty; otherwise returns Some of
        /// the root's value without removing it.
        /// </summary>
        public FSharpOption<a> Peek()
        {
            if (this.count() != 0)
            {
                return FSharpOption<a>.Some(this.value(0));
            }
            return null;
        }

        public FSharpOption<double> TopPriority()
        {
            if (this.count() != 0)
            {
                return FSharpOption<double>.Some(this.priority(0));
            }
            return null;
        }

        public void Add(Tuple<a, double> newVAndP)
        {
            this.inVector.Add(newVAndP);
            // The new tuple starts at the last slot, count()-1, which is where swim begins.
            this.swim(this.count() - 1);
        }

        public void Pop()
        {
            switch (this.inVector.Count)
            {
                case 0:
                    throw new Exception("cannot pop from empty priority queue");

                // A single element is removed directly, so sink is never run on the list that
                // would then be empty.
                case 1:
                    this.inVector.RemoveAt(0);
                    break;

                default:
                    // Moves the last element into the root and drops the last slot, so the list
                    // stays contiguous; sink then moves the new root down. With 3 elements, slot 2
                    // is copied to slot 0 and the count becomes 2.
                    this.inVector[0] = this.inVector[this.count() - 1];
                    this.inVector.RemoveAt(this.count() - 1);
                    this.sink(0);
                    break;
            }
        }

        /// <summary>
        /// Overwrites the root with no emptiness check; on an empty queue the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void ReplaceRoot(Tuple<a, double> newVAndP)
        {
            this.inVector[0] = newVAndP;
            this.sink(0);
        }

        public IEnumerable<a> Drain()
        {
            // Delegates to QueueOperations.Drain, passing this queue and an empty F# list.
            return QueueOperations.Drain<a>(this, FSharpList<a>.Empty);
        }

        /// <summary>
        /// Each read builds a new queue over a fresh list with initial capacity 10, so two reads
        /// never share storage.
        /// </summary>
        public static PriorityQ<a> Empty =>
            new PriorityQ<a>(new List<Tuple<a, double>>(10));

        internal int count() => 
            this.inVector.Count;

        /// <summary>
        /// Valid indices run from 0 to count()-1. Any other index is passed under the name "index"
        /// to ReflectionUtils.raiseReflectiveArgumentException, and that call's result is returned
        /// in place of a tuple.
        /// </summary>
        internal Tuple<a, double> valueAndPriority(int index)
        {
            if ((index < 0) || (index >= this.count()))
            {
                return ReflectionUtils.raiseReflectiveArgumentException<Tuple<a, double>>(FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(index, "index")), "Index out of range");
            }
            return this.inVector[index];
        }

        internal a value(int index)
        {
            if ((index < 0) || (index >= this.count()))
            {
                return ReflectionUtils.raiseReflectiveArgumentException<a>(FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(index, "index")), "Index out of range");
            }
            // value and priority check the range themselves and then check it again through
            // valueAndPriority.
            return this.valueAndPriority(index).Item1;
        }

        internal double priority(int index)
        {
            if ((index < 0) || (index >= this.count()))
            {
                return ReflectionUtils.raiseReflectiveArgumentException<double>(FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(index, "index")), "Index out of range");
            }
            return this.valueAndPriority(index).Item2;
        }

        /// <summary>
        /// For index 3 the children are 7 and 8.
        /// </summary>
        internal int leftChildIndex(int index) => 
            (2 * index) + 1;

        internal int rightChildIndex(int index) => 
            (2 * index) + 2;

        /// <summary>
        /// With 5 elements, index 1 has children 3 and 4, while index 2 has none because 5 is not
        /// below the count.
        /// </summary>
        internal bool hasLeftChild(int index)
        {
            return (this.leftChildIndex(index) < this.count());
        }

        internal bool hasRightChild(int index)
        {
            return (this.rightChildIndex(index) < this.count());
        }

        /// <summary>
        /// Integer division truncates toward zero: indices 7 and 8 both give 3, and index 0 gives
        /// 0, so the root is its own parent.
        /// </summary>
        internal int parentIndex(int index) => 
            ((index - 1) / 2);

        [CompilationArgumentCounts(new int[] { 1, 1 })]
        internal void Swap(int firstIndex, int secondIndex)
        {
            // Both indices are checked before the exchange. The exchange goes through a temporary,
            // so the two tuples trade slots.
            if ((firstIndex < 0) || (firstIndex >= this.count()))
            {
                ReflectionUtils.raiseReflectiveArgumentException<Unit>(FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(firstIndex, "firstIndex")), "firstIndex out of range in swap");
            }
            if ((secondIndex < 0) || (secondIndex >= this.count()))
            {
                ReflectionUtils.raiseReflectiveArgumentException<Unit>(FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(secondIndex, "secondIndex")), "secondIndex out of range in swap");
            }
            Tuple<a, double> first = this.inVector[firstIndex];
            this.inVector[firstIndex] = this.inVector[secondIndex];
            this.inVector[secondIndex] = first;
        }
    }
}
