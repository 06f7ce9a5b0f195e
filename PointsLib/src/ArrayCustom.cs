/*
 * Selects the k least elements of an array under a caller-supplied less-than function and builds
 * order statistics on top of that selection. It partitions the array three ways around a random
 * pivot and keeps narrowing, rather than sorting. SelectLeastCore does the work and leastNElements
 * starts it with an empty accumulator. nthElement takes the greatest of the n+1 least, and
 * fractionile turns a fraction into such a rank. keepMiddle trims both ends by selecting twice,
 * the second time with a reversed comparer. The nested closure classes adapt the curried comparer
 * into the predicates that the partition calls take; returned arrays are not sorted.
 */
namespace PointsLib
{
    using System.Collections.Generic;
    using System;
    using System.Linq;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    public static class ArrayCustom
    {
        //the main function of this file.
        //computes the subarray of length toChoose that is the "smallest smallest subset" of the input.
        internal static a[] SelectLeastCore<a>(FSharpFunc<a, FSharpFunc<a, bool>> compf, a[] possible, a[] keepAccumulator, int stillToChoose)
        {
            // Each pass narrows possible: keepAccumulator holds elements already known to be among
            // the least, and stillToChoose counts how many more must come from possible. Example
            // with < on [5,1,4,1,3], choosing 3, pivot 3: less is [1,1], same is [3] and greater
            // is [5,4]; 2 is not above 3 and 2+1 is not below 3, so the last branch returns
            // [3,1,1].
            while (true)
            {
                if (ArrayModule.IsEmpty(possible))
                {
                    return new a[0]; //pathological case - shouldn't ever happen via the nthElement method.
                }

                // A new Random is created on each pass, and the three samples are drawn with
                // replacement, so one element may be picked more than once.
                Random ran = new Random();
                a fst = possible[ran.Next(possible.Length)];
                a r2 = possible[ran.Next(possible.Length)];
                a r3 = possible[ran.Next(possible.Length)];

                //the pivot is the middle one of three randomly chosen elements
                a piv;
                // fst is chosen when it lies strictly between r2 and r3 in either order, and r2 is
                // chosen likewise; when ties make both tests fail, r3 is used.
                if ((FSharpFunc<a, a>.InvokeFast(compf, fst, r2) && FSharpFunc<a, a>.InvokeFast(compf, r3, fst))
                    || (FSharpFunc<a, a>.InvokeFast(compf, r2, fst) && FSharpFunc<a, a>.InvokeFast(compf, fst, r3)))
                {
                    piv = fst;
                }
                else if ((FSharpFunc<a, a>.InvokeFast(compf, r2, r3) && FSharpFunc<a, a>.InvokeFast(compf, fst, r2))
                    || (FSharpFunc<a, a>.InvokeFast(compf, r3, r2) && FSharpFunc<a, a>.InvokeFast(compf, r2, fst)))
                {
                    piv = r2;
                }
                else
                {
                    piv = r3;
                }

                // Two partitions split possible three ways: less holds x with compf(x, piv),
                // greater holds x with compf(piv, x), and same holds the elements for which
                // neither holds, which includes the pivot when compf is strict.
                var partitioned = ArrayModule.Parallel.Partition(new LessThanPivot<a>(compf, piv), possible);
                a[] less = partitioned.Item1;
                a[] notLess = partitioned.Item2;
                var split = ArrayModule.Parallel.Partition(new PivotLessThan<a>(compf, piv), notLess);
                a[] greater = split.Item1;
                a[] same = split.Item2;

                // More elements lie below the pivot than are still needed, so the whole answer is
                // inside less; the search continues there with the same count.
                if (less.Length > stillToChoose)
                {
                    possible = less;
                }
                else if (less.Length + same.Length < stillToChoose)
                {
                    // All of less and same belong in the result, so they are banked and the
                    // remainder is sought among greater.
                    a[] newAccumulate = ArrayModule.Concat(new[] { keepAccumulator, less, same });
                    stillToChoose = stillToChoose - same.Length - less.Length;
                    keepAccumulator = newAccumulate;
                    possible = greater;
                }
                else
                {
                    // Takes stillToChoose - less.Length equal elements, at most same.Length
                    // because the previous branch did not apply.
                    a[] neededFromHere = SeqModule.ToArray(SameElementsSequence(stillToChoose, less, same));
                    // Equal elements come first.
                    return ArrayModule.Concat(new[] { neededFromHere, less, keepAccumulator });
                }
            }
        }

        /// <summary>
        /// Yields the first stillToChoose - less.Length elements of same, and nothing when less
        /// alone fills the count.
        /// </summary>
        private static IEnumerable<a> SameElementsSequence<a>(int stillToChoose, a[] less, a[] same)
        {
            for (int index = 0; index < stillToChoose - less.Length; index++)
            {
                yield return same[index];
            }
        }

        //Wrapper methods for easier access to each of the things I plan on using it for.

        public static a[] leastNElements<a>(FSharpFunc<a, FSharpFunc<a, bool>> compf, int toChoose, a[] inArray)
        {
            // With toChoose 0 the loop keeps shrinking to less until less is empty, and then
            // returns an empty array.
            return SelectLeastCore(compf, inArray, new a[0], toChoose);
        }

        public static a nthElement<a>(FSharpFunc<a, FSharpFunc<a, bool>> compf, int n, a[] inArray)
        {
            if (inArray.Length <= n)
            {
                throw new InvalidOperationException("Cannot compute nth element for a container with fewer than n elements.");
            }
            // Reduces the n+1 least elements to their greatest by keeping y whenever compf(x, y)
            // holds, so n = 0 gives the minimum.
            return leastNElements(compf, n + 1, inArray).Aggregate((x, y) => FSharpFunc<a, a>.InvokeFast(compf, x, y) ? y : x);
        }

        public static a[] keepMiddle<a>(FSharpFunc<a, FSharpFunc<a, bool>> compf, double fraction, a[] inArray)
        {
            // For fraction 0.5 this is 0.75, so a 100-element array first keeps its 75 least
            // elements and drops the top quarter.
            double proportionToRemove = 1.0 - ((1.0 - fraction) / 2.0);
            // Under this comparer x counts as smaller when it is neither less than nor equal to y,
            // so selecting the least under it picks the greatest.
            FSharpFunc<a, FSharpFunc<a, bool>> revComp = new StrictGreaterComparer<a>(compf);
            a[] lowest = leastNElements(compf, (int)(inArray.Length * proportionToRemove), inArray);

            // Keeps about fraction of the original count from the top of lowest, truncated, which
            // drops the bottom quarter in the 0.5 example.
            return leastNElements(revComp, (int)(lowest.Length * (fraction / proportionToRemove)), lowest);
        }

        public static a fractionile<a>(FSharpFunc<a, FSharpFunc<a, bool>> compf, double fraction, a[] inArray)
        {
            if (inArray != null && inArray.Length == 0)
            {
                throw new ArgumentException("inArray cannot be empty");
            }
            // A single element is returned without calling the comparer.
            if (inArray != null && inArray.Length == 1)
            {
                return inArray[0];
            }
            // The rank (from 0) is fraction times Length truncated toward zero, at most the last;
            // for 10 elements and 0.25 it is the third least.
            return nthElement(compf, Math.Min((int)(inArray.Length * fraction), inArray.Length - 1), inArray);
        }

        /// <summary>
        /// Predicate for the first partition, true when x is less than the pivot.
        /// </summary>
        [Serializable]
        internal sealed class LessThanPivot<a> : FSharpFunc<a, bool>
        {
            public FSharpFunc<a, FSharpFunc<a, bool>> compf;
            public a piv;

            internal LessThanPivot(FSharpFunc<a, FSharpFunc<a, bool>> compf, a piv)
            {
                this.compf = compf;
                this.piv = piv;
            }

            public override bool Invoke(a x)
            {
                return FSharpFunc<a, a>.InvokeFast(compf, x, piv);
            }
        }

        /// <summary>
        /// Predicate for the second partition, true when the pivot is less than x.
        /// </summary>
        [Serializable]
        internal sealed class PivotLessThan<a> : FSharpFunc<a, bool>
        {
            public FSharpFunc<a, FSharpFunc<a, bool>> compf;
            public a piv;

            internal PivotLessThan(FSharpFunc<a, FSharpFunc<a, bool>> compf, a piv)
            {
                this.compf = compf;
                this.piv = piv;
            }

            public override bool Invoke(a x)
            {
                return FSharpFunc<a, a>.InvokeFast(compf, piv, x);
            }
        }

        /// <summary>
        /// A two-argument closure that InvokeFast can call directly; equality here is F# generic
        /// equality, not anything derived from compf.
        /// </summary>
        [Serializable]
        internal sealed class StrictGreaterComparer<a> : OptimizedClosures.FSharpFunc<a, a, bool>
        {
            public FSharpFunc<a, FSharpFunc<a, bool>> compf;

            internal StrictGreaterComparer(FSharpFunc<a, FSharpFunc<a, bool>> compf)
            {
                this.compf = compf;
            }

            public override bool Invoke(a x, a y)
            {
                return !(FSharpFunc<a, a>.InvokeFast(compf, x, y) || LanguagePrimitives.GenericEquality(x, y));
            }
        }
    }
}
