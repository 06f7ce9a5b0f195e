namespace MathsLib
{
    using System;

    /// <summary>
    /// A quaternion w + xi + yj + zk; unit quaternions (versors) stand for rotations.
    /// </summary>
    [Serializable]
    public sealed partial class Quaternion : IEquatable<Quaternion>
    {
        public Quaternion(double w, double x, double y, double z)
        {
            this.W = w;
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double W { get; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Magnitude => Math.Sqrt(this.W * this.W + this.X * this.X + this.Y * this.Y + this.Z * this.Z);

        /// <summary>
        /// The rotation that takes the direction of a1 onto that of b1, and the plane of a1 and a2
        /// onto the plane of b1 and b2 (a2 to the side of b2).
        /// </summary>
        public static Quaternion FromVectors(Vector3d a1, Vector3d a2, Vector3d b1, Vector3d b2)
        {
            double[,] a = Frame(a1, a2);
            double[,] b = Frame(b1, b2);
            double[,] r = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        r[i, j] += b[i, k] * a[j, k];
                    }
                }
            }
            return FromRotationMatrix(r);
        }

        /// <summary>
        /// The unit quaternion of a 3x3 rotation matrix.
        /// </summary>
        public static Quaternion FromRotationMatrix(double[,] r)
        {
            double trace = r[0, 0] + r[1, 1] + r[2, 2];
            if (trace > 0)
            {
                double s = 2.0 * Math.Sqrt(trace + 1.0);
                return new Quaternion(0.25 * s, (r[2, 1] - r[1, 2]) / s, (r[0, 2] - r[2, 0]) / s, (r[1, 0] - r[0, 1]) / s);
            }
            if (r[0, 0] > r[1, 1] && r[0, 0] > r[2, 2])
            {
                double s = 2.0 * Math.Sqrt(1.0 + r[0, 0] - r[1, 1] - r[2, 2]);
                return new Quaternion((r[2, 1] - r[1, 2]) / s, 0.25 * s, (r[0, 1] + r[1, 0]) / s, (r[0, 2] + r[2, 0]) / s);
            }
            if (r[1, 1] > r[2, 2])
            {
                double s = 2.0 * Math.Sqrt(1.0 + r[1, 1] - r[0, 0] - r[2, 2]);
                return new Quaternion((r[0, 2] - r[2, 0]) / s, (r[0, 1] + r[1, 0]) / s, 0.25 * s, (r[1, 2] + r[2, 1]) / s);
            }
            double t = 2.0 * Math.Sqrt(1.0 + r[2, 2] - r[0, 0] - r[1, 1]);
            return new Quaternion((r[1, 0] - r[0, 1]) / t, (r[0, 2] + r[2, 0]) / t, (r[1, 2] + r[2, 1]) / t, 0.25 * t);
        }

        private static double[,] Frame(Vector3d v1, Vector3d v2)
        {
            Vector3d e1 = v1.Normalised;
            Vector3d e2 = (v2 - e1 * e1.Dot(v2)).Normalised;
            Vector3d e3 = e1.Cross(e2);
            return new double[,] { { e1.X, e2.X, e3.X }, { e1.Y, e2.Y, e3.Y }, { e1.Z, e2.Z, e3.Z } };
        }

        /// <summary>
        /// This quaternion scaled to unit length, so that it is a pure rotation.
        /// </summary>
        public Quaternion Versor()
        {
            double m = this.Magnitude;
            return new Quaternion(this.W / m, this.X / m, this.Y / m, this.Z / m);
        }

        public Quaternion Conjugate => new Quaternion(this.W, -this.X, -this.Y, -this.Z);

        /// <summary>
        /// The Hamilton product this * q: q is applied first when both are used as rotations.
        /// </summary>
        public Quaternion Multiply(Quaternion q) =>
            new Quaternion(
                this.W * q.W - this.X * q.X - this.Y * q.Y - this.Z * q.Z,
                this.W * q.X + this.X * q.W + this.Y * q.Z - this.Z * q.Y,
                this.W * q.Y - this.X * q.Z + this.Y * q.W + this.Z * q.X,
                this.W * q.Z + this.X * q.Y - this.Y * q.X + this.Z * q.W);

        /// <summary>
        /// Rotates v by this quaternion (q v q*); the quaternion should be a versor.
        /// </summary>
        public Vector3d Rotate(Vector3d v)
        {
            Quaternion r = this.Multiply(new Quaternion(0.0, v.X, v.Y, v.Z)).Multiply(this.Conjugate);
            return new Vector3d(r.X, r.Y, r.Z);
        }

        public bool Equals(Quaternion o) => o != null && this.W.Equals(o.W) && this.X.Equals(o.X) && this.Y.Equals(o.Y) && this.Z.Equals(o.Z);

        public override bool Equals(object obj) => this.Equals(obj as Quaternion);

        public override int GetHashCode() => HashCode.Combine(this.W, this.X, this.Y, this.Z);
    }
}
