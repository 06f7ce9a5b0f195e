namespace PointsLib
{
    using System;
    using Microsoft.FSharp.Core;
    using Bare2DPoint = PointsLib.PlanarGeometry.Bare2DPoint;

    public partial interface ITriangle
    {
        /// <summary>
        /// True when the point lies in or on the image of the triangle's corners in the plane of the
        /// projection.
        /// </summary>
        bool Is2DPointInTriangle(I2DCoordinate point, IProjection<I2DCoordinate, I3DCoordinate> pointSet) =>
            Triangles2D.containsInclusive(
                new Triangle2DRecord(
                    PlanarGeometry.toBare(pointSet.Corresponding2DPoint(this.Vertex1)),
                    PlanarGeometry.toBare(pointSet.Corresponding2DPoint(this.Vertex2)),
                    PlanarGeometry.toBare(pointSet.Corresponding2DPoint(this.Vertex3))),
                point);
    }

    /// <summary>
    /// A triangulation of points in space made through their projection to a plane.
    /// </summary>
    public interface ITriangulation<TTriangle>
    {
        /// <summary>
        /// The two-way map between the triangulated points and their images in the plane.
        /// </summary>
        IProjection<I2DCoordinate, I3DCoordinate> TriangulablePointSet { get; }
    }

    /// <summary>
    /// A triangle in space given by its three corners.
    /// </summary>
    [Serializable, CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Triangle : ITriangle
    {
        internal readonly I3DCoordinate v1;
        internal readonly I3DCoordinate v2;
        internal readonly I3DCoordinate v3;

        public Triangle(I3DCoordinate v1, I3DCoordinate v2, I3DCoordinate v3)
        {
            this.v1 = v1;
            this.v2 = v2;
            this.v3 = v3;
        }

        public I3DCoordinate Vertex1 => this.v1;
        public I3DCoordinate Vertex2 => this.v2;
        public I3DCoordinate Vertex3 => this.v3;
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Triangle3D
    {
        /// <summary>
        /// The triangle in space whose corners are the images of the planar triangle's corners, in
        /// the same order.
        /// </summary>
        internal static ITriangle mappedFrom2D<T>(FSharpFunc<Bare2DPoint, T> map, Triangle2DRecord triangle) where T : I3DCoordinate =>
            new Triangle(map.Invoke(triangle.v1), map.Invoke(triangle.v2), map.Invoke(triangle.v3));
    }
}
