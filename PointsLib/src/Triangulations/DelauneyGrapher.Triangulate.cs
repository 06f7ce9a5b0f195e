using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;

namespace PointsLib
{
  namespace Triangulations
  {
    internal static partial class DelauneyGrapher
    {
      /// <summary>
      /// Repeatedly folds the wall tree built from the current edge. Each failing edge is pushed
      /// onto badedges and becomes the next seed, so the bad-edge list grows by one per pass. The
      /// loop ends only on a pass, or when the failing edge equals the clockwise starting edge.
      /// </summary>
      internal static global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>> CollectCavityEdges(global::MathsLib.DataStructures.SignPostTrees.SignPostTree<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle>, global::PointsLib.PlanarGeometry.Bare2DPoint> signpostTree, global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge> badedges, global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.TwoDEdge> maybeedge)
      {
        while (true)
        {
          var tree = tryMakeTreeOfWalls(maybeedge, signpostTree);
          // The fold starts from Pass of an empty set, so a tree that contributes no triangles
          // still yields a pass with an empty set.
          var foldResult = global::MathsLib.DataStructures.BinaryTrees.foldBinary<global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::PointsLib.TwoDEdge>>(DelauneyGrapher.PassFailTreeFolder.PassFailTreeFolderSingleton, global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::PointsLib.TwoDEdge>.NewPass(global::Microsoft.FSharp.Collections.SetModule.Empty<global::PointsLib.Triangle2DRecord>()), 0).Invoke(tree);
          if (foldResult is global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::PointsLib.TwoDEdge>.Fail)
          {
            var failure = (global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::PointsLib.TwoDEdge>.Fail)foldResult;
            var failingEdge = failure.item;
            var startingEdge = makeClockwiseStartingEdge(signpostTree);
            // A failure on the clockwise starting edge ends the search, because reseeding from it
            // would start the walk again from the same place. That edge is still added to the
            // returned list, so the caller sees every edge that failed, including the last one.
            if ((failingEdge).Equals(startingEdge, LanguagePrimitives.GenericEqualityComparer))
            {
              return global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>>.NewFail(global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>.Cons(failingEdge, badedges));
            }
            else
            {
              // Edges are consed at the head, so the returned list holds the failures newest
              // first. For failures e1, then e2, then the starting edge, the list reads [start;
              // e2; e1].
              badedges = global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>.Cons(failingEdge, badedges);
              maybeedge = global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.TwoDEdge>.Some(failingEdge);
              continue;
            }
          }
          else
          {
            // On a pass, any bad edges collected in earlier passes are dropped, and only the
            // triangle set is returned.
            var success = (global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::PointsLib.TwoDEdge>.Pass)foldResult;
            var triangleList = success.item;
            return global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>>.NewPass(triangleList);
          }
        }
      }

      /// <summary>
      /// Checks the input before building anything. A point with NaN coordinates throws before the
      /// length is checked, so a two-point set that contains a NaN reports the NaN error, not the
      /// size error.
      /// </summary>
      internal static global::PointsLib.Expressions.PassFail<global::Microsoft.FSharp.Collections.FSharpSet<global::PointsLib.Triangle2DRecord>, global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.TwoDEdge>> triangulate(global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint> points)
      {
        if (ListModule.Exists(DelauneyGrapher.NaNPointTest.NaNPointTestSingleton, points))
        {
          throw new global::System.ArgumentException("the pointset contained NaNs");
        }
        else if ((points.Length) < (3))
        {
          throw new global::System.ArgumentException("the pointset contained fewer than 3 points");
        }
        else
        {
          // The search tree is built once from the validated points and then shared by every later
          // query.
          var pointsTree = makeSignpostTree(points);
          return tryTriangulateFromTree(pointsTree);
        }
      }
      [global::System.Serializable]
      internal sealed partial class MidpointSideTest : global::Microsoft.FSharp.Core.FSharpFunc<global::PointsLib.PlanarGeometry.Bare2DPoint, bool>
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::PointsLib.Circumcircles.RectilinearOrientation direction;
        public global::PointsLib.PlanarGeometry.Bare2DPoint midvalue;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MidpointSideTest(global::PointsLib.Circumcircles.RectilinearOrientation direction, global::PointsLib.PlanarGeometry.Bare2DPoint midvalue)
        {
          this.direction = direction;
          this.midvalue = midvalue;
        }
      }

      [global::System.Serializable]
      internal sealed class PartitionSplitter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::MathsLib.DataStructures.SignPostTrees.SplitOrLeafValue<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.PlanarGeometry.Bare2DPoint>>
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal PartitionSplitter() { }
        public override global::MathsLib.DataStructures.SignPostTrees.SplitOrLeafValue<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.PlanarGeometry.Bare2DPoint> Invoke(global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation> tupledArg)
        {
          // This is the same splitting rule as PartitionLeafSplitter. Both just forward to
          // splitOrLeaf.
          var pointlist = tupledArg.Item1;
          var direction = tupledArg.Item2;
          return DelauneyGrapher.splitOrLeaf(pointlist, direction);
        }
        internal static readonly global::PointsLib.Triangulations.DelauneyGrapher.PartitionSplitter PartitionSplitterSingleton = new global::PointsLib.Triangulations.DelauneyGrapher.PartitionSplitter();
      }

      [global::System.Serializable]
      internal sealed class PointToBoxAnnotation : global::Microsoft.FSharp.Core.FSharpFunc<global::PointsLib.PlanarGeometry.Bare2DPoint, global::PointsLib.Circumcircles.RectilinearRectangle>
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal PointToBoxAnnotation() { }
        public override global::PointsLib.Circumcircles.RectilinearRectangle Invoke(global::PointsLib.PlanarGeometry.Bare2DPoint a)
        {
          // A leaf point becomes a zero-size box, so the unions at the nodes above it bound
          // exactly the stored points.
          return global::PointsLib.Circumcircles.singleton(a);
        }
        internal static readonly global::PointsLib.Triangulations.DelauneyGrapher.PointToBoxAnnotation PointToBoxSingleton = new global::PointsLib.Triangulations.DelauneyGrapher.PointToBoxAnnotation();
      }

      [global::System.Serializable]
      internal sealed class CombineBoxAnnotations : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearRectangle, global::System.Tuple<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle>, global::PointsLib.Circumcircles.RectilinearRectangle>>
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CombineBoxAnnotations() { }
        public override global::System.Tuple<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle>, global::PointsLib.Circumcircles.RectilinearRectangle> Invoke(global::PointsLib.Circumcircles.RectilinearOrientation direction, global::PointsLib.Circumcircles.RectilinearRectangle leftbox, global::PointsLib.Circumcircles.RectilinearRectangle rightbox)
        {
          // Each internal node stores left box, direction and right box as its signpost. The
          // parent's box is the union of both boxes, so every node's box bounds all the points
          // beneath it.
          return new global::System.Tuple<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle>, global::PointsLib.Circumcircles.RectilinearRectangle>(new global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.Circumcircles.RectilinearRectangle>(leftbox, direction, rightbox), global::PointsLib.Circumcircles.unionBound(leftbox, rightbox));
        }
        internal static readonly global::PointsLib.Triangulations.DelauneyGrapher.CombineBoxAnnotations SignpostBuilderSingleton = new global::PointsLib.Triangulations.DelauneyGrapher.CombineBoxAnnotations();
      }

      [global::System.Serializable]
      internal sealed class PartitionLeafSplitter : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::MathsLib.DataStructures.SignPostTrees.SplitOrLeafValue<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.PlanarGeometry.Bare2DPoint>>
      {
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal PartitionLeafSplitter() { }
        public override global::MathsLib.DataStructures.SignPostTrees.SplitOrLeafValue<global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation>, global::PointsLib.Circumcircles.RectilinearOrientation, global::PointsLib.PlanarGeometry.Bare2DPoint> Invoke(global::System.Tuple<global::Microsoft.FSharp.Collections.FSharpList<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.Circumcircles.RectilinearOrientation> tupledArg)
        {
          var pointlist = tupledArg.Item1;
          var direction = tupledArg.Item2;
          return DelauneyGrapher.splitOrLeaf(pointlist, direction);
        }
        internal static readonly global::PointsLib.Triangulations.DelauneyGrapher.PartitionLeafSplitter PartitionLeafSingleton = new global::PointsLib.Triangulations.DelauneyGrapher.PartitionLeafSplitter();
      }

      [global::System.Serializable]
      internal sealed class ClosestCandidate<b> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<b>, b, global::Microsoft.FSharp.Core.FSharpOption<b>> where b : global::PointsLib.I2DCoordinate
      {
        public b point;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ClosestCandidate(b point)
        {
          this.point = point;
        }
        public override global::Microsoft.FSharp.Core.FSharpOption<b> Invoke(global::Microsoft.FSharp.Core.FSharpOption<b> maybepoint, b leafpoint)
        {
          // The query point is never its own neighbour, so a leaf equal to it leaves the running
          // best unchanged. With several equal copies of the query point, all of them are skipped.
          if (global::Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<b>(leafpoint, point))
          {
            return maybepoint;
          }
          else if (maybepoint != null)
          {
            var closest = maybepoint.Value;
            // The comparison is strict, so on a tie in squared distance the later leaf replaces
            // the earlier best. Squared distances keep the ordering without taking square roots.
            if (global::PointsLib.PlanarGeometry.sqDist<b, b>(leafpoint, point) > global::PointsLib.PlanarGeometry.sqDist<b, b>(closest, point))
            {
              return maybepoint;
            }
            else
            {
              return global::Microsoft.FSharp.Core.FSharpOption<b>.Some(leafpoint);
            }
          }
          else
          {
            return global::Microsoft.FSharp.Core.FSharpOption<b>.Some(leafpoint);
          }
        }
      }

      [global::System.Serializable]
      internal sealed class DirectionToPoint<a, b> : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice> where b : global::PointsLib.I2DCoordinate
      {
        public b point;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DirectionToPoint(b point)
        {
          this.point = point;
        }
        public override global::MathsLib.DataStructures.SignPostTrees.DirectionChoice Invoke(global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle> tupledArg)
        {
          var _leftbox_ = tupledArg.Item1;
          var _midvalue_ = tupledArg.Item2;
          var _rightbox_ = tupledArg.Item3;
          // Descends toward the side nearest the query point. The signpost's midvalue is passed
          // along to downruleToNear, which makes the choice.
          return DelauneyGrapher.downruleToNear<a>(point, _leftbox_, _midvalue_, _rightbox_);
        }
      }

      [global::System.Serializable]
      internal sealed class BoxPruneTest<b, c, d> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, c, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice, global::Microsoft.FSharp.Core.FSharpOption<d>, bool> where b : global::PointsLib.I2DCoordinate where d : global::PointsLib.I2DCoordinate
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public b point;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal BoxPruneTest(b point)
        {
          this.point = point;
        }
        /// <summary>
        /// Decides whether to search a subtree during a nearest-point search. With no candidate
        /// yet, the answer is always yes. With a candidate, the subtree is searched only when its
        /// box lies strictly closer than that candidate. For example, a box at squared distance 4
        /// is skipped when the best so far is at squared distance 4.
        /// </summary>
        public override bool Invoke(global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, c, global::PointsLib.Circumcircles.RectilinearRectangle> signpost, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice direction, global::Microsoft.FSharp.Core.FSharpOption<d> current)
        {
          if (current != null)
          {
            var x = current;
            var thepoint = x.Value;
            // Tag 1 picks the right box (Item3); every other tag picks the left box (Item1). The
            // same convention is used in EdgeBoxChooser.
            if (direction.Tag != 1)
            {
              var thebox = signpost.Item1;
              return global::PointsLib.Circumcircles.squareDistancePointToBox(point, thebox) < global::PointsLib.PlanarGeometry.sqDist<b, d>(point, thepoint);
            }
            else
            {
              var thebox = signpost.Item3;
              return global::PointsLib.Circumcircles.squareDistancePointToBox(point, thebox) < global::PointsLib.PlanarGeometry.sqDist<b, d>(point, thepoint);
            }
          }
          else
          {
            return true;
          }
        }
      }

      [global::System.Serializable]
      internal sealed partial class CirclePointTest : global::Microsoft.FSharp.Core.FSharpFunc<global::PointsLib.PlanarGeometry.Bare2DPoint, bool>
      {
        public global::PointsLib.I2DCircle circle;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CirclePointTest(global::PointsLib.I2DCircle circle)
        {
          this.circle = circle;
        }
      }

      [global::System.Serializable]
      internal sealed class DirectionToTarget<a> : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice>
      {
        public global::PointsLib.PlanarGeometry.Bare2DPoint anOptimalPoint;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DirectionToTarget(global::PointsLib.PlanarGeometry.Bare2DPoint anOptimalPoint)
        {
          this.anOptimalPoint = anOptimalPoint;
        }
        public override global::MathsLib.DataStructures.SignPostTrees.DirectionChoice Invoke(global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle> tupledArg)
        {
          var _leftbox_ = tupledArg.Item1;
          var _midvalue_ = tupledArg.Item2;
          var _rightbox_ = tupledArg.Item3;
          return DelauneyGrapher.downruleToNear<a>(anOptimalPoint, _leftbox_, _midvalue_, _rightbox_);
        }
      }

      [global::System.Serializable]
      internal sealed class EdgeCandidateSelector : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.PlanarGeometry.Bare2DPoint, global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>>
      {
        public global::PointsLib.TwoDEdge edge;
        public global::PointsLib.PlanarGeometry.Bare2DPoint mid;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EdgeCandidateSelector(global::PointsLib.TwoDEdge edge, global::PointsLib.PlanarGeometry.Bare2DPoint mid)
        {
          this.edge = edge;
          this.mid = mid;
        }
        public override global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint> Invoke(global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint> current, global::PointsLib.PlanarGeometry.Bare2DPoint leafpoint)
        {
          // The edge's own endpoints can never be the third vertex of a triangle on that edge, so
          // they are skipped. The first other point becomes the seed candidate, and later points
          // are compared against it through SelectCircumcirclePoint.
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
            return global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>.Some(leafpoint);
        }
      }

      [global::System.Serializable]
      internal sealed class EdgeBoxChooser<b, c> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, b, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice, global::Microsoft.FSharp.Core.FSharpOption<c>, bool> where c : global::PointsLib.I2DCoordinate
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::PointsLib.TwoDEdge edge;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EdgeBoxChooser(global::PointsLib.TwoDEdge edge)
        {
          this.edge = edge;
        }
        /// <summary>
        /// Decides whether a subtree could hold a better circumcircle point for the edge. With no
        /// candidate yet, or when the edge plus the current candidate has no circumcircle
        /// (tryCircumcircle returns None), the subtree is searched. Otherwise the box is searched
        /// if it touches the circumcircle. If it does not, the box is still searched if it touches
        /// the circle reflected across the edge, unless circleContainsBox reports that the circle
        /// holds the box. Touching uses &lt;=, so tangency counts.
        /// </summary>
        public override bool Invoke(global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, b, global::PointsLib.Circumcircles.RectilinearRectangle> signpost, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice direction, global::Microsoft.FSharp.Core.FSharpOption<c> current)
        {
          if (current != null)
          {
            var x = current;
            var leafpoint = x.Value;
            if (direction.Tag != 1)
            {
              var thebox = signpost.Item1;
              FSharpOption<global::PointsLib.I2DCircle> maybeCircle = global::PointsLib.PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, leafpoint);
              if (maybeCircle == null)
              {
                return true;
              }
              else
              {
                var thecircle = maybeCircle.Value;
                var reflectedcircle = DelauneyGrapher.reflectCircle(edge, thecircle);
                if (global::PointsLib.Circumcircles.squareDistancePointToBox(thecircle.Centre, thebox) <= thecircle.SquareRadius)
                {
                  return true;
                }
                else
                {
                  global::PointsLib.I2DCircle reflected = reflectedcircle;
                  if (global::PointsLib.Circumcircles.squareDistancePointToBox(reflected.Centre, thebox) <= reflected.SquareRadius)
                  {
                    // The conditional reduces to circleContainsBox(thecircle, thebox), so the box
                    // is pruned when the circle contains it.
                    var p = (DelauneyGrapher.circleContainsBox(thecircle, thebox) ? DelauneyGrapher.circleContainsBox(thecircle, thebox) : false);
                    return !p;
                  }
                  else
                  {
                    return false;
                  }
                }
              }
            }
            else
            {
              var thebox = signpost.Item3;
              FSharpOption<global::PointsLib.I2DCircle> maybeCircle = global::PointsLib.PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, leafpoint);
              if (maybeCircle == null)
              {
                return true;
              }
              else
              {
                var thecircle = maybeCircle.Value;
                var reflectedcircle = DelauneyGrapher.reflectCircle(edge, thecircle);
                if (global::PointsLib.Circumcircles.squareDistancePointToBox(thecircle.Centre, thebox) <= thecircle.SquareRadius)
                {
                  return true;
                }
                else
                {
                  global::PointsLib.I2DCircle reflected = reflectedcircle;
                  if (global::PointsLib.Circumcircles.squareDistancePointToBox(reflected.Centre, thebox) <= reflected.SquareRadius)
                  {
                    var p = (DelauneyGrapher.circleContainsBox(thecircle, thebox) ? DelauneyGrapher.circleContainsBox(thecircle, thebox) : false);
                    return !p;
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
      /// Keeps the point that subtends the largest angle over the edge. It only considers points on
      /// the left of the edge, or collinear points that project onto the edge. Both endpoints are
      /// always skipped.
      /// </summary>
      [global::System.Serializable]
      internal sealed class EdgeAngleFolder : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>, global::PointsLib.PlanarGeometry.Bare2DPoint, global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>>
      {
        public global::PointsLib.TwoDEdge edge;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EdgeAngleFolder(global::PointsLib.TwoDEdge edge)
        {
          this.edge = edge;
        }
        public override global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint> Invoke(global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint> current, global::PointsLib.PlanarGeometry.Bare2DPoint leafpoint)
        {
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
            return current;
          }
          else if ((DelauneyGrapher.unnormalisedSignedDistanceToLeft(edge, leafpoint) == 0.0 ? !DelauneyGrapher.projectsOntoEdge(edge, leafpoint) : false))
          {
            return current;
          }
          else if (current != null)
          {
            var x = current;
            var current1 = x.Value;
            // The candidate is replaced only when the new angle is larger. Angles equal within
            // rounding (four nearly cocircular points) go by the incircle determinant, the same
            // whichever edge of the four asks; an exact tie by the largest of the four in (x, y)
            // order: the diagonal kept is the one not touching it.
            var a = DelauneyGrapher.subtendedAngle(edge, current1).InRadians - DelauneyGrapher.subtendedAngle(edge, leafpoint).InRadians;
            bool keep = a > 0.0;
            if (Math.Abs(a) <= 1e-9)
            {
              var inside = DelauneyGrapher.inCircle(edge.StartPoint, edge.EndPoint, current1, leafpoint);
              var top = inside == 0.0 ? SeqModule.Max(new[] { edge.StartPoint, edge.EndPoint, current1, leafpoint }) : null;
              keep = inside < 0.0 || inside == 0.0 && (top.Equals(leafpoint) || top.Equals(DelauneyGrapher.unnormalisedSignedDistanceToLeft(new global::PointsLib.TwoDEdge(edge.EndPoint, current1), leafpoint) > 0.0 ? edge.EndPoint : edge.StartPoint));
            }
            if (keep)
            {
              return current;
            }
            else
            {
              return global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>.Some(leafpoint);
            }
          }
          else
          {
            return global::Microsoft.FSharp.Core.FSharpOption<global::PointsLib.PlanarGeometry.Bare2DPoint>.Some(leafpoint);
          }
        }
      }

      [global::System.Serializable]
      internal sealed class DirectionFromMidpoint<a> : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice>
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::PointsLib.PlanarGeometry.Bare2DPoint point;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal DirectionFromMidpoint(global::PointsLib.PlanarGeometry.Bare2DPoint point)
        {
          this.point = point;
        }
        public override global::MathsLib.DataStructures.SignPostTrees.DirectionChoice Invoke(global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, a, global::PointsLib.Circumcircles.RectilinearRectangle> tupledArg)
        {
          var _leftbox_ = tupledArg.Item1;
          var _midvalue_ = tupledArg.Item2;
          var _rightbox_ = tupledArg.Item3;
          return DelauneyGrapher.downruleToNear<a>(point, _leftbox_, _midvalue_, _rightbox_);
        }
      }

      [global::System.Serializable]
      internal sealed class CircleBoxOverlap : global::Microsoft.FSharp.Core.FSharpFunc<global::PointsLib.I2DCircle, global::Microsoft.FSharp.Core.FSharpOption<bool>>
      {
        public global::PointsLib.Circumcircles.RectilinearRectangle box;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal CircleBoxOverlap(global::PointsLib.Circumcircles.RectilinearRectangle box)
        {
          this.box = box;
        }
        /// <summary>
        /// A circle overlaps the box when the squared distance from its centre to the box is no
        /// more than its squared radius, with a margin for rounding so that a point on the circle is
        /// still met. A circle tangent to the box counts as overlapping. The result is always Some.
        /// </summary>
        public override global::Microsoft.FSharp.Core.FSharpOption<bool> Invoke(global::PointsLib.I2DCircle _arg2)
        {
          return global::Microsoft.FSharp.Core.FSharpOption<bool>.Some((global::PointsLib.Circumcircles.squareDistancePointToBox(_arg2.Centre, box) <= _arg2.SquareRadius * (1.0 + 1e-6)));
        }
      }

      [global::System.Serializable]
      internal sealed class EdgeCircumcircleBoxTest<c> : global::Microsoft.FSharp.Core.FSharpFunc<c, global::Microsoft.FSharp.Core.FSharpOption<bool>> where c : global::PointsLib.I2DCoordinate
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::PointsLib.TwoDEdge edge;
        public global::PointsLib.Circumcircles.RectilinearRectangle box;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EdgeCircumcircleBoxTest(global::PointsLib.TwoDEdge edge, global::PointsLib.Circumcircles.RectilinearRectangle box)
        {
          this.edge = edge;
          this.box = box;
        }
        /// <summary>
        /// Gives None when the edge and the point have no circumcircle. Otherwise it gives Some of
        /// whether that circle reaches the box. Callers must handle None separately from Some
        /// false.
        /// </summary>
        public override global::Microsoft.FSharp.Core.FSharpOption<bool> Invoke(c _arg1)
        {
          return global::Microsoft.FSharp.Core.OptionModule.Bind<global::PointsLib.I2DCircle, bool>(new DelauneyGrapher.CircleBoxOverlap(box), global::PointsLib.PlanarGeometry.tryCircumcircle((edge).StartPoint, (edge).EndPoint, _arg1));
        }
      }

      [global::System.Serializable]
      internal sealed partial class EdgeSideChooser<b, c> : global::Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<global::System.Tuple<global::PointsLib.Circumcircles.RectilinearRectangle, b, global::PointsLib.Circumcircles.RectilinearRectangle>, global::MathsLib.DataStructures.SignPostTrees.DirectionChoice, global::Microsoft.FSharp.Core.FSharpOption<c>, bool> where c : global::PointsLib.I2DCoordinate
      {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        public global::PointsLib.TwoDEdge edge;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EdgeSideChooser(global::PointsLib.TwoDEdge edge)
        {
          this.edge = edge;
        }
      }
    }
  }
}
