/*
 * Wraps a 3D-to-2D projection object as an F# function value, so F# collection functions can map
 * 3D coordinates to their 2D counterparts by calling the projection once per point.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using PointsLib.Triangulations;

namespace PointsLib.Closures
{
    internal static class ProjectionAdapters
    {
        [System.Serializable]
        internal sealed class ProjectionFunc
                : FSharpFunc<PointsLib.I3DCoordinate, PointsLib.I2DCoordinate>
        {
            public PointsLib.IProjection<PointsLib.I2DCoordinate, PointsLib.I3DCoordinate> projection;
            internal ProjectionFunc(PointsLib.IProjection<PointsLib.I2DCoordinate, PointsLib.I3DCoordinate> projection)
            {
                this.projection = projection;
            }
            /// <summary>
            /// Each call defers entirely to whichever projection the field holds at call time.
            /// </summary>
            public override PointsLib.I2DCoordinate Invoke(PointsLib.I3DCoordinate point)
            {
                return projection.Corresponding2DPoint(point);
            }
        }
    }
}
