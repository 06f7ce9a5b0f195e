/*
 * Tests georeferencing an align scan onto surveyed control points through a ShotcreteProject kept
 * in a temporary folder. Most tests build a project with a system offset and a control file, write
 * a synthetic scan of bright target patches plus a dim row of wall points, import it and select it
 * as the align scan, then call GeoreferenceAlignScan with s_Options. Survey produces the control
 * coordinates from the same offset and motion, so a correct alignment reproduces them to within
 * 1e-3. The other tests apply the latest matrices to further scans and change maps, and check
 * failures for too few matches, a missing control file and cancellation. The last test checks the
 * intensity band and minimum size that target detection uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MathsLib;
using PointsLib;
using PointsLib.Images.ImageProcessing;
using PointsLib.Maths;
using PointsLib.Monitoring;
using Shotcrete;
using Shotcrete.DTO;
using Shotcrete.Localisation;
using Xunit;

namespace Program.Tests
{
    public class AlignTests : IDisposable
    {
        /// <summary>
        /// Target patches are written at intensity 250, inside the 200 to 255 band, and each has 25
        /// points, above the 20-point minimum. Wall points at intensity 40 fall below the band.
        /// </summary>
        private static readonly TargetDetectionOptions s_Options = new TargetDetectionOptions { LowerIntensityThreshold = 200, UpperIntensityThreshold = 255, MinimumNumberOfPixelsPerTarget = 20 };

        // The system offset (a quarter turn about Z and a shift) and the rigid motion onto the survey.
        private static readonly double[,] s_Offset = { { 0, -1, 0, 0.1 }, { 1, 0, 0, 0.2 }, { 0, 0, 1, -0.3 }, { 0, 0, 0, 1 } };
        /// <summary>
        /// The raw quaternion components have a squared norm of 1.05, so Versor() is applied to
        /// them. The shift places survey coordinates near (1000, 2000, 50).
        /// </summary>
        private static readonly RigidTransform s_Motion = new RigidTransform(new Quaternion(Math.Cos(0.3), 0.2, 0.1, Math.Sin(0.3)).Versor(), new Vector3d(1000, 2000, 50));

        /// <summary>
        /// Target centres in the scanner's own frame. The control file gets them only after they
        /// pass through Survey.
        /// </summary>
        private static readonly Vector3d[] s_Targets = { new Vector3d(5, 0, 1), new Vector3d(0, 6, 1.5), new Vector3d(-4, -3, 2), new Vector3d(3, -5, 0.5) };

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string m_Dir = Directory.CreateTempSubdirectory("align").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// Maps a scanner-local point to survey coordinates: first the 4 x 4 offset, then the rigid
        /// motion. For example, local (1, 0, 0) becomes (0.1, 1.2, -0.3) after the offset, and
        /// s_Motion then moves that point.
        /// </summary>
        private static Vector3d Survey(Vector3d local)
        {
            // The fourth component of 1 makes the offset's last column act as a translation.
            var offset = new RealMatrix(s_Offset) * new VectorNd(new[] { local.X, local.Y, local.Z, 1 });
            return s_Motion.Apply(new Point3D(new Vector3d(offset[0], offset[1], offset[2]))).AsVector3d();
        }

        /// <summary>A bright 5 x 5 patch, 1 cm apart, centred on the centre.</summary>
        private static IEnumerable<MonitoredPoint> Patch(Vector3d c, double intensity, int side = 5) =>
            from i in Enumerable.Range(0, side) from j in Enumerable.Range(0, side)
            select new MonitoredPoint(c.X + (i - (side - 1) / 2.0) * 0.01, c.Y, c.Z + (j - (side - 1) / 2.0) * 0.01, intensity, 0, 0, 0);

        private string Write(string name, IEnumerable<string> lines)
        {
            string path = Path.Combine(m_Dir, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>
        /// Each target becomes a 25-point patch at intensity 250. After the patches come 200 wall
        /// points along y = 10, x from 0 to 3.98, at intensity 40, so the wall never forms a
        /// target.
        /// </summary>
        private string WriteScan(string name, IEnumerable<Vector3d> targets)
        {
            var wall = Enumerable.Range(0, 200).Select(i => new MonitoredPoint(i * 0.02, 10, 0, 40, 0, 0, 0));
            // Each line holds seven numbers in round-trip ("R") format with the invariant culture,
            // so the scan reads back exactly whatever the machine's locale.
            return Write(name, targets.SelectMany(t => Patch(t, 250)).Concat(wall)
                .Select(p => string.Join(" ", new[] { p.X, p.Y, p.Z, p.Intensity, 0, 0, 0 }.Select(v => v.ToString("R", CultureInfo.InvariantCulture)))));
        }

        /// <summary>
        /// A project with the system offset and the control file: the four targets in another order,
        /// plus one the scan does not see.
        /// </summary>
        private ShotcreteProject CreateProject(bool withControl = true)
        {
            Assert.True(ShotcreteProject.CreateProject(m_Dir, "Align", "", out string message), message);
            Assert.True(ShotcreteProject.LoadProject(Path.Combine(m_Dir, "Align.smp"), out var project, out message), message);
            // Without control data the project has neither an offset nor a control file. The
            // no-control-file case relies on this.
            if (!withControl)
            {
                return project;
            }
            project.SetNewSystemOffsetMatrix(new RealMatrix(s_Offset), "offset.cal", 0);
            // The four targets are listed in the order 2, 0, 3, 1 and named after their index, so
            // matching cannot depend on file order. An extra point, "Unseen", lies in the survey
            // area but has no patch in any scan.
            var control = new[] { 2, 0, 3, 1 }.Select(i => (Name: "T" + i, Position: Survey(s_Targets[i])))
                .Append((Name: "Unseen", Position: new Vector3d(1010, 1990, 52)))
                .Select(t => new NamedPoint { Name = t.Name, X = t.Position.X, Y = t.Position.Y, Z = t.Position.Z }).ToList();
            Assert.True(project.SetNewTargetControlFile("control.csv", control, out message), message);
            return project;
        }

        /// <summary>
        /// Imports the written scan and makes it the project's align scan. GeoreferenceAlignScan
        /// and IsActiveAlignScan are then called on that scan.
        /// </summary>
        private ShotcreteScan Import(ShotcreteProject project, string name, IEnumerable<Vector3d> targets)
        {
            Assert.True(project.ImportScan(WriteScan(name, targets), true, out var scan, out string message), message);
            project.SelectAlignScan(scan);
            return scan;
        }

        /// <summary>
        /// The extra patch at (2, 2, 3) is a fifth bright reflector with no control point.
        /// Georeferencing must ignore it and still succeed.
        /// </summary>
        [Fact]
        public void AnAlignScanWithFourTargetsAndAStrayReflectorIsGeoreferencedOntoTheControlPoints()
        {
            var project = CreateProject();
            var scan = Import(project, "align.xyz", s_Targets.Append(new Vector3d(2, 2, 3)));
            Assert.True(project.CanProcessAlign);

            Assert.True(project.GeoreferenceAlignScan(scan, s_Options, out var result, out string reason, out _, CancellationToken.None), reason);
            // The project is saved and reloaded, so the assertions below check what persisted to
            // disk, not just what is in memory.
            project.Save();

            Assert.True(ShotcreteProject.LoadProject(project.ProjectPath, out var loaded, out reason), reason);
            Assert.True(loaded.GeoreferencingWasSuccessful);
            Assert.Equal(scan.UniqueID, loaded.Settings.Project.ActiveAlignScanUniqueID);
            // Matched targets come back in control-file order. Both the stray reflector and
            // "Unseen" are absent.
            Assert.Equal(new[] { "T2", "T0", "T3", "T1" }, loaded.LatestAlignResult.Targets.Select(t => t.Name));
            Assert.True(loaded.LatestAlignResult.Mrse < 1e-3);
            Assert.All(loaded.LatestAlignResult.Targets, t => Assert.True(t.Residual < 1e-3));
            // The out result is the very object the project stores as its latest align result.
            Assert.Same(result, project.LatestAlignResult);
        }

        [Fact]
        public void TheLatestMatrixMovesScansAndChangeMapsOntoTheSurveyUntilTheActiveAlignScanIsRemoved()
        {
            var project = CreateProject();
            var scan = Import(project, "align.xyz", s_Targets);
            var other = Import(project, "other.xyz", s_Targets);
            // Before any georeferencing there is no matrix, so applying one fails with this
            // specific error.
            Assert.False(project.ApplyLatestGeoreferenceMatrix(scan, out I3DPointSet<IMonitorable> points, out string error));
            Assert.Equal(ErrorStrings.NO_GEOREFERENCING_MATRIX, error);
            Assert.True(project.GeoreferenceAlignScan(scan, s_Options, out _, out error, out _, CancellationToken.None), error);

            // A one-point raw scan at (1, 2, 3) with intensity 90, imported with false rather than
            // true as in Import.
            Assert.True(project.ImportScan(Write("raw.xyz", new[] { "1 2 3 90 1 2 3" }), false, out var raw, out error), error);
            Assert.True(project.ApplyLatestGeoreferenceMatrix(raw, out points, out error), error);
            var moved = Assert.Single(points);
            // The point lands on Survey(1, 2, 3), so the stored matrix composes the system offset
            // with the fitted motion.
            Assert.Equal(0.0, (moved.AsVector3d() - Survey(new Vector3d(1, 2, 3))).Magnitude, 6);
            // Intensity is kept. R equals √14 ≈ 3.742, the length of (1, 2, 3) in the scan's own
            // frame.
            Assert.Equal((90.0, Math.Sqrt(14)), (moved.Intensity, moved.R));
            Assert.False(moved is IDisplacedPoint);

            // The assertions below expect this change-map line to give a point at (1, 0, 0) with a
            // thickness of 0.1 and a displacement of (0.1, 0, 0) in the scan frame.
            File.WriteAllText(Path.Combine(project.ProjectDirectory, "map.xyz"), "1 0 0 90 0 0 0 0.1 0.1 0 0");
            var map = new ShotcreteScan("map", "map.xyz");
            project.ChangeMaps.Add(map);
            Assert.True(project.ApplyLatestGeoreferenceMatrix(map, out IDisplacedPointSet<IDisplacedPoint> changes, out error), error);
            var change = Assert.Single(changes);
            Assert.Equal(0.1, change.GetThickness(), 9);
            // The expected displacement is the difference of two surveyed points, so the shift
            // cancels. The displacement is rotated by the matrix but not translated.
            Assert.Equal(0.0, (change.Displacement - (Survey(new Vector3d(1.1, 0, 0)) - Survey(new Vector3d(1, 0, 0)))).Magnitude, 9);

            Assert.True(project.IsActiveAlignScan(scan));
            Assert.False(project.IsActiveAlignScan(other));
            Assert.False(project.IsActiveAlignScan(null));
            // The align matrix applies to the whole align scan: 4 patches × 25 points + 200 wall
            // points = 300 points.
            Assert.True(project.ApplyLatestAlignMatrix(scan, out points, out error), error);
            Assert.Equal(s_Targets.Length * 25 + 200, points.Count);

            // Removing the active align scan clears both the success flag and the georeference
            // matrix, so the raw scan can no longer be moved.
            Assert.True(project.RemoveAlignScan(scan, out error), error);
            Assert.False(project.GeoreferencingWasSuccessful);
            Assert.False(project.ApplyLatestGeoreferenceMatrix(raw, out points, out error));
            Assert.Equal(ErrorStrings.NO_GEOREFERENCING_MATRIX, error);
        }

        /// <summary>
        /// The first run succeeds, and a second scan with only two real targets plus the stray
        /// reflector then fails. The failure must not discard the earlier result or change the
        /// active align scan.
        /// </summary>
        [Fact]
        public void TooFewMatchedTargetsFailWithAReasonAndKeepTheLastMatrix()
        {
            var project = CreateProject();
            var good = Import(project, "align.xyz", s_Targets);
            Assert.True(project.GeoreferenceAlignScan(good, s_Options, out var result, out string reason, out _, CancellationToken.None), reason);
            // Two real targets and a reflector whose distances fit no control point.
            var poor = Import(project, "poor.xyz", s_Targets.Take(2).Append(new Vector3d(2, 2, 3)));

            Assert.False(project.GeoreferenceAlignScan(poor, s_Options, out var failed, out reason, out string detail, CancellationToken.None));

            Assert.Null(failed);
            Assert.Equal(string.Format(ErrorStrings.TOO_FEW_TARGETS_MATCHED, 3, 2), reason);
            Assert.Equal(string.Format(ErrorStrings.TARGETS_DETECTED, 3, 5), detail);
            // The success flag drops and the failure reason is stored in the settings, while
            // LatestAlignResult still holds the earlier run's result.
            Assert.False(project.GeoreferencingWasSuccessful);
            Assert.Equal(reason, project.Settings.Project.AlignFailureReason);
            Assert.Same(result, project.LatestAlignResult);
            Assert.True(project.IsActiveAlignScan(good));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NoControlFileOrCancellationFailsWithAReason(bool cancelled)
        {
            // With false the project has no control file. With true it has one, but the token is
            // already cancelled, so cancellation is the only reason it fails.
            var project = CreateProject(cancelled);
            var scan = Import(project, "align.xyz", s_Targets);
            // CanProcessAlign follows whether a control file exists, not the cancellation.
            Assert.Equal(cancelled, project.CanProcessAlign);

            Assert.False(project.GeoreferenceAlignScan(scan, s_Options, out _, out string reason, out _, new CancellationToken(cancelled)));

            Assert.Equal(cancelled ? ErrorStrings.GEOREFERENCING_CANCELLED : ErrorStrings.TARGET_CONTROL_FILE_MISSING, reason);
            Assert.Null(project.LatestAlignResult);
            // Locking the project makes CanProcessAlign false, even in the case that has a control
            // file.
            project.IsLocked = true;
            Assert.False(project.CanProcessAlign);
        }

        [Theory]
        [InlineData(200, 255, 20, 1)]  // the bright patch; the small one is too small
        [InlineData(200, 200, 9, 1)]   // the small patch, its intensity on both limits
        public void TheIntensityBandAndTheMinimumSizeChooseTheTargets(byte lower, byte upper, int minimum, int expected)
        {
            // Three patches: 25 points at 250 centred on the origin, 25 at 150 at (3, 0, 0), and a
            // 3 × 3 patch at 200 at (0, 3, 0).
            var points = Patch(new Vector3d(0, 0, 0), 250).Concat(Patch(new Vector3d(3, 0, 0), 150)).Concat(Patch(new Vector3d(0, 3, 0), 200, 3));
            var options = new TargetDetectionOptions { LowerIntensityThreshold = lower, UpperIntensityThreshold = upper, MinimumNumberOfPixelsPerTarget = minimum };

            var centres = TargetDetection.detectTargets(points, options);

            Assert.Equal(expected, centres.Count);
            // A symmetric patch's centroid is its centre, so X + Y is 0 for the origin patch and 3
            // for the small patch.
            Assert.All(centres, c => Assert.Contains(new[] { 0.0, 3.0 }, v => Math.Abs(v - c.X - c.Y) < 1e-9));
        }
    }
}
