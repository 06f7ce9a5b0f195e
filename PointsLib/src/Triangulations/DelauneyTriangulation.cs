namespace PointsLib.Triangulations
{
    using System;
    using System.Collections.Generic;
    using PointsLib.Closures;
    using Bare2DPoint = PointsLib.PlanarGeometry.Bare2DPoint;

    /// <summary>
    /// Points in space prepared for triangulation in the plane of a projection: each projected point
    /// is kept under its bare copy so that planar triangles map back to the points in space.
    /// </summary>
    public sealed partial class DelauneyTriangulation : ITriangulation<ITriangle>
    {
        internal readonly Dictionary<Bare2DPoint, I2DCoordinate> barePoints = new Dictionary<Bare2DPoint, I2DCoordinate>();
        internal readonly IProjection<I2DCoordinate, I3DCoordinate> projection;

        public DelauneyTriangulation(IEnumerable<I3DCoordinate> points, IProjection<I2DCoordinate, I3DCoordinate> projection)
        {
            this.projection = projection;
            ProjectionAdapters.ProjectionFunc to2D = new ProjectionAdapters.ProjectionFunc(projection);
            foreach (I3DCoordinate point in points)
            {
                Tuple<Bare2DPoint, I2DCoordinate> pair = ProjectionClosures.BarePointPairing.Instance.Invoke(to2D.Invoke(point));
                this.barePoints[pair.Item1] = pair.Item2;
            }
        }

        public IProjection<I2DCoordinate, I3DCoordinate> TriangulablePointSet => this.projection;

        /// <summary>
        /// The triangle in space over a triangle of the projected points.
        /// </summary>
        internal ITriangle to3D(Triangle2DRecord triangle) =>
            new ProjectionClosures.MappedTriangleFactory(new ProjectionClosures.BarePointProjector
            {
                triangulation = this,
                projection = new ProjectionClosures.ProjectionMapper(this.projection),
            }).Invoke(triangle);
    }
}
