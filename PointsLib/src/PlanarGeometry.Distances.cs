namespace PointsLib
{
    using System;
    using MathsLib;

    public static partial class PlanarGeometry
    {
        /// <summary>
        /// The squared distance between two points.
        /// </summary>
        public static double sqDist<a, b>(a p1, b p2) where a : I2DCoordinate where b : I2DCoordinate
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// The distance between two points.
        /// </summary>
        public static double dist<a, b>(a p1, b p2) where a : I2DCoordinate where b : I2DCoordinate => Math.Sqrt(sqDist(p1, p2));

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public static Vector2d displacement<a, b>(a from, b to) where a : I2DCoordinate where b : I2DCoordinate =>
            new Vector2d(to.X - from.X, to.Y - from.Y);

        /// <summary>
        /// The point moved by the vector.
        /// </summary>
        public static I2DCoordinate displaceByVector<a>(Vector2d vector, a point) where a : I2DCoordinate =>
            CoordinateFactory2D.make2DCoordinateFromVector(Coordinate2DExtensions.AsVector2d(point) + vector);

        internal sealed partial class LineDistanceFunction
        {
            /// <summary>
            /// The signed perpendicular distance of the point from the line: positive to the right of a
            /// vertical line and above a sloping one.
            /// </summary>
            public override double Invoke(I2DCoordinate point)
            {
                if (this.line is Line.InterceptGradient ig)
                {
                    return (point.Y - (ig.item2 * point.X + ig.item1)) / Math.Sqrt(1.0 + ig.item2 * ig.item2);
                }
                return point.X - ((Line.Vertical)this.line).item;
            }
        }

        internal sealed partial class ComposedDistanceFunction
        {
            /// <summary>
            /// The size of the inner signed distance.
            /// </summary>
            public override double Invoke(I2DCoordinate point) => Math.Abs(this.signedDistance.Invoke(point));
        }
    }
}
