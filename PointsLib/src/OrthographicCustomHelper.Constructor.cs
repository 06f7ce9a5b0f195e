namespace PointsLib
{
    using MathsLib;
    using PointsLib.Maths;

    public partial class OrthographicCustomHelper
    {
        /// <summary>
        /// The orthographic projection onto the plane: Solution gives a point's coordinates along the
        /// plane's U and V unit vectors, measured from the plane's point.
        /// </summary>
        public OrthographicCustomHelper(OrientedPlane plane)
        {
            Vector3d u = plane.U_UnitVector;
            Vector3d v = plane.V_UnitVector;
            this.plane = plane;
            this.array = new double[,] { { u.X, u.Y, u.Z }, { v.X, v.Y, v.Z } };
            this.matrix = new RealMatrix(this.array);
        }
    }
}
