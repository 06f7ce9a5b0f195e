/*
 * Function objects that steer searches over signposts, each signpost being a tuple of a left
 * rectangle, a middle value and a right rectangle. Direction choosers compare the two rectangles,
 * by minimum x, by minimum y or by corner offset from a fixed point, and return Left or Right. The
 * four-argument predicates take a signpost, a direction and the current result and answer whether
 * the box on that side is still worth visiting. The two-argument folds combine a running result
 * with a leaf point, and several closures capture a point or edge at construction and reuse it on
 * every call. BeginOrConsecutive is a two-case union, either one item or an ordered pair, with
 * case-first structural ordering and hashing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using static MathsLib.DataStructures.SignPostTrees;
using PointsLib;
using static PointsLib.PlanarGeometry;
using static PointsLib.Circumcircles;

namespace PointsLib.Triangulations
{
    internal static partial class DelauneyGrapher
    {
        internal sealed partial class EdgeSideChooser<b, c> : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, b, RectilinearRectangle>, DirectionChoice, FSharpOption<c>, bool> where 
       c : I2DCoordinate
        {
            /// <summary>
            /// Returns false when BoxCornersOnEdgeSide holds for the chosen box with the edge.
            /// Otherwise it returns true unless the circumcircle box test on the current point
            /// answers Some(false).
            /// </summary>
            public override bool Invoke(Tuple<RectilinearRectangle, b, RectilinearRectangle> signpost, DirectionChoice direction, FSharpOption<c> current)
            {
                // Right selects Item3 and any other direction Item1; CandidateWithinPoint picks
                // its box by the same rule.
                RectilinearRectangle thenextone = direction.IsRight ? signpost.Item3 : signpost.Item1;
                if (!BoxCornersOnEdgeSide(thenextone, edge))
                {
                    // With no current point, Bind returns None without running the test, so a
                    // search that has found nothing yet still visits the box.
                    FSharpOption<bool> outcomeofseekinganyfailingpoint = OptionModule.Bind<c, bool>(new EdgeCircumcircleBoxTest<c>(edge, thenextone), current);
                    // Only an explicit Some(false) rejects the box; None and Some(true) both keep
                    // it.
                    return !LanguagePrimitives.
                      HashCompare.
                      GenericEqualityIntrinsic<FSharpOption<bool>>(outcomeofseekinganyfailingpoint, FSharpOption<bool>.Some(false));
                }
                // The edge-side check on the box's corners passed, so the box is skipped without
                // building the circumcircle test.
                return false;
            }
        }

        [Serializable]
        internal sealed partial class CornerOnEdgeSide : FSharpFunc<Bare2DPoint, bool>
        {
            /// <summary>
            /// Edge given to the constructor; the field is public and writable, so it can be read
            /// or replaced after construction.
            /// </summary>
            public TwoDEdge edge;

            [DebuggerNonUserCode]
            internal CornerOnEdgeSide(TwoDEdge edge)
            {

                this.edge = edge;
            }
        }

        [Serializable]
        internal sealed class LeftmostDirectionChooser : FSharpFunc<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, DirectionChoice>
        {
           
            /// <summary>
            /// The chooser holds no state, so this one shared object serves every caller.
            /// </summary>
            internal static readonly LeftmostDirectionChooser Instance = new LeftmostDirectionChooser();
            [DebuggerNonUserCode]
            internal LeftmostDirectionChooser()
            {
            }

            /// <summary>
            /// Only a rightward orientation can yield Right, and then only when the left box starts
            /// strictly further right than the right box. Example: left XMinimum 5 and right 3 give
            /// Sign(2) = 1, minus 1 is 0, so Right; equal minima give Sign 0, case -1, so Left.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle> signpost)
            {
                RectilinearRectangle leftbox = signpost.Item1;
                RectilinearOrientation orientation = signpost.Item2;
                RectilinearRectangle rightbox = signpost.Item3;
                double firstXMinimum = leftbox.XMinimum;
                double secondXMinimum = rightbox.XMinimum;
                if (orientation.IsRight)
                {
                    // Subtracting 1 maps a sign of 1 to case 0; signs 0 and -1 become -1 and -2
                    // and fall to default.
                    switch (Math.Sign(firstXMinimum - secondXMinimum) - 1)
                    {
                        case 0:
                            return DirectionChoice.Right;
                        default:
                            return DirectionChoice.Left;
                    }
                }
                else
                {
                    // Every orientation other than right goes left, whatever the minima.
                    return DirectionChoice.Left;
                }
            }
        }

        [Serializable]
        internal sealed class LeafPicker : OptimizedClosures.FSharpFunc<Bare2DPoint, Bare2DPoint, Bare2DPoint>
        {
           
            /// <summary>
            /// Stateless, so a single shared instance is enough.
            /// </summary>
            internal static readonly LeafPicker Instance = new LeafPicker();
            [DebuggerNonUserCode]
            internal LeafPicker()
            {
            }

            /// <summary>
            /// Keeps the newest leaf and discards the previous value, so a fold with this step ends
            /// on the last leaf visited.
            /// </summary>
            public override Bare2DPoint Invoke(Bare2DPoint previous, Bare2DPoint leaf)
            {
                return leaf;
            }
        }

        [Serializable]
        internal sealed class AlwaysFalseFilter : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, DirectionChoice, Bare2DPoint, bool>
        {
           
            /// <summary>
            /// Shared stateless instance.
            /// </summary>
            internal static readonly AlwaysFalseFilter Instance = new AlwaysFalseFilter();
            [DebuggerNonUserCode]
            internal AlwaysFalseFilter()
            {
            }

            /// <summary>
            /// Ignores all three arguments, so every box it is asked about is rejected.
            /// </summary>
            public override bool Invoke(Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle> signpost, DirectionChoice direction, Bare2DPoint current)
            {
                return false;
            }
        }

        [Serializable]
        internal sealed class LowestDirectionChooser : FSharpFunc<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, DirectionChoice>
        {
            
            /// <summary>
            /// Stateless; one shared object is reused.
            /// </summary>
            internal static readonly LowestDirectionChooser Instance = new LowestDirectionChooser();
            [DebuggerNonUserCode]
            internal LowestDirectionChooser()
            {
            }

            /// <summary>
            /// Mirror of LeftmostDirectionChooser on the y axis with a downward orientation.
            /// Example: orientation down, left YMinimum 4 and right YMinimum 1 give Sign(3) - 1 =
            /// 0, so Right; left 1 and right 4 give case -2, so Left.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle> signpost)
            {
                RectilinearRectangle leftbox = signpost.Item1;
                RectilinearOrientation orientation = signpost.Item2;
                RectilinearRectangle rightbox = signpost.Item3;
                double firstYMinimum = leftbox.YMinimum;
                double secondYMinimum = rightbox.YMinimum;
                if (orientation.IsDown)
                {
                    // Case 0 is reached only when the left box's minimum y is strictly greater;
                    // ties and smaller values go to default.
                    switch (Math.Sign(firstYMinimum - secondYMinimum) - 1)
                    {
                        case 0:
                            return DirectionChoice.Right;
                        default:
                            return DirectionChoice.Left;
                    }
                }
                else
                {
                    // Any orientation that is not down goes left without looking at the boxes.
                    return DirectionChoice.Left;
                }
            }
        }

        [Serializable]
        internal sealed class LeafChooser : OptimizedClosures.FSharpFunc<Bare2DPoint, Bare2DPoint, Bare2DPoint>
        {
           
            /// <summary>
            /// Shared stateless instance.
            /// </summary>
            internal static readonly LeafChooser Instance = new LeafChooser();
            [DebuggerNonUserCode]
            internal LeafChooser()
            {
            }

            /// <summary>
            /// Behaves as LeafPicker does: the previous value is ignored and the new leaf returned.
            /// </summary>
            public override Bare2DPoint Invoke(Bare2DPoint previous, Bare2DPoint leaf)
            {
                return leaf;
            }
        }

        [Serializable]
        internal sealed class LowestInBox : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, DirectionChoice, Bare2DPoint, bool>
        {
         
            /// <summary>
            /// Stateless, shared.
            /// </summary>
            internal static readonly LowestInBox Instance = new LowestInBox();
            [DebuggerNonUserCode]
            internal LowestInBox()
            {
            }

            /// <summary>
            /// Answers false for every signpost, direction and point.
            /// </summary>
            public override bool Invoke(Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle> signpost, DirectionChoice direction, Bare2DPoint current)
            {
                return false;
            }
        }

        [Serializable]
        internal sealed class ExtremePointAccumulator : OptimizedClosures.FSharpFunc<FSharpOption<Bare2DPoint>, Bare2DPoint, FSharpOption<Bare2DPoint>>
        {
            /// <summary>
            /// Reference point from which every leaf is judged; fixed for the life of the fold.
            /// </summary>
            public Bare2DPoint point;

            [DebuggerNonUserCode]
            internal ExtremePointAccumulator(Bare2DPoint point)
            {
              
                this.point = point;
            }

            /// <summary>
            /// Fold step over leaf points carrying an optional best so far, where None is
            /// represented as null.
            /// </summary>
            public override FSharpOption<Bare2DPoint> Invoke(FSharpOption<Bare2DPoint> current, Bare2DPoint leafpoint)
            {
                if (current != null)
                {
                    Bare2DPoint currentPoint = current.Value;
                    // A more downward leaf, points in line with the side test's answer going by
                    // nearness, replaces the current one outright. Otherwise ClosestDownwardPoint
                    // settles it.
                    if (DelauneyGrapher.moreDownward(point, leafpoint, currentPoint))
                    {
                        return FSharpOption<Bare2DPoint>.Some(leafpoint);
                    }
                    // The current option, not its unwrapped value, is passed on with the leaf and
                    // a null last argument, and whatever comes back becomes the new accumulator.
                    return DelauneyGrapher.ClosestDownwardPoint(point, current, leafpoint, null);
                }
                // First leaf of the fold: there is nothing to compare it with, so it is wrapped
                // and kept.
                return FSharpOption<Bare2DPoint>.Some(leafpoint);
            }
        }

        [Serializable]
        internal sealed class CornerOffset : FSharpFunc<Bare2DPoint, Tuple<double, double>>
        {
            
            /// <summary>
            /// Point from which corner offsets are measured.
            /// </summary>
            public Bare2DPoint point;

            [DebuggerNonUserCode]
            internal CornerOffset(Bare2DPoint point)
            {

                this.point = point;
            }

            /// <summary>
            /// Maps a corner to its downwardsnessFrom key relative to the captured point, the same
            /// key DownwardnessKey produces.
            /// </summary>
            public override Tuple<double, double> Invoke(Bare2DPoint corner)
            {
                return downwardsnessFrom(point, corner);
            }
        }

        [Serializable]
        internal sealed class PointDirectionChooser<b> : FSharpFunc<Tuple<RectilinearRectangle, b, RectilinearRectangle>, DirectionChoice>
        {
           
            /// <summary>
            /// Point from which both boxes' corner offsets are measured.
            /// </summary>
            public Bare2DPoint point;

            [DebuggerNonUserCode]
            internal PointDirectionChooser(Bare2DPoint point)
            {

                this.point = point;
            }

            /// <summary>
            /// Compares the two boxes' MaxCornerOffset keys with F# structural comparison, which
            /// orders tuples by Item1 and then by Item2. Example: keys (3, 0) and (2, 9): the left
            /// key is greater, so Left.
            /// </summary>
            public override DirectionChoice Invoke(Tuple<RectilinearRectangle, b, RectilinearRectangle> signpost)
            {
                // The middle element of the signpost is never read, so any type b is accepted.
                RectilinearRectangle leftbox = signpost.Item1;
                RectilinearRectangle rightbox = signpost.Item3;
                if (LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<Tuple<double, double>>(MaxCornerOffset(point, leftbox), MaxCornerOffset(point, rightbox)))
                {
                    return DirectionChoice.Left;
                }
                // Ties and a larger right-box key both go right.
                return DirectionChoice.Right;
            }
        }

        [Serializable]
        internal sealed class DownwardnessKey : FSharpFunc<Bare2DPoint, Tuple<double, double>>
        {
           
            /// <summary>
            /// Point from which each corner's key is taken.
            /// </summary>
            public Bare2DPoint point;

            [DebuggerNonUserCode]
            internal DownwardnessKey(Bare2DPoint point)
            {
               
                this.point = point;
            }

            /// <summary>
            /// Produces the key that CandidateWithinPoint compares against the candidate's key.
            /// </summary>
            public override Tuple<double, double> Invoke(Bare2DPoint corner)
            {
                
                return downwardsnessFrom(point, corner);
                
            }
        }

        [Serializable]
        internal sealed class CutoffComparer : FSharpFunc<Tuple<double, double>, bool>
        {

            /// <summary>
            /// Key of the current candidate; only its Item1 is read.
            /// </summary>
            public Tuple<double, double> cutoff;

            [DebuggerNonUserCode]
            internal CutoffComparer(Tuple<double, double> cutoff)
            {

                this.cutoff = cutoff;
            }

            /// <summary>
            /// Only the first components are compared, and Item2 of both tuples is ignored.
            /// Example: cutoff Item1 2.0 gives a bound of 1.999999999, so y Item1 1.9999999995
            /// returns true and 1.9 returns false.
            /// </summary>
            public override bool Invoke(Tuple<double, double> y)
            {
                // Argument order matters here: this tests that y lies beyond the cutoff or could tie
                // with it, since a point in the box nearer than its corners may then win.
                return y.Item1 > cutoff.Item1 - 1e-9;
            }
        }

        [Serializable]
        internal sealed class CandidateWithinPoint<b> : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, b, RectilinearRectangle>, DirectionChoice, FSharpOption<Bare2DPoint>, bool>
        {
           
            /// <summary>
            /// Point from which the candidate and the box corners are keyed.
            /// </summary>
            public Bare2DPoint point;

            [DebuggerNonUserCode]
            internal CandidateWithinPoint(Bare2DPoint point)
            {
                
                this.point = point;
            }

            /// <summary>
            /// Decides whether the box on the chosen side should be searched for a point beating
            /// the current candidate.
            /// </summary>
            public override bool Invoke(Tuple<RectilinearRectangle, b, RectilinearRectangle> signpost, DirectionChoice direction, FSharpOption<Bare2DPoint> current)
            {

               
                // With no candidate yet, every box is worth visiting, which is the final return
                // below.
                if (current != null)
                {
                    Bare2DPoint candidate = current.Value;
                    // Right takes Item3 and any other direction Item1.
                    RectilinearRectangle box = direction.IsRight ? signpost.Item3 : signpost.Item1;
                    // Each corner of the box is turned into a downwardness key from the captured
                    // point, using the same function as the candidate below so the keys are
                    // comparable.
                    FSharpList<Tuple<double, double>> cornerKeys = ListModule.Map<Bare2DPoint, Tuple<double, double>>(new DownwardnessKey(point), PointsLib.Circumcircles.corners(box));
                    // The candidate's key serves as the cutoff for the corner keys.
                    Tuple<double, double> candidateKey = DelauneyGrapher.downwardsnessFrom(point, candidate);
                    // The box is worth visiting if at least one corner's key is greater than the
                    // candidate's key or could tie with it, since only then could the box hold a
                    // better point.
                    return ListModule.Exists<Tuple<double, double>>(new CutoffComparer(candidateKey), cornerKeys);
                }
                return true;


            }
        }

        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), DebuggerDisplay("{__DebugDisplay(),nq}")]
        [CompilationMapping(SourceConstructFlags.SumType | SourceConstructFlags.NonPublicRepresentation)]
        internal abstract partial class BeginOrConsecutive<a> : IEquatable<BeginOrConsecutive<a>>, IStructuralEquatable, IComparable<BeginOrConsecutive<a>>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Abstract base of the union; instances are nested case objects made by NewBegin or
            /// NewConsecutive.
            /// </summary>
            [DebuggerNonUserCode]
            internal BeginOrConsecutive()
            {
            }

            /// <summary>
            /// Case 0: wraps a single item.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
            internal static BeginOrConsecutive<a> NewBegin(a item)
            {
                return new BeginOrConsecutive<a>.Begin(item);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsBegin
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is BeginOrConsecutive<a>.Begin;
                }
            }

            /// <summary>
            /// Case 1: wraps an ordered pair; the order matters because comparison reads item1
            /// first.
            /// </summary>
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            internal static BeginOrConsecutive<a> NewConsecutive(a item1, a item2)
            {
                return new BeginOrConsecutive<a>.Consecutive(item1, item2);
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal bool IsConsecutive
            {
                [DebuggerNonUserCode]
                get
                {
                    return this is BeginOrConsecutive<a>.Consecutive;
                }
            }

            /// <summary>
            /// 0 for Begin and 1 for Consecutive; any instance that is not Consecutive reports 0.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
            internal int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    int tag;
                    if (this is BeginOrConsecutive<a>.Consecutive)
                    {
                        tag = 1;
                    }
                    else
                    {
                        tag = 0;
                    }
                    return tag;
                }
            }

            /// <summary>
            /// Text shown by the debugger, built with F# structural %A formatting and the flags in
            /// its format string.
            /// </summary>
            [SpecialName, DebuggerNonUserCode]
            internal object __DebugDisplay()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BeginOrConsecutive<a>, string>>(new PrintfFormat<FSharpFunc<BeginOrConsecutive<a>, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            /// <summary>
            /// Formats the case and its items with F# %A printing.
            /// </summary>
            public override string ToString()
            {
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<BeginOrConsecutive<a>, string>>(new PrintfFormat<FSharpFunc<BeginOrConsecutive<a>, string>, Unit, string, string, BeginOrConsecutive<a>>("%+A")).Invoke(this);
            }

            /// <summary>
            /// Orders by case first, Begin before Consecutive, then by the items with F#'s generic
            /// comparer: Begin by its item, Consecutive by item1 and only on a tie by item2.
            /// Example: Consecutive(1, 9) against Consecutive(2, 0) is negative from item1 alone.
            /// </summary>
            public int CompareTo(BeginOrConsecutive<a> obj)
            {
                int result;
                if (this != null)
                {
                    if (obj != null)
                    {
                        int thisTag;
                        if (this is Consecutive)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (obj is Consecutive)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        // Same case on both sides, so the order is settled by the items.
                        if (thisTag == otherTag)
                        {
                            Begin begin;
                            Begin otherBegin;
                            IComparer comparer;
                            a thisItem;
                            a otherItem;
                            if (this is Begin)
                            {
                                begin = (Begin)this;
                                // The tags matched, so obj is also a Begin and this cast holds.
                                otherBegin = (Begin)obj;
                                comparer = LanguagePrimitives.GenericComparer;
                                thisItem = begin.item;
                                otherItem = otherBegin.item;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comparer, thisItem, otherItem);
                            }
                            Consecutive consecutive = (Consecutive)this;
                            Consecutive otherConsecutive = (Consecutive)obj;
                            comparer = LanguagePrimitives.GenericComparer;
                            thisItem = consecutive.item1;
                            otherItem = otherConsecutive.item1;
                            int itemComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comparer, thisItem, otherItem);
                            // Any nonzero result from item1 decides the order; item2 is consulted
                            // only when item1 ties.
                            if (itemComparison < 0)
                            {
                                return itemComparison;
                            }
                            if (itemComparison > 0)
                            {
                                return itemComparison;
                            }
                            comparer = LanguagePrimitives.GenericComparer;
                            thisItem = consecutive.item2;
                            otherItem = otherConsecutive.item2;
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comparer, thisItem, otherItem);
                        }
                        else
                        {
                            // Different cases: the tag difference is -1 when this is Begin and 1
                            // when this is Consecutive.
                            result = thisTag - otherTag;
                        }
                        return result;
                    }
                    // A non-null instance compared with null is greater.
                    result = 1;
                }
                else
                {
                    if (obj != null)
                    {
                        result = -1;
                    }
                    else
                    {
                        result = 0;
                    }
                }
                return result;
            }

            /// <summary>
            /// Casts the argument, so an object of another type throws InvalidCastException, while
            /// null passes through and compares as less.
            /// </summary>
            public int CompareTo(object obj)
            {
                return this.CompareTo((BeginOrConsecutive<a>)obj);
            }

            /// <summary>
            /// Same ordering as the typed CompareTo, but the items are compared with the supplied
            /// comparer instead of F#'s generic comparer.
            /// </summary>
            public int CompareTo(object obj, IComparer comp)
            {
                BeginOrConsecutive<a> other = (BeginOrConsecutive<a>)obj;
                if (this != null)
                {
                    if (other != null)
                    {
                        int thisTag;
                        if (this is Consecutive)
                        {
                            thisTag = 1;
                        }
                        else
                        {
                            thisTag = 0;
                        }
                        int otherTag;
                        if (other is Consecutive)
                        {
                            otherTag = 1;
                        }
                        else
                        {
                            otherTag = 0;
                        }
                        if (thisTag == otherTag)
                        {
                            Begin begin;
                            Begin otherBegin;
                            a thisItem;
                            a otherItem;
                            if (this is Begin)
                            {
                                begin = (Begin)this;
                                otherBegin = (Begin)other;
                                thisItem = begin.item;
                                otherItem = otherBegin.item;
                                return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comp, thisItem, otherItem);
                            }
                            Consecutive consecutive = (Consecutive)this;
                            Consecutive otherConsecutive = (Consecutive)other;
                            thisItem = consecutive.item1;
                            otherItem = otherConsecutive.item1;
                            int itemComparison = LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comp, thisItem, otherItem);
                            if (itemComparison < 0)
                            {
                                return itemComparison;
                            }
                            if (itemComparison > 0)
                            {
                                return itemComparison;
                            }
                            thisItem = consecutive.item2;
                            otherItem = otherConsecutive.item2;
                            return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<a>(comp, thisItem, otherItem);
                        }
                        else
                        {
                            return thisTag - otherTag;
                        }
                    }
                    return 1;
                }
                if (other != null)
                {
                    return -1;
                }
                return 0;
            }

            /// <summary>
            /// Hashes the items with the supplied comparer, mixing each into a running value by
            /// adding a fixed constant and the running value shifted left by 6 and right by 2.
            /// </summary>
            public int GetHashCode(IEqualityComparer comp)
            {
                if (this != null)
                {
                    int hash = 0;
                    Begin begin;
                    a item;
                    if (this is Begin)
                    {
                        begin = (Begin)this;
                        item = begin.item;
                        // hash is still 0 here, so the shift terms add nothing and the result is
                        // the constant plus the item's hash.
                        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, item) + ((hash << 6) + (hash >> 2)));
                        return hash;
                    }
                    Consecutive consecutive = (Consecutive)this;
                    // Starting from 1 keeps Consecutive apart from Begin; the first mix adds (1 <<
                    // 6) + (1 >> 2) = 64.
                    hash = 1;
                    item = consecutive.item2;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, item) + ((hash << 6) + (hash >> 2)));
                    // item1 is mixed after item2, so swapping the pair generally changes the hash.
                    item = consecutive.item1;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<a>(comp, item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                    
                }
                // A null instance hashes to 0.
                return 0;
            }

            public sealed override int GetHashCode()
            {
                // Hashes the items with F#'s generic equality comparer.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }
        }
    }
}
