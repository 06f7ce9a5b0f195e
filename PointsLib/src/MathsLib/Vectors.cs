/*
 * Immutable value types for 3D, 2D and n-dimensional vectors and for an angle in radians, each
 * with field-by-field equality and a matching hash. The vector operators build every result as a
 * new object. VectorNd copies its input array, so later changes to the caller's array never reach
 * it. Angle is ordered by its radian value alone.
 */
namespace MathsLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An angle held in radians; ordered by its size so that angles can be compared.
    /// </summary>
    [Serializable]
    public sealed partial class Angle : IComparable<Angle>, IComparable, IEquatable<Angle>
    {
        private readonly double radians;

        public Angle(double radians)
        {
            this.radians = radians;
        }

        public double InRadians => this.radians;

        /// <summary>
        /// This is plain numeric order with no wrapping, so an angle of 2π + 0.1 compares greater
        /// than one of 0.1, and a null other throws.
        /// </summary>
        public int CompareTo(Angle other) => this.radians.CompareTo(other.radians);

        /// <summary>
        /// An object that is not an Angle throws InvalidCastException from the cast.
        /// </summary>
        public int CompareTo(object obj) => this.CompareTo((Angle)obj);

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, unlike ==, which keeps Equals consistent with
        /// GetHashCode.
        /// </summary>
        public bool Equals(Angle other) => other != null && this.radians.Equals(other.radians);

        public override bool Equals(object obj) => this.Equals(obj as Angle);

        public override int GetHashCode() => this.radians.GetHashCode();

        public override string ToString() => $"{this.radians} rad";
    }

    /// <summary>
    /// An immutable vector in three dimensions with value equality.
    /// </summary>
    [Serializable]
    public sealed partial class Vector3d : IEquatable<Vector3d>
    {
        public Vector3d(double x, double y, double z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        /// <summary>
        /// These are single shared instances, which immutability allows.
        /// </summary>
        public static Vector3d Zero { get; } = new Vector3d(0.0, 0.0, 0.0);
        public static Vector3d Xhat { get; } = new Vector3d(1.0, 0.0, 0.0);
        public static Vector3d Yhat { get; } = new Vector3d(0.0, 1.0, 0.0);
        public static Vector3d Zhat { get; } = new Vector3d(0.0, 0.0, 1.0);

        public double SqMagnitude => this.X * this.X + this.Y * this.Y + this.Z * this.Z;

        public double Magnitude => Math.Sqrt(this.SqMagnitude);

        public IEnumerable<double> Elements => new[] { this.X, this.Y, this.Z };

        /// <summary>
        /// For (3, 0, 4) the magnitude is 5, giving (0.6, 0, 0.8). For Zero the factor is 1/0 =
        /// infinity and 0 × infinity is NaN, so the result is (NaN, NaN, NaN) and nothing throws.
        /// </summary>
        public Vector3d Normalised => this * (1.0 / this.Magnitude);

        public double Dot(Vector3d other) => this.X * other.X + this.Y * other.Y + this.Z * other.Z;

        /// <summary>
        /// This is the right-handed cross product: Xhat × Yhat gives (0·0 − 0·1, 0·0 − 1·0, 1·1 −
        /// 0·0) = Zhat.
        /// </summary>
        public Vector3d Cross(Vector3d o) =>
            new Vector3d(this.Y * o.Z - this.Z * o.Y, this.Z * o.X - this.X * o.Z, this.X * o.Y - this.Y * o.X);

        /// <summary>
        /// The unsigned angle between the two vectors, from 0 to pi.
        /// </summary>
        public Angle AngleBetween(Vector3d other) =>
            new Angle(Math.Atan2(this.Cross(other).Magnitude, this.Dot(other)));

        /// <summary>
        /// For ((3, 6, 9), 3) the result is (1, 2, 3). With n = 0 the factor is infinity, so
        /// non-zero components become ±infinity and zero components become NaN.
        /// </summary>
        public static Vector3d DivideByInt(Vector3d v, int n) => v * (1.0 / n);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;

        /// <summary>
        /// Components are compared exactly, so 0.1 + 0.2 and 0.3 count as different.
        /// </summary>
        public bool Equals(Vector3d o) => o != null && this.X.Equals(o.X) && this.Y.Equals(o.Y) && this.Z.Equals(o.Z);

        public override bool Equals(object obj) => this.Equals(obj as Vector3d);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z);

        public override string ToString() => $"({this.X}, {this.Y}, {this.Z})";
    }

    /// <summary>
    /// An immutable vector in two dimensions.
    /// </summary>
    [Serializable]
    public sealed partial class Vector2d : IEquatable<Vector2d>
    {
        public Vector2d(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; }
        public double Y { get; }

        /// <summary>
        /// The vector turned a quarter turn anticlockwise.
        /// </summary>
        public Vector2d Perp => new Vector2d(-this.Y, this.X);

        public double Magnitude => Math.Sqrt(this.X * this.X + this.Y * this.Y);

        /// <summary>
        /// As in Vector3d, a zero vector normalises to NaN components instead of throwing.
        /// </summary>
        public Vector2d Normalised => this * (1.0 / this.Magnitude);

        public double Dot(Vector2d o) => this.X * o.X + this.Y * o.Y;

        public static Vector2d operator +(Vector2d a, Vector2d b) => new Vector2d(a.X + b.X, a.Y + b.Y);
        public static Vector2d operator -(Vector2d a, Vector2d b) => new Vector2d(a.X - b.X, a.Y - b.Y);
        public static Vector2d operator *(Vector2d a, double s) => new Vector2d(a.X * s, a.Y * s);

        public bool Equals(Vector2d o) => o != null && this.X.Equals(o.X) && this.Y.Equals(o.Y);

        public override bool Equals(object obj) => this.Equals(obj as Vector2d);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);

        public override string ToString() => $"({this.X}, {this.Y})";
    }

    /// <summary>
    /// An immutable vector of any dimension with value equality.
    /// </summary>
    [Serializable]
    public sealed partial class VectorNd : IEquatable<VectorNd>
    {
        private readonly double[] elements;

        public VectorNd(double[] elements)
        {
            // The clone keeps the vector immutable against the caller's array, and a null array
            // throws here.
            this.elements = (double[])elements.Clone();
        }

        public double this[int index] => this.elements[index];

        public int Count => this.elements.Length;

        public IEnumerable<double> Elements => this.elements;

        public double SqMagnitude => this.Dot(this);

        public double Dot(VectorNd other)
        {
            double sum = 0.0;
            // The loop runs over this vector's length, so lengths should match: a shorter other
            // throws IndexOutOfRangeException, and extra elements of a longer one are ignored.
            for (int i = 0; i < this.elements.Length; i++)
            {
                sum += this.elements[i] * other.elements[i];
            }
            return sum;
        }

        /// <summary>
        /// The result has a's length, and b must be at least that long.
        /// </summary>
        public static VectorNd operator -(VectorNd a, VectorNd b) =>
            new VectorNd(a.elements.Select((x, i) => x - b.elements[i]).ToArray());

        /// <summary>
        /// Vectors of different lengths are unequal, and elements are compared in order with
        /// double.Equals.
        /// </summary>
        public bool Equals(VectorNd o) => o != null && this.elements.SequenceEqual(o.elements);

        public override bool Equals(object obj) => this.Equals(obj as VectorNd);

        /// <summary>
        /// Elements are added in order, so (1, 2) and (2, 1) usually hash differently, and equal
        /// vectors always hash the same.
        /// </summary>
        public override int GetHashCode()
        {
            HashCode hash = new HashCode();
            foreach (double x in this.elements)
            {
                hash.Add(x);
            }
            return hash.ToHashCode();
        }

        /// <summary>
        /// Each double is formatted with the current culture, for example (1, 2.5).
        /// </summary>
        public override string ToString() => "(" + string.Join(", ", this.elements) + ")";
    }
}
