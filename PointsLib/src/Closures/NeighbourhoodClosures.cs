/*
 * Builds the function objects that turn spatial-tree searches into per-point surface normals and
 * per-point displacements. A neighbourhood search feeds PlaneNormalCalculator, which fits a plane
 * to the centred points and returns its normal; NeighbourhoodNormalFunc does this only for
 * neighbourhoods of at least 8 points. A nearest-neighbour search, a lookup of the point's stored
 * normal and DisplacementPointFunc then yield a displaced point. Each stage returns an F# option
 * and is chained with OptionModule.Bind, so any None ends the chain with None. The normals
 * dictionary must be filled before displacement detection runs, or every point without an entry
 * gives None.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Quotations;

using MathsLib;

using PointsLib;
using PointsLib.DataStructures;
using PointsLib.Monitoring;
using PointsLib.Utility;


namespace PointsLib.Closures
{
    internal static partial class NeighbourhoodClosures
    {
        /// <summary>
        /// Carries a detection instance and, through DirectInvoke, produces a point-neighbourhood
        /// search for any point type, so one stored object can serve several generic
        /// instantiations.
        /// </summary>
        [System.SerializableAttribute()]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class FindPointNeighbourhoodFactory
        {
            /// <summary>
            /// Passed unchanged into every PointNeighbourhoodSearch that DirectInvoke creates.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// Allocates a new search on each call; the result is curried, taking a coordinate
            /// first and then a tree, and yields the point set found around that coordinate.
            /// </summary>
            internal FSharpFunc<PointsLib.I3DCoordinate, FSharpFunc<PointsLib.DataStructures.ISpatialTree<TPoint>, PointsLib.I3DPointSet<TPoint>>> DirectInvoke<TPoint>() where TPoint : PointsLib.I3DCoordinate
            {
                return new NeighbourhoodClosures.PointNeighbourhoodSearch<TPoint>(this.@this);
            }
        }

        /// <summary>
        /// Counterpart of FindPointNeighbourhoodFactory for nearest-neighbour search; the search it
        /// builds returns an option of the tree's point type.
        /// </summary>
        [System.SerializableAttribute()]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class FindNearestNeighbourFactory
        {
            /// <summary>
            /// Passed unchanged into every NearestNeighbourSearch that DirectInvoke creates.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// Allocates a new search per call; curried as coordinate, then tree, then an option
            /// holding the neighbour.
            /// </summary>
            internal FSharpFunc<PointsLib.I3DCoordinate, FSharpFunc<PointsLib.DataStructures.ISpatialTree<TPoint>, FSharpOption<TPoint>>> DirectInvoke<TPoint>() where TPoint : class, PointsLib.I3DCoordinate
            {
                return new NeighbourhoodClosures.NearestNeighbourSearch<TPoint>(this.@this);
            }
        }

        /// <summary>
        /// First stage of a two-stage generic function: Specialize on the key type gives a
        /// DictionaryLookupSpecializer, and Specialize on that with the value type gives a
        /// TryGetValueFunction, as done in NormalDisplacementFunc with TPoint and Vector3d.
        /// </summary>
        [Serializable]
        internal sealed class DictionaryLookupTypeFunc : Microsoft.FSharp.Core.FSharpTypeFunc
        {
            internal DictionaryLookupTypeFunc()
            {
            }

            /// <summary>
            /// Each call allocates a new specializer that keeps a reference back to this type
            /// function.
            /// </summary>
            public override object Specialize<TKey>()
            {
                return new NeighbourhoodClosures.DictionaryLookupSpecializer<TKey>(this);
            }

            /// <summary>
            /// The type function holds no state, so one shared instance serves every key type.
            /// </summary>
            internal static readonly NeighbourhoodClosures.DictionaryLookupTypeFunc Instance = new NeighbourhoodClosures.DictionaryLookupTypeFunc();
        }

        [Serializable]
        internal sealed class DictionaryLookupSpecializer<TKey> : Microsoft.FSharp.Core.FSharpTypeFunc
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public NeighbourhoodClosures.DictionaryLookupTypeFunc TypeFunc;

            /// <summary>
            /// Keeps the outer type function so the final lookup closure can carry both stages.
            /// </summary>
            internal DictionaryLookupSpecializer(NeighbourhoodClosures.DictionaryLookupTypeFunc typeFunc)
            {
                this.TypeFunc = typeFunc;
            }

            /// <summary>
            /// Allocates a new lookup closure per call, fixing both the key and the value type.
            /// </summary>
            public override object Specialize<TValue>()
            {
                return new NeighbourhoodClosures.TryGetValueFunction<TKey, TValue>(this.TypeFunc, this);
            }
        }

        /// <summary>
        /// Derives from the optimized two-argument closure so FSharpFunc.InvokeFast can pass key
        /// and dictionary in one call instead of building an intermediate function.
        /// </summary>
        [Serializable]
        internal sealed class TryGetValueFunction<TKey, TValue> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<TKey, IDictionary<TKey, TValue>, FSharpOption<TValue>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public NeighbourhoodClosures.DictionaryLookupTypeFunc TypeFunc;

            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public NeighbourhoodClosures.DictionaryLookupSpecializer<TKey> Parent;

            internal TryGetValueFunction(NeighbourhoodClosures.DictionaryLookupTypeFunc typeFunc, NeighbourhoodClosures.DictionaryLookupSpecializer<TKey> parent)
            {
                this.TypeFunc = typeFunc;
                this.Parent = parent;
            }

            /// <summary>
            /// Returns Some(value) when the key is present and None otherwise; a stored value equal
            /// to the type's default, such as a zero vector, still comes back as Some. A null
            /// dictionary throws NullReferenceException at the TryGetValue call.
            /// </summary>
            public override FSharpOption<TValue> Invoke(TKey key, IDictionary<TKey, TValue> dict)
            {
                TValue value = default(TValue);

                if (dict.TryGetValue(key, out value))
                {
                    return FSharpOption<TValue>.Some(value);
                }

                // F# represents None as null, so returning null here is the absent result that
                // OptionModule.Bind later treats as no value.
                return null;
            }
        }

        /// <summary>
        /// Wraps a tree-to-point-set function and forwards to it without adding behaviour.
        /// </summary>
        [Serializable]
        internal sealed class SpatialTreeNeighbourhoodFunc<TPoint> : Microsoft.FSharp.Core.FSharpFunc<PointsLib.DataStructures.ISpatialTree<TPoint>, PointsLib.I3DPointSet<TPoint>> where TPoint : PointsLib.I3DCoordinate
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<PointsLib.DataStructures.ISpatialTree<TPoint>, PointsLib.I3DPointSet<TPoint>> Inner;

            internal SpatialTreeNeighbourhoodFunc(FSharpFunc<PointsLib.DataStructures.ISpatialTree<TPoint>, PointsLib.I3DPointSet<TPoint>> inner)
            {
                this.Inner = inner;
            }

            public override PointsLib.I3DPointSet<TPoint> Invoke(PointsLib.DataStructures.ISpatialTree<TPoint> tree)
            {
                return Inner.Invoke(tree);
            }
        }

        /// <summary>
        /// Adapter that lets the query point have a different type from the points stored in the
        /// tree, passing it to the search as a plain coordinate.
        /// </summary>
        [Serializable]
        internal sealed class PointToNeighbourhoodFunc<TPoint, TTreePoint> : Microsoft.FSharp.Core.FSharpFunc<TPoint, Microsoft.FSharp.Core.FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, PointsLib.I3DPointSet<TTreePoint>>> where TPoint : PointsLib.I3DCoordinate where TTreePoint : PointsLib.I3DCoordinate
        {
            /// <summary>
            /// Held as object; it must be a FindPointNeighbourhoodFactory because Invoke casts it
            /// back to that type.
            /// </summary>
            public object findPointNeighbourhood;

            internal PointToNeighbourhoodFunc(object findPointNeighbourhood)
            {
                this.findPointNeighbourhood = findPointNeighbourhood;
            }

            /// <summary>
            /// Calls DirectInvoke on every invocation, so each query point gets its own newly
            /// allocated search.
            /// </summary>
            public override Microsoft.FSharp.Core.FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, PointsLib.I3DPointSet<TTreePoint>> Invoke(TPoint point)
            {
                // The stored factory is held as object and cast back here. It must be a
                // FindPointNeighbourhoodFactory, otherwise the cast throws InvalidCastException.
                // The query point is passed as the coordinate interface that the search expects.
                FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, PointsLib.I3DPointSet<TTreePoint>> neighbourhoodOf =
                    ((NeighbourhoodClosures.FindPointNeighbourhoodFactory)findPointNeighbourhood).DirectInvoke<TTreePoint>().Invoke(point);
                // Wraps the partially applied search so the caller receives a function awaiting
                // only the tree.
                return new NeighbourhoodClosures.SpatialTreeNeighbourhoodFunc<TTreePoint>(neighbourhoodOf);
            }
        }

        /// <summary>
        /// Used as the binder for OptionModule.Bind: it always returns Some, so the bound result is
        /// None only when the incoming normal was None.
        /// </summary>
        [Serializable]
        internal sealed class PairWithVectorFunc<TPoint> : Microsoft.FSharp.Core.FSharpFunc<MathsLib.Vector3d, FSharpOption<Tuple<TPoint, MathsLib.Vector3d>>> where TPoint : PointsLib.I3DCoordinate
        {
            public TPoint Point;

            internal PairWithVectorFunc(TPoint point)
            {
                this.Point = point;
            }

            public override FSharpOption<Tuple<TPoint, MathsLib.Vector3d>> Invoke(MathsLib.Vector3d vec)
            {
                return FSharpOption<Tuple<TPoint, MathsLib.Vector3d>>.Some(new Tuple<TPoint, MathsLib.Vector3d>(Point, vec));
            }
        }

        /// <summary>
        /// Predicate that compares each argument with the stored value using F# generic equality,
        /// so tuples, arrays and records are compared by content rather than by reference.
        /// </summary>
        [Serializable]
        internal sealed class EqualsToFunc<T> : Microsoft.FSharp.Core.FSharpFunc<T, bool>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public T minVal;

            internal EqualsToFunc(T minVal)
            {
                this.minVal = minVal;
            }

            /// <summary>
            /// Example: with a stored value of 3, Invoke(3) is true and Invoke(4) is false.
            /// </summary>
            public override bool Invoke(T y)
            {
                return Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<T>(minVal, y);
            }
        }

        /// <summary>
        /// Type-generic producer of ColumnVectorSolverFunc; PlaneNormalCalculator uses Instance and
        /// specializes it to double before applying it to decomposition results.
        /// </summary>
        [Serializable]
        internal sealed class ColumnVectorTypeFunc : Microsoft.FSharp.Core.FSharpTypeFunc
        {
            internal ColumnVectorTypeFunc()
            {
            }

            /// <summary>
            /// Allocates a new solver per call, keeping a reference to this type function.
            /// </summary>
            public override object Specialize<T>()
            {
                return new NeighbourhoodClosures.ColumnVectorSolverFunc<T>(this);
            }

            /// <summary>
            /// Stateless, so one instance is shared by every plane fit.
            /// </summary>
            internal static readonly NeighbourhoodClosures.ColumnVectorTypeFunc Instance = new NeighbourhoodClosures.ColumnVectorTypeFunc();
        }

        [Serializable]
        internal sealed partial class ColumnVectorSolverFunc<T> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<IReadOnlyList<T>, MathsLib.RealMatrix, MathsLib.VectorNd>
        {
            /// <summary>
            /// ColumnVectorSolverFunc is a two-argument closure taking a list of values and a
            /// matrix and returning a VectorNd; PlaneNormalCalculator uses that vector as the plane
            /// normal and requires it to have exactly 3 components.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public NeighbourhoodClosures.ColumnVectorTypeFunc TypeFunc;

            internal ColumnVectorSolverFunc(NeighbourhoodClosures.ColumnVectorTypeFunc typeFunc)
            {
                this.TypeFunc = typeFunc;
            }
        }

        /// <summary>
        /// Turns each point into its offset from the neighbourhood mean, giving centred coordinates
        /// for the SVD branch. Example: point (3, 4, 5) with mean (1, 1, 1) gives [2, 3, 4].
        /// </summary>
        [Serializable]
        internal sealed class SvdOffsetMapper<TPoint> : FSharpFunc<TPoint, double[]> where TPoint : PointsLib.I3DCoordinate
        {
            /// <summary>
            /// The means are read on each Invoke, and SeqModule.Map is lazy, so the set must keep
            /// the same means until the mapped sequence has been enumerated.
            /// </summary>
            public PointsLib.I3DPointSet<TPoint> pointNeighbourhood;

            internal SvdOffsetMapper(PointsLib.I3DPointSet<TPoint> pointNeighbourhood)
            {
                this.pointNeighbourhood = pointNeighbourhood;
            }

            public override double[] Invoke(TPoint pt)
            {
                return new double[]
                {
                    pt.X - this.pointNeighbourhood.MeanX,
                    pt.Y - this.pointNeighbourhood.MeanY,
                    pt.Z - this.pointNeighbourhood.MeanZ
                };
            }
        }

        /// <summary>
        /// Same centring arithmetic as SvdOffsetMapper, used by the eigen-decomposition branch;
        /// point (0, 2, 2) with mean (1, 1, 1) gives [-1, 1, 1].
        /// </summary>
        [Serializable]
        internal sealed class EigenOffsetMapper<TPoint> : FSharpFunc<TPoint, double[]> where TPoint : PointsLib.I3DCoordinate
        {
            /// <summary>
            /// Means are read lazily during enumeration, as in SvdOffsetMapper.
            /// </summary>
            public PointsLib.I3DPointSet<TPoint> pointNeighbourhood;

            internal EigenOffsetMapper(PointsLib.I3DPointSet<TPoint> pointNeighbourhood)
            {
                this.pointNeighbourhood = pointNeighbourhood;
            }

            public override double[] Invoke(TPoint pt)
            {
                return new double[]
                {
                    pt.X - this.pointNeighbourhood.MeanX,
                    pt.Y - this.pointNeighbourhood.MeanY,
                    pt.Z - this.pointNeighbourhood.MeanZ
                };
            }
        }

        /// <summary>
        /// Wraps a matrix-to-vector function and forwards to it unchanged.
        /// </summary>
        [Serializable]
        internal sealed class SolverResultFunc : Microsoft.FSharp.Core.FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd> Inner;

            internal SolverResultFunc(Microsoft.FSharp.Core.FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd> inner)
            {
                this.Inner = inner;
            }

            public override MathsLib.VectorNd Invoke(MathsLib.RealMatrix vectors)
            {
                return Inner.Invoke(vectors);
            }
        }

        /// <summary>
        /// Adapts the eigen branch to the column-vector solver: it takes eigenvalues as an array
        /// and returns a function that still awaits the eigenvector matrix.
        /// </summary>
        [Serializable]
        internal sealed class EigenvectorSolverFunc : Microsoft.FSharp.Core.FSharpFunc<double[], FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd>>
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpTypeFunc minColVec;

            internal EigenvectorSolverFunc(Microsoft.FSharp.Core.FSharpTypeFunc minColVec)
            {
                this.minColVec = minColVec;
            }

            public override Microsoft.FSharp.Core.FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd> Invoke(double[] values)
            {
                // The cast holds because the double specialization is a two-argument optimized
                // closure, which derives from the curried FSharpFunc form; the array is accepted
                // because double[] implements IReadOnlyList<double>.
                FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd> solver = ((FSharpFunc<IReadOnlyList<double>, FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd>>)minColVec.Specialize<double>()).Invoke(values);
                return new NeighbourhoodClosures.SolverResultFunc(solver);
            }
        }

        /// <summary>
        /// Fits a plane to a neighbourhood and returns its normal; nothing is computed on
        /// construction, only when Invoke is called with unit.
        /// </summary>
        [Serializable]
        internal sealed class PlaneNormalCalculator<TPoint> : FSharpFunc<Microsoft.FSharp.Core.Unit, MathsLib.Vector3d> where TPoint : PointsLib.I3DCoordinate
        {
            public PointsLib.I3DPointSet<TPoint> pointNeighbourhood;

            internal PlaneNormalCalculator(PointsLib.I3DPointSet<TPoint> pointNeighbourhood)
            {
                this.pointNeighbourhood = pointNeighbourhood;
            }

            public override MathsLib.Vector3d Invoke(Microsoft.FSharp.Core.Unit unit)
            {
                // The same column-vector type function serves both branches; only the
                // decomposition feeding it differs.
                Microsoft.FSharp.Core.FSharpTypeFunc minColVec = NeighbourhoodClosures.ColumnVectorTypeFunc.Instance;
                MathsLib.VectorNd normal;

                // Below 6000 points the 3×N matrix of centred points goes through SVD; at 6000 or
                // more the 3×3 product M·Mᵀ is decomposed instead, whose size does not grow with
                // N. Example: 5999 points take the SVD path, 6000 the eigen path.
                if (this.pointNeighbourhood.Count < 6000)
                {
                    MathsLib.RealSingularValueDecomposition singularValueDecomposition;

                    // An empty set is passed to ReflectionUtils.raiseReflectiveArgumentException
                    // with the message "Cannot calculate PCA of empty set" and a quotation naming
                    // the value "pointset". NeighbourhoodNormalFunc builds this calculator only
                    // for sets of 8 or more points, so this branch is not reached from there.
                    if (SeqModule.IsEmpty<TPoint>(this.pointNeighbourhood))
                    {
                        singularValueDecomposition = ReflectionUtils.raiseReflectiveArgumentException<MathsLib.RealSingularValueDecomposition>(FSharpExpr.Cast<PointsLib.I3DPointSet<TPoint>>(FSharpExpr.Deserialize40(typeof(NeighbourhoodClosures), new Type[] { typeof(PointsLib.I3DPointSet<>), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, new Type[] { typeof(TPoint) }, new FSharpExpr[] { FSharpExpr.ValueWithName<PointsLib.I3DPointSet<TPoint>>(this.pointNeighbourhood, "pointset") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 1, 50, 1, 1, 51, 1, 1, 52, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 77, 68, 58, 92, 65, 110, 97, 108, 121, 115, 105, 115, 92, 83, 111, 117, 114, 99, 101, 92, 70, 83, 104, 97, 114, 112, 76, 105, 98, 114, 97, 114, 105, 101, 115, 92, 80, 111, 105, 110, 116, 115, 70, 83, 104, 97, 114, 112, 92, 80, 114, 105, 110, 99, 105, 112, 108, 101, 67, 111, 109, 112, 111, 110, 101, 110, 116, 65, 110, 97, 108, 121, 115, 105, 115, 46, 102, 115, 0, 128, 178, 5, 3, 1, 2, 0, 1, 1, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 2, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 4, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 0, 0, 0, 1, 0, 12, 6, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 4, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 12, 7, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 20, 10, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 52, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 10, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 60, 1, 1, 2, 5, 1, 0, 0, 0, 0, 0, 0 })), "Cannot calculate PCA of empty set");
                    }
                    else
                    {
                        // Lazy sequence of length-3 arrays; it is enumerated when
                        // FromColumnVectors builds the matrix, each point becoming one column.
                        IEnumerable<double[]> centredPoints = Microsoft.FSharp.Collections.SeqModule.Map<TPoint, double[]>(new NeighbourhoodClosures.SvdOffsetMapper<TPoint>(this.pointNeighbourhood), this.pointNeighbourhood);
                        singularValueDecomposition = MathsLib.RealMatrix.FromColumnVectors(centredPoints).GetSingularValueDecomposition();
                    }

                    // Singular values and left singular vectors together describe the spread of
                    // the centred points in 3D; both go to the column-vector solver.
                    IReadOnlyList<double> singularValues = singularValueDecomposition.SingularValues.DiagonalElements;
                    MathsLib.RealMatrix leftSingularVectors = singularValueDecomposition.LeftSingularVectors;
                    // InvokeFast applies the two-argument solver in one call, passing the values
                    // first and the vector matrix second.
                    normal = Microsoft.FSharp.Core.FSharpFunc<IReadOnlyList<double>, MathsLib.RealMatrix>.InvokeFast<MathsLib.VectorNd>((FSharpFunc<IReadOnlyList<double>, FSharpFunc<MathsLib.RealMatrix, MathsLib.VectorNd>>)minColVec.Specialize<double>(), singularValues, leftSingularVectors);
                }
                else
                {
                    MathsLib.RealEigenDecomposition realEigenDecomposition;

                    // Same empty-set handling as the SVD branch, with the same message.
                    if (SeqModule.IsEmpty<TPoint>(this.pointNeighbourhood))
                    {
                        realEigenDecomposition = ReflectionUtils.raiseReflectiveArgumentException<MathsLib.RealEigenDecomposition>(FSharpExpr.Cast<PointsLib.I3DPointSet<TPoint>>(FSharpExpr.Deserialize40(typeof(NeighbourhoodClosures), new Type[] { typeof(PointsLib.I3DPointSet<>), typeof(Tuple<,>), typeof(string), typeof(Tuple<,,,,>), typeof(int) }, new Type[] { typeof(TPoint) }, new FSharpExpr[] { FSharpExpr.ValueWithName<PointsLib.I3DPointSet<TPoint>>(this.pointNeighbourhood, "pointset") }, new byte[] { 1, 1, 48, 1, 0, 1, 1, 49, 1, 1, 50, 1, 1, 51, 1, 1, 52, 1, 10, 68, 101, 98, 117, 103, 82, 97, 110, 103, 101, 1, 77, 68, 58, 92, 65, 110, 97, 108, 121, 115, 105, 115, 92, 83, 111, 117, 114, 99, 101, 92, 70, 83, 104, 97, 114, 112, 76, 105, 98, 114, 97, 114, 105, 101, 115, 92, 80, 111, 105, 110, 116, 115, 70, 83, 104, 97, 114, 112, 92, 80, 114, 105, 110, 99, 105, 112, 108, 101, 67, 111, 109, 112, 111, 110, 101, 110, 116, 65, 110, 97, 108, 121, 115, 105, 115, 46, 102, 115, 0, 128, 178, 5, 3, 1, 2, 0, 1, 1, 0, 0, 0, 0, 1, 0, 8, 1, 1, 2, 2, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 4, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 0, 0, 0, 1, 0, 12, 6, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 8, 1, 1, 2, 4, 1, 1, 1, 2, 3, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 12, 7, 1, 1, 2, 3, 1, 0, 0, 0, 1, 0, 20, 18, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 52, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 18, 1, 1, 2, 5, 1, 0, 0, 0, 1, 0, 20, 60, 1, 1, 2, 5, 1, 0, 0, 0, 0, 0, 0 })), "Cannot calculate PCA of empty set");
                    }
                    else
                    {
                        IEnumerable<double[]> centredPoints = Microsoft.FSharp.Collections.SeqModule.Map<TPoint, double[]>(new NeighbourhoodClosures.EigenOffsetMapper<TPoint>(this.pointNeighbourhood), this.pointNeighbourhood);
                        MathsLib.RealMatrix realMatrix = MathsLib.RealMatrix.FromColumnVectors(centredPoints);
                        MathsLib.RealMatrix transposed = realMatrix.Transpose;
                        // M·Mᵀ sums the outer products of the centred offsets, giving a symmetric
                        // 3×3 scatter matrix; example: offsets [1,0,0] and [-1,0,0] give a matrix
                        // with 2 in the top-left entry and 0 elsewhere.
                        realEigenDecomposition = (realMatrix * transposed).SolveEigensystem();
                    }

                    MathsLib.EigenValues eigenvalues = realEigenDecomposition.Eigenvalues;

                    // Complex eigenvalues stop the fit with LMathsException rather than yielding a
                    // normal.
                    if (eigenvalues is MathsLib.EigenValues.ComplexEigenvalues)
                    {
                        throw new MathsLib.LMathsException("Plane fit solution had complex eigenvalues.  Check matrix conditioning.");
                    }

                    // With the complex case excluded, the value is read as the real-eigenvalue
                    // case and its list taken.
                    MathsLib.EigenValues.RealEigenvalues realEigenvalues = (MathsLib.EigenValues.RealEigenvalues)eigenvalues;
                    IReadOnlyList<double> eigenvalueList = realEigenvalues.Item;
                    // The eigenvalues are copied into an array to match EigenvectorSolverFunc's
                    // argument type; the eigenvector matrix is the second argument.
                    normal = Microsoft.FSharp.Core.FSharpFunc<double[], MathsLib.RealMatrix>.InvokeFast<MathsLib.VectorNd>(new NeighbourhoodClosures.EigenvectorSolverFunc(minColVec), ArrayModule.OfSeq<double>(eigenvalueList), realEigenDecomposition.Eigenvectors);
                }

                // Any component count other than 3 throws LMathsException, so only a 3D vector
                // reaches the orientation step.
                if (normal.Count != 3)
                {
                    throw new MathsLib.LMathsException("Column vectors had more than 3 rows.  This implies the value return by the maths library is incorrect.");
                }
                else
                {
                    // Copies the three components into the fixed-size vector type used by the rest
                    // of the chain.
                    MathsLib.Vector3d normalVec = new MathsLib.Vector3d(normal[0], normal[1], normal[2]);


                    // The neighbourhood mean is wrapped as a Point3D and passed with the normal to
                    // flipTowards0WhenPointingFrom; its result, which fixes the normal's
                    // orientation relative to that point, is returned.
                    return PointsLib.Maths.Vector3dFunctions.flipTowards0WhenPointingFrom<PointsLib.I3DCoordinate>(
                    new PointsLib.Point3D(
                        new MathsLib.Vector3d(this.pointNeighbourhood.MeanX, this.pointNeighbourhood.MeanY, this.pointNeighbourhood.MeanZ)),
                    normalVec);
                }
            }
        }

        /// <summary>
        /// Per query point: search the tree for the neighbourhood, fit a plane when enough points
        /// were found, and pair the point with the resulting normal. Curried tree first, then
        /// point, so one tree can be fixed and mapped over many points.
        /// </summary>
        [Serializable]
        internal sealed class NeighbourhoodNormalFunc<TPoint, TTreePoint> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>,
            TPoint, FSharpOption<Tuple<TPoint, MathsLib.Vector3d>>> where TPoint : PointsLib.I3DCoordinate where TTreePoint : PointsLib.I3DCoordinate
        {
            /// <summary>
            /// Held as object and passed on to PointToNeighbourhoodFunc, which casts it to
            /// FindPointNeighbourhoodFactory.
            /// </summary>
            public object findPointNeighbourhood;

            internal NeighbourhoodNormalFunc(object findPointNeighbourhood)
            {
                this.findPointNeighbourhood = findPointNeighbourhood;
            }

            public override FSharpOption<Tuple<TPoint, MathsLib.Vector3d>> Invoke(PointsLib.DataStructures.ISpatialTree<TTreePoint> tree, TPoint pt)
            {
                // A new adapter is built on each call and applied with the point and the tree in
                // one InvokeFast call.
                PointsLib.I3DPointSet<TTreePoint> pointNeighbourhood = Microsoft.FSharp.Core.FSharpFunc<TPoint, PointsLib.DataStructures.ISpatialTree<TTreePoint>>.InvokeFast<PointsLib.I3DPointSet<TTreePoint>>(
                    new NeighbourhoodClosures.PointToNeighbourhoodFunc<TPoint, TTreePoint>(findPointNeighbourhood),
                    pt, tree);

                NeighbourhoodClosures.PairWithVectorFunc<TPoint> pairWithPoint = new NeighbourhoodClosures.PairWithVectorFunc<TPoint>(pt);

                FSharpOption<MathsLib.Vector3d> normal;
                // Fewer than 8 neighbours gives None and the point is dropped; example: 7 points
                // give None, 8 points go to the plane fit.
                if (pointNeighbourhood.Count >= 8)
                {
                    FSharpFunc<Microsoft.FSharp.Core.Unit, MathsLib.Vector3d> plane = new NeighbourhoodClosures.PlaneNormalCalculator<TTreePoint>(pointNeighbourhood);
                    // F# represents unit as null, so null is the unit argument here.
                    normal = FSharpOption<MathsLib.Vector3d>.Some(plane.Invoke(null));
                }
                else
                {
                    normal = null;
                }

                // None stays None; Some(n) becomes Some((pt, n)) through PairWithVectorFunc.
                return OptionModule.Bind<MathsLib.Vector3d, Tuple<TPoint, MathsLib.Vector3d>>(pairWithPoint, normal);
            }
        }

        /// <summary>
        /// Entry point for neighbourhood normals: DirectInvoke fixes the tree point type first and
        /// the query point type second.
        /// </summary>
        [System.SerializableAttribute()]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class NeighbourhoodNormalFactory
        {
            /// <summary>
            /// Passed unchanged to every NeighbourhoodNormalFunc created; it must be a
            /// FindPointNeighbourhoodFactory for the cast in PointToNeighbourhoodFunc to succeed.
            /// </summary>
            public object findPointNeighbourhood;

            public NeighbourhoodNormalFactory(object findPointNeighbourhood)
            {
                this.findPointNeighbourhood = findPointNeighbourhood;
            }

            /// <summary>
            /// Allocates a new function on each call; the result awaits a tree, then a query point.
            /// </summary>
            internal FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpFunc<TPoint, FSharpOption<Tuple<TPoint, MathsLib.Vector3d>>>> DirectInvoke<TTreePoint, TPoint>() where TTreePoint : PointsLib.I3DCoordinate where TPoint : PointsLib.I3DCoordinate
            {
                return new NeighbourhoodClosures.NeighbourhoodNormalFunc<TPoint, TTreePoint>(findPointNeighbourhood);
            }
        }

        [Serializable]
        internal sealed partial class DisplacementPointFunc<TPoint> : FSharpFunc<MathsLib.Vector3d, FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>> where TPoint : PointsLib.Monitoring.IMonitorable
        {
            /// <summary>
            /// DisplacementPointFunc is the last binder in the displacement chain and runs only
            /// when the normal lookup returned Some; this instance supplies displacedPointCreator,
            /// which builds the result.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// The point whose displacement is measured; it is both the start of the line and the
            /// first item of the returned pair.
            /// </summary>
            public TPoint refPt;

            /// <summary>
            /// Always returns Some, so a None from the displacement chain comes only from earlier
            /// stages.
            /// </summary>
            public override FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>> Invoke(MathsLib.Vector3d normal)
            {
                // A plane is built through the nearest neighbour on the other surface with the
                // stored normal. The crossing point of the line from the reference point along that
                // normal gives the displacement vector. The result is crossing point minus reference
                // point, so the vector leads from the reference point to the other surface.
                PointsLib.Maths.Plane plane = new PointsLib.Maths.Plane(this.nearest, normal);
                // The line starts at the reference point and runs along the same normal that
                // defines the plane.
                PointsLib.I3DCoordinate crossingPoint = plane.crossingPointAlong<TPoint>(refPt, normal);
                // Example: reference point (0, 0, 0), normal (0, 0, 1) and nearest neighbour (2,
                // 3, 5) give the plane z = 5, crossing point (0, 0, 5) and displacement (0, 0, 5).
                MathsLib.Vector3d displacement = crossingPoint.AsVector3d() - refPt.AsVector3d();

                // The creator receives the reference point as IMonitorable together with the
                // displacement vector.
                PointsLib.Monitoring.IDisplacedPoint displacedPoint = this.@this.displacedPointCreator.Invoke(new Tuple<PointsLib.Monitoring.IMonitorable, MathsLib.Vector3d>(refPt, displacement));
                return FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>.Some(new Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>(refPt, displacedPoint));
            }
        }

        [Serializable]
        internal sealed partial class NormalDisplacementFunc<TPoint, TTreePoint> : FSharpFunc<TTreePoint, FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>> where TPoint : PointsLib.Monitoring.IMonitorable where TTreePoint : class, PointsLib.I3DCoordinate
        {
            /// <summary>
            /// NormalDisplacementFunc is the binder applied to a found nearest neighbour: it looks
            /// up the reference point's normal and, when one exists, hands it to
            /// DisplacementPointFunc; a missing normal gives None.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// Expected to be a DictionaryLookupTypeFunc; it is specialized twice, first with the
            /// key type and then with the value type.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpTypeFunc tryGetValue;

            /// <summary>
            /// Normals keyed by reference point, so a point is found only if the dictionary's key
            /// comparison matches it.
            /// </summary>
            public IDictionary<TPoint, MathsLib.Vector3d> normalDict;

            public TPoint refPt;

            public override FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>> Invoke(TTreePoint nearest)
            {
                // The displacement closure is built before the lookup and is discarded when the
                // lookup yields None.
                NeighbourhoodClosures.DisplacementPointFunc<TPoint> toDisplacedPoint = new NeighbourhoodClosures.DisplacementPointFunc<TPoint>(this.@this, refPt, nearest);
                // The double specialization gives a TryGetValueFunction for TPoint keys and
                // Vector3d values; the cast matches its curried FSharpFunc form.
                FSharpFunc<TPoint, FSharpFunc<IDictionary<TPoint, MathsLib.Vector3d>, FSharpOption<MathsLib.Vector3d>>> lookup =
                    (FSharpFunc<TPoint, FSharpFunc<IDictionary<TPoint, MathsLib.Vector3d>, FSharpOption<MathsLib.Vector3d>>>)((Microsoft.FSharp.Core.FSharpTypeFunc)tryGetValue.Specialize<TPoint>()).Specialize<MathsLib.Vector3d>();
                // The lookup is applied with key and dictionary in one InvokeFast call.
                FSharpOption<MathsLib.Vector3d> normal = FSharpFunc<TPoint, IDictionary<TPoint, MathsLib.Vector3d>>.InvokeFast<FSharpOption<MathsLib.Vector3d>>(lookup, refPt, normalDict);

                // None from the lookup passes through; Some(normal) is handed to the displacement
                // closure.
                return OptionModule.Bind<MathsLib.Vector3d, Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>(toDisplacedPoint, normal);
            }
        }

        /// <summary>
        /// Wraps a tree-to-option function and forwards to it unchanged.
        /// </summary>
        [Serializable]
        internal sealed class NearestNeighbourFunc<TTreePoint> : FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>> where TTreePoint : class, PointsLib.I3DCoordinate
        {
            [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
            public FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>> Inner;

            internal NearestNeighbourFunc(FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>> inner)
            {
                this.Inner = inner;
            }

            public override FSharpOption<TTreePoint> Invoke(PointsLib.DataStructures.ISpatialTree<TTreePoint> tree)
            {
                return Inner.Invoke(tree);
            }
        }

        /// <summary>
        /// Adapter that runs a nearest-neighbour search for a monitorable reference point against a
        /// tree of another point type.
        /// </summary>
        [Serializable]
        internal sealed class NearestNeighbourLookupFunc<TPoint, TTreePoint> : FSharpFunc<TPoint, FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>>> where TPoint : PointsLib.Monitoring.IMonitorable where TTreePoint : class, PointsLib.I3DCoordinate
        {
            /// <summary>
            /// Must be a FindNearestNeighbourFactory, since Invoke casts it back to that type.
            /// </summary>
            public object findNearestNeighbour;

            internal NearestNeighbourLookupFunc(object findNearestNeighbour)
            {
                this.findNearestNeighbour = findNearestNeighbour;
            }

            public override FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>> Invoke(TPoint refPt)
            {
                // DirectInvoke is called on every invocation, so each reference point gets its own
                // newly allocated search.
                FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpOption<TTreePoint>> nearestOf =
                    ((NeighbourhoodClosures.FindNearestNeighbourFactory)findNearestNeighbour).DirectInvoke<TTreePoint>().Invoke(refPt);
                return new NeighbourhoodClosures.NearestNeighbourFunc<TTreePoint>(nearestOf);
            }
        }

        [Serializable]
        internal sealed partial class DisplacementDetectionFunc<TPoint, TTreePoint> : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, IDictionary<TPoint, MathsLib.Vector3d>, TPoint, FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>> where TPoint : PointsLib.Monitoring.IMonitorable where TTreePoint : class, PointsLib.I3DCoordinate
        {
            /// <summary>
            /// DisplacementDetectionFunc is a three-argument closure over tree, normal dictionary
            /// and reference point: nearest-neighbour search first, then normal lookup, then
            /// displacement. A None at any stage gives None. This instance is passed on to
            /// NormalDisplacementFunc.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// Held as object and passed to NearestNeighbourLookupFunc, which casts it to
            /// FindNearestNeighbourFactory.
            /// </summary>
            public object findNearestNeighbour;

            /// <summary>
            /// Passed on to NormalDisplacementFunc for the normal lookup.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpTypeFunc tryGetValue;

            public override FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>> Invoke(PointsLib.DataStructures.ISpatialTree<TTreePoint> tree, IDictionary<TPoint, MathsLib.Vector3d> normalDict, TPoint refPt)
            {
                // The binder captures the dictionary and the reference point before the search; it
                // runs only if a neighbour is found.
                NeighbourhoodClosures.NormalDisplacementFunc<TPoint, TTreePoint> toDisplacement = new NeighbourhoodClosures.NormalDisplacementFunc<TPoint, TTreePoint>(this.@this, tryGetValue, normalDict, refPt);
                // Search adapter and arguments are applied in one InvokeFast call, reference point
                // first and tree second.
                FSharpOption<TTreePoint> nearest = FSharpFunc<TPoint, PointsLib.DataStructures.ISpatialTree<TTreePoint>>.InvokeFast<FSharpOption<TTreePoint>>(
                    new NeighbourhoodClosures.NearestNeighbourLookupFunc<TPoint, TTreePoint>(findNearestNeighbour),
                    refPt,
                    tree);

                // No neighbour gives None; a neighbour goes on to the normal lookup.
                return OptionModule.Bind<TTreePoint, Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>(toDisplacement, nearest);
            }
        }

        /// <summary>
        /// Entry point for displacement detection; it holds the three values every created
        /// DisplacementDetectionFunc shares.
        /// </summary>
        [System.SerializableAttribute()]
        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName]
        [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed class DisplacementDetectionFactory
        {
            /// <summary>
            /// The same detection instance reaches DisplacementPointFunc, where its
            /// displacedPointCreator builds each result.
            /// </summary>
            public PointsLib.Monitoring.Technical.SpatialTreeChangeDetection @this;

            /// <summary>
            /// Must be a FindNearestNeighbourFactory for the cast in NearestNeighbourLookupFunc to
            /// succeed.
            /// </summary>
            public object findNearestNeighbour;

            /// <summary>
            /// Must yield a dictionary lookup when specialized twice, as NormalDisplacementFunc
            /// expects.
            /// </summary>
            public Microsoft.FSharp.Core.FSharpTypeFunc tryGetValue;

            /// <summary>
            /// Allocates a new function per call; curried as tree, then normal dictionary, then
            /// reference point, so tree and dictionary can be fixed once and mapped over many
            /// points.
            /// </summary>
            internal FSharpFunc<PointsLib.DataStructures.ISpatialTree<TTreePoint>, FSharpFunc<IDictionary<TPoint, MathsLib.Vector3d>, FSharpFunc<TPoint, FSharpOption<Tuple<TPoint, PointsLib.Monitoring.IDisplacedPoint>>>>> DirectInvoke<TTreePoint, TPoint>() where TTreePoint : class, PointsLib.I3DCoordinate where TPoint : PointsLib.Monitoring.IMonitorable
            {
                return new NeighbourhoodClosures.DisplacementDetectionFunc<TPoint, TTreePoint>(this.@this, findNearestNeighbour, tryGetValue);
            }
        }
    }
}
