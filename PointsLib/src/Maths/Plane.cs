/*
 * Models a plane as a point on it plus a normal vector. It computes where a ray from a given point
 * crosses the plane. The public methods all route through signedDistanceInDirectionTo, and
 * crossingPointAlong turns that distance into a Point3D.
 */
namespace PointsLib.Maths
{
    using Microsoft.FSharp.Core;
    using MathsLib;
    using PointsLib;
    using System;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class Plane
    {
        internal I3DCoordinate planePoint;
        internal Vector3d normalisedNormal;

        public Vector3d Normal =>
            this.normalisedNormal;

        public I3DCoordinate PointOnPlane =>
            this.planePoint;

        public double SignedDistanceInDirectionToPlane<T>(T point, Vector3d direction) where T: I3DCoordinate
        {
            return this.signedDistanceInDirectionTo<T>(point, direction);
        }

        public I3DCoordinate CrossingPoint<T>(T point, Vector3d direction) where T: I3DCoordinate
        {
            return this.crossingPointAlong<T>(point, direction);
        }

        /// <summary>
        /// The line's anchor becomes the ray's start and its direction becomes the ray's direction.
        /// </summary>
        public I3DCoordinate CrossingPoint(Line line) => 
            this.crossingPointAlong<I3DCoordinate>(line.anchorPoint, line.directionVector);

        public I3DCoordinate NearestPointOnPlaneTo(I3DCoordinate point)
        {
            // Stepping along the normal from the point gives the perpendicular foot on the plane.
            // The denominator is the normal dotted with itself.
            return this.crossingPointAlong<I3DCoordinate>(point, this.normalisedNormal);
        }

        /// <summary>
        /// Only the normal's sign changes. Signed distances and crossing points along a given
        /// direction come out unchanged, because the negated normal appears in both the numerator
        /// and the denominator.
        /// </summary>
        public static Plane CreateFlippedPlane(Plane plane)
        {
            return new Plane(plane.planePoint, -plane.normalisedNormal);
        }

        /// <summary>
        /// Computes n·(p0 − p) / n·d. For the plane through the origin with normal (0,0,1), point
        /// (1,1,5) and direction (0,0,−1), this gives −5 / −1 = 5. If the direction lies parallel
        /// to the plane, n·d is 0 and the double division yields infinity or NaN instead of
        /// throwing.
        /// </summary>
        internal double signedDistanceInDirectionTo<T>(T point, Vector3d direction) where T: I3DCoordinate =>
            this.normalisedNormal.Dot(this.planePoint.AsVector3d() - point.AsVector3d()) / this.normalisedNormal.Dot(direction);

        internal I3DCoordinate crossingPointAlong<T>(T point, Vector3d direction) where T: I3DCoordinate
        {
            double distance = this.signedDistanceInDirectionTo<T>(point, direction);
            // Moves the point by direction × distance. In the example above, (1,1,5) + (0,0,−1)·5
            // = (1,1,0).
            return new Point3D(point.AsVector3d() + direction * distance);
        }

        /// <summary>
        /// Scales the point as a ray from the origin by n·p0 / n·p. For the plane z = 2 with normal
        /// (0,0,1) and point (1,1,1), the scale is 2, giving (2,2,2).
        /// </summary>
        internal I3DCoordinate crossingPointFromOrigin<T>(T point) where T: I3DCoordinate
        {
            double scale = this.normalisedNormal.Dot(this.planePoint.AsVector3d()) / this.normalisedNormal.Dot(point.AsVector3d());
            return new Point3D(point.AsVector3d() * scale);
        }
    }
}
