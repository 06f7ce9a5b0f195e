/*
 * Checks that a kept subset of a scan's points becomes a new project scan, for each of the raw,
 * align and change-map lists. The test creates and loads a project through the path service,
 * imports a three-point file and, for the change case, moves the scan into the change maps. It
 * then calls AddCroppedScan twice, locked and unlocked, and listens to the three list-changed
 * events in between. Last, it reopens the project from disk and checks the crop's name,
 * intensities and thicknesses.
 */
using System;
using System.IO;
using System.Linq;
using PointsLib.Monitoring;
using Shotcrete;
using Xunit;

namespace Program.Tests
{
    public class ShotcreteCropTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test case, so every case gets its own temporary
        /// folder, and Dispose removes it with its contents.
        /// </summary>
        private readonly string m_Dir = Directory.CreateTempSubdirectory("crop").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// A scan imported and two of its points kept: the crop is added to the project as a new
        /// scan of the same list, which loads back after reopening.
        /// </summary>
        [Theory]
        [InlineData("raw")]
        [InlineData("align")]
        [InlineData("change")]
        public void ACropIsAddedAsANewScanOfTheSameKind(string kind)
        {
            var service = new ShotcreteProjectPathService(null) { Name = "Drive", Description = "" };
            service.SetDirectory(m_Dir);
            Assert.True(service.CreateProject(), service.FailureReason);
            Assert.True(ShotcreteProject.LoadProject(service.FullPath, out var project, out string message), message);
            string file = Path.Combine(m_Dir, "wall.xyz");
            // Three points whose fourth field reads back as intensity 10, 20 and 30 and whose
            // thickness reads back as 0.1, as the last assertions show.
            File.WriteAllText(file, "1 0 0 10 0 0 0 0.1 0.1 0 0\n2 0 0 20 0 0 0 0.1 0.1 0 0\n3 0 0 30 0 0 0 0.1 0.1 0 0\n");
            // Only the align case imports as align data; the raw and change cases both start in
            // the raw list.
            Assert.True(project.ImportScan(file, kind == "align", out var scan, out message), message);
            if (kind == "change")
            {
                // The change case is built by moving the imported scan from the raw list into the
                // change maps, because the import puts it in one of the other two lists.
                project.RawData.Remove(scan);
                project.ChangeMaps.Add(scan);
            }
            Assert.True(project.LoadScan(scan, out var points, out message), message);
            var kept = points.Take(2).ToList();
            // Each event appends its list's name, so a wrong event or a second event shows up as
            // extra text in the final comparison.
            string changed = "";
            project.RawScanListChanged += (s, e) => changed += "raw";
            project.AlignScanListChanged += (s, e) => changed += "align";
            project.ChangeDataListChanged += (s, e) => changed += "change";

            // While locked the crop must fail and raise no event, which the empty string confirms
            // before the real call.
            project.IsLocked = true;
            Assert.False(project.AddCroppedScan(scan, kept, out _, out message));
            project.IsLocked = false;
            Assert.Empty(changed);

            Assert.True(project.AddCroppedScan(scan, kept, out var cropped, out message), message);
            // Exactly one event, from the list that holds the source scan, must have fired.
            Assert.Equal(kind, changed);
            Assert.True(ShotcreteProject.LoadProject(service.FullPath, out project, out message), message);
            var list = kind == "align" ? project.AlignScans : kind == "raw" ? project.RawData : project.ChangeMaps;
            // The crop follows the source in its list, named from the source with " (cropped)"
            // appended.
            Assert.Equal(new[] { "wall", "wall (cropped)" }, list.Select(s => s.Name));
            Assert.True(project.LoadScan(list[1], out points, out message), message);
            Assert.Equal(new[] { 10.0, 20.0 }, points.Select(p => p.Intensity));
            // Each point is cast to IDisplacedPoint to read its thickness, compared to six decimal
            // places.
            Assert.All(points, p => Assert.Equal(0.1, ((IDisplacedPoint)p).GetThickness(), 6));
        }
    }
}
