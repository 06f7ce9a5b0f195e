/*
 * Function objects for change detection over spatial trees: one picks the column of a matrix that
 * pairs with the smallest of a list of values, and two search a tree around a point. Constructors
 * for the displacement functions store the detection, the reference point and their helpers for
 * later calls. The two search classes keep the SpatialTreeChangeDetection itself rather than
 * copying its radius.
 */
namespace PointsLib.Closures
{
    using System.Collections.Generic;
    using System.Linq;
    using MathsLib;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.DataStructures;
    using PointsLib.Monitoring.Technical;

    internal static partial class NeighbourhoodClosures
    {
        internal sealed partial class ColumnVectorSolverFunc<T>
        {
            /// <summary>
            /// The column of vectors at the index of the smallest of values.
            /// </summary>
            public override VectorNd Invoke(IReadOnlyList<T> values, RealMatrix vectors)
            {
                // The comparison with Min gives the first index holding the smallest value, so
                // ties go to the lower column: values [3, 1, 1] give column 1. Seq.min throws on
                // an empty sequence, so values must not be empty.
                int column = SeqModule.FindIndex(new EqualsToFunc<T>(SeqModule.Min(values)), values);
                // Reads the chosen column one row at a time, so the result has vectors.RowCount
                // entries.
                return new VectorNd(Enumerable.Range(0, vectors.RowCount).Select(row => vectors[row, column]).ToArray());
            }
        }

        /// <summary>
        /// The points of the tree within the change detection's neighbourhood radius of a point.
        /// </summary>
        internal sealed class PointNeighbourhoodSearch<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, ISpatialTree<TPoint>, I3DPointSet<TPoint>> where TPoint : I3DCoordinate
        {
            /// <summary>
            /// NeighbourhoodRadius is read from this object on every Invoke, so a radius changed
            /// after construction applies to later searches.
            /// </summary>
            public SpatialTreeChangeDetection @this;

            internal PointNeighbourhoodSearch(SpatialTreeChangeDetection @this)
            {
                this.@this = @this;
            }

            /// <summary>
            /// Converts the tree's WithinRadius result to a point set, so callers get its count,
            /// means and bounds.
            /// </summary>
            public override I3DPointSet<TPoint> Invoke(I3DCoordinate point, ISpatialTree<TPoint> tree) =>
                tree.WithinRadius(point, this.@this.NeighbourhoodRadius).AsI3DPointSet();
        }

        /// <summary>
        /// The point of the tree nearest to a point.
        /// </summary>
        internal sealed class NearestNeighbourSearch<TPoint> : OptimizedClosures.FSharpFunc<I3DCoordinate, ISpatialTree<TPoint>, FSharpOption<TPoint>> where TPoint : class, I3DCoordinate
        {
            public SpatialTreeChangeDetection @this;

            internal NearestNeighbourSearch(SpatialTreeChangeDetection @this)
            {
                this.@this = @this;
            }

            /// <summary>
            /// Passes the tree's option through unchanged; this class adds nothing to Nearest.
            /// </summary>
            public override FSharpOption<TPoint> Invoke(I3DCoordinate point, ISpatialTree<TPoint> tree) => tree.Nearest(point);
        }

        internal sealed partial class DisplacementPointFunc<TPoint>
        {
            /// <summary>
            /// The point of the tree that was found nearest to refPt; it is stored beside refPt so
            /// the function can use both.
            /// </summary>
            public I3DCoordinate nearest;

            /// <summary>
            /// The constructor only stores its arguments; the function does no work until it is
            /// invoked.
            /// </summary>
            internal DisplacementPointFunc(SpatialTreeChangeDetection @this, TPoint refPt, I3DCoordinate nearest)
            {
                this.@this = @this;
                this.refPt = refPt;
                this.nearest = nearest;
            }
        }

        internal sealed partial class NormalDisplacementFunc<TPoint, TTreePoint>
        {
            /// <summary>
            /// normalDict maps points of type TPoint to their normals, and tryGetValue is kept as
            /// an FSharpTypeFunc so that it can later be specialised to a concrete type.
            /// </summary>
            internal NormalDisplacementFunc(SpatialTreeChangeDetection @this, FSharpTypeFunc tryGetValue, IDictionary<TPoint, Vector3d> normalDict, TPoint refPt)
            {
                this.@this = @this;
                this.tryGetValue = tryGetValue;
                this.normalDict = normalDict;
                this.refPt = refPt;
            }
        }

        internal sealed partial class DisplacementDetectionFunc<TPoint, TTreePoint>
        {
            /// <summary>
            /// findNearestNeighbour is held untyped as object, beside the tryGetValue type
            /// function.
            /// </summary>
            internal DisplacementDetectionFunc(SpatialTreeChangeDetection @this, object findNearestNeighbour, FSharpTypeFunc tryGetValue)
            {
                this.@this = @this;
                this.findNearestNeighbour = findNearestNeighbour;
                this.tryGetValue = tryGetValue;
            }
        }
    }
}
