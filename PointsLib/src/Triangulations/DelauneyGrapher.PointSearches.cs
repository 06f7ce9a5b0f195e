/*
 * Builds searchable trees over lists of 2D points and runs nearest-point and edge-based queries on
 * them. makeSignpostTree unfolds the points into a tree starting at the X orientation, then labels
 * each split node with a rectangle on either side. Each query hands
 * SignPostTrees.firstAttemptThenPrune three things: a rule for which child to descend first, a
 * folder that merges each leaf point into the best result so far, and a test on a node's
 * rectangles that decides whether the other side can be pruned. The edge queries start from None
 * and return an option, so an empty result is None rather than an exception.
 */
namespace PointsLib.Triangulations
{
  using PointsLib;
  using PointsLib.Closures;
  using global::MathsLib.DataStructures;
  using global::System;
  using global::Microsoft.FSharp.Collections;
  using global::Microsoft.FSharp.Core;
  using static PointsLib.Circumcircles;
  using static PointsLib.PlanarGeometry;
  using static global::MathsLib.DataStructures.SignPostTrees;

  internal static partial class DelauneyGrapher
  {

    /// <summary>
    /// Returns the shared computation builder held in Builders.ComputationBuilders, so code in this
    /// class can use it by this short name.
    /// </summary>
    internal static PointsLib.Expressions.MaybeBuilder maybe
    {
      get
      {
        return Builders.ComputationBuilders.Maybe;
      }
    }

    /// <summary>
    /// Same idea as maybe, for the shared pass/fail builder.
    /// </summary>
    internal static PointsLib.Expressions.PassFailBuilder passfail
    {
      get
      {
        return Builders.ComputationBuilders.PassFail;
      }
    }

    /// <summary>
    /// The nodes of this tree carry only the split orientation, not bounding boxes, so the
    /// box-based pruning queries below cannot use it.
    /// </summary>
    internal static SignPostTree<RectilinearOrientation, Bare2DPoint> unboxedTree(FSharpList<Bare2DPoint> points)
    {
      return SignPostTrees.unfold<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>(PartitionSplitter.Instance, new Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>(points, RectilinearOrientation.X));
    }

    /// <summary>
    /// The argument 3 is passed through to reannotate unchanged. PointToBoxAnnotation turns points
    /// into rectangles, and CombineBoxAnnotations merges them into each node's (left box,
    /// orientation, right box) triple, which is the shape every search here expects.
    /// </summary>
    internal static SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> makeSignpostTree(FSharpList<Bare2DPoint> points)
    {
      return SignPostTrees.reannotate<Bare2DPoint, RectilinearRectangle, RectilinearOrientation, Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>>(PointToBoxAnnotation.Instance, CombineBoxAnnotations.Instance, 3, SignPostTrees.unfold<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>(PartitionLeafSplitter.Instance, new Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>(points, RectilinearOrientation.X)));
    }

    [CompilationArgumentCounts(new int[]
    {
      1,
      3
    })]
    internal static DirectionChoice downruleToNear<TSplit>(I2DCoordinate point, RectilinearRectangle leftbox, TSplit splitValue, RectilinearRectangle rightbox)
    {
      // The sign of the difference is -1, 0 or 1, and subtracting 1 maps it to -2, -1 or 0. Only 0
      // means the left box is strictly farther away, which picks Right. For example, squared
      // distances of 4 to the left box and 1 to the right box give sign 1, so the result is Right.
      // Ties, and a nearer left box, go Left.
      switch (Math.Sign(PointsLib.Circumcircles.squareDistancePointToBox(point, leftbox) - PointsLib.Circumcircles.squareDistancePointToBox(point, rightbox)) - 1)
      {
        case 0:
        {
          return DirectionChoice.Right;
        }
        default:
        {
          return DirectionChoice.Left;
        }
      }
    }

    /// <summary>
    /// Wraps the point in a curried test taking a node's box triple, a direction and the best
    /// candidate so far, for use as the prune argument of firstAttemptThenPrune.
    /// </summary>
    internal static FSharpFunc<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpFunc<DirectionChoice, FSharpFunc<FSharpOption<TCandidate>, bool>>> NearerBoxDirectionChooser<TPoint, TSplit, TCandidate>(TPoint point) where TPoint : I2DCoordinate where TCandidate : I2DCoordinate
    {
      return new BoxPruneTest<TPoint, TSplit, TCandidate>(point);
    }

    [CompilationArgumentCounts(new int[]
    {
      1,
      1
    })]
    internal static FSharpOption<TPoint> tryClosestOtherPoint<TSplit, TPoint>(SignPostTree<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, TPoint> tree, TPoint point) where TPoint : I2DCoordinate
    {
      // Folder that merges each visited leaf point into the best option held so far, measured
      // against point.
      FSharpFunc<FSharpOption<TPoint>, FSharpFunc<TPoint, FSharpOption<TPoint>>> closest = new ClosestCandidate<TPoint>(point);
      // The null seed is None, so the search starts with no candidate, and an empty tree gives
      // None.
      return SignPostTrees.firstAttemptThenPrune<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpOption<TPoint>, TPoint>(new DirectionToPoint<TSplit, TPoint>(point), closest, NearerBoxDirectionChooser<TPoint, TSplit, TPoint>(point), null, tree);
    }

    [CompilationArgumentCounts(new int[]
    {
      1,
      1
    })]
    internal static bool circleContainsBox(I2DCircle circle, RectilinearRectangle box)
    {
      // True only when CirclePointTest accepts every corner returned by corners(box).
      return ListModule.ForAll<Bare2DPoint>(new CirclePointTest(circle), PointsLib.Circumcircles.corners(box));
    }

    /// <summary>
    /// Captures the edge in a curried box test, used as the prune step in tryPointMinimisingRadius.
    /// </summary>
    internal static FSharpFunc<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpFunc<DirectionChoice, FSharpFunc<FSharpOption<TPoint>, bool>>> EdgeBoxSideChooser<TSplit, TPoint>(TwoDEdge edge) where TPoint : I2DCoordinate
    {
      return new EdgeBoxChooser<TSplit, TPoint>(edge);
    }

    internal static FSharpOption<Bare2DPoint> SelectCircumcirclePoint(TwoDEdge edge, Bare2DPoint mid, FSharpOption<Bare2DPoint> current, Bare2DPoint leafpoint, Unit unit)
    {
      // current must be Some; reading .Value on None fails before any comparison is made.
      Bare2DPoint currentPoint = current.Value;
      FSharpOption<I2DCircle> currentCircle = PointsLib.PlanarGeometry.tryCircumcircle(edge.StartPoint, edge.EndPoint, currentPoint);
      FSharpOption<I2DCircle> leafCircle = PointsLib.PlanarGeometry.tryCircumcircle(edge.StartPoint, edge.EndPoint, leafpoint);
      if (currentCircle != null)
      {
        // When both points form a circumcircle with the edge, the leaf replaces current only if
        // its squared radius is strictly smaller. For example, 9 against 4 takes the leaf, and
        // equal radii keep current.
        if (leafCircle == null || currentCircle.Value.SquareRadius <= leafCircle.Value.SquareRadius)
        {
          return current;
        }
        return FSharpOption<Bare2DPoint>.Some(leafpoint);
      }
      // A leaf with a circumcircle always beats a current point that has none.
      if (leafCircle != null)
      {
        return FSharpOption<Bare2DPoint>.Some(leafpoint);
      }
      // When neither point forms a circumcircle, the one nearer the edge midpoint wins, and a tie
      // keeps current.
      double currentDistance = PointsLib.PlanarGeometry.sqDist<Bare2DPoint, Bare2DPoint>(mid, currentPoint);
      double leafDistance = PointsLib.PlanarGeometry.sqDist<Bare2DPoint, Bare2DPoint>(mid, leafpoint);
      return FSharpOption<Bare2DPoint>.Some(leafDistance < currentDistance ? leafpoint : currentPoint);
    }

    [CompilationArgumentCounts(new int[]
    {
      1,
      1
    })]
    internal static FSharpOption<Bare2DPoint> tryPointMinimisingRadius<TSplit>(SignPostTree<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, Bare2DPoint> tree, TwoDEdge edge)
    {
      Bare2DPoint mid = PointsLib.TwoDEdges.midpoint(edge);
      // Moves the midpoint by the Perp of the start-to-midpoint vector. This puts the target half
      // the edge's length from mid, at right angles to the edge. For an edge from (0,0) to (2,0),
      // mid is (1,0), the vector is (1,0), and the target lies one unit above or below (1,0),
      // depending on Perp.
      Bare2DPoint target = PointsLib.PlanarGeometry.toBare<I2DCoordinate>(PointsLib.PlanarGeometry.displaceByVector<Bare2DPoint>(PointsLib.PlanarGeometry.displacement<Bare2DPoint, Bare2DPoint>(edge.StartPoint, mid).Perp, mid));
      // Descends toward that target first, folds leaves with EdgeCandidateSelector, and prunes
      // with EdgeBoxSideChooser, starting from None.
      return SignPostTrees.firstAttemptThenPrune<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpOption<Bare2DPoint>, Bare2DPoint>(new DirectionToTarget<TSplit>(target), new EdgeCandidateSelector(edge, mid), EdgeBoxSideChooser<TSplit, Bare2DPoint>(edge), null, tree);
    }

    internal static FSharpFunc<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpFunc<DirectionChoice, FSharpFunc<FSharpOption<TPoint>, bool>>> EdgeSideSelector<TSplit, TPoint>(TwoDEdge edge) where TPoint : I2DCoordinate
    {
      return new EdgeSideChooser<TSplit, TPoint>(edge);
    }

    internal static bool BoxCornersOnEdgeSide(RectilinearRectangle box, TwoDEdge edge)
    {
      // True only when every box corner passes the CornerOnEdgeSide test for this edge.
      return ListModule.ForAll<Bare2DPoint>(new CornerOnEdgeSide(edge), PointsLib.Circumcircles.corners(box));
    }

    [CompilationArgumentCounts(new int[]
    {
      1,
      1
    })]
    internal static FSharpOption<Bare2DPoint> pointOnLeftSubtendingBiggestAngle<TSplit>(SignPostTree<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, Bare2DPoint> tree, TwoDEdge edge)
    {
      FSharpFunc<FSharpOption<Bare2DPoint>, FSharpFunc<Bare2DPoint, FSharpOption<Bare2DPoint>>> folder = new EdgeAngleFolder(edge);
      Bare2DPoint mid = PointsLib.TwoDEdges.midpoint(edge);
      // Descends using the edge midpoint, merges leaves with EdgeAngleFolder, and prunes with
      // EdgeSideSelector, starting from None.
      return SignPostTrees.firstAttemptThenPrune<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpOption<Bare2DPoint>, Bare2DPoint>(new DirectionFromMidpoint<TSplit>(mid), folder, EdgeSideSelector<TSplit, Bare2DPoint>(edge), null, tree);
    }

    internal static Bare2DPoint leftmost(SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> tree)
    {
      SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> empty = SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>.Empty;
      // Compares against the Empty case with structural equality and rejects it, because the
      // search below has no None to return.
      if (tree.Equals(empty, LanguagePrimitives.GenericEqualityComparer))
      {
        throw new ArgumentException("An Empty tree has no leftmost point");
      }
      // The seed (+infinity, +infinity) lies beyond any finite point, so it never competes with a
      // real one. The result is whatever LeafPicker keeps as descent follows
      // LeftmostDirectionChooser.
      return SignPostTrees.firstAttemptThenPrune<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint, Bare2DPoint>(LeftmostDirectionChooser.Instance, LeafPicker.Instance, AlwaysFalseFilter.Instance, new Bare2DPoint(Double.PositiveInfinity, Double.PositiveInfinity), tree);
    }

    internal static Bare2DPoint lowest(SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> tree)
    {
      SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> empty = SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>.Empty;
      if (tree.Equals(empty, LanguagePrimitives.GenericEqualityComparer))
      {
        throw new ArgumentException("An Empty tree has no lowest point");
      }
      // Same seed as leftmost, but here LowestInBox is the prune test and LeafChooser merges the
      // leaves.
      return SignPostTrees.firstAttemptThenPrune<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint, Bare2DPoint>(LowestDirectionChooser.Instance, LeafChooser.Instance, LowestInBox.Instance, new Bare2DPoint(Double.PositiveInfinity, Double.PositiveInfinity), tree);
    }

    internal static Tuple<double, double> MaxCornerOffset(Bare2DPoint point, RectilinearRectangle box)
    {
      // Computes one (double, double) offset from point to each corner of the box.
      FSharpList<Tuple<double, double>> offsets = ListModule.Map<Bare2DPoint, Tuple<double, double>>(new CornerOffset(point), PointsLib.Circumcircles.corners(box));
      if (offsets.IsEmpty)
      {
        throw new ArgumentException(LanguagePrimitives.ErrorStrings.InputSequenceEmptyString, "list");
      }
      Tuple<double, double> largest = offsets.Head;
      foreach (Tuple<double, double> offset in offsets.Tail)
      {
        // Tuples compare by their first item, then their second, so (2,0) beats (1,5). On a full
        // tie the earlier corner stays.
        if (LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<Tuple<double, double>>(offset, largest))
        {
          largest = offset;
        }
      }
      return largest;
    }

    /// <summary>
    /// Wraps the point as a function from a node's box triple to the child to visit first.
    /// </summary>
    internal static FSharpFunc<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, DirectionChoice> PointDirectionFunction<TSplit>(Bare2DPoint point)
    {
      return new PointDirectionChooser<TSplit>(point);
    }

    /// <summary>
    /// Wraps the point as a curried prune test over a node's box triple, a direction and the
    /// current option.
    /// </summary>
    internal static FSharpFunc<Tuple<RectilinearRectangle, TSplit, RectilinearRectangle>, FSharpFunc<DirectionChoice, FSharpFunc<FSharpOption<Bare2DPoint>, bool>>> CandidateFilter<TSplit>(Bare2DPoint point)
    {
      return new CandidateWithinPoint<TSplit>(point);
    }

    internal static FSharpOption<Bare2DPoint> ClosestDownwardPoint(Bare2DPoint point, FSharpOption<Bare2DPoint> current, Bare2DPoint leafpoint, Unit unit)
    {
      if (current != null)
      {
        Bare2DPoint currentPoint = current.Value;
        // Compares downwardsnessFrom tuples in the same first-item-then-second order. When the
        // leaf ranks strictly below current, current is kept without looking at distance.
        if (LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<Tuple<double, double>>(DelauneyGrapher.downwardsnessFrom(point, leafpoint), DelauneyGrapher.downwardsnessFrom(point, currentPoint)))
        {
          return current;
        }
        double currentDistance = PointsLib.PlanarGeometry.sqDist<Bare2DPoint, Bare2DPoint>(point, currentPoint);
        double leafDistance = PointsLib.PlanarGeometry.sqDist<Bare2DPoint, Bare2DPoint>(point, leafpoint);
        // Otherwise the nearer of the two points to point wins, and equal squared distances keep
        // current.
        return FSharpOption<Bare2DPoint>.Some(leafDistance < currentDistance ? leafpoint : currentPoint);
      }
      // A None current has no matching case here and ends in MatchFailureException, so callers
      // must seed this folder with Some.
      throw new MatchFailureException("D:\\Analysis\\Source\\FSharpLibraries\\PointsFSharp\\DelauneyGrapher.fs", 211, 18);
    }
  }
}
