namespace PointsLib.Volumes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MathsLib;
    using Microsoft.FSharp.Collections;
    using PointsLib.Maths;
    using static PointsLib.Closures.VolumeClosures;

    /// <summary>
    /// A tetrahedron given by its four corners.
    /// </summary>
    [Serializable]
    public sealed class Teteraheadron
    {
        internal readonly I3DCoordinate vertex1;
        internal readonly I3DCoordinate vertex2;
        internal readonly I3DCoordinate vertex3;
        internal readonly I3DCoordinate vertex4;

        public Teteraheadron(I3DCoordinate vertex1, I3DCoordinate vertex2, I3DCoordinate vertex3, I3DCoordinate vertex4)
        {
            this.vertex1 = vertex1;
            this.vertex2 = vertex2;
            this.vertex3 = vertex3;
            this.vertex4 = vertex4;
        }

        /// <summary>
        /// The signed volume: positive when the face vertex1→vertex2→vertex3 turns anticlockwise seen
        /// from the side away from vertex4.
        /// </summary>
        public double Volume =>
            OffsetFromVertex4(this, this.vertex1).Dot(OffsetFromVertex4(this, this.vertex2).Cross(OffsetFromVertex4(this, this.vertex3))) / 6.0;
    }

    /// <summary>
    /// The volume a surface of triangles closes around a centre point, as the sum of the tetrahedra
    /// from each triangle to the centre.
    /// </summary>
    [Serializable]
    public sealed class TertaheadralSegmentVolume
    {
        internal readonly IEnumerable<ITriangle> surface;
        internal readonly I3DCoordinate centre;

        public TertaheadralSegmentVolume(IEnumerable<ITriangle> surface, I3DCoordinate centre)
        {
            this.surface = surface;
            this.centre = centre;
        }

        /// <summary>
        /// The sum of the signed tetrahedron volumes; for a closed surface with its faces wound
        /// anticlockwise seen from outside, the volume it encloses.
        /// </summary>
        public double Volume =>
            this.surface.Select(new TetrahedronFactory { segmentVolume = this }.Invoke).Sum(TetrahedronVolumeGetter.Instance.Invoke);
    }

    /// <summary>
    /// The volume between triangles and a plane, and how far points lie from it.
    /// </summary>
    [Serializable]
    public sealed class TrianglesToPlaneVolume
    {
        internal readonly Plane plane;
        internal readonly IEnumerable<ITriangle> triangles;

        public TrianglesToPlaneVolume(Plane plane, IEnumerable<ITriangle> triangles)
        {
            this.plane = plane;
            this.triangles = triangles;
        }

        /// <summary>
        /// The volume between the triangle and its foot on the plane: the area of that foot times the
        /// mean height of the corners, negative below the plane (against its normal).
        /// </summary>
        public double triVolume(ITriangle triangle)
        {
            Vector3d a = triangle.Vertex1.AsVector3d();
            Vector3d normal = this.plane.normalisedNormal;
            double footArea = Math.Abs((triangle.Vertex2.AsVector3d() - a).Cross(triangle.Vertex3.AsVector3d() - a).Dot(normal)) / 2.0;
            I3DCoordinate centre = Triangles.centrepoint(Triangles.fromITriangle(triangle));
            return footArea * normal.Dot(centre.AsVector3d() - this.plane.planePoint.AsVector3d());
        }

        /// <summary>
        /// The sum of the triangles' volumes to the plane.
        /// </summary>
        public double Volume => this.triangles.Sum(new TriangleVolumeFunction { volume = this }.Invoke);

        /// <summary>
        /// Each point with its foot on the plane and the vector to it, nearest the plane first.
        /// </summary>
        public IEnumerable<PointAssco> pointAssociations(IEnumerable<I3DCoordinate> points) =>
            SeqModule.SortBy(SqMagnitudeSelector.Instance, SeqModule.Map(new PointAssocoBuilder(new PlaneCrossingMapper { volume = this }), points));
    }

    /// <summary>
    /// A point, the point it is associated with, and the vector from the first to the second.
    /// </summary>
    [Serializable]
    public sealed class PointAssco
    {
        public PointAssco(I3DCoordinate mapped, I3DCoordinate closest, Vector3d distancevec)
        {
            this.mapped = mapped;
            this.closest = closest;
            this.distancevec = distancevec;
        }

        public I3DCoordinate mapped { get; }
        public I3DCoordinate closest { get; }
        public Vector3d distancevec { get; }
    }
}

namespace PointsLib.Closures
{
    using System;
    using MathsLib;

    internal static partial class VolumeClosures
    {
        /// <summary>
        /// The point, its crossing point, and the vector from the point to the crossing point.
        /// </summary>
        internal static Tuple<I3DCoordinate, I3DCoordinate, Vector3d> pointCrossingAndDisplacement(I3DCoordinate mapped, I3DCoordinate crossing) =>
            Tuple.Create(mapped, crossing, CoordinateExtensionsFSharp.DisplacementToPoint(mapped, crossing));
    }
}
