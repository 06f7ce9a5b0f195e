/*
 * Maps a 3D point through a stored matrix after expressing it relative to the oriented plane's
 * point.
 */
namespace PointsLib
{
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using MathsLib;
    using PointsLib.Maths;
    using System;

    [Serializable, CompilationMapping(SourceConstructFlags.ObjectType)]
    public partial class OrthographicCustomHelper
    {
        internal OrientedPlane plane;
        internal double[,] array;
        internal RealMatrix matrix;

        /// <summary>
        /// The point's offset from the plane point is turned into an array of its components, then
        /// multiplied by matrix. The result's length follows the matrix's row count.
        /// </summary>
        public VectorNd Solution(I3DCoordinate point) => 
            (this.matrix * new VectorNd(ArrayModule.OfSeq<double>((point.AsVector3d() - this.plane.planePoint.AsVector3d()).Elements)));
    }
}
