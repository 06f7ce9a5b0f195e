namespace PointsLib
{
    using System;
    using System.Collections.Generic;
    using MathsLib;

    /// <summary>
    /// A point in three dimensions.
    /// </summary>
    public interface I3DCoordinate
    {
        double X { get; }
        double Y { get; }
        double Z { get; }
    }

    /// <summary>
    /// A point in the plane, in Cartesian (X, Y) and polar (R, Phi) form.
    /// </summary>
    public interface I2DCoordinate
    {
        double X { get; }
        double Y { get; }
        double R { get; }
        Angle Phi { get; }
    }

    /// <summary>
    /// A finite set of points with its count, means and bounds.
    /// </summary>
    public interface I3DPointSet<T> : IEnumerable<T>
    {
        int Count { get; }
        double MeanX { get; }
        double MeanY { get; }
        double MeanZ { get; }
        double MinX { get; }
        double MaxX { get; }
        double MinY { get; }
        double MaxY { get; }
        double MinZ { get; }
        double MaxZ { get; }
    }

    public static class I3DCoordinateExtensions
    {
        public static Vector3d AsVector3d(this I3DCoordinate point) => new Vector3d(point.X, point.Y, point.Z);
    }

    /// <summary>
    /// A plain 3-D point with value equality.
    /// </summary>
    [Serializable]
    public sealed class Point3D : I3DCoordinate, IEquatable<Point3D>
    {
        public Point3D(Vector3d position)
        {
            this.X = position.X;
            this.Y = position.Y;
            this.Z = position.Z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public bool Equals(Point3D o) => o != null && this.X.Equals(o.X) && this.Y.Equals(o.Y) && this.Z.Equals(o.Z);

        public override bool Equals(object obj) => this.Equals(obj as Point3D);

        public override int GetHashCode() => HashCode.Combine(this.X, this.Y, this.Z);

        public override string ToString() => $"({this.X}, {this.Y}, {this.Z})";
    }

    public static class CoordinateFactory3D
    {
        public static I3DCoordinate createCartesian(double x, double y, double z) => new Point3D(new Vector3d(x, y, z));
    }
}
