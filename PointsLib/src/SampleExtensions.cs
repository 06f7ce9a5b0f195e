/*
 * Draws a random subset of a sequence, returning everything when the requested size is at least
 * the item count. Otherwise one of two overloads runs: one makes its own Random and calls
 * RandomSelector.SelectRandom, and the other specialises a RandomSelector type function over a
 * caller-supplied value.
 */
namespace PointsLib
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Closures;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Utility;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public class SampleExtensions
    {
        /// <summary>
        /// A new Random is made on every call. The input is copied to an array first, so the
        /// sequence is enumerated once.
        /// </summary>
        public static IEnumerable<T> Sample<T>(IEnumerable<T> sequence, int samplesize)
        {
            Random random = new Random();
            T[] items = SeqModule.ToArray<T>(sequence);
            T[] result;
            // When samplesize is equal to or larger than the count, the items come back in their
            // original order with no shuffling. For 5 items and a samplesize of 8, all 5 are
            // returned.
            if (samplesize >= items.Length)
            {
                result = items;
            }
            else
            {
                // The empty array is passed as the selector's starting value alongside the items
                // and the requested count.
                result = RandomSelector.SelectRandom<T>(random, items, new T[0], samplesize);
            }
            return ArrayModule.ToSeq<T>(result);
        }

        /// <summary>
        /// Takes the randomness source as a value of any type b rather than creating a Random, and
        /// otherwise follows the same size check as the overload above.
        /// </summary>
        public static IEnumerable<a> Sample<a, b>(IEnumerable<a> sequence, int samplesize, b ran)
        {
            a[] items = SeqModule.ToArray<a>(sequence);
            a[] result;
            if (samplesize >= ArrayModule.Length<a>(items))
            {
                result = items;
            }
            else
            {
                // The specialiser is built over the source's type and then specialised to the
                // element type, giving a curried function of items, starting array and count.
                // InvokeFast supplies all three arguments at once.
                FSharpTypeFunc selector = new RandomSelector.DynamicRandomSpecializer<b>(ran);
                FSharpFunc<a[], FSharpFunc<a[], FSharpFunc<int, a[]>>> select = (FSharpFunc<a[], FSharpFunc<a[], FSharpFunc<int, a[]>>>) selector.Specialize<a>();
                result = FSharpFunc<a[], a[]>.InvokeFast<int, a[]>(select, items, new a[0], samplesize);
            }
            return ArrayModule.ToSeq<a>(result);
        }
    }
}
