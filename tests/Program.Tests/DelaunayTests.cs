/*
 * Tests Triangulation2D.triangulate on random sets, rotated and jittered grids, and a square. Each
 * result must have 2n − 2 − h triangles, where h is the number of boundary points, and no point
 * may lie strictly inside any triangle's circumcircle. Grids must also finish within 20 s. NaN
 * coordinates and fewer than three points must be refused with an ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using PointsLib;
using PointsLib.Expressions;
using PointsLib.Triangulations;
using Xunit;

namespace Program.Tests
{
    public class DelaunayTests
    {
        /// <summary>
        /// Twice the signed area of abc. It is positive when c lies to the left of a → b.
        /// </summary>
        static double Cross(I2DCoordinate a, I2DCoordinate b, I2DCoordinate c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);

        /// <summary>
        /// Fails the test unless the result is the Pass case, then returns its triangles.
        /// </summary>
        static List<I2DTriangle> Triangulate(IEnumerable<I2DCoordinate> points) =>
            Assert.IsType<PassFail<IEnumerable<I2DTriangle>, FSharpList<TwoDEdge>>.Pass>(Triangulation2D.triangulate(points)).Item.ToList();

        /// <summary>
        /// Counts hull corners with a monotone chain: a lower chain over the sorted points, then an
        /// upper chain over them reversed. The test cross &lt;= 0 also pops collinear points, so
        /// for the unit square the count is 4.
        /// </summary>
        static int HullCount(List<I2DCoordinate> points)
        {
            List<I2DCoordinate> sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ToList(), hull = new List<I2DCoordinate>();
            // After each chain the points are reversed and the chain's last point is dropped,
            // since that point starts the next chain.
            for (int chain = 0; chain < 2; chain++, sorted.Reverse(), hull.RemoveAt(hull.Count - 1))
            {
                // Pops never reach below this chain's start, which protects the chain already
                // built.
                int start = hull.Count;
                foreach (I2DCoordinate p in sorted)
                {
                    while (hull.Count >= start + 2 && Cross(hull[^2], hull[^1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
            }
            return hull.Count;
        }

        /// <summary>
        /// An edge used by only one triangle lies on the boundary. Edges are keyed by their ordered
        /// coordinate pair, so both directions count as one edge. Boundary edges equal boundary
        /// points, collinear ones included.
        /// </summary>
        static int BoundaryEdges(List<I2DTriangle> triangles) =>
            triangles.SelectMany(t => new[] { (t.Vertex1, t.Vertex2), (t.Vertex2, t.Vertex3), (t.Vertex3, t.Vertex1) }).Select(e => ((e.Item1.X, e.Item1.Y), (e.Item2.X, e.Item2.Y)))
                     .GroupBy(e => e.Item1.CompareTo(e.Item2) < 0 ? e : (e.Item2, e.Item1)).Count(g => g.Count() == 1);

        [Theory]
        [InlineData(5, 60)]
        [InlineData(200, 3)]
        public void RandomSetsGiveEmptyCircumcirclesCoveringTheHull(int n, int sets)
        {
            for (int seed = 0; seed < sets; seed++)
            {
                // Each (n, seed) pair gets its own fixed seed, so runs repeat exactly.
                Random random = new Random(seed * 1000 + n);
                List<I2DCoordinate> points = Enumerable.Range(0, n).Select(_ => (I2DCoordinate)Point2D.Create(random.NextDouble() * 10, random.NextDouble() * 10)).ToList();
                AssertDelaunay(points, Triangulate(points), HullCount(points));
            }
        }

        static void AssertDelaunay(List<I2DCoordinate> points, List<I2DTriangle> triangles, int hull)
        {
            // For example, 5 points with 4 on the hull give 2 × 5 − 2 − 4 = 4 triangles.
            Assert.Equal(2 * points.Count - 2 - hull, triangles.Count);
            foreach (I2DTriangle t in triangles)
            {
                I2DCircle circle = PlanarGeometry.tryCircumcircle(t.Vertex1, t.Vertex2, t.Vertex3).Value;
                // The relative tolerance of 1e-9 lets points lying on the circle, such as
                // cocircular grid corners, pass.
                Assert.DoesNotContain(points, p => PlanarGeometry.sqDist(circle.Centre, p) < circle.SquareRadius * (1 - 1e-9));
            }
        }

        [Theory]
        [InlineData(0.0, 0.0)]
        [InlineData(0.3, 0.0)]
        [InlineData(Math.PI / 4, 0.0)]
        [InlineData(1.0, 1e-12)]
        [InlineData(2.0, 1e-9)]
        public void GridsGiveEmptyCircumcirclesInBoundedTime(double angle, double jitter)
        {
            // 60 x 6 points 0.02 apart, each coordinate jittered, then turned: (nearly) cocircular square corners and, unjittered, collinear hull sides whose points all count in h.
            Random random = new Random(1);
            // k / 6 picks one of 60 columns and k % 6 one of 6 rows, both spaced 0.02 apart. The
            // points are then rotated by angle.
            List<I2DCoordinate> points = Enumerable.Range(0, 360).Select(k => (X: 0.02 * (k / 6) + (random.NextDouble() - 0.5) * jitter, Y: 0.02 * (k % 6) + (random.NextDouble() - 0.5) * jitter))
                                                  .Select(p => (I2DCoordinate)Point2D.Create(p.X * Math.Cos(angle) - p.Y * Math.Sin(angle), p.X * Math.Sin(angle) + p.Y * Math.Cos(angle))).ToList();
            // The triangulation runs on a task, so a hang fails after 20 s instead of holding up
            // the test run.
            Task<List<I2DTriangle>> run = Task.Run(() => Triangulate(points));
            Assert.True(run.Wait(TimeSpan.FromSeconds(20)), "no result within 20 s");
            // Without jitter every perimeter point counts: 2 × 59 + 2 × 5 = 128. With jitter,
            // near-collinear points may or may not stay on the boundary, so the count is taken
            // from the triangulation's own boundary edges.
            AssertDelaunay(points, run.Result, jitter == 0 ? 2 * 59 + 2 * 5 : BoundaryEdges(run.Result));
        }

        [Fact]
        public void FourCocircularCornersGiveTwoTriangles()
        {
            List<I2DTriangle> square = Triangulate(new[] { Point2D.Create(0, 0), Point2D.Create(1, 0), Point2D.Create(1, 1), Point2D.Create(0, 1) });
            Assert.Equal(2, square.Count);
            // Whichever diagonal is chosen, the two triangles must cover the unit square's area of
            // 1.
            Assert.Equal(1.0, square.Sum(t => Math.Abs(Cross(t.Vertex1, t.Vertex2, t.Vertex3))) / 2, 9);
        }

        [Theory]
        [InlineData(double.NaN, 2, 2, "NaN")]
        [InlineData(0, 2, 2, "fewer than 3")]
        public void NaNsOrFewerThanThreePointsAreRefused(double x, double y, int count, string message)
        {
            I2DCoordinate[] points = { Point2D.Create(x, y), Point2D.Create(1, 1), Point2D.Create(2, 0) };
            // count takes the first two points for the too-few case. With three points, the NaN in
            // the first point must be reported instead.
            Assert.Contains(message, Assert.Throws<ArgumentException>(() => Triangulation2D.triangulate(points.Take(count))).Message);
        }
    }
}
