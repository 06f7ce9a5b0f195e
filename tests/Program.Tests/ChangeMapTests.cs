/*
 * Tests change-map computation between two synthetic scans of a curved wall. ProjectWith writes
 * each scan with PointFileWriter and imports it. Scan 0 is bare and unmoved. Scan 1 is sprayed by
 * s_Thickness above z = 0.7 and then moved by a small rigid motion, so ComputeChangeMap has to
 * register scan 1 onto scan 0 before it can measure thickness. The tests check the stored
 * thickness after a reload, cropped scans, cancellation and the conditions that block processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MathsLib;
using PointsLib;
using PointsLib.FileTypes;
using PointsLib.Maths;
using PointsLib.Monitoring;
using Shotcrete;
using Xunit;

namespace Program.Tests
{
    public class ChangeMapTests : IDisposable
    {
        private const double s_Thickness = 0.08;
        private readonly string m_Dir = Directory.CreateTempSubdirectory("chg").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// A curved, wavy wall about 3 m from the scanner at the origin, sampled on a grid; the
        /// part above z = 0.7 sprayed by s_Thickness along its normals towards the scanner, then
        /// the whole scan moved by motion.
        /// </summary>
        private static IEnumerable<IMonitorable> Wall(double sprayed, RigidTransform motion)
        {
            // A parametric surface: t is the angle about the scanner, h the height. The radius is
            // 3 m, with waves in both t and h.
            Vector3d At(double t, double h) => new Vector3d(Math.Cos(t), Math.Sin(t), 0.0) * (3.0 + 0.2 * Math.Sin(3.0 * t) + 0.1 * Math.Cos(2.0 * h)) + new Vector3d(0.0, 0.0, h);
            // 36 × 40 = 1440 points per scan: t runs from -0.35 to 0.35 and h from -1.0 to 0.95.
            for (int i = 0; i < 36; i++)
            {
                for (int j = 0; j < 40; j++)
                {
                    double t = -0.35 + 0.02 * i, h = -1.0 + 0.05 * j;
                    // The normal is the cross product of finite-difference tangents along t and h,
                    // with a step of 1e-6.
                    Vector3d p = At(t, h), n = (At(t + 1e-6, h) - p).Cross(At(t, h + 1e-6) - p).Normalised;
                    // A normal that has a positive dot product with the point faces away from the
                    // scanner at the origin, so it is flipped to face the scanner.
                    n = n.Dot(p) > 0.0 ? -n : n;
                    // Only points above h = 0.7 are offset. With sprayed = 0 (scan 0) the wall is
                    // unchanged.
                    I3DCoordinate q = motion.Apply(new Point3D(h > 0.7 ? p + n * sprayed : p));
                    yield return new MonitoredPoint(q.X, q.Y, q.Z, 100.0, 0, 0, 0);
                }
            }
        }

        private ShotcreteProject ProjectWith(int scans)
        {
            Assert.True(ShotcreteProject.CreateProject(m_Dir, "Tunnel", "", out string message), message);
            Assert.True(ShotcreteProject.LoadProject(Path.Combine(m_Dir, "Tunnel.smp"), out var project, out message), message);
            var still = new RigidTransform(new Quaternion(1.0, 0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 0.0));
            // A quaternion half-angle of 0.005 gives a rotation of 0.01 rad about (0.3, -0.2, 1).
            // The shift is 3 cm, -2 cm and 1.5 cm.
            Vector3d axis = new Vector3d(0.3, -0.2, 1.0).Normalised * Math.Sin(0.005);
            var moved = new RigidTransform(new Quaternion(Math.Cos(0.005), axis.X, axis.Y, axis.Z), new Vector3d(0.03, -0.02, 0.015));
            for (int s = 0; s < scans; s++)
            {
                // Scan s is sprayed by s × 0.08. Scan 0 keeps the identity, and every later scan
                // gets the same motion.
                Assert.True(new PointFileWriter(m_Dir).TryWrite(Wall(s * s_Thickness, s == 0 ? still : moved).AsI3DPointSet(), $"scan{s}.xyz", out message), message);
                Assert.True(project.ImportScan(Path.Combine(m_Dir, $"scan{s}.xyz"), false, out _, out message), message);
            }
            return project;
        }

        [Fact]
        public void ProcessingRegistersTheLaterScanAndStoresItsThicknessInTheProject()
        {
            var project = ProjectWith(2);
            var texts = new List<string>();
            int changes = 0;
            // Counts ChangeDataListChanged events, so the assertion below can check that exactly
            // one fires per computed map.
            project.ChangeDataListChanged += (s, e) => changes++;

            Assert.True(project.CanProcess);
            string name = project.GetValidChangeMapName();
            Assert.True(project.ComputeChangeMap(name, texts.Add, CancellationToken.None, out ShotcreteScan changeMap, out string message), message);
            Assert.Equal(1, changes);
            Assert.Contains(texts, t => t.StartsWith("Registering scan1 to scan0"));
            // Once a name has been used, the project proposes a different one.
            Assert.NotEqual(name, project.GetValidChangeMapName());

            // Reloading from disk shows that the change map and its data were saved with the
            // project.
            Assert.True(ShotcreteProject.LoadProject(project.ProjectPath, out project, out message), message);
            Assert.Equal(name, project.ChangeMaps.Single().Name);
            Assert.True(project.LoadChangeData(project.ChangeMaps[0], out IDisplacedPointSet<IDisplacedPoint> points, out message), message);
            Assert.True(points.Count > 1000);
            // The cut-offs at 0.8 and 0.6 stay clear of the spray edge at 0.7, whose neighbourhood
            // mixes sprayed and bare wall.
            Assert.Equal(s_Thickness, points.Where(p => p.Z > 0.8).Average(p => p.GetThickness()), 3);
            Assert.Equal(0.0, points.Where(p => p.Z < 0.6).Average(p => p.GetThickness()), 3);
        }

        /// <summary>
        /// A crop of either scan is added as a new raw scan, yet the before and after captures are
        /// still the ones compared.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ACropOfEitherScanKeepsTheCapturesCompared(int cropped)
        {
            var project = ProjectWith(2);
            // All points are registered, not a random share of them, so the result is the same each run.
            project.Settings.GetGeneralisedICPSettings(project.Settings.Project.ScanEnvironmentType).EnableDownsampling = false;
            Assert.True(project.LoadScan(project.RawData[cropped], out var points, out string message), message);
            // The crop drops the bottom of the wall and is added as a new raw scan. The change map
            // must still compare the original before and after captures and recover the same
            // thickness.
            Assert.True(project.AddCroppedScan(project.RawData[cropped], points.Where(p => p.Z > -0.95), out _, out message), message);

            Assert.True(project.CanProcess);
            // A null progress callback is accepted.
            Assert.True(project.ComputeChangeMap("Change Map 1", null, CancellationToken.None, out ShotcreteScan changeMap, out message), message);
            Assert.True(project.LoadChangeData(changeMap, out IDisplacedPointSet<IDisplacedPoint> changes, out message), message);
            Assert.Equal(s_Thickness, changes.Where(p => p.Z > 0.8).Average(p => p.GetThickness()), 3);
        }

        [Fact]
        public void CancellingLeavesTheProjectAsItWas()
        {
            var project = ProjectWith(2);
            int files = Directory.GetFiles(project.ProjectDirectory).Length;

            // The token is cancelled before the call. No change map may be added and no file may
            // be written to the project folder.
            Assert.False(project.ComputeChangeMap("Change Map 1", null, new CancellationToken(true), out var changeMap, out string message));
            Assert.Null(changeMap);
            Assert.Equal("User cancellation", message);
            Assert.Empty(project.ChangeMaps);
            Assert.Equal(files, Directory.GetFiles(project.ProjectDirectory).Length);
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public void FewerThanTwoScansOrALockedProjectCannotBeProcessed(int scans, bool locked)
        {
            var project = ProjectWith(scans);
            project.IsLocked = locked;
            Assert.False(project.CanProcess);
            // With one unlocked scan the call itself must also fail. In the locked case the ||
            // skips the call.
            Assert.True(locked || !project.ComputeChangeMap("Change Map 1", null, CancellationToken.None, out _, out _));
        }
    }
}
