namespace MathsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra;
    using MathNet.Numerics.LinearAlgebra.Factorization;

    /// <summary>
    /// A dense real matrix; decompositions are handed on to MathNet.Numerics.
    /// </summary>
    [Serializable]
    public sealed partial class RealMatrix
    {
        internal readonly Matrix<double> m;

        internal RealMatrix(Matrix<double> m)
        {
            this.m = m;
        }

        public RealMatrix(double[,] values)
            : this(Matrix<double>.Build.DenseOfArray(values))
        {
        }

        public static RealMatrix FromColumnVectors(IEnumerable<double[]> columns) =>
            new RealMatrix(Matrix<double>.Build.DenseOfColumnArrays(columns.ToArray()));

        public int RowCount => this.m.RowCount;

        public int ColumnCount => this.m.ColumnCount;

        public double this[int row, int column] => this.m[row, column];

        public RealMatrix Transpose => new RealMatrix(this.m.Transpose());

        public double[,] ToArray() => this.m.ToArray();

        /// <summary>
        /// The singular values and left singular vectors. A wide matrix (more columns than rows,
        /// such as 3 x N point coordinates) takes them from the eigen decomposition of A A^T, so
        /// that the N x N right singular vectors are never built.
        /// </summary>
        public RealSingularValueDecomposition GetSingularValueDecomposition() =>
            this.m.ColumnCount > this.m.RowCount
                ? new RealSingularValueDecomposition((this.m * this.m.Transpose()).Evd(Symmetricity.Symmetric))
                : new RealSingularValueDecomposition(this.m.Svd(true));

        public RealEigenDecomposition SolveEigensystem() => new RealEigenDecomposition(this.m.Evd());

        public static RealMatrix operator *(RealMatrix a, RealMatrix b) => new RealMatrix(a.m * b.m);

        public static VectorNd operator *(RealMatrix a, VectorNd v) =>
            new VectorNd((a.m * Vector<double>.Build.DenseOfEnumerable(v.Elements)).ToArray());
    }

    /// <summary>
    /// A diagonal matrix given by its diagonal.
    /// </summary>
    [Serializable]
    public sealed class DiagonalMatrix
    {
        public DiagonalMatrix(IReadOnlyList<double> diagonal)
        {
            this.DiagonalElements = diagonal;
        }

        public IReadOnlyList<double> DiagonalElements { get; }
    }

    /// <summary>
    /// A = U S V^T, with the singular values in decreasing order.
    /// </summary>
    [Serializable]
    public sealed class RealSingularValueDecomposition
    {
        internal RealSingularValueDecomposition(MathNet.Numerics.LinearAlgebra.Factorization.Svd<double> svd)
        {
            this.SingularValues = new DiagonalMatrix(svd.S.ToArray());
            this.LeftSingularVectors = new RealMatrix(svd.U);
        }

        internal RealSingularValueDecomposition(MathNet.Numerics.LinearAlgebra.Factorization.Evd<double> gram)
        {
            int[] order = Enumerable.Range(0, gram.EigenValues.Count).OrderByDescending(i => gram.EigenValues[i].Real).ToArray();
            this.SingularValues = new DiagonalMatrix(order.Select(i => Math.Sqrt(Math.Max(0.0, gram.EigenValues[i].Real))).ToArray());
            this.LeftSingularVectors = new RealMatrix(Matrix<double>.Build.DenseOfColumnVectors(order.Select(i => gram.EigenVectors.Column(i))));
        }

        public DiagonalMatrix SingularValues { get; }

        public RealMatrix LeftSingularVectors { get; }
    }

    /// <summary>
    /// The eigenvalues of a matrix: all real, or some complex.
    /// </summary>
    [Serializable]
    public abstract class EigenValues
    {
        public sealed class RealEigenvalues : EigenValues
        {
            internal readonly IReadOnlyList<double> item;

            internal RealEigenvalues(IReadOnlyList<double> item)
            {
                this.item = item;
            }

            public IReadOnlyList<double> Item => this.item;
        }

        public sealed class ComplexEigenvalues : EigenValues
        {
            internal readonly IReadOnlyList<System.Numerics.Complex> item;

            internal ComplexEigenvalues(IReadOnlyList<System.Numerics.Complex> item)
            {
                this.item = item;
            }

            public IReadOnlyList<System.Numerics.Complex> Item => this.item;
        }
    }

    /// <summary>
    /// The eigenvalues and eigenvectors (columns, in the order of the eigenvalues) of a matrix.
    /// </summary>
    [Serializable]
    public sealed class RealEigenDecomposition
    {
        internal RealEigenDecomposition(MathNet.Numerics.LinearAlgebra.Factorization.Evd<double> evd)
        {
            System.Numerics.Complex[] values = evd.EigenValues.ToArray();
            this.Eigenvalues = values.All(v => v.Imaginary == 0.0)
                ? new EigenValues.RealEigenvalues(values.Select(v => v.Real).ToArray())
                : new EigenValues.ComplexEigenvalues(values);
            this.Eigenvectors = new RealMatrix(evd.EigenVectors);
        }

        public EigenValues Eigenvalues { get; }

        public RealMatrix Eigenvectors { get; }
    }

    /// <summary>
    /// Raised when a maths routine is given input it cannot work with.
    /// </summary>
    [Serializable]
    public class LMathsException : Exception
    {
        public LMathsException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// A random number generator that may be shared between threads.
    /// </summary>
    public sealed class MailBoxRandom : Random
    {
        private readonly Random random = new Random();

        public override int Next(int maxValue)
        {
            lock (this.random)
            {
                return this.random.Next(maxValue);
            }
        }
    }
}
