/*
 * Validates a point list and builds a signpost tree that annotates each split with the bounding
 * boxes of its two children, then triangulates from that tree. It also retries a pass/fail fold
 * over a tree of walls, restarting from each edge that fails. The small function objects here fill
 * the callbacks of the tree routines: splitters that partition points, box annotations for the
 * signposts, and pairs of fold and prune callbacks for searches. In each pair, the fold keeps the
 * best leaf seen so far, and the prune test takes that candidate and reports whether a child box
 * could still hold a better one.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using MathsLib.DataStructures;
using PointsLib.Expressions;
using static MathsLib.DataStructures.SignPostTrees;
using static PointsLib.Circumcircles;
using static PointsLib.PlanarGeometry;

namespace PointsLib
{
  namespace Triangulations
  {
    internal static partial class DelauneyGrapher
    {
      /// <summary>
      /// Folds the wall tree into a set of triangles; each failing edge is added to the bad-edge
      /// list and the fold is rerun from that edge. The result is a failure carrying the
      /// accumulated edges when the clockwise starting edge itself fails, and a pass carrying the
      /// triangles otherwise.
      /// </summary>
      internal static PassFail<FSharpSet<Triangle2DRecord>, FSharpList<TwoDEdge>> CollectCavityEdges(SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> signpostTree, FSharpList<TwoDEdge> badedges, FSharpOption<TwoDEdge> maybeedge)
      {
        // The loop exits only through one of the two returns below; each retry rebuilds the wall
        // tree from the edge that failed last.
        while (true)
        {
          var tree = tryMakeTreeOfWalls(maybeedge, signpostTree);
          // The fold starts from a pass holding an empty triangle set, and PassFailTreeFolder
          // combines the results of the nodes from there.
          var foldResult = BinaryTrees.foldBinary<PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>>(DelauneyGrapher.PassFailTreeFolder.Instance, PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.NewPass(SetModule.Empty<Triangle2DRecord>()), 0).Invoke(tree);
          if (foldResult is PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.Fail)
          {
            var failure = (PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.Fail)foldResult;
            var failingEdge = failure.item;
            var startingEdge = makeClockwiseStartingEdge(signpostTree);
            // A failure ends the search only when the failing edge is the starting edge; that edge
            // is still added to the list that is returned.
            if ((failingEdge).Equals(startingEdge, LanguagePrimitives.GenericEqualityComparer))
            {
              return PassFail<FSharpSet<Triangle2DRecord>, FSharpList<TwoDEdge>>.NewFail(FSharpList<TwoDEdge>.Cons(failingEdge, badedges));
            }
            else
            {
              // Cons prepends, so the newest failure comes first: failing on e1, then e2, then the
              // starting edge s gives [s; e2; e1] followed by the incoming badedges.
              badedges = FSharpList<TwoDEdge>.Cons(failingEdge, badedges);
              maybeedge = FSharpOption<TwoDEdge>.Some(failingEdge);
              continue;
            }
          }
          else
          {
            var success = (PassFail<FSharpSet<Triangle2DRecord>, TwoDEdge>.Pass)foldResult;
            var triangles = success.item;
            // On a pass, the failing edges gathered in earlier iterations are dropped and only the
            // triangles are returned.
            return PassFail<FSharpSet<Triangle2DRecord>, FSharpList<TwoDEdge>>.NewPass(triangles);
          }
        }
      }

      /// <summary>
      /// Rejects unusable input with ArgumentException, then builds the signpost tree and hands it
      /// to tryTriangulateFromTree.
      /// </summary>
      internal static PassFail<FSharpSet<Triangle2DRecord>, FSharpList<TwoDEdge>> triangulate(FSharpList<Bare2DPoint> points)
      {
        // The NaN test runs before the size test, so a two-point list containing a NaN is reported
        // as containing NaNs.
        if (ListModule.Exists(DelauneyGrapher.NaNPointTest.Instance, points))
        {
          throw new ArgumentException("the pointset contained NaNs");
        }
        else if ((points.Length) < (3))
        {
          throw new ArgumentException("the pointset contained fewer than 3 points");
        }
        else
        {
          var pointsTree = makeSignpostTree(points);
          return tryTriangulateFromTree(pointsTree);
        }
      }
      [Serializable]
      internal sealed partial class MidpointSideTest : FSharpFunc<Bare2DPoint, bool>
      {
        /// <summary>
        /// Holds a captured orientation and split value; the attribute hides direction from
        /// debugger views.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public RectilinearOrientation direction;
        public Bare2DPoint midvalue;
        [DebuggerNonUserCodeAttribute]
        internal MidpointSideTest(RectilinearOrientation direction, Bare2DPoint midvalue)
        {
          this.direction = direction;
          this.midvalue = midvalue;
        }
      }

      /// <summary>
      /// Unpacks the (points, orientation) seed and lets splitOrLeaf decide whether it becomes a
      /// split node or a leaf.
      /// </summary>
      [Serializable]
      internal sealed class PartitionSplitter : FSharpFunc<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>>
      {
        [DebuggerNonUserCodeAttribute]
        internal PartitionSplitter() { }
        public override SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint> Invoke(Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation> seed)
        {
          var pointlist = seed.Item1;
          var direction = seed.Item2;
          return DelauneyGrapher.splitOrLeaf(pointlist, direction);
        }
        /// <summary>
        /// The splitter captures no state, so one shared instance serves every call.
        /// </summary>
        internal static readonly PartitionSplitter Instance = new PartitionSplitter();
      }

      /// <summary>
      /// Gives each leaf point its starting box annotation from Circumcircles.singleton.
      /// </summary>
      [Serializable]
      internal sealed class PointToBoxAnnotation : FSharpFunc<Bare2DPoint, RectilinearRectangle>
      {
        [DebuggerNonUserCodeAttribute]
        internal PointToBoxAnnotation() { }
        public override RectilinearRectangle Invoke(Bare2DPoint point)
        {
          return Circumcircles.singleton(point);
        }
        internal static readonly PointToBoxAnnotation Instance = new PointToBoxAnnotation();
      }

      /// <summary>
      /// Builds the signpost for a split from its orientation and its two child boxes, and passes
      /// the union of both boxes up as the annotation of the whole node.
      /// </summary>
      [Serializable]
      internal sealed class CombineBoxAnnotations : OptimizedClosures.FSharpFunc<RectilinearOrientation, RectilinearRectangle, RectilinearRectangle, Tuple<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, RectilinearRectangle>>
      {
        [DebuggerNonUserCodeAttribute]
        internal CombineBoxAnnotations() { }
        public override Tuple<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, RectilinearRectangle> Invoke(RectilinearOrientation direction, RectilinearRectangle leftbox, RectilinearRectangle rightbox)
        {
          // The signpost keeps both child boxes rather than only their union, so later searches
          // can test each side separately.
          return new Tuple<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, RectilinearRectangle>(new Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>(leftbox, direction, rightbox), Circumcircles.unionBound(leftbox, rightbox));
        }
        internal static readonly CombineBoxAnnotations Instance = new CombineBoxAnnotations();
      }

      /// <summary>
      /// Has the same body as PartitionSplitter: it unpacks the seed and delegates to splitOrLeaf.
      /// </summary>
      [Serializable]
      internal sealed class PartitionLeafSplitter : FSharpFunc<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint>>
      {
        [DebuggerNonUserCodeAttribute]
        internal PartitionLeafSplitter() { }
        public override SplitOrLeafValue<Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation>, RectilinearOrientation, Bare2DPoint> Invoke(Tuple<FSharpList<Bare2DPoint>, RectilinearOrientation> seed)
        {
          var pointlist = seed.Item1;
          var direction = seed.Item2;
          return DelauneyGrapher.splitOrLeaf(pointlist, direction);
        }
        internal static readonly PartitionLeafSplitter Instance = new PartitionLeafSplitter();
      }

      /// <summary>
      /// Fold callback for a nearest-neighbour search around point that keeps the closest leaf
      /// found so far.
      /// </summary>
      [Serializable]
      internal sealed class ClosestCandidate<b> : OptimizedClosures.FSharpFunc<FSharpOption<b>, b, FSharpOption<b>> where b : I2DCoordinate
      {
        public b point;
        [DebuggerNonUserCodeAttribute]
        internal ClosestCandidate(b point)
        {
          this.point = point;
        }
        public override FSharpOption<b> Invoke(FSharpOption<b> maybepoint, b leafpoint)
        {
          // A leaf equal to the query point is skipped, so the point is never reported as its own
          // nearest neighbour at distance zero.
          if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<b>(leafpoint, point))
          {
            return maybepoint;
          }
          else if (maybepoint != null)
          {
            var closest = maybepoint.Value;
            // The comparison is strict, so ties go to the later leaf: with the query at (0,0) and
            // current (3,4), both at 25, a leaf at (0,5) replaces the current one.
            if (PlanarGeometry.sqDist<b, b>(leafpoint, point) > PlanarGeometry.sqDist<b, b>(closest, point))
            {
              return maybepoint;
            }
            else
            {
              return FSharpOption<b>.Some(leafpoint);
            }
          }
          else
          {
            return FSharpOption<b>.Some(leafpoint);
          }
        }
      }

      /// <summary>
      /// Steers a descent toward the captured point by passing each signpost's boxes and split
      /// value to downruleToNear.
      /// </summary>
      [Serializable]
      internal sealed class DirectionToPoint<a, b> : FSharpFunc<Tuple<RectilinearRectangle, a, RectilinearRectangle>, DirectionChoice> where b : I2DCoordinate
      {
        public b point;
        [DebuggerNonUserCodeAttribute]
        internal DirectionToPoint(b point)
        {
          this.point = point;
        }
        public override DirectionChoice Invoke(Tuple<RectilinearRectangle, a, RectilinearRectangle> signpost)
        {
          var leftbox = signpost.Item1;
          var midvalue = signpost.Item2;
          var rightbox = signpost.Item3;
          return DelauneyGrapher.downruleToNear<a>(point, leftbox, midvalue, rightbox);
        }
      }

      /// <summary>
      /// Prune test for the nearest-neighbour search: it returns true while the box on the chosen
      /// side is strictly closer to point than the current best.
      /// </summary>
      [Serializable]
      internal sealed class BoxPruneTest<b, c, d> : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, c, RectilinearRectangle>, DirectionChoice, FSharpOption<d>, bool> where b : I2DCoordinate where d : I2DCoordinate
      {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public b point;
        [DebuggerNonUserCodeAttribute]
        internal BoxPruneTest(b point)
        {
          this.point = point;
        }
        public override bool Invoke(Tuple<RectilinearRectangle, c, RectilinearRectangle> signpost, DirectionChoice direction, FSharpOption<d> current)
        {
          // With no candidate yet, nothing can be ruled out, so the result is true.
          if (current != null)
          {
            var thepoint = current.Value;
            // Tag 1 selects the third tuple item (the right box); any other tag selects the first
            // (the left box).
            if (direction.Tag != 1)
            {
              var thebox = signpost.Item1;
              // Example: query (0,0) and best (3,4) give 25; a box whose nearest corner is (3,3)
              // gives 18 < 25, so that side is still searched.
              return Circumcircles.squareDistancePointToBox(point, thebox) < PlanarGeometry.sqDist<b, d>(point, thepoint);
            }
            else
            {
              var thebox = signpost.Item3;
              return Circumcircles.squareDistancePointToBox(point, thebox) < PlanarGeometry.sqDist<b, d>(point, thepoint);
            }
          }
          else
          {
            return true;
          }
        }
      }

      [Serializable]
      internal sealed partial class CirclePointTest : FSharpFunc<Bare2DPoint, bool>
      {
        /// <summary>
        /// The circle is captured when the object is built.
        /// </summary>
        public I2DCircle circle;
        [DebuggerNonUserCodeAttribute]
        internal CirclePointTest(I2DCircle circle)
        {
          this.circle = circle;
        }
      }

      /// <summary>
      /// Same descent rule as DirectionToPoint, here steered toward anOptimalPoint, which is a
      /// Bare2DPoint.
      /// </summary>
      [Serializable]
      internal sealed class DirectionToTarget<a> : FSharpFunc<Tuple<RectilinearRectangle, a, RectilinearRectangle>, DirectionChoice>
      {
        public Bare2DPoint anOptimalPoint;
        [DebuggerNonUserCodeAttribute]
        internal DirectionToTarget(Bare2DPoint anOptimalPoint)
        {
          this.anOptimalPoint = anOptimalPoint;
        }
        public override DirectionChoice Invoke(Tuple<RectilinearRectangle, a, RectilinearRectangle> signpost)
        {
          var leftbox = signpost.Item1;
          var midvalue = signpost.Item2;
          var rightbox = signpost.Item3;
          return DelauneyGrapher.downruleToNear<a>(anOptimalPoint, leftbox, midvalue, rightbox);
        }
      }

      /// <summary>
      /// Fold callback that keeps one candidate point for the captured edge and midpoint, skipping
      /// the edge's own endpoints.
      /// </summary>
      [Serializable]
      internal sealed class EdgeCandidateSelector : OptimizedClosures.FSharpFunc<FSharpOption<Bare2DPoint>, Bare2DPoint, FSharpOption<Bare2DPoint>>
      {
        public TwoDEdge edge;
        public Bare2DPoint mid;
        [DebuggerNonUserCodeAttribute]
        internal EdgeCandidateSelector(TwoDEdge edge, Bare2DPoint mid)
        {
          this.edge = edge;
          this.mid = mid;
        }
        public override FSharpOption<Bare2DPoint> Invoke(FSharpOption<Bare2DPoint> current, Bare2DPoint leafpoint)
        {
          // Both endpoints are excluded, so the edge never picks one of its own vertices as the
          // third point.
          if ((leafpoint).Equals((edge).EndPoint, LanguagePrimitives.GenericEqualityComparer))
          {
            return current;
          }
          else if ((leafpoint).Equals((edge).StartPoint, LanguagePrimitives.GenericEqualityComparer))
          {
            return current;
          }
          else if (current != null)
            return DelauneyGrapher.SelectCircumcirclePoint(edge, mid, current, leafpoint, null);
          else
            return FSharpOption<Bare2DPoint>.Some(leafpoint);
        }
      }

      /// <summary>
      /// Prune test for an edge search: it decides from the circle through the edge and the current
      /// candidate whether the chosen child box must still be visited.
      /// </summary>
      [Serializable]
      internal sealed class EdgeBoxChooser<b, c> : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, b, RectilinearRectangle>, DirectionChoice, FSharpOption<c>, bool> where c : I2DCoordinate
      {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public TwoDEdge edge;
        [DebuggerNonUserCodeAttribute]
        internal EdgeBoxChooser(TwoDEdge edge)
        {
          this.edge = edge;
        }
        public override bool Invoke(Tuple<RectilinearRectangle, b, RectilinearRectangle> signpost, DirectionChoice direction, FSharpOption<c> current)
        {
          if (current != null)
          {
            var leafpoint = current.Value;
            // Tag 1 selects the right box (third item); any other tag selects the left box; the
            // two branches are otherwise identical.
            if (direction.Tag != 1)
            {
              var thebox = signpost.Item1;
              FSharpOption<I2DCircle> maybeCircle = PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, leafpoint);
              // When tryCircumcircle gives no circle for the current candidate, nothing is pruned.
              if (maybeCircle == null)
              {
                return true;
              }
              else
              {
                var thecircle = maybeCircle.Value;
                // The reflection of the circle across the edge is used only when the circle itself
                // does not reach the box.
                var reflectedcircle = DelauneyGrapher.reflectCircle(edge, thecircle);
                // The box is kept when any part of it lies within the circle, counting touching as
                // within.
                if (Circumcircles.squareDistancePointToBox(thecircle.Centre, thebox) <= thecircle.SquareRadius)
                {
                  return true;
                }
                else
                {
                  if (Circumcircles.squareDistancePointToBox(reflectedcircle.Centre, thebox) <= reflectedcircle.SquareRadius)
                  {
                    // The conditional reduces to circleContainsBox itself, so the box is kept
                    // unless the circle contains it.
                    return !(DelauneyGrapher.circleContainsBox(thecircle, thebox) ? DelauneyGrapher.circleContainsBox(thecircle, thebox) : false);
                  }
                  else
                  {
                    // When neither the circle nor its reflection reaches the box, the box is
                    // skipped.
                    return false;
                  }
                }
              }
            }
            else
            {
              // Same tests as the left-box branch, applied to the right box.
              var thebox = signpost.Item3;
              FSharpOption<I2DCircle> maybeCircle = PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, leafpoint);
              if (maybeCircle == null)
              {
                return true;
              }
              else
              {
                var thecircle = maybeCircle.Value;
                var reflectedcircle = DelauneyGrapher.reflectCircle(edge, thecircle);
                if (Circumcircles.squareDistancePointToBox(thecircle.Centre, thebox) <= thecircle.SquareRadius)
                {
                  return true;
                }
                else
                {
                  if (Circumcircles.squareDistancePointToBox(reflectedcircle.Centre, thebox) <= reflectedcircle.SquareRadius)
                  {
                    return !(DelauneyGrapher.circleContainsBox(thecircle, thebox) ? DelauneyGrapher.circleContainsBox(thecircle, thebox) : false);
                  }
                  else
                  {
                    return false;
                  }
                }
              }
            }
          }
          else
          {
            return true;
          }
        }
      }

      /// <summary>
      /// Fold callback that picks, among points left of the edge or on the edge segment, the one
      /// with the largest subtended angle over the edge.
      /// </summary>
      [Serializable]
      internal sealed class EdgeAngleFolder : OptimizedClosures.FSharpFunc<FSharpOption<Bare2DPoint>, Bare2DPoint, FSharpOption<Bare2DPoint>>
      {
        public TwoDEdge edge;
        [DebuggerNonUserCodeAttribute]
        internal EdgeAngleFolder(TwoDEdge edge)
        {
          this.edge = edge;
        }
        public override FSharpOption<Bare2DPoint> Invoke(FSharpOption<Bare2DPoint> current, Bare2DPoint leafpoint)
        {
          // The edge's own endpoints are never candidates.
          if ((leafpoint).Equals((edge).StartPoint, LanguagePrimitives.GenericEqualityComparer))
          {
            return current;
          }
          else if ((leafpoint).Equals((edge).EndPoint, LanguagePrimitives.GenericEqualityComparer))
          {
            return current;
          }
          else if (DelauneyGrapher.unnormalisedSignedDistanceToLeft(edge, leafpoint) < 0.0)
          {
            // Points strictly to the right of the edge are ignored.
            return current;
          }
          else if ((DelauneyGrapher.unnormalisedSignedDistanceToLeft(edge, leafpoint) == 0.0 ? !DelauneyGrapher.projectsOntoEdge(edge, leafpoint) : false))
          {
            // Points on the edge's line count only when they project onto the edge; collinear
            // points beyond either end are ignored.
            return current;
          }
          else if (current != null)
          {
            var currentPoint = current.Value;
            // The candidate is replaced only when the new angle is larger. Angles equal within
            // rounding (four nearly cocircular points) go by the incircle determinant, the same
            // whichever edge of the four asks; an exact tie by the largest of the four in (x, y)
            // order: the diagonal kept is the one not touching it.
            var angleDifference = DelauneyGrapher.subtendedAngle(edge, currentPoint).InRadians - DelauneyGrapher.subtendedAngle(edge, leafpoint).InRadians;
            // Example: if current subtends 1.2 rad and the leaf 0.9 rad, the difference is 0.3 > 0
            // and current stays.
            bool keep = angleDifference > 0.0;
            // Inside this tolerance, the sign of the angle difference is not trusted and the tie
            // rule below decides.
            if (Math.Abs(angleDifference) <= 1e-9)
            {
              var inside = DelauneyGrapher.inCircle(edge.StartPoint, edge.EndPoint, currentPoint, leafpoint);
              // top is computed only on an exact incircle zero; otherwise it stays null, and the
              // && on the next line keeps it from being read.
              var top = inside == 0.0 ? SeqModule.Max(new[] { edge.StartPoint, edge.EndPoint, currentPoint, leafpoint }) : null;
              // On an exact tie, current stays when top is the leaf, or when top is the endpoint
              // picked by the leaf's side of the line from EndPoint to current: EndPoint if the
              // leaf is on its left, StartPoint otherwise.
              keep = inside < 0.0 || inside == 0.0 && (top.Equals(leafpoint) || top.Equals(DelauneyGrapher.unnormalisedSignedDistanceToLeft(new TwoDEdge(edge.EndPoint, currentPoint), leafpoint) > 0.0 ? edge.EndPoint : edge.StartPoint));
            }
            if (keep)
            {
              return current;
            }
            else
            {
              return FSharpOption<Bare2DPoint>.Some(leafpoint);
            }
          }
          else
          {
            // The first eligible leaf becomes the candidate without any angle comparison.
            return FSharpOption<Bare2DPoint>.Some(leafpoint);
          }
        }
      }

      /// <summary>
      /// A third copy of the downruleToNear descent, steered toward the captured point; the
      /// attribute hides that field from debugger views.
      /// </summary>
      [Serializable]
      internal sealed class DirectionFromMidpoint<a> : FSharpFunc<Tuple<RectilinearRectangle, a, RectilinearRectangle>, DirectionChoice>
      {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public Bare2DPoint point;
        [DebuggerNonUserCodeAttribute]
        internal DirectionFromMidpoint(Bare2DPoint point)
        {
          this.point = point;
        }
        public override DirectionChoice Invoke(Tuple<RectilinearRectangle, a, RectilinearRectangle> signpost)
        {
          var leftbox = signpost.Item1;
          var midvalue = signpost.Item2;
          var rightbox = signpost.Item3;
          return DelauneyGrapher.downruleToNear<a>(point, leftbox, midvalue, rightbox);
        }
      }

      /// <summary>
      /// Tests circles against one fixed box, captured when the object is built.
      /// </summary>
      [Serializable]
      internal sealed class CircleBoxOverlap : FSharpFunc<I2DCircle, FSharpOption<bool>>
      {
        public RectilinearRectangle box;
        [DebuggerNonUserCodeAttribute]
        internal CircleBoxOverlap(RectilinearRectangle box)
        {
          this.box = box;
        }
        /// <summary>
        /// A circle overlaps the box when the squared distance from its centre to the box is no
        /// more than its squared radius, with a margin for rounding so that a point on the circle is
        /// still met. A circle tangent to the box counts as overlapping. The result is always Some.
        /// </summary>
        public override FSharpOption<bool> Invoke(I2DCircle circle)
        {
          // Example: with squared radius 100, the limit becomes 100.0001, so a box at squared
          // distance 100.00005 still overlaps.
          return FSharpOption<bool>.Some((Circumcircles.squareDistancePointToBox(circle.Centre, box) <= circle.SquareRadius * (1.0 + 1e-6)));
        }
      }

      /// <summary>
      /// Answers, for a candidate point, whether the circle through the edge's endpoints and that
      /// point overlaps the box.
      /// </summary>
      [Serializable]
      internal sealed class EdgeCircumcircleBoxTest<c> : FSharpFunc<c, FSharpOption<bool>> where c : I2DCoordinate
      {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public TwoDEdge edge;
        public RectilinearRectangle box;
        [DebuggerNonUserCodeAttribute]
        internal EdgeCircumcircleBoxTest(TwoDEdge edge, RectilinearRectangle box)
        {
          this.edge = edge;
          this.box = box;
        }
        public override FSharpOption<bool> Invoke(c candidate)
        {
          // Bind gives None when tryCircumcircle gives no circle, so 'no circle' stays separate
          // from 'circle misses the box'.
          return OptionModule.Bind<I2DCircle, bool>(new DelauneyGrapher.CircleBoxOverlap(box), PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, candidate));
        }
      }

      [Serializable]
      internal sealed partial class EdgeSideChooser<b, c> : OptimizedClosures.FSharpFunc<Tuple<RectilinearRectangle, b, RectilinearRectangle>, DirectionChoice, FSharpOption<c>, bool> where c : I2DCoordinate
      {
        /// <summary>
        /// The edge is captured when the object is built and hidden from debugger views.
        /// </summary>
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        public TwoDEdge edge;
        [DebuggerNonUserCodeAttribute]
        internal EdgeSideChooser(TwoDEdge edge)
        {
          this.edge = edge;
        }
      }
    }
  }
}
