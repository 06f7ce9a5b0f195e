using System;
using System.Linq;
using Geometry;
using MathsLib;
using Microsoft.FSharp.Core;
using PointsLib;
using PointsLib.Closures;
using PointsLib.Maths;
using PointsLib.Triangulations;
using PointsLib.Volumes;
using Xunit;
using Line = PointsLib.PlanarGeometry.Line;

namespace Program.Tests
{
    public class PlanarGeometryTests
    {
        static I2DCoordinate P(double x, double y) => Point2D.Create(x, y);

        static I2DTriangle Tri(double x1, double y1, double x2, double y2, double x3, double y3) =>
            new Triangle2DRecord(new(x1, y1), new(x2, y2), new(x3, y3));

        static void Near(double expected, double actual) => Assert.Equal(expected, actual, 9);

        [Fact]
        public void LinesIntersectBisectAndMakeCircumcircles()
        {
            Line l1 = PlanarGeometry.lineThrough(P(0, 1), P(1, 3));
            // The arguments are intercept then gradient: the line through (0,1) and (1,3) is y = 1
            // + 2x.
            Assert.Equal(Line.NewInterceptGradient(1, 2), l1);
            // Starting at (0,4) with direction (1,-1) gives y = 4 - x, which meets y = 1 + 2x at
            // (1,3).
            I2DCoordinate x = PlanarGeometry.tryIntersection(l1, PlanarGeometry.lineFrom(P(0, 4), new Vector2d(1, -1))).Value;
            Assert.Equal((1.0, 3.0), (x.X, x.Y));
            // Parallel lines with the same gradient have no intersection, so the result is null.
            Assert.Null(PlanarGeometry.tryIntersection(l1, Line.NewInterceptGradient(5, 2)));
            Assert.Equal(Line.NewVertical(1), PlanarGeometry.tryBisector(P(0, 0), P(2, 0)).Value);
            // SquareRadius holds the radius squared: the circle centred at (1,1) through the
            // origin has r² = 2.
            I2DCircle c = PlanarGeometry.tryCircumcircle(P(0, 0), P(2, 0), P(0, 2)).Value;
            Assert.Equal((1.0, 1.0, 2.0), (c.Centre.X, c.Centre.Y, c.SquareRadius));
            Assert.True(PlanarGeometry.isIn(c, P(1.5, 1.5)));
            // A point on the circle is not counted as in it.
            Assert.False(PlanarGeometry.isIn(c, P(2, 0)));
        }

        [Fact]
        public void DegenerateInputsGiveNoneOrThrow()
        {
            // Two equal points or a zero direction throw, while the try-functions below return
            // null instead.
            Assert.Throws<ArgumentException>(() => PlanarGeometry.lineThrough(P(1, 1), P(1, 1)));
            Assert.Throws<ArgumentException>(() => PlanarGeometry.lineFrom(P(1, 1), new Vector2d(0, 0)));
            Assert.Null(PlanarGeometry.tryBisector(P(1, 1), P(1, 1)));
            Assert.Null(PlanarGeometry.tryCircumcircle(P(0, 0), P(1, 1), P(2, 2)));
            // Two identical vertical lines still count as having no single intersection.
            Assert.Null(PlanarGeometry.tryIntersection(Line.NewVertical(1), Line.NewVertical(1)));
            Assert.True(PlanarGeometry.areColinear(P(0, 0), P(1, 2), P(3, 6)));
            Assert.False(PlanarGeometry.areColinear(P(0, 0), P(1, 2), P(3, 5)));
        }

        [Fact]
        public void DistancesAndDisplacements()
        {
            Near(5, PlanarGeometry.dist(P(1, 1), P(4, 5)));
            // The displacement from (1,1) to (4,5) is (3,4); added to (1,0) it gives (4,4).
            I2DCoordinate moved = PlanarGeometry.displaceByVector(PlanarGeometry.displacement(P(1, 1), P(4, 5)), P(1, 0));
            Assert.Equal((4.0, 4.0), (moved.X, moved.Y));
            var signed = new PlanarGeometry.LineDistanceFunction(Line.NewInterceptGradient(0, 1));
            // Points below y = x get a negative distance: (2,0) is √2 from the line.
            Near(-Math.Sqrt(2), signed.Invoke(P(2, 0)));
            Near(Math.Sqrt(2), new PlanarGeometry.ComposedDistanceFunction(signed).Invoke(P(2, 0)));
            // Points left of a vertical line are negative: x = 1 is 3 to the left of x = 4.
            Near(-3, new PlanarGeometry.LineDistanceFunction(Line.NewVertical(4)).Invoke(P(1, 9)));
        }

        /// <summary>
        /// (1,1) is strictly inside x + y &lt; 4. (2,0) lies on an edge and (0,0) on a corner, so
        /// only the inclusive test accepts them. (3,3) is outside.
        /// </summary>
        [Theory]
        [InlineData(1, 1, true, true)]
        [InlineData(2, 0, false, true)]
        [InlineData(0, 0, false, true)]
        [InlineData(3, 3, false, false)]
        public void TriangleContainsPointsEitherWinding(double x, double y, bool strictly, bool inclusive)
        {
            // The same triangle is checked in both windings, and the answers must agree.
            foreach (I2DTriangle t in new[] { Tri(0, 0, 4, 0, 0, 4), Tri(0, 0, 0, 4, 4, 0) })
            {
                Assert.Equal(strictly, Triangles2D.contains(t, P(x, y)));
                Assert.Equal(inclusive, Triangles2D.containsInclusive(t, P(x, y)));
            }
            // A triangle collapsed to a point contains nothing, not even that point.
            Assert.False(Triangles2D.containsInclusive(Tri(1, 1, 1, 1, 1, 1), P(1, 1)));
        }

        [Fact]
        public void LineCrossesTriangleAlongASegment()
        {
            I2DTriangle t = Tri(0, 0, 4, 0, 0, 4);
            // y = 1 crosses the hypotenuse at (3,1) and the y axis at (0,1), returned in that
            // order.
            var seg = Triangles2D.tryIntersectLine(t, Line.NewInterceptGradient(1, 0)).Value;
            Assert.Equal(new[] { (3.0, 1.0), (0.0, 1.0) }, new[] { (seg.Item1.X, seg.Item1.Y), (seg.Item2.X, seg.Item2.Y) });
            // A line lying along an edge returns that whole edge.
            var edge = Triangles2D.tryIntersectLine(t, Line.NewInterceptGradient(4, -1)).Value;
            Assert.Equal((4.0, 0.0, 0.0, 4.0), (edge.Item1.X, edge.Item1.Y, edge.Item2.X, edge.Item2.Y));
            // A line touching only the corner (0,4) returns a segment that starts and ends there.
            var corner = Triangles2D.tryIntersectLine(t, Line.NewInterceptGradient(4, 1)).Value;
            Assert.Equal((0.0, 4.0), (corner.Item1.X, corner.Item2.Y));
            Assert.Null(Triangles2D.tryIntersectLine(t, Line.NewVertical(5)));
        }

        static I3DCoordinate Q(double x, double y, double z) => CoordinateFactory3D.createCartesian(x, y, z);

        static void Same(I3DCoordinate expected, I3DCoordinate actual) =>
            Assert.True(CoordinateExtensionsFSharp.DistanceToPoint(expected, actual) < 1e-9, $"{expected} != {actual}");

        [Fact]
        public void PlanesMeasureCrossAndFlip()
        {
            // The normal has length 2; the results below show it is treated as the unit vector +z.
            var plane = new Plane(Q(0, 0, 1), new Vector3d(0, 0, 2));
            // Reaching z = 1 from (3,4,5) means moving 4 against the given +z direction, hence -4.
            Near(-4, plane.SignedDistanceInDirectionToPlane(Q(3, 4, 5), new Vector3d(0, 0, 1)));
            // Along (1,0,2), going from z = 5 to z = 1 takes t = -2, which lands at (1,4,1).
            Same(Q(1, 4, 1), plane.CrossingPoint(Q(3, 4, 5), new Vector3d(1, 0, 2)));
            Same(Q(3, 4, 1), plane.CrossingPoint(new PointsLib.Line(Q(3, 4, 5), new Vector3d(0, 0, -3))));
            Same(Q(3, 4, 1), plane.NearestPointOnPlaneTo(Q(3, 4, 5)));
            Assert.Equal(new Vector3d(0, 0, -1), Plane.CreateFlippedPlane(plane).Normal);
            // A direction parallel to the plane gives infinity, not an exception.
            Assert.True(double.IsInfinity(plane.SignedDistanceInDirectionToPlane(Q(3, 4, 5), Vector3d.Xhat)));
            // U comes from projecting (1,0,1) onto the plane, which gives X; V is then Z × X = Y.
            var oriented = new OrientedPlane(Q(0, 0, 1), Vector3d.Zhat, new Vector3d(1, 0, 1));
            Assert.Equal((Vector3d.Xhat, Vector3d.Yhat), (oriented.U_UnitVector, oriented.V_UnitVector));
            var v = OrientedPlane.CreateFlippedPlane_VInvariant(oriented);
            // Flipping with V fixed reverses both U and the normal.
            Assert.Equal((-Vector3d.Xhat, Vector3d.Yhat, -Vector3d.Zhat), (v.U_UnitVector, v.V_UnitVector, v.Normal));
            var u = OrientedPlane.CreateFlippedPlane_UInvariant(oriented);
            Assert.Equal((Vector3d.Xhat, -Vector3d.Yhat), (u.U_UnitVector, u.V_UnitVector));
            // Relative to (0,0,1), the point (-3,4,7) has u = 3 along -X and v = 4 along Y; the
            // offset along the normal is dropped.
            Assert.Equal(new[] { 3.0, 4.0 }, new OrthographicCustomHelper(v).Solution(Q(-3, 4, 7)).Elements);
        }

        [Fact]
        public void PolyhedraAreEqualWhenCutByTheSamePlanes()
        {
            // a and b are equal planes but separate objects, and the results below show
            // constraints compare by plane identity.
            var a = new Plane(Q(0, 0, 0), Vector3d.Zhat);
            var b = new Plane(Q(0, 0, 0), Vector3d.Zhat);
            Polyhedron pa = Polyhedron.NewConstrained(a, Polyhedron.Everything);
            Assert.Equal(pa, Polyhedron.NewConstrained(a, Polyhedron.Everything));
            Assert.Equal(pa.GetHashCode(), Polyhedron.NewConstrained(a, Polyhedron.Everything).GetHashCode());
            Assert.NotEqual(pa, Polyhedron.NewConstrained(b, Polyhedron.Everything));
            // The same plane on a different parent gives an unequal polyhedron.
            Assert.NotEqual(pa, Polyhedron.NewConstrained(a, pa));
            Assert.NotEqual(Polyhedron.Everything, pa);
            Assert.Equal(Polyhedron.Everything, Polyhedron.Everything);
        }

        static ITriangle T3(params double[] c) => new Triangle(Q(c[0], c[1], c[2]), Q(c[3], c[4], c[5]), Q(c[6], c[7], c[8]));

        [Fact]
        public void VolumesOfTetrahedraAndOfTrianglesToAPlane()
        {
            ITriangle[] tetraFaces =
            {
                T3(1, 0, 0, 0, 1, 0, 0, 0, 1), T3(0, 0, 0, 0, 1, 0, 1, 0, 0),
                T3(0, 0, 0, 1, 0, 0, 0, 0, 1), T3(0, 0, 0, 0, 0, 1, 0, 1, 0),
            };
            // The unit corner tetrahedron has volume 1/6 whether the reference point is inside or
            // outside it.
            Near(1.0 / 6, new TertaheadralSegmentVolume(tetraFaces, Q(0.1, 0.1, 0.1)).Volume);
            Near(1.0 / 6, new TertaheadralSegmentVolume(tetraFaces, Q(2, 2, 2)).Volume);
            // This vertex order gives the negative orientation.
            Near(-1.0 / 6, new Teteraheadron(Q(0, 1, 0), Q(1, 0, 0), Q(0, 0, 1), Q(0, 0, 0)).Volume);
            var plane = new Plane(Q(0, 0, 0), Vector3d.Zhat);
            // Each triangle has area 2. The first sits at height 1, giving 2; the second has mean
            // height 2, giving 4; together 6.
            var toPlane = new TrianglesToPlaneVolume(plane, new[] { T3(0, 0, 1, 2, 0, 1, 0, 2, 1), T3(0, 0, 1, 0, 2, 3, 2, 0, 2) });
            Near(6, toPlane.Volume);
            // A triangle below the plane gives a negative volume.
            Near(-2, toPlane.triVolume(T3(0, 0, -1, 2, 0, -1, 0, 2, -1)));
            PointAssco[] near = toPlane.pointAssociations(new[] { Q(0, 0, 3), Q(1, 1, -1) }).ToArray();
            Same(Q(1, 1, 0), near[0].closest);
            Assert.Equal(new Vector3d(0, 0, -3), near[1].distancevec);
        }

        /// <summary>
        /// Points are projected by dropping z and lifted back with z = x + y, which matches the
        /// three points used below.
        /// </summary>
        sealed class DropZ : IProjection<I2DCoordinate, I3DCoordinate>
        {
            public I2DCoordinate Corresponding2DPoint(I3DCoordinate p) => P(p.X, p.Y);
            public I3DCoordinate Corresponding3DPoint(I2DCoordinate p) => Q(p.X, p.Y, p.X + p.Y);
        }

        [Fact]
        public void PlanarTrianglesMapToSpaceAndHoldProjectedPoints()
        {
            var triangulation = new DelauneyTriangulation(new[] { Q(0, 0, 0), Q(2, 0, 2), Q(0, 2, 2) }, new DropZ());
            ITriangle t = triangulation.to3D(new Triangle2DRecord(new(0, 0), new(2, 0), new(0, 2)));
            Same(Q(2, 0, 2), t.Vertex2);
            Same(Q(0, 2, 2), t.Vertex3);
            Assert.True(new ProjectionClosures.TriangleContainsPointTest<ITriangle>(triangulation, P(1, 1)).Invoke(t));
            // (1.5,1) is outside, because 1.5 + 1 > 2.
            Assert.False(new ProjectionClosures.TriangleContainsPointTest<ITriangle>(triangulation, P(1.5, 1)).Invoke(t));
            // The 2D vertex (5,5) is not one of the projected input points, so it cannot be looked
            // up.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => triangulation.to3D(new Triangle2DRecord(new(0, 0), new(2, 0), new(5, 5))));
        }

        /// <summary>
        /// The equilateral triangle gives 60°. For (0,3) the smallest angle is at (0,3): atan(1/3)
        /// ≈ 18.43°.
        /// </summary>
        [Theory]
        [InlineData(0.5, 0.8660254037844386, 60)]
        [InlineData(0, 3, 18.43494882292201)]
        public void TriangleCentreAndSmallestAngle(double x3, double y3, double degrees)
        {
            var t = new Triangle(Q(0, 0, 0), Q(1, 0, 0), Q(x3, y3, 0));
            Near(degrees * Math.PI / 180, Triangles.minimumAngle(Triangles.fromITriangle(t)).InRadians);
            // The centre is the mean of the three vertices.
            Same(Q((1 + x3) / 3, y3 / 3, 0), Triangles.centrepoint(t));
        }
    }
}
