/*
 * Compares the spatial search structures in PointsLib against brute-force answers over one fixed
 * random cloud. Brute returns the k nearest cloud points strictly within a range, nearest first,
 * and is the reference for the octree, the KD forest, KDTree and KDSpatialTree. Each test also
 * covers edge cases: empty inputs, zero or negative counts, points on split planes and repeated
 * points. The last test runs change detection on a tilted wall shifted along its normal and checks
 * the measured thickness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathsLib;
using MathsLib.Geometry;
using Microsoft.FSharp.Core;
using PointsLib;
using PointsLib.DataStructures;
using PointsLib.DataStructures.FSharpOctree;
using PointsLib.Monitoring;
using PointsLib.Monitoring.Technical;
using Xunit;

namespace Program.Tests
{
    public class SpatialSearchTests
    {
        /// <summary>
        /// Fixed seeds make the 300-point cloud, inside the cube from 0 to 10 on each axis, the
        /// same on every run.
        /// </summary>
        static readonly Point3D[] Cloud = RandomPoints(300, 1);
        /// <summary>
        /// Six random queries plus two special ones: an exact cloud point, at distance 0, which a
        /// strict range still includes, and a point outside the cube, where the range searches find
        /// nothing.
        /// </summary>
        static readonly Point3D[] Queries = RandomPoints(6, 2).Append(Cloud[7]).Append(new Point3D(new Vector3d(30, -5, 2))).ToArray();

        static Point3D[] RandomPoints(int n, int seed)
        {
            var r = new Random(seed);
            return Enumerable.Range(0, n).Select(_ => new Point3D(new Vector3d(r.NextDouble() * 10, r.NextDouble() * 10, r.NextDouble() * 10))).ToArray();
        }

        static VectorNd V(I3DCoordinate p) => new VectorNd(new[] { p.X, p.Y, p.Z });

        static double D(I3DCoordinate a, I3DCoordinate b) => CoordinateExtensionsFSharp.DistanceToPoint(a, b);

        /// <summary>The k nearest points strictly within range, nearest first, by brute force.</summary>
        static Point3D[] Brute(I3DCoordinate q, int k, double range = double.PositiveInfinity) =>
            Cloud.Where(p => D(q, p) < range).OrderBy(p => D(q, p)).Take(k).ToArray();

        /// <summary>
        /// Builds a forest that reads coordinates through V.
        /// </summary>
        static KDForest<Point3D> Forest(IEnumerable<Point3D> points) =>
            new KDForest<Point3D>(FuncConvert.FromFunc<Point3D, VectorNd>(V), 3, 4, points);

        /// <summary>
        /// Cuboid bounds are measured with manhattenDistance and points by squared Euclidean
        /// distance; leaves limits how many leaves the search visits.
        /// </summary>
        static IEnumerable<Point3D> ApproximateNN(KDForest<Point3D> forest, int leaves, int k, Point3D q) =>
            KDForests.approximateNN(FuncConvert.FromFunc<NDimensionalCuboid, VectorNd, double>(NDimensionalCuboids.manhattenDistance),
                FuncConvert.FromFunc<VectorNd, VectorNd, double>((a, b) => (a - b).SqMagnitude), leaves, forest, k, q);

        [Fact]
        public void OctreeFindsTheKNearestWithinRange()
        {
            var tree = OctreeNode<Point3D>.Create(Cloud.AsI3DPointSet());
            foreach (var q in Queries)
            {
                // Equal compares in order, so the tree must also return the nearest point first.
                Assert.Equal(Brute(q, 12, 3.0), tree.FindKNearestNeighboursWithinRange(q, 12, 3.0));
                Assert.Equal(Brute(q, 40, 1.5), tree.FindKNearestNeighboursWithinRange(q, 40, 1.5));
            }
            Assert.Empty(OctreeNode<Point3D>.Create(new Point3D[0].AsI3DPointSet()).FindKNearestNeighboursWithinRange(Queries[0], 3, 5.0));

            // Points on the root's centre planes fill a leaf that splits, and one point repeats more
            // often than a leaf holds.
            var onPlanes = Enumerable.Range(0, 20).Select(i => new Point3D(new Vector3d(5, 5 + i * 0.1, 5 + i * 0.05)))
                .Concat(Enumerable.Repeat(new Point3D(new Vector3d(2, 2, 2)), 20)).Append(new Point3D(new Vector3d(0, 0, 0))).Append(new Point3D(new Vector3d(10, 10, 10))).ToArray();
            var planeTree = OctreeNode<Point3D>.Create(onPlanes.AsI3DPointSet());
            // Neighbouring plane points lie about 0.112 apart, so from the first one the five
            // nearest lie at 0, 0.112, 0.224, 0.335 and 0.447, all inside 0.5.
            Assert.Equal(onPlanes.Take(5), planeTree.FindKNearestNeighboursWithinRange(onPlanes[0], 5, 0.5));
            // onPlanes[20] is (2, 2, 2); its twenty copies lie at distance 0, and the nearest
            // other point, (0, 0, 0), lies about 3.46 away, so 20 results come back even though 30
            // were asked for.
            Assert.Equal(20, planeTree.FindKNearestNeighboursWithinRange(onPlanes[20], 30, 1.0).Count());

            // The depth-based insert takes a point on a node's centre planes into the upper child.
            var root = new OctreeNode<Point3D>(new Point3D(new Vector3d(0, 0, 0)), new Size(8, 8, 8), null, NodeType<Point3D>.NewTree(new TreeNode<Point3D>(new FSharpOption<OctreeNode<Point3D>>[8])), null);
            Octree.insertElement(new Point3D(new Vector3d(0, 0, 0)), 1.0, root);
            Assert.Single(Octree.containedPoints(root));

            // Bounds records differing only in x are not equal, and a lower xMin sorts first.
            MinMax low = new MinMax(0, 2, 0, 1, 0, 1), high = new MinMax(1, 1, 0, 1, 0, 1);
            Assert.False(PointsLib.Closures.OctreeFunctions.MinMaxEquals(low, high, null));
            Assert.Equal(-1, PointsLib.Closures.OctreeFunctions.CompareMinMaxWithComparer(System.Collections.Comparer.Default, low, high, -1, null));
        }

        [Fact]
        public void KDForestWithAFullLeafBudgetFindsTheExactNearest()
        {
            var forest = Forest(Cloud);
            foreach (var q in Queries)
            {
                // With a budget of one leaf per cloud point the search is exhaustive, so the
                // result must equal brute force.
                Assert.Equal(Brute(q, 5), ApproximateNN(forest, Cloud.Length, 5, q));
            }
            // A budget of one leaf still offers every node on the way down to it.
            Assert.Equal(new[] { Cloud[0] }, ApproximateNN(Forest(Cloud.Take(1)), 1, 1, Queries[0]));
            Assert.Empty(ApproximateNN(Forest(new Point3D[0]), 10, 3, Queries[0]));
            // ToList forces the lazy sequence; a negative k throws only once it is enumerated.
            Assert.Throws<ArgumentException>(() => ApproximateNN(forest, 10, -1, Queries[0]).ToList());
        }

        [Fact]
        public void KDTreeFindsThePointsWithinARadiusAndTheNearest()
        {
            var tree = KDTree.Create(Cloud);
            foreach (var q in Queries)
            {
                // Sets are compared because WithinRadius gives no order, and k = 300 covers the
                // whole cloud, so no cap applies.
                Assert.Equal(Brute(q, 300, 2.0).ToHashSet(), tree.WithinRadius(V(q), 2.0).ToHashSet());
                Assert.Equal(Brute(q, 4), tree.Nearest(V(q), 4));
            }
            // Asking for zero neighbours gives an empty result.
            Assert.Empty(tree.Nearest(V(Queries[0]), 0));
        }

        [Fact]
        public void KDSpatialTreeSearchesAgreeWithBruteForce()
        {
            var tree = new KDSpatialTree<Point3D>(Cloud);
            foreach (var q in Queries)
            {
                Assert.Equal(Brute(q, 1)[0], tree.Nearest(q).Value);
                Assert.Equal(Brute(q, 300, 1.8).ToHashSet(), tree.WithinRadius(q, 1.8).ToHashSet());
                // Both sides are null when no point lies within 1.0, as for the query outside the
                // cube.
                Assert.Equal(Brute(q, 1, 1.0).FirstOrDefault(), tree.NearestWithinRadius(q, 1.0)?.Value);
                Assert.Equal(Brute(q, 7), tree.NearestN(q, 7));
                Assert.Equal(Brute(q, 7, 1.2), tree.NearestNWithinRadius(q, 7, 1.2));
            }
            // An empty tree returns null for Nearest rather than throwing.
            Assert.Null(new KDSpatialTree<Point3D>(new Point3D[0]).Nearest(Queries[0]));
        }

        [Fact]
        public void ChangeDetectionMeasuresTheOffsetOfAShiftedSurface()
        {
            // Builds a monitored point at a position with zero in all other fields.
            MonitoredPoint At(double x, double y, double z) => new MonitoredPoint(x, y, z, 0, 0, 0, 0);
            // A tilted wall, and the same wall moved 0.25 along its normal towards the scanner.
            var wall = (from i in Enumerable.Range(0, 15) from j in Enumerable.Range(0, 15) select At(i * 0.5, j * 0.5, 6.0 + 0.1 * i)).ToArray();
            var n = new Vector3d(-0.2, 0, 1).Normalised * 0.25;
            // Each wall point is shifted by the 0.25-long normal n, and one point far from the
            // wall, at (40, 40, 5.75), is appended.
            var sprayed = wall.Select(p => At(p.X - n.X, p.Y - n.Y, p.Z - n.Z)).Append(At(40, 40, 5.75)).ToArray();
            var detection = new SpatialTreeChangeDetection(1.2, FuncConvert.FromFunc<Tuple<IMonitorable, Vector3d>, IDisplacedPoint>(t => new DisplacedPoint(t.Item1, t.Item2)));

            var changes = detection.DetectChanges(new KDSpatialTree<MonitoredPoint>(wall), sprayed);

            // Every point but the isolated one (no neighbours on the wall) is measured.
            Assert.Equal(sprayed.Length - 1, changes.Count);
            // Every measured thickness must equal the shift length of 0.25 to nine decimal places.
            Assert.All(changes, c => Assert.Equal(0.25, c.Item2.GetThickness(), 9));
        }
    }
}
