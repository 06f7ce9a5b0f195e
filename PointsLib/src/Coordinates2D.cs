namespace PointsLib
{
    using System;
    using MathsLib;

    /// <summary>
    /// A circle in the plane: its centre, radius and squared radius, and a point test.
    /// </summary>
    public interface I2DCircle
    {
        I2DCoordinate Centre { get; }
        double SquareRadius { get; }
        double Radius { get; }
        bool Contains(I2DCoordinate point);
    }

    /// <summary>
    /// A triangle in the plane given by its three corners.
    /// </summary>
    public interface I2DTriangle
    {
        I2DCoordinate Vertex1 { get; }
        I2DCoordinate Vertex2 { get; }
        I2DCoordinate Vertex3 { get; }
    }

    /// <summary>
    /// A plain 2-D point with value equality.
    /// </summary>
    [Serializable]
    public sealed class Point2D : I2DCoordinate, IEquatable<Point2D>
    {
        private Point2D(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// The point (x, y).
        /// </summary>
        public static Point2D Create(double x, double y) => new Point2D(x, y);

        public double X { get; }
        public double Y { get; }
        public double R => Math.Sqrt(this.X * this.X + this.Y * this.Y);
        public Angle Phi => new Angle(Math.Atan2(this.Y, this.X));

        public bool Equals(Point2D o) => o != null && this.X.Equals(o.X) && this.Y.Equals(o.Y);

        public override bool Equals(object obj) => this.Equals(obj as Point2D);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y);

        public override string ToString() => $"({this.X}, {this.Y})";
    }

    public static class CoordinateFactory2D
    {
        /// <summary>
        /// The point whose position vector is the given vector.
        /// </summary>
        public static I2DCoordinate make2DCoordinateFromVector(Vector2d vector) => Point2D.Create(vector.X, vector.Y);
    }

    public static class Coordinate2DExtensions
    {
        /// <summary>
        /// The position vector of the point.
        /// </summary>
        public static Vector2d AsVector2d(this I2DCoordinate point) => new Vector2d(point.X, point.Y);
    }
}
