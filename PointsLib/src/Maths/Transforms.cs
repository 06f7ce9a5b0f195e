namespace PointsLib.Maths
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathNet.Numerics.LinearAlgebra;
    using MathsLib;

    /// <summary>
    /// A rotation then a translation: p -> R p + t, R the rotation of the versor of rotation.
    /// </summary>
    [Serializable]
    public sealed class RigidTransform
    {
        public RigidTransform(Quaternion rotation, Vector3d translation)
        {
            this.rotation = rotation;
            this.translation = translation;
        }

        public Quaternion rotation { get; }

        public Vector3d translation { get; }

        public I3DCoordinate Apply(I3DCoordinate p) =>
            new Point3D(this.rotation.Versor().Rotate(p.AsVector3d()) + this.translation);

        /// <summary>
        /// The transform that applies other first, then this.
        /// </summary>
        public RigidTransform Compose(RigidTransform other) =>
            new RigidTransform(this.rotation.Versor().Multiply(other.rotation.Versor()), this.rotation.Versor().Rotate(other.translation) + this.translation);

        /// <summary>
        /// The 7 parameters (w, x, y, z of the rotation, then the translation).
        /// </summary>
        public static VectorNd ToVectorN(RigidTransform t) =>
            new VectorNd(new[] { t.rotation.W, t.rotation.X, t.rotation.Y, t.rotation.Z, t.translation.X, t.translation.Y, t.translation.Z });

        public static RigidTransform FromVectorN(VectorNd v) =>
            new RigidTransform(new Quaternion(v[0], v[1], v[2], v[3]), new Vector3d(v[4], v[5], v[6]));

        /// <summary>
        /// The least-squares rigid transform taking each Item1 onto its Item2 (Kabsch).
        /// </summary>
        public static RigidTransform FromCors(IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> cors)
        {
            var fit = CorrespondenceFit.Fit(cors, true);
            return new RigidTransform(fit.Item1, fit.Item4 - fit.Item1.Rotate(fit.Item3));
        }
    }

    /// <summary>
    /// A similarity: p -> s R p + t, R the rotation of the versor of rotation.
    /// </summary>
    [Serializable]
    public sealed class RigidTimesScaling
    {
        public RigidTimesScaling(double scaleFactor, Quaternion rotation, Vector3d translation)
        {
            this.scaleFactor = scaleFactor;
            this.rotation = rotation;
            this.translation = translation;
        }

        public double scaleFactor { get; }

        public Quaternion rotation { get; }

        public Vector3d translation { get; }

        public I3DCoordinate Apply(I3DCoordinate p) =>
            new Point3D(this.rotation.Versor().Rotate(p.AsVector3d()) * this.scaleFactor + this.translation);

        /// <summary>
        /// The transform that applies other first, then this.
        /// </summary>
        public RigidTimesScaling Compose(RigidTimesScaling other) =>
            new RigidTimesScaling(this.scaleFactor * other.scaleFactor, this.rotation.Versor().Multiply(other.rotation.Versor()),
                this.rotation.Versor().Rotate(other.translation) * this.scaleFactor + this.translation);

        /// <summary>
        /// The 8 parameters (scale, w, x, y, z of the rotation, then the translation).
        /// </summary>
        public static VectorNd ToVectorN(RigidTimesScaling t) =>
            new VectorNd(new[] { t.scaleFactor, t.rotation.W, t.rotation.X, t.rotation.Y, t.rotation.Z, t.translation.X, t.translation.Y, t.translation.Z });

        public static RigidTimesScaling FromVectorN(VectorNd v) =>
            new RigidTimesScaling(v[0], new Quaternion(v[1], v[2], v[3], v[4]), new Vector3d(v[5], v[6], v[7]));

        /// <summary>
        /// The least-squares similarity taking each Item1 onto its Item2 (Umeyama).
        /// </summary>
        public static RigidTimesScaling FromCors(IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> cors)
        {
            var fit = CorrespondenceFit.Fit(cors, true);
            return new RigidTimesScaling(fit.Item2, fit.Item1, fit.Item4 - fit.Item1.Rotate(fit.Item3) * fit.Item2);
        }
    }

    /// <summary>
    /// A rotation with a uniform scale about the origin, held as one quaternion q: v -> q v q*,
    /// which scales by |q|^2.
    /// </summary>
    [Serializable]
    public sealed class ScaleAndRotate
    {
        public ScaleAndRotate(Quaternion quaternion)
        {
            this.quaternion = quaternion;
        }

        public Quaternion quaternion { get; }

        public Vector3d Apply(Vector3d v) => this.quaternion.Rotate(v);

        public I3DCoordinate Apply(I3DCoordinate p) => new Point3D(this.Apply(p.AsVector3d()));

        public static VectorNd ToVectorNd(ScaleAndRotate t) =>
            new VectorNd(new[] { t.quaternion.W, t.quaternion.X, t.quaternion.Y, t.quaternion.Z });

        public static ScaleAndRotate FromVectorNd(VectorNd v) =>
            new ScaleAndRotate(new Quaternion(v[0], v[1], v[2], v[3]));

        /// <summary>
        /// The least-squares scaled rotation about the origin taking each Item1 onto its Item2.
        /// </summary>
        public static ScaleAndRotate FromCors(IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> cors)
        {
            var fit = CorrespondenceFit.Fit(cors, false);
            double k = Math.Sqrt(fit.Item2);
            return new ScaleAndRotate(new Quaternion(fit.Item1.W * k, fit.Item1.X * k, fit.Item1.Y * k, fit.Item1.Z * k));
        }
    }

    internal static class CorrespondenceFit
    {
        /// <summary>
        /// Rotation R (as a versor) and scale s minimising the sum of |s R (a - ca) - (b - cb)|^2
        /// over the pairs (a, b), with the centroids ca, cb (or the origin when not centred):
        /// R = V diag(1, 1, d) U^T from the SVD U S V^T of the sum of (a - ca)(b - cb)^T.
        /// </summary>
        internal static Tuple<Quaternion, double, Vector3d, Vector3d> Fit(IEnumerable<Tuple<I3DCoordinate, I3DCoordinate>> cors, bool centred)
        {
            var pairs = cors.Select(c => Tuple.Create(c.Item1.AsVector3d(), c.Item2.AsVector3d())).ToArray();
            Vector3d ca = centred ? Vector3d.DivideByInt(pairs.Aggregate(Vector3d.Zero, (s, p) => s + p.Item1), pairs.Length) : Vector3d.Zero;
            Vector3d cb = centred ? Vector3d.DivideByInt(pairs.Aggregate(Vector3d.Zero, (s, p) => s + p.Item2), pairs.Length) : Vector3d.Zero;
            Matrix<double> h = Matrix<double>.Build.Dense(3, 3);
            double sq = 0.0;
            foreach (var p in pairs)
            {
                Vector<double> a = Vector<double>.Build.DenseOfEnumerable((p.Item1 - ca).Elements);
                h += a.OuterProduct(Vector<double>.Build.DenseOfEnumerable((p.Item2 - cb).Elements));
                sq += a.DotProduct(a);
            }
            var svd = h.Svd(true);
            Matrix<double> v = svd.VT.Transpose();
            double d = (v * svd.U.Transpose()).Determinant() < 0 ? -1.0 : 1.0;
            Matrix<double> r = v * Matrix<double>.Build.DenseDiagonal(3, 3, i => i == 2 ? d : 1.0) * svd.U.Transpose();
            double scale = (svd.S[0] + svd.S[1] + d * svd.S[2]) / sq;
            return Tuple.Create(Quaternion.FromRotationMatrix(r.ToArray()), scale, ca, cb);
        }
    }
}
