using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Shotcrete.DTO;
using Shotcrete.Localisation;

namespace Shotcrete.Services
{
    /// <summary>
    /// Reads a target control file (.csv or .txt): one target a line, its name then X, Y and Z,
    /// separated by commas, semicolons, tabs or spaces. Blank lines are skipped. This is the reading
    /// behind TargetControlFileSelectionService.SelectFile, whose file dialog lives in the app.
    /// </summary>
    public static class TargetControlFileReader
    {
        private static readonly char[] s_Separators = { ',', ';', '\t', ' ' };

        /// <summary>
        /// The file dialog extensions of target control files.
        /// </summary>
        public static readonly string[] FileExtensions = { ".csv", ".txt" };

        /// <summary>
        /// Reads the named points of the file; false with the reason when the file can't be read
        /// or a line is not a name followed by three numbers.
        /// </summary>
        public static bool TryRead(string path, out List<NamedPoint> points, out string failureReason)
        {
            points = new List<NamedPoint>();
            failureReason = null;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                failureReason = string.Format(ErrorStrings.CONTROL_FILE_COULD_NOT_BE_READ, e.Message);
                points = null;
                return false;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                string[] fields = lines[i].Split(s_Separators, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0)
                {
                    continue;
                }

                var values = new double[3];
                if (fields.Length != 4 || !TryParse(fields, values))
                {
                    failureReason = string.Format(ErrorStrings.CONTROL_FILE_BAD_LINE, i + 1, lines[i]);
                    points = null;
                    return false;
                }

                points.Add(new NamedPoint { Name = fields[0], X = values[0], Y = values[1], Z = values[2] });
            }

            return true;
        }

        private static bool TryParse(string[] fields, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(fields[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
