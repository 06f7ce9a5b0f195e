using System;
using System.Drawing;
using System.IO;
using System.Linq;
using MathsLib;
using MathsLib.Geometry;
using Microsoft.FSharp.Core;
using PointsLib;
using PointsLib.Closures;
using PointsLib.DataStructures;
using PointsLib.Filtering;
using PointsLib.Maths;
using PointsLib.Triangulations;
using PointsLib.Units;
using Xunit;

namespace Program.Tests
{
    public class PointsLibFoundationTests
    {
        static I3DCoordinate P(double x, double y, double z) => CoordinateFactory3D.createCartesian(x, y, z);

        static void Near(I3DCoordinate e, I3DCoordinate a)
        {
            Assert.Equal(e.X, a.X, 9);
            Assert.Equal(e.Y, a.Y, 9);
            Assert.Equal(e.Z, a.Z, 9);
        }

        [Fact]
        public void DistanceConvertsBetweenUnitsAndComparesWithinAUnit()
        {
            Assert.Equal(1200.0, Distance.FromMetres(1.2).InMillimetres.UnitValue, 9);
            Assert.Equal(Distance.FromMetres(2.5), Distance.FromMillimetres(2500).InMetres);
            Assert.Equal("mm", ((IDimensionalUnit)Distance.FromMillimetres(1)).UnitSymbol);
            // Equality checks the unit too, so 1 m and 1000 mm are not equal.
            Assert.NotEqual(Distance.FromMetres(1), Distance.FromMillimetres(1000));
            Assert.True(Distance.FromMetres(1).CompareTo(Distance.FromMetres(2)) < 0);
            // The object overload does not convert units: 5 m ranks below 1 mm.
            Assert.True(Distance.FromMetres(5).CompareTo((object)Distance.FromMillimetres(1)) < 0);
        }

        [Fact]
        public void SelectionFindsRanksAndSamplingDrawsDistinctItems()
        {
            var less = FuncConvert.FromFunc<int, int, bool>((x, y) => x < y);
            int[] data = { 5, 1, 4, 1, 3, 9, 2, 6 };
            int[] sorted = data.OrderBy(x => x).ToArray();
            // The results must be the same on every repeat.
            for (int repeat = 0; repeat < 20; repeat++)
            {
                for (int n = 0; n < data.Length; n++)
                    Assert.Equal(sorted[n], ArrayCustom.nthElement(less, n, data));
                // With 8 items, the 0.25 fractionile is rank 2, and 1.0 gives the maximum.
                Assert.Equal(sorted[2], ArrayCustom.fractionile(less, 0.25, data));
                Assert.Equal(9, ArrayCustom.fractionile(less, 1.0, data));
                Assert.Equal(new[] { 1, 1, 2 }, ArrayCustom.leastNElements(less, 3, data).OrderBy(x => x));
            }
            // n must be below the length: rank 8 of 8 items throws.
            Assert.Throws<InvalidOperationException>(() => ArrayCustom.nthElement(less, 8, data));
            Assert.Throws<ArgumentException>(() => ArrayCustom.fractionile(less, 0.5, new int[0]));

            var items = Enumerable.Range(0, 50).ToArray();
            foreach (var sample in new[] { SampleExtensions.Sample(items, 7), SampleExtensions.Sample(items, 7, new MailBoxRandom()) })
            {
                var s = sample.ToArray();
                Assert.Equal(7, s.Distinct().Count());
                Assert.All(s, x => Assert.Contains(x, items));
            }
            // Asking for more items than exist returns all of them, in their original order.
            Assert.Equal(items, SampleExtensions.Sample(items, 60, new Random()));
        }

        [Fact]
        public void CuboidsContainIntersectMeasureAndRejectOtherDimensions()
        {
            // The box is [0,2] × [1,4], and bounds are closed, so x = 2 is contained.
            var box = new NDimensionalCuboid(new[] { new Interval(0, 2), new Interval(1, 4) });
            var other = new NDimensionalCuboid(new[] { new Interval(1, 5), new Interval(0, 2) });
            Assert.True(NDimensionalCuboids.contains(box, new VectorNd(new[] { 2.0, 1.0 })));
            Assert.False(NDimensionalCuboids.contains(box, new VectorNd(new[] { 2.5, 1.0 })));
            Assert.Equal(new NDimensionalCuboid(new[] { new Interval(1, 2), new Interval(1, 2) }), NDimensionalCuboids.intersect(box, other));
            // 2 × 3 = 6. The boxed union is [0,5] × [0,4], which gives 20.
            Assert.Equal(6.0, NDimensionalCuboids.volume(box));
            Assert.Equal(20.0, NDimensionalCuboids.volume(NDimensionalCuboids.boxedUnion(box, other)));
            // Boxes that do not overlap have an intersection of volume 0.
            Assert.Equal(0.0, NDimensionalCuboids.volume(NDimensionalCuboids.intersect(box, new NDimensionalCuboid(new[] { new Interval(3, 4), new Interval(0, 9) }))));
            // (3,-2) lies 1 beyond x = 2 and 3 below y = 1, so the distance is 4.
            Assert.Equal(4.0, NDimensionalCuboids.manhattenDistance(box, new VectorNd(new[] { 3.0, -2.0 })));
            var e = Assert.Throws<ArgumentException>(() => NDimensionalCuboids.contains(box, new VectorNd(new[] { 1.0 })));
            Assert.Equal("vec", e.ParamName);
            Assert.Throws<ArgumentException>(() => NDimensionalCuboids.intersect(box, new NDimensionalCuboid(new Interval[0])));
        }

        /// <summary>
        /// Filters.CreateFromString finds this type by name and calls its static CreateFromString
        /// with the text after the second '#'.
        /// </summary>
        public sealed class ThresholdFilter : IPointFilter<Point3D>
        {
            public FilterSelection Side;
            public string Rest;

            public static IPointFilter<Point3D> CreateFromString(string text)
            {
                // The cast throws if the text does not parse.
                var r = (FParsec.CharParsers.ParserResult<FilterSelection, Unit>.Success)FParsec.CharParsers.run(FilterParsing.parseFilterSelection, text);
                return new ThresholdFilter { Side = r.Item1, Rest = text };
            }
        }

        [Fact]
        public void FilterTextNamesTheFilterTypeAndItsArguments()
        {
            var f = Assert.IsType<ThresholdFilter>(Filters.CreateFromString<Point3D>("#" + typeof(ThresholdFilter).AssemblyQualifiedName + "#Below 2.5"));
            // Filter selection cases are single shared instances, so reference equality holds.
            Assert.Same(FilterSelection.Below, f.Side);
            Assert.Equal("Below 2.5", f.Rest);
            Assert.Equal("Below", FilterParsing.createFilterSelectionString(f.Side));
            Assert.True(FSharpFunc<double, double>.InvokeFast(Filtering.filterOperator<double>(f.Side), 1.0, 2.5));
            Assert.False(FSharpFunc<double, double>.InvokeFast(Filtering.filterOperator<double>(FilterSelection.Above), 1.0, 2.5));
            Assert.Equal(LocalisationLib.Filtering.THRESHOLD_GREATER_THAN, Filtering.filterSelectionDisplayString(FilterSelection.Above));
            // StandardDev has no comparison operator.
            Assert.Throws<MatchFailureException>(() => Filtering.filterOperator<double>(FilterSelection.StandardDev));
        }

        /// <summary>
        /// Refused in turn: no leading '#', an unknown type, and a type that is not a filter.
        /// </summary>
        [Theory]
        [InlineData("System.String#x")]
        [InlineData("#No.Such.Type#x")]
        [InlineData("#System.String#x")]
        public void FilterTextThatNamesNoFilterIsRefused(string text)
        {
            Assert.Throws<ArgumentException>(() => Filters.CreateFromString<Point3D>(text));
        }

        [Fact]
        public void MailboxDictionaryAnswersWhatWasSet()
        {
            var box = new DictionaryMailBox<string, int>();
            box.SetValue("a", 1);
            box.SetValue("a", 2);
            Assert.Equal(2, box.AskValue("a").Value);
            // A key that was never set gives null.
            Assert.Null(box.AskValue("b"));
            box.Die();
        }

        sealed class Tri : IColourableTriangle
        {
            public I3DCoordinate Vertex1 { get; init; }
            public I3DCoordinate Vertex2 { get; init; }
            public I3DCoordinate Vertex3 { get; init; }
            public Color Colour { get; init; }
        }

        [Fact]
        public void ObjAndMtlFilesShareVerticesAndGroupFacesByColour()
        {
            var a = P(0, 0, 0);
            // The third face uses FromArgb(255,0,0), which does not compare equal to the named
            // Color.Red, yet it shares mtl_0. Materials are therefore grouped by colour values.
            var mesh = new[]
            {
                new Tri { Vertex1 = a, Vertex2 = P(1, 0, 0), Vertex3 = P(0, 1, 0), Colour = Color.Red },
                new Tri { Vertex1 = P(1, 0, 0), Vertex2 = P(1, 1, 0), Vertex3 = P(0, 1, 0), Colour = Color.FromArgb(0, 0, 255) },
                new Tri { Vertex1 = P(0, 1, 0), Vertex2 = P(1, 1, 0), Vertex3 = P(0, 2, 0), Colour = Color.FromArgb(255, 0, 0) },
            };
            string path = Path.Combine(Path.GetTempPath(), "p2mesh" + Guid.NewGuid().ToString("N"));
            objOutput.makeOBJandMTL<Tri[], Tri>(path, mesh);
            var obj = File.ReadAllLines(path + ".obj").Where(l => l.Trim().Length > 0).ToArray();
            var mtl = File.ReadAllLines(path + ".mtl");
            File.Delete(path + ".obj");
            File.Delete(path + ".mtl");
            Assert.Equal("mtllib " + Path.GetFileName(path) + ".mtl", obj[0]);
            // The five distinct vertices are written once each and shared by index.
            Assert.Equal(5, obj.Count(l => l.StartsWith("v ")));
            Assert.Equal("v 1.000000 1.000000 0.000000", obj[4]);
            // Face indices start at 1, and faces are listed per material, so the red third face
            // comes before the blue one.
            Assert.Equal(new[] { "usemtl mtl_0", "f 1 2 3", "f 3 4 5", "usemtl mtl_1", "f 2 4 3" }, obj.Skip(6));
            // The colour is written to both Kd and Ks as fractions with six decimals.
            Assert.Equal(new[] { "newmtl mtl_0", "Kd 1.000000 0.000000 0.000000", "Ks 1.000000 0.000000 0.000000", "illum 0", "newmtl mtl_1" }, mtl.Take(5));
        }

        [Fact]
        public void TransformsFittedFromCorrespondencesReproduceTheTargets()
        {
            var sources = new[] { P(0, 0, 0), P(1, 0, 0), P(0, 2, 0), P(0, 0, 3), P(1, 1, 1) };
            var similarity = RigidTimesScalingFunctions.BuildRigidTimesScaling(P(5, -1, 2), new Vector3d(0, 2, 0), new Vector3d(-4, 0, 4));
            var cors = sources.Select(s => Tuple.Create(s, RigidTimesScalingFunctions.RigidApplyFunc.Instance.Invoke(similarity, s))).ToArray();
            var fitted = RigidTimesScalingFunctions.RigidFromCorrespondencesFunc.Instance.Invoke(cors);
            // The fitted scale factor must match the one built in: √32 / 2 = 2√2.
            Assert.Equal(Math.Sqrt(32) / 2, fitted.scaleFactor, 9);
            foreach (var c in cors)
                Near(c.Item2, fitted.Apply(c.Item1));
            Near(P(5, -1, 2), similarity.Apply(P(0, 0, 0)));
            Near(P(5, -1 + Math.Sqrt(8), 2), similarity.Apply(P(1, 0, 0)));

            // This is a quarter turn taking X to Y and Y to -X, then a shift of (1,2,3). So
            // (1,0,0) becomes (0,1,0) + (1,2,3) = (1,3,3).
            var turn = new RigidTransform(Quaternion.FromVectors(Vector3d.Xhat, Vector3d.Yhat, Vector3d.Yhat, -Vector3d.Xhat), new Vector3d(1, 2, 3));
            var rigid = RigidTransformFunctions.FromCorrespondencesFunc.Instance.Invoke(sources.Select(s => Tuple.Create(s, turn.Apply(s))));
            Near(P(1, 3, 3), rigid.Apply(P(1, 0, 0)));
            // The translation is applied first: (2,0,0) turns to (0,2,0), then shifts to (1,4,3).
            var twice = RigidTransformFunctions.ComposeTransformFunc.Instance.Invoke(rigid, RigidTransformFunctions.FromTranslationFunc.Instance.Invoke(new Vector3d(1, 0, 0)));
            Near(P(1, 4, 3), twice.Apply(P(1, 0, 0)));
            // Packing into a vector and unpacking again must give the same transform.
            Near(P(1, 4, 3), RigidTransform.FromVectorN(RigidTransform.ToVectorN(twice)).Apply(P(1, 0, 0)));

            // The targets are a quarter turn about Z with scale 2: (1,1,3) goes to (-2,2,6).
            var scaled = ScaleAndRotateFunctions.FromCorrespondencesFunc.Instance.Invoke(sources.Select(s => Tuple.Create(s, P(-2 * s.Y, 2 * s.X, 2 * s.Z))));
            Near(P(-2, 2, 6), scaled.Apply(P(1, 1, 3)));
        }

        [Fact]
        public void PriorityQueuePopsHighestPriorityFirstAndDrainsLowestFirst()
        {
            var q = PriorityQ<string>.Empty;
            foreach (var (v, p) in new[] { ("c", 3.0), ("a", 1.0), ("e", 5.0), ("b", 2.0), ("d", 4.0) })
                q.Add(Tuple.Create(v, p));
            Assert.Equal("e", q.Peek().Value);
            q.Pop();
            Assert.Equal(4.0, q.TopPriority().Value);
            // Popping takes the highest priority, while Drain returns what is left lowest first.
            Assert.Equal(new[] { "a", "b", "c", "d" }, q.Drain());
            Assert.Equal(0, q.Count());
            Assert.Null(q.Peek());
            // Popping an empty queue throws exactly Exception, not a subtype.
            Assert.Throws<Exception>(() => q.Pop());
        }

        [Theory]
        [InlineData(3, new[] { 1.0, 2.0, 3.0 })]
        [InlineData(0, new double[0])]
        public void SmallestNKeepsTheNLeastSizes(int n, double[] expected)
        {
            var box = SmallestNImperative<double>.Create(FuncConvert.FromFunc<double, double>(Math.Abs), n);
            foreach (var x in new[] { 7.0, 3.0, 9.0, 1.0, 2.0, 8.0 })
                SmallestNImperative<double>.ConditionalAdd(box, x);
            // The cutoff is the largest size kept, here 3; with n = 0 it is negative infinity and
            // nothing is kept.
            Assert.Equal(n > 0 ? 3.0 : double.NegativeInfinity, box.EntryCutoff());
            Assert.Equal(expected, box.Drain());
        }
    }
}
