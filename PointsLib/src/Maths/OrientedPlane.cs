/*
 * Extends Plane with two extra in-plane vectors, u and v, that fix an orientation on the plane.
 * The flip helpers build a new plane with the same point and the opposite normal. Only the u
 * vector is passed on, and v is never given to the constructor.
 */
namespace PointsLib.Maths
{
    using Microsoft.FSharp.Core;
    using MathsLib;
    using System;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class OrientedPlane : Plane
    {
        internal Vector3d u;
        internal Vector3d v;

        public Vector3d U_UnitVector =>
            this.u;

        public Vector3d V_UnitVector =>
            this.v;

        /// <summary>
        /// Negates u along with the normal.
        /// </summary>
        public static OrientedPlane CreateFlippedPlane_VInvariant(OrientedPlane plane)
        {
            return new OrientedPlane(plane.planePoint, -plane.normalisedNormal, -plane.u);
        }

        /// <summary>
        /// Keeps u as it is while the normal is negated.
        /// </summary>
        public static OrientedPlane CreateFlippedPlane_UInvariant(OrientedPlane plane)
        {
            return new OrientedPlane(plane.planePoint, -plane.normalisedNormal, plane.u);
        }
    }
}
