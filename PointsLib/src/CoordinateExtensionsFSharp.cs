/*
 * Computes squared distance, distance and displacement between two 3D coordinates, reading only
 * their X, Y and Z. Each method first hands any null argument to ReflectionUtils, passing a
 * quotation that carries the parameter's name. DistanceToPoint builds on SqDistanceToPoint. The
 * other two methods do the arithmetic inline.
 */
namespace PointsLib
{
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Quotations;
    using System;
    using System.Linq;
    using MathsLib;
    using Utility;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public class CoordinateExtensionsFSharp
    {
        /// <summary>
        /// Sums the squared per-axis differences without taking a root. For (1,2,3) and (4,6,3) it
        /// gives 9 + 16 + 0 = 25.
        /// </summary>
        public static double SqDistanceToPoint(I3DCoordinate pt1, I3DCoordinate pt2)
        {
            if (pt1 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt1, "pt1")));
            }
            if (pt2 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt2, "pt2")));
            }
            return (pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y) + (pt1.Z - pt2.Z) * (pt1.Z - pt2.Z);
        }

        /// <summary>
        /// The null checks are repeated inside SqDistanceToPoint. For (1,2,3) and (4,6,3) this
        /// returns the square root of 25, which is 5.
        /// </summary>
        public static double DistanceToPoint(I3DCoordinate pt1, I3DCoordinate pt2)
        {
            if (pt1 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt1, "pt1")));
            }
            if (pt2 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt2, "pt2")));
            }
            return Math.Sqrt(SqDistanceToPoint(pt1, pt2));
        }

        /// <summary>
        /// The result points from pt1 towards pt2, so swapping the arguments negates it. For
        /// (1,2,3) to (4,6,3) it is (3,4,0).
        /// </summary>
        public static Vector3d DisplacementToPoint(I3DCoordinate pt1, I3DCoordinate pt2)
        {
            if (pt1 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt1, "pt1")));
            }
            if (pt2 == null)
            {
                ReflectionUtils.raiseReflectiveArgumentNullException<Unit>(FSharpExpr.Cast<I3DCoordinate>(FSharpExpr.ValueWithName<I3DCoordinate>(pt2, "pt2")));
            }
            return new Vector3d(pt2.X - pt1.X, pt2.Y - pt1.Y, pt2.Z - pt1.Z);
        }
    }
}
