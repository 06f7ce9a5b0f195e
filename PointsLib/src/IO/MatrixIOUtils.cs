namespace PointsLib.IO
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using MathsLib;

    /// <summary>
    /// Reads 4x4 transformation matrices (for example a scanner's system offset) from text files.
    /// </summary>
    public static class MatrixIOUtils
    {
        private const int s_Size = 4;

        /// <summary>
        /// Reads the 16 numbers of a 4x4 matrix, row by row: separated by commas in a .csv file,
        /// by spaces or tabs in a .txt or .cal file. Gives false and the reason when the file is
        /// missing or unreadable, has another extension, or does not hold exactly 16 numbers.
        /// </summary>
        public static bool TryGenericRead(string filePath, out RealMatrix matrix, out string failureReason)
        {
            matrix = null;
            char[] separators;
            switch (Path.GetExtension(filePath ?? string.Empty).ToLowerInvariant())
            {
                case ".csv":
                    separators = new[] { ',' };
                    break;
                case ".txt":
                case ".cal":
                    separators = new[] { ' ', '\t' };
                    break;
                default:
                    failureReason = $"Unsupported matrix file type: {filePath}";
                    return false;
            }

            string[] tokens;
            try
            {
                tokens = File.ReadAllLines(filePath)
                    .SelectMany(line => line.Split(separators, StringSplitOptions.RemoveEmptyEntries))
                    .Select(token => token.Trim())
                    .Where(token => token.Length > 0)
                    .ToArray();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                failureReason = $"The matrix file could not be read: {e.Message}";
                return false;
            }

            if (tokens.Length != s_Size * s_Size)
            {
                failureReason = $"The matrix file must hold {s_Size * s_Size} numbers but holds {tokens.Length}.";
                return false;
            }

            double[,] values = new double[s_Size, s_Size];
            for (int i = 0; i < tokens.Length; i++)
            {
                if (!double.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i / s_Size, i % s_Size]))
                {
                    failureReason = $"'{tokens[i]}' in the matrix file is not a number.";
                    return false;
                }
            }

            matrix = new RealMatrix(values);
            failureReason = null;
            return true;
        }
    }
}
