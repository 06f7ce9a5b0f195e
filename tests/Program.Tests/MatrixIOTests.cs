using System.IO;
using MathsLib;
using PointsLib.IO;
using Xunit;

namespace Program.Tests
{
    public class MatrixIOTests
    {
        /// <summary>
        /// The file gets a unique temp name ending in the given extension, because the reader picks
        /// the format from the extension.
        /// </summary>
        private static string Write(string extension, string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + extension);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// For .txt files, tabs and spaces both count as separators.
        /// </summary>
        [Theory]
        [InlineData(".csv", "1,0,0,5\n0,1,0,6\n0,0,1,7\n0,0,0,1\n")]
        [InlineData(".txt", "1 0 0 5\n0\t1 0 6\n0 0 1 7\n0 0 0 1\n")]
        public void ReadsAFourByFourMatrixRowByRow(string extension, string text)
        {
            string path = Write(extension, text);
            Assert.True(MatrixIOUtils.TryGenericRead(path, out RealMatrix matrix, out string reason), reason);
            Assert.Equal(5.0, matrix[0, 3]);
            Assert.Equal(7.0, matrix[2, 3]);
            Assert.Equal(1.0, matrix[3, 3]);
            File.Delete(path);
        }

        /// <summary>
        /// Refused in turn: only three columns, a non-number, commas in a .txt file, and an
        /// extension that is not a matrix type.
        /// </summary>
        [Theory]
        [InlineData(".csv", "1,0,0\n0,1,0\n0,0,1\n")]
        [InlineData(".csv", "1,0,0,5\n0,1,0,6\n0,0,1,x\n0,0,0,1\n")]
        [InlineData(".txt", "1,0,0,5\n0,1,0,6\n0,0,1,7\n0,0,0,1\n")]
        [InlineData(".xyz", "1 0 0 5\n0 1 0 6\n0 0 1 7\n0 0 0 1\n")]
        public void RefusesMalformedFilesWithAReason(string extension, string text)
        {
            string path = Write(extension, text);
            Assert.False(MatrixIOUtils.TryGenericRead(path, out RealMatrix matrix, out string reason));
            // On failure the matrix comes back as null and is never half filled.
            Assert.Null(matrix);
            Assert.False(string.IsNullOrEmpty(reason));
            File.Delete(path);
        }

        [Fact]
        public void RefusesAMissingFile()
        {
            Assert.False(MatrixIOUtils.TryGenericRead(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".csv"), out _, out string reason));
            Assert.False(string.IsNullOrEmpty(reason));
        }
    }
}
