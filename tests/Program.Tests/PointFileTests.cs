using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathsLib;
using PointsLib;
using PointsLib.FileTypes;
using PointsLib.Monitoring;
using UtilitiesLib.Files;
using Xunit;

namespace Program.Tests
{
    public class PointFileTests
    {
        /// <summary>
        /// One plain point and one displaced point are used so that both types' fields get a round
        /// trip.
        /// </summary>
        private static readonly IMonitorable[] s_Points =
        {
            new MonitoredPoint(1.5, -2.25, 3.0, 120.0, 10, 20, 30),
            new DisplacedPoint(new MonitoredPoint(4.0, 5.0, 6.0, 7.0, 1, 2, 3), new Vector3d(0.4, 0.5, 0.6)),
        };

        [Theory]
        [InlineData(".xyz")]
        [InlineData(".csv")]
        public void WritesAndReadsBackEachType(string extension)
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The directory does not exist yet, and writing still succeeds.
            var writer = new PointFileWriter(directory);

            Assert.True(writer.TryWrite(s_Points.AsI3DPointSet(), "scan" + extension, out string message), message);
            Assert.True(PointFileReader.TryRead(Path.Combine(directory, "scan" + extension), out List<IMonitorable> read, out message), message);

            Assert.Equal(new[] { 1.5, -2.25, 3.0, 120.0, 10, 20, 30 }, new[] { read[0].X, read[0].Y, read[0].Z, read[0].Intensity, read[0].Red, read[0].Green, read[0].Blue });
            var displaced = Assert.IsType<DisplacedPoint>(read[1]);
            Assert.Equal(new Vector3d(0.4, 0.5, 0.6), displaced.Displacement);
            // Thickness is recomputed from the data read back and must match to 12 places.
            Assert.Equal(((IDisplacedPoint)s_Points[1]).GetThickness(), displaced.GetThickness(), 12);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void RefusesAnExistingFileUnlessOverwriting()
        {
            string directory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var writer = new PointFileWriter(directory);
            Assert.True(writer.TryWrite(s_Points.Take(1).AsI3DPointSet(), "a.xyz", out _));

            Assert.False(writer.TryWrite(s_Points.AsI3DPointSet(), "a.xyz", out string message));
            // By default an existing file is refused and reported in the message.
            Assert.Contains("already exists", message);

            writer.FileAlreadyExistsAction = FileAlreadyExistsWriteAction.Overwrite;
            Assert.True(writer.TryWrite(s_Points.AsI3DPointSet(), "a.xyz", out _));
            Assert.True(PointFileReader.TryRead(Path.Combine(directory, "a.xyz"), out List<IMonitorable> read, out _));
            // Overwriting replaces the file: two points come back, not the first point plus two
            // appended.
            Assert.Equal(2, read.Count);
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Refused in turn: an unknown extension, too few values, and a non-numeric value.
        /// </summary>
        [Theory]
        [InlineData("points.las", "1 2 3")]
        [InlineData("points.xyz", "1 2")]
        [InlineData("points.xyz", "1 2 three")]
        public void RefusesUnknownTypesAndMalformedLines(string name, string line)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + name);
            File.WriteAllText(path, line);
            Assert.False(PointFileReader.TryRead(path, out var points, out string message));
            Assert.Null(points);
            Assert.False(string.IsNullOrEmpty(message));
            File.Delete(path);
        }

        [Fact]
        public void DisplacedPointThicknessIsPositiveWhenNearerTheScanner()
        {
            var point = new MonitoredPoint(0.0, 10.0, 0.0, 0.0, 0, 0, 0);
            // A displacement along the point's own direction from the origin (+y) gives +0.1, and
            // the opposite direction gives -0.1.
            Assert.Equal(0.1, new DisplacedPoint(point, new Vector3d(0.0, 0.1, 0.0)).GetThickness(), 12);
            Assert.Equal(-0.1, new DisplacedPoint(point, new Vector3d(0.0, -0.1, 0.0)).GetThickness(), 12);
        }
    }
}
