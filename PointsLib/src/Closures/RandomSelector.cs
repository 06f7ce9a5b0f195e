/*
 * Picks stillToChoose elements of an array at random by repeated random filtering. On each pass
 * every element is kept independently with probability stillToChoose / possible.Length. An exact
 * count ends the search and too many kept elements are filtered again. When too few are kept, they
 * are banked in keepAccumulator and the rest are drawn from the dropped elements.
 */
namespace PointsLib.Closures
{
    using System;
    using System.Linq;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib;

    internal static partial class RandomSelector
    {

        internal static A[] SelectRandom<A>(Random ran, A[] possible, A[] keepAccumulator, int stillToChoose) {
            // Example: with 10 candidates and 3 to choose, each element has a 3-in-10 chance; if 5
            // survive, the next pass filters those 5 with a 3-in-5 chance.
            while (true)
            {
            var parts = ArrayModule.Partition(new RandomFilter<A>(ran, possible, stillToChoose), possible);
            var dropped = parts.Item2;
            var kept = parts.Item1;
            if (kept.Length == stillToChoose){
                return ArrayModule.Concat(
                    FSharpList<A[]>.Cons(
                        keepAccumulator, 
                        FSharpList<A[]>.Cons(
                            kept, 
                            FSharpList<A[]>.Empty)
                        )
                    );
            }
            if (kept.Length > stillToChoose){
                possible = kept;
                }
            else {
                A[] newAccumulate = ArrayModule.Concat(
                    FSharpList<A[]>.Cons(
                        keepAccumulator, 
                        FSharpList<A[]>.Cons(
                                kept, 
                                FSharpList<A[]>.Empty)
                                )
                            );
                stillToChoose = stillToChoose - kept.Length;
                keepAccumulator = newAccumulate;
                possible = dropped;
                }
            }
        }

        [Serializable]
        internal sealed class RandomFilter<A> : FSharpFunc<A, bool>
        {
            public Random ran;
            /// <summary>
            /// Only its Length is read, so the keep probability is fixed when the filter is built
            /// for a pass.
            /// </summary>
            public A[] possible;
            public int stillToChoose;

            internal RandomFilter(Random ran, A[] possible, int stillToChoose)
            {
                this.ran = ran;
                this.possible = possible;
                this.stillToChoose = stillToChoose;
            }

            public override bool Invoke(A element)
            {
                // Next(n) returns 0 to n-1, so this holds with probability stillToChoose / n and
                // holds every time when stillToChoose is at least n.
                return ran.Next(possible.Length) < stillToChoose;
            }
        }
    }
}
