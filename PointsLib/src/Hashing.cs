/*
 * Computes an int hash of a sequence by folding each element's GetHashCode into a running value.
 * The fold starts from 104723 and, for every element, multiplies by 104729 and adds; an empty
 * sequence hashes to 104723.
 */
namespace PointsLib
{
    using System.Collections.Generic;
    using System;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    public static class Hashing
    {
        //Hashing by multiplying the previous value by 104729 and adding the hash of each element.
        public static int folder<a>(int accumulator, a thing)
        {
            // In C#'s default unchecked context the multiplication wraps on overflow instead of
            // throwing.
            return accumulator * 104729 + thing.GetHashCode();
        }

        /// <summary>
        /// Callers must give both type arguments, because T1 appears only in the constraint and
        /// cannot be inferred.
        /// </summary>
        public static int fromSeq<a, T1>(a sequence) where a : IEnumerable<T1>
        {
            return SeqModule.Fold<T1, int>(HashFolder<T1>.Instance, 104723, sequence);
        }

        [Serializable]
        internal sealed class HashFolder<a> : OptimizedClosures.FSharpFunc<int, a, int>
        {
            internal HashFolder()
            {
            }

            public override int Invoke(int accumulator, a thing)
            {
                return folder(accumulator, thing);
            }

            /// <summary>
            /// A shared stateless instance, one per element type.
            /// </summary>
            internal static readonly HashFolder<a> Instance = new HashFolder<a>();
        }
    }
}
