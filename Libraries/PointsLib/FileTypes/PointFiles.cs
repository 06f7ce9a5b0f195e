using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DataModel.Enumerations;
using MathsLib;
using PointsLib.Monitoring;
using UtilitiesLib.Files;

namespace PointsLib.FileTypes
{
    /// <summary>
    /// Point files of the types of <see cref="PointFileTypes"/>: plain text, one point a line,
    /// "X Y Z Intensity Red Green Blue" (.xyz, spaces) or the same with commas (.csv). A displaced
    /// point adds its thickness and its displacement "Thickness DX DY DZ".
    /// </summary>
    internal static class PointFileFormat
    {
        internal static bool TryGetSeparator(string filePath, out char separator)
        {
            string extension = Path.GetExtension(filePath ?? string.Empty).ToLowerInvariant();
            separator = extension == PointFileTypes.CSV.Extension() ? ',' : ' ';
            return extension == PointFileTypes.CSV.Extension() || extension == PointFileTypes.XYZ.Extension();
        }
    }

    /// <summary>
    /// Writes point sets to point files in a directory.
    /// </summary>
    public class PointFileWriter
    {
        private readonly string m_Directory;

        public PointFileWriter(string directory)
        {
            m_Directory = directory ?? string.Empty;
        }

        /// <summary>
        /// What to do when the file already exists; by default it is left as it is.
        /// </summary>
        public FileAlreadyExistsWriteAction FileAlreadyExistsAction { get; set; } = FileAlreadyExistsWriteAction.DoNotWrite;

        /// <summary>
        /// Writes the points to the file (relative to the writer's directory unless rooted); false
        /// with the reason when the type is unknown, the file exists and may not be overwritten, or
        /// the file cannot be written.
        /// </summary>
        public bool TryWrite<T>(I3DPointSet<T> points, string filePath, out string message) where T : I3DCoordinate
        {
            string path = Path.Combine(m_Directory, filePath ?? string.Empty);
            if (!PointFileFormat.TryGetSeparator(path, out char separator))
            {
                message = $"Points cannot be written to a file of type '{Path.GetExtension(path)}'.";
                return false;
            }
            if (File.Exists(path) && FileAlreadyExistsAction != FileAlreadyExistsWriteAction.Overwrite)
            {
                message = $"The file {path} already exists.";
                return false;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllLines(path, points.Select(p => string.Join(separator, Fields(p).Select(x => x.ToString("R", CultureInfo.InvariantCulture)))));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                message = $"The file {path} could not be written: {e.Message}";
                return false;
            }
            message = $"{points.Count} points written to {path}.";
            return true;
        }

        private static IEnumerable<double> Fields(I3DCoordinate point)
        {
            yield return point.X;
            yield return point.Y;
            yield return point.Z;
            if (point is IMonitorable monitorable)
            {
                yield return monitorable.Intensity;
                yield return monitorable.Red;
                yield return monitorable.Green;
                yield return monitorable.Blue;
            }
            if (point is IDisplacedPoint displaced)
            {
                yield return displaced.GetThickness();
                yield return displaced.Displacement.X;
                yield return displaced.Displacement.Y;
                yield return displaced.Displacement.Z;
            }
        }
    }

    /// <summary>
    /// Reads the point files that <see cref="PointFileWriter"/> writes.
    /// </summary>
    public static class PointFileReader
    {
        /// <summary>
        /// Reads scanned points: each line holds X Y Z, then optionally the intensity and the
        /// colour, then optionally the thickness and displacement (the point is then a
        /// <see cref="DisplacedPoint"/>). False with the reason for a missing file, an unknown type
        /// or a malformed line.
        /// </summary>
        public static bool TryRead(string filePath, out List<IMonitorable> points, out string message)
        {
            points = null;
            if (!PointFileFormat.TryGetSeparator(filePath, out char separator))
            {
                message = $"Points cannot be read from a file of type '{Path.GetExtension(filePath)}'.";
                return false;
            }
            string[] lines;
            try
            {
                lines = File.ReadAllLines(filePath);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                message = $"The file {filePath} could not be read: {e.Message}";
                return false;
            }

            var read = new List<IMonitorable>(lines.Length);
            for (int i = 0; i < lines.Length; i++)
            {
                if (string.IsNullOrWhiteSpace(lines[i]))
                {
                    continue;
                }
                string[] fields = lines[i].Split(new[] { separator, '\t' }, StringSplitOptions.RemoveEmptyEntries);
                double[] values = new double[fields.Length];
                bool numbers = Enumerable.Range(0, fields.Length).All(f => double.TryParse(fields[f], NumberStyles.Float, CultureInfo.InvariantCulture, out values[f]));
                if (!numbers || !(fields.Length == 3 || fields.Length == 4 || fields.Length == 7 || fields.Length == 11))
                {
                    message = $"Line {i + 1} of {filePath} is not a point: '{lines[i]}'.";
                    return false;
                }
                double intensity = values.Length > 3 ? values[3] : 0.0;
                byte red = values.Length > 4 ? (byte)values[4] : (byte)0;
                byte green = values.Length > 4 ? (byte)values[5] : (byte)0;
                byte blue = values.Length > 4 ? (byte)values[6] : (byte)0;
                var point = new MonitoredPoint(values[0], values[1], values[2], intensity, red, green, blue);
                read.Add(values.Length == 11 ? new DisplacedPoint(point, new Vector3d(values[8], values[9], values[10])) : point);
            }
            points = read;
            message = null;
            return true;
        }
    }
}
