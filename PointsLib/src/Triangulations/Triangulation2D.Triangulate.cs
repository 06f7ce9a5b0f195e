namespace PointsLib.Triangulations
{
    using System.Collections.Generic;
    using Microsoft.FSharp.Collections;
    using PointsLib.Closures;
    using PointsLib.Expressions;

    public static partial class Triangulation2D
    {
        /// <summary>
        /// The Delaunay triangulation of the points: Pass with its triangles, or Fail with the edges
        /// where construction stopped. Throws ArgumentException for a NaN coordinate or fewer than 3
        /// points.
        /// </summary>
        public static PassFail<IEnumerable<I2DTriangle>, FSharpList<TwoDEdge>> triangulate<TPoint>(IEnumerable<TPoint> points) where TPoint : I2DCoordinate =>
            Builders.ComputationBuilders.PassFail.Bind(DelauneyGrapher.triangulate(ListModule.OfSeq(SeqModule.Map(PointToBareConverter<TPoint>.Instance, points))), TriangleSetMapper.Instance);
    }
}
