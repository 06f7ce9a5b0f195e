namespace PointsLib
{
    using System;

    /// <summary>
    /// A 2-D point ordered lexicographically: by X, then by Y.
    /// </summary>
    [Serializable]
    public sealed class Lexigraphic2D : IComparable<Lexigraphic2D>, IComparable, IEquatable<Lexigraphic2D>
    {
        private readonly I2DCoordinate point;

        public Lexigraphic2D(I2DCoordinate point)
        {
            this.point = point;
        }

        public int CompareTo(Lexigraphic2D other)
        {
            int byX = this.point.X.CompareTo(other.point.X);
            return byX != 0 ? byX : this.point.Y.CompareTo(other.point.Y);
        }

        public int CompareTo(object obj) => this.CompareTo((Lexigraphic2D)obj);

        public bool Equals(Lexigraphic2D other) => other != null && this.CompareTo(other) == 0;

        public override bool Equals(object obj) => this.Equals(obj as Lexigraphic2D);

        public override int GetHashCode() => HashCode.Combine(this.point.X, this.point.Y);
    }

    /// <summary>
    /// A two-way map between points of a plane (T2) and of space (T3).
    /// </summary>
    public interface IProjection<T2, T3>
    {
        T2 Corresponding2DPoint(T3 point);

        T3 Corresponding3DPoint(T2 point);
    }
}
