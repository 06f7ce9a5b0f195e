/*
 * Geometric queries over axis-aligned boxes in any number of dimensions, each box held as one
 * Interval per axis. Every two-argument operation first checks that both sides have the same
 * dimension, then pairs the box's intervals with the other box's intervals or the vector's
 * coordinates, axis by axis. A small singleton function object handles each axis, and the results
 * are combined by an all-true test, a sum, a running maximum, a product or a new box. Dimension
 * mismatches go to ReflectionUtils.raiseReflectiveArgumentException together with the offending
 * argument quoted by name.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;
using PointsLib.Utility;

namespace MathsLib.Geometry
{
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class NDimensionalCuboids
    {
        /// <summary>
        /// True when every coordinate lies inside its axis interval, bounds included. The point
        /// (1,2) is in [0,1]x[0,3], but (1.5,2) is not. Zip pairs elements by position and throws
        /// if the two array lengths differ.
        /// </summary>
        public static bool contains(NDimensionalCuboid @this, VectorNd vec)
        {
            if (vec.Count == @this.Dimension)
            {
                return ArrayModule.ForAll<Tuple<double, Interval>>(NDimensionalCuboids.PointInIntervalTest.Instance, ArrayModule.Zip<double, Interval>(SeqModule.ToArray<double>(vec.Elements), @this.Intervals));
            }
            return ReflectionUtils.raiseReflectiveArgumentException<bool>(FSharpExpr.Cast<VectorNd>(FSharpExpr.ValueWithName<VectorNd>(vec, "vec")), "Dimension does not match");
        }

        /// <summary>
        /// Overlaps the boxes axis by axis. [0,4] with [3,6] gives [3,4]. Disjoint axes such as
        /// [0,1] with [2,3] give [2,1], whose Min exceeds its Max. This function keeps that
        /// interval rather than rejecting it.
        /// </summary>
        public static NDimensionalCuboid intersect(NDimensionalCuboid @this, NDimensionalCuboid other)
        {
            if (other.Dimension == @this.Dimension)
            {
                return new NDimensionalCuboid(ArrayModule.Map2<Interval, Interval, Interval>(NDimensionalCuboids.IntervalIntersector.Instance, @this.Intervals, other.Intervals));
            }
            return ReflectionUtils.raiseReflectiveArgumentException<NDimensionalCuboid>(FSharpExpr.Cast<NDimensionalCuboid>(FSharpExpr.ValueWithName<NDimensionalCuboid>(other, "other")), "Dimension does not match");
        }

        /// <summary>
        /// Smallest box enclosing both boxes, taken per axis. [0,1] and [2,3] give [0,3], so gaps
        /// between the inputs are filled in.
        /// </summary>
        public static NDimensionalCuboid boxedUnion(NDimensionalCuboid @this, NDimensionalCuboid other)
        {
            if (other.Dimension == @this.Dimension)
            {
                return new NDimensionalCuboid(ArrayModule.Map2<Interval, Interval, Interval>(NDimensionalCuboids.IntervalHull.Instance, @this.Intervals, other.Intervals));
            }
            return ReflectionUtils.raiseReflectiveArgumentException<NDimensionalCuboid>(FSharpExpr.Cast<NDimensionalCuboid>(FSharpExpr.ValueWithName<NDimensionalCuboid>(other, "other")), "Dimension does not match");
        }

        /// <summary>
        /// Sums the per-axis gap from each coordinate to its interval, which is zero on axes where
        /// the coordinate lies inside. For the box [0,1]x[0,1] and the point (3,-2), the gaps are 2
        /// and 2, giving 4. An empty box with an empty vector gives 0.
        /// </summary>
        public static double manhattenDistance(NDimensionalCuboid @this, VectorNd vec)
        {
            if (vec.Count == @this.Dimension)
            {
                Tuple<Interval, double>[] arr = ArrayModule.Zip<Interval, double>(@this.Intervals, SeqModule.ToArray<double>(vec.Elements));
                FSharpFunc<Interval, FSharpFunc<double, double>> func = NDimensionalCuboids.IntervalManhattanDistance.Instance;
                int index;
                if (arr != null)
                {
                    double total = 0.0;
                    index = 0;
                    while (index < arr.Length)
                    {
                        Tuple<Interval, double> pair = arr[index];
                        // InvokeFast passes both curried arguments in one call to the two-argument
                        // Invoke override.
                        total = total + FSharpFunc<Interval, double>.InvokeFast<double>(func, pair.Item1, pair.Item2);
                        index++;
                    }
                    return total;
                }
                throw new ArgumentNullException("array");
            }
            return ReflectionUtils.raiseReflectiveArgumentException<double>(FSharpExpr.Cast<VectorNd>(FSharpExpr.ValueWithName<VectorNd>(vec, "vec")), "Dimension does not match");
        }

        /// <summary>
        /// Sums, per axis, the distance from the coordinate to the nearer interval endpoint. This
        /// is nonzero even for coordinates inside the interval. An axis with Min &gt; Max
        /// contributes positive infinity, so it makes the whole sum infinite.
        /// </summary>
        public static double manhattanBoundaryDistance(NDimensionalCuboid @this, VectorNd vec)
        {
            if (vec.Count == @this.Dimension)
            {
                Tuple<Interval, double>[] arr = ArrayModule.Zip<Interval, double>(@this.Intervals, SeqModule.ToArray<double>(vec.Elements));
                FSharpFunc<Interval, FSharpFunc<double, double>> func = NDimensionalCuboids.IntervalManhattanBoundaryDistance.Instance;
                int index;
                if (arr != null)
                {
                    double total = 0.0;
                    index = 0;
                    while (index < arr.Length)
                    {
                        Tuple<Interval, double> pair = arr[index];
                        total = total + FSharpFunc<Interval, double>.InvokeFast<double>(func, pair.Item1, pair.Item2);
                        index++;
                    }
                    return total;
                }
                throw new ArgumentNullException("array");
            }
            return ReflectionUtils.raiseReflectiveArgumentException<double>(FSharpExpr.Cast<VectorNd>(FSharpExpr.ValueWithName<VectorNd>(vec, "vec")), "Dimension does not match");
        }

        /// <summary>
        /// Returns the (interval, coordinate) pair of the axis with the largest gap, not the gap
        /// itself. For [0,1]x[0,1] and (3,-1.5), the gaps are 2 and 1.5, so the first axis's pair
        /// is returned.
        /// </summary>
        public static Tuple<Interval, double> infinityDistance(NDimensionalCuboid @this, VectorNd vec)
        {
            if (vec.Count == @this.Dimension)
            {
                Tuple<Interval, double>[] arr = ArrayModule.Zip<Interval, double>(@this.Intervals, SeqModule.ToArray<double>(vec.Elements));
                FSharpFunc<Interval, FSharpFunc<double, double>> func = NDimensionalCuboids.IntervalInfinityDistance.Instance;
                int index;
                if (arr != null)
                {
                    // A zero-dimensional box has no axis to choose, so it gets an
                    // ArgumentException instead of a result.
                    if (arr.Length == 0)
                    {
                        throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
                    }
                    Tuple<Interval, double> farthest = arr[0];
                    double largest = FSharpFunc<Interval, double>.InvokeFast<double>(func, farthest.Item1, farthest.Item2);
                    index = 1;
                    while (index < arr.Length)
                    {
                        Tuple<Interval, double> pair = arr[index];
                        double distance = FSharpFunc<Interval, double>.InvokeFast<double>(func, pair.Item1, pair.Item2);
                        // The strict comparison keeps the earliest axis when gaps tie.
                        if (distance > largest)
                        {
                            largest = distance;
                            farthest = pair;
                        }
                        index++;
                    }
                    return farthest;
                }
                throw new ArgumentNullException("array");
            }
            return ReflectionUtils.raiseReflectiveArgumentException<Tuple<Interval, double>>(FSharpExpr.Cast<VectorNd>(FSharpExpr.ValueWithName<VectorNd>(vec, "vec")), "Dimension does not match");
        }

        /// <summary>
        /// Same scan as infinityDistance, but it ranks axes by the distance to the nearer endpoint.
        /// It returns the winning (interval, coordinate) pair, and a reversed interval's infinite
        /// score makes its axis win.
        /// </summary>
        public static Tuple<Interval, double> infinityBoundaryDistance(NDimensionalCuboid @this, VectorNd vec)
        {
            if (vec.Count == @this.Dimension)
            {
                Tuple<Interval, double>[] arr = ArrayModule.Zip<Interval, double>(@this.Intervals, SeqModule.ToArray<double>(vec.Elements));
                FSharpFunc<Interval, FSharpFunc<double, double>> func = NDimensionalCuboids.IntervalInfinityBoundaryDistance.Instance;
                int index;
                if (arr != null)
                {
                    if (arr.Length == 0)
                    {
                        throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputArrayEmptyString, "array");
                    }
                    Tuple<Interval, double> farthest = arr[0];
                    double largest = FSharpFunc<Interval, double>.InvokeFast<double>(func, farthest.Item1, farthest.Item2);
                    index = 1;
                    while (index < arr.Length)
                    {
                        Tuple<Interval, double> pair = arr[index];
                        double distance = FSharpFunc<Interval, double>.InvokeFast<double>(func, pair.Item1, pair.Item2);
                        if (distance > largest)
                        {
                            largest = distance;
                            farthest = pair;
                        }
                        index++;
                    }
                    return farthest;
                }
                throw new ArgumentNullException("array");
            }
            return ReflectionUtils.raiseReflectiveArgumentException<Tuple<Interval, double>>(FSharpExpr.Cast<VectorNd>(FSharpExpr.ValueWithName<VectorNd>(vec, "vec")), "Dimension does not match");
        }

        /// <summary>
        /// Multiplies the interval lengths, starting from 1.0, so a zero-dimensional box has volume
        /// 1. [0,2]x[1,4] gives 1*2*3 = 6.
        /// </summary>
        public static double volume(NDimensionalCuboid @this)
        {
            return ArrayModule.Fold<Interval, double>(NDimensionalCuboids.VolumeAccumulator.Instance, 1.0, @this.Intervals);
        }

        [Serializable]
        internal sealed class PointInIntervalTest : FSharpFunc<Tuple<double, Interval>, bool>
        {
            /// <summary>
            /// Inclusive on both ends. A NaN coordinate fails both comparisons and yields false, as
            /// does any interval with Min &gt; Max.
            /// </summary>
            public override bool Invoke(Tuple<double, Interval> pair)
            {
                double coordinate = pair.Item1;
                Interval interval = pair.Item2;
                bool result;
                if (interval.Min <= coordinate)
                {
                    result = (interval.Max >= coordinate);
                }
                else
                {
                    result = false;
                }
                return result;
            }

            internal static readonly PointInIntervalTest Instance = new PointInIntervalTest();
        }

        [Serializable]
        internal sealed class IntervalIntersector : OptimizedClosures.FSharpFunc<Interval, Interval, Interval>
        {
            public override Interval Invoke(Interval first, Interval second)
            {
                // Latest start and earliest end. The result is reversed when the inputs do not
                // overlap.
                return new Interval(Math.Max(first.Min, second.Min), Math.Min(first.Max, second.Max));
            }

            internal static readonly IntervalIntersector Instance = new IntervalIntersector();
        }

        [Serializable]
        internal sealed class IntervalHull : OptimizedClosures.FSharpFunc<Interval, Interval, Interval>
        {
            public override Interval Invoke(Interval first, Interval second)
            {
                return new Interval(Math.Min(first.Min, second.Min), Math.Max(first.Max, second.Max));
            }

            internal static readonly IntervalHull Instance = new IntervalHull();
        }

        [Serializable]
        internal sealed class IntervalManhattanDistance : OptimizedClosures.FSharpFunc<Interval, double, double>
        {
            /// <summary>
            /// Zero inside the interval, otherwise the positive overshoot past whichever end the
            /// coordinate lies beyond. For [2,5] and 7, that is max(-5, 2) = 2. For [2,5] and 0, it
            /// is max(2, -5) = 2.
            /// </summary>
            public override double Invoke(Interval interval, double coordinate)
            {
                double result;
                if (interval.Min <= coordinate && interval.Max >= coordinate)
                {
                    result = 0;
                }
                else
                {
                    result = Math.Max(interval.Min - coordinate, coordinate - interval.Max);
                }
                return result;
            }

            internal static readonly IntervalManhattanDistance Instance = new IntervalManhattanDistance();
        }

        [Serializable]
        internal sealed class IntervalManhattanBoundaryDistance : OptimizedClosures.FSharpFunc<Interval, double, double>
        {
            /// <summary>
            /// Nearest-endpoint distance. For [2,5] and 3, min(1, 2) = 1. For [2,5] and 7, min(5,
            /// 2) = 2.
            /// </summary>
            public override double Invoke(Interval interval, double coordinate)
            {
                double result;
                // A reversed interval, such as one produced by intersect on disjoint axes, has no
                // usable boundary and scores positive infinity.
                if (interval.Min > interval.Max)
                {
                    result = double.PositiveInfinity;
                }
                else
                {
                    result = Math.Min(Math.Abs(interval.Min - coordinate), Math.Abs(interval.Max - coordinate));
                }
                return result;
            }

            internal static readonly IntervalManhattanBoundaryDistance Instance = new IntervalManhattanBoundaryDistance();
        }

        [Serializable]
        internal sealed class IntervalInfinityDistance : OptimizedClosures.FSharpFunc<Interval, double, double>
        {
            /// <summary>
            /// Same per-axis gap as IntervalManhattanDistance. The infinity version takes a maximum
            /// over these values where the Manhattan version sums them.
            /// </summary>
            public override double Invoke(Interval interval, double coordinate)
            {
                double result;
                if (interval.Min <= coordinate && interval.Max >= coordinate)
                {
                    result = 0;
                }
                else
                {
                    result = Math.Max(interval.Min - coordinate, coordinate - interval.Max);
                }
                return result;
            }

            internal static readonly IntervalInfinityDistance Instance = new IntervalInfinityDistance();
        }

        [Serializable]
        internal sealed class IntervalInfinityBoundaryDistance : OptimizedClosures.FSharpFunc<Interval, double, double>
        {
            /// <summary>
            /// Same nearest-endpoint rule as IntervalManhattanBoundaryDistance, including positive
            /// infinity for a reversed interval.
            /// </summary>
            public override double Invoke(Interval interval, double coordinate)
            {
                double result;
                if (interval.Min > interval.Max)
                {
                    result = double.PositiveInfinity;
                }
                else
                {
                    result = Math.Min(Math.Abs(interval.Min - coordinate), Math.Abs(interval.Max - coordinate));
                }
                return result;
            }

            internal static readonly IntervalInfinityBoundaryDistance Instance = new IntervalInfinityBoundaryDistance();
        }

        [Serializable]
        internal sealed class VolumeAccumulator : OptimizedClosures.FSharpFunc<double, Interval, double>
        {
            public override double Invoke(double acc, Interval interval)
            {
                // Clamping at zero makes a reversed interval, for example from a disjoint
                // intersect, contribute 0 instead of a negative length. [5,2] gives factor 0, so
                // the whole volume becomes 0.
                return acc * Math.Max(0, interval.Max - interval.Min);
            }

            internal static readonly VolumeAccumulator Instance = new VolumeAccumulator();
        }
    }
}
