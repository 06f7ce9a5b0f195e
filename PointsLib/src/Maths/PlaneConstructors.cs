namespace PointsLib.Maths
{
    using MathsLib;

    public partial class Plane
    {
        /// <summary>
        /// The plane through point with the given normal, which is scaled to unit length.
        /// </summary>
        public Plane(I3DCoordinate point, Vector3d normal)
        {
            this.planePoint = point;
            this.normalisedNormal = normal.Normalised;
        }
    }

    public partial class OrientedPlane
    {
        /// <summary>
        /// The plane with in-plane axes u (made unit and perpendicular to the normal) and v = normal x u.
        /// </summary>
        public OrientedPlane(I3DCoordinate point, Vector3d normal, Vector3d u)
            : base(point, normal)
        {
            this.u = (u - this.normalisedNormal * this.normalisedNormal.Dot(u)).Normalised;
            this.v = this.normalisedNormal.Cross(this.u);
        }
    }
}
