/*
 * Constructors for five KDSpatialTree downrule functions: nearest, radius, cutoff, smallest-N and
 * closest. Each constructor takes the same two arguments in the same order, the tree and then the
 * query point, and only stores them.
 */
namespace PointsLib.Closures
{
    using PointsLib.DataStructures;

    internal static partial class SearchClosureFactory
    {
        internal sealed partial class NearestDownruleFunction<TPoint>
        {
            /// <summary>
            /// The tree and the point are kept, so the function can later compare tree cells
            /// against this query point.
            /// </summary>
            internal NearestDownruleFunction(KDSpatialTree<TPoint> @this, I3DCoordinate point)
            {
                this.@this = @this;
                this.point = point;
            }
        }

        internal sealed partial class RadiusDownruleFunction<TPoint>
        {
            internal RadiusDownruleFunction(KDSpatialTree<TPoint> @this, I3DCoordinate point)
            {
                this.@this = @this;
                this.point = point;
            }
        }

        internal sealed partial class CutoffDownruleFunction<TPoint>
        {
            /// <summary>
            /// Like the other downrule constructors, the arguments are stored here and are not
            /// checked.
            /// </summary>
            internal CutoffDownruleFunction(KDSpatialTree<TPoint> @this, I3DCoordinate point)
            {
                this.@this = @this;
                this.point = point;
            }
        }

        internal sealed partial class SmallestNDownruleFunction<TPoint>
        {
            internal SmallestNDownruleFunction(KDSpatialTree<TPoint> @this, I3DCoordinate point)
            {
                this.@this = @this;
                this.point = point;
            }
        }

        internal sealed partial class ClosestDownruleFunction<TPoint>
        {
            internal ClosestDownruleFunction(KDSpatialTree<TPoint> @this, I3DCoordinate point)
            {
                this.@this = @this;
                this.point = point;
            }
        }
    }
}
