using System;
using System.Linq;
using MathsLib;
using PointsLib.Triangulations;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
namespace PointsLib
{
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    internal static class Triangles
    {
        /// <summary>
        /// <para>triangle *** The triangle of interest for the centrepoint. </para>
        /// <para>Returns the coordinate indicating the centrepoint of the triangle (The three corners averaged). </para>
        /// </summary>
        internal static I3DCoordinate centrepoint(Triangle triangle)
        {
            I3DCoordinate vertex1 = triangle.v1;
            I3DCoordinate vertex2 = triangle.v2; 
            I3DCoordinate vertex3 = triangle.v3;
            // Cons builds the list in reverse, so corners holds v3, v2, v1. Order does not affect
            // the average.
            FSharpList<I3DCoordinate> corners = FSharpList<I3DCoordinate>.Cons(vertex3, FSharpList<I3DCoordinate>.Cons(vertex2, FSharpList<I3DCoordinate>.Cons(vertex1, FSharpList<I3DCoordinate>.Empty)));
            Vector3d sum = Vector3d.Zero;
            int length = 0;
            foreach (I3DCoordinate corner in corners)
            {
                sum = sum + corner.AsVector3d();
                length = length + 1;
            }
            // The count is always 3 here, so the result is the mean of the corners. For example,
            // (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
            return new Point3D(Vector3d.DivideByInt(sum, length));
        }
        /// <summary>
        /// <para>triangle *** The triangle of interest. </para>
        /// <para>Returns the smallest interior angle of the triangle. </para>
        /// </summary>
        internal static Angle minimumAngle(Triangle triangle)
        {
            I3DCoordinate vertex1 = triangle.v1;
            I3DCoordinate vertex2 = triangle.v2;
            I3DCoordinate vertex3 = triangle.v3;

            // Each triple is measured at its middle vertex, so the three triples cover the angles
            // at v3, v1 and v2.
            var items = ListModule.Map(AngleMeasure.Shared,
                FSharpList<Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>>.Cons(
                    new Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>(vertex2, vertex3, vertex1),
                    FSharpList<Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>>.Cons(
                        new Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>(vertex2, vertex1, vertex3),
                        FSharpList<Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>>.Cons(
                            new Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>(vertex1, vertex2, vertex3),
                             FSharpList<Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>>.Empty
                        )
                    )
                )
            );

            // Min over absolute radian values; the smallest of these becomes the result.
            return new Angle(ListModule.Min(items));
        }
        internal static Triangle fromITriangle<a>(a triangle) where a : ITriangle
        {
            return new Triangle(triangle.Vertex1, triangle.Vertex2, triangle.Vertex3);
        }

        [System.Serializable]
        internal sealed class AngleMeasure : FSharpFunc<Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate>, double>
        {
            internal AngleMeasure() { }
            public override double Invoke(Tuple<I3DCoordinate, I3DCoordinate, I3DCoordinate> triple)
            {
                var first = triple.Item1;
                var middle = triple.Item2;
                var last = triple.Item3;
                // The interior angle at the middle point, between the two sides leaving it.
                Angle angle = CoordinateExtensionsFSharp.DisplacementToPoint(middle, first).AngleBetween(CoordinateExtensionsFSharp.DisplacementToPoint(middle, last));
                return Math.Abs(angle.InRadians);
            }
            /// <summary>
            /// A single shared instance is used because the function keeps no state.
            /// </summary>
            internal static readonly AngleMeasure Shared = new AngleMeasure();
        }
    }
}
