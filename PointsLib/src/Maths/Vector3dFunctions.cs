namespace PointsLib.Maths
{
    using MathsLib;

    public static class Vector3dFunctions
    {
        /// <summary>
        /// The vector, reversed if at point it points away from the origin (the scanner), so that
        /// it points towards it.
        /// </summary>
        public static Vector3d flipTowards0WhenPointingFrom<T>(T point, Vector3d vector) where T : I3DCoordinate =>
            vector.Dot(point.AsVector3d()) > 0.0 ? -vector : vector;
    }
}
