/*
 * Builds the pieces of a Delaunay triangulation over a sign-post tree of points whose nodes carry
 * rectangles. pointMostSteeplyDownFrom searches a subtree for an extreme point relative to a given
 * point. startEdgeGenerator calls it on the left and right subtrees of a y-up split, alternating
 * sides, until the edge it yields repeats. partition, processEdge and CreateEdgeProcessor sort
 * triangulation edges into three sets relative to a first box, carrying them in an option so that
 * a failure stays None. tryMakeTriangle and processTriangle build a triangle on an edge and fold
 * that triangle's classified edges into the running collections.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using PointsLib;
using PointsLib.Expressions;
using static PointsLib.PlanarGeometry;
using PointsLib.Triangulations;
using static MathsLib.DataStructures.SignPostTrees;
using static PointsLib.Circumcircles;

namespace PointsLib.Triangulations {
  internal static partial class DelauneyGrapher {
    /// <summary>
    /// Runs firstAttemptThenPrune with a direction function, a candidate filter and an
    /// ExtremePointAccumulator, all built from point, and starts the accumulator at None (null). If
    /// no leaf is accepted the search returns None, and that is raised as an
    /// InvalidOperationException.
    /// </summary>
    internal static Bare2DPoint pointMostSteeplyDownFrom<a>(SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> tree, Bare2DPoint point) {
      FSharpFunc<FSharpOption<Bare2DPoint>, FSharpFunc<Bare2DPoint, FSharpOption<Bare2DPoint>>> accumulator = new ExtremePointAccumulator(point);
      FSharpOption<Bare2DPoint> found = firstAttemptThenPrune<Tuple<RectilinearRectangle, a, RectilinearRectangle>, FSharpOption<Bare2DPoint>, Bare2DPoint>(PointDirectionFunction<a>(point), accumulator, CandidateFilter<a>(point), null, tree);
      if (found != null) {
        return found.Value;
      }
      throw new InvalidOperationException("Search process has failed to find any point. This should never happen ");
    }
    /// <summary>
    /// Step function for unfolding a sequence of edges. The state is either Begin with the seed
    /// edge or Consecutive with the last two edges yielded, and equal edges end the sequence with
    /// None. Each step finds the left-subtree point most steeply down from the current edge's
    /// StartPoint, then the right-subtree point most steeply down from that point. It yields the
    /// edge from the right point to the left point, with state Consecutive(current, new). The next
    /// step therefore resumes from the right-subtree point.
    /// </summary>
    internal static FSharpOption<Tuple<TwoDEdge, BeginOrConsecutive<TwoDEdge>>> startEdgeGenerator(SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> tree, BeginOrConsecutive<TwoDEdge> edgesBOrC) {
      TwoDEdge previous;
      TwoDEdge it;
      BeginOrConsecutive<TwoDEdge>.Consecutive consecutive = edgesBOrC as BeginOrConsecutive<TwoDEdge>.Consecutive;
      if (consecutive != null) {
        previous = consecutive.item1;
        it = consecutive.item2;
        if (previous.Equals(it, LanguagePrimitives.GenericEqualityComparer)) {
          return null;
        }
      }
      else {
        it = ((BeginOrConsecutive<TwoDEdge>.Begin)edgesBOrC).item;
      }
      FSharpChoice<Bare2DPoint, Tuple<SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>, Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>>, Unit> treeShape = LeafBranchEmpty<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>(tree);
      FSharpChoice<Bare2DPoint, Tuple<SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>, Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>>, Unit>.Choice2Of3 branch = treeShape as FSharpChoice<Bare2DPoint, Tuple<SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>, Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint>>, Unit>.Choice2Of3;
      // Only a branch whose orientation is yUp is handled. A leaf, an empty tree or another split
      // orientation falls through to the ArgumentException.
      if (branch != null && branch.Item.Item2.Item2.IsyUp) {
        SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> rightSubtree = branch.Item.Item3;
        SignPostTree<Tuple<RectilinearRectangle, RectilinearOrientation, RectilinearRectangle>, Bare2DPoint> leftSubtree = branch.Item.Item1;
        Bare2DPoint pointDirectlyLeftish = pointMostSteeplyDownFrom(leftSubtree, it.StartPoint);
        Bare2DPoint suitableTreePoint = pointMostSteeplyDownFrom(rightSubtree, pointDirectlyLeftish);
        TwoDEdge edge = new TwoDEdge(suitableTreePoint, pointDirectlyLeftish);
        BeginOrConsecutive<TwoDEdge> nextEdgesBOrC = BeginOrConsecutive<TwoDEdge>.NewConsecutive(it, edge);
        return FSharpOption<Tuple<TwoDEdge, BeginOrConsecutive<TwoDEdge>>>.Some(new Tuple<TwoDEdge, BeginOrConsecutive<TwoDEdge>>(edge, nextEdgesBOrC));
      }
      throw new ArgumentException("tree had fewer than 2 points or was split first along Y, or edgeoption was None; startEdgeGenerator should not be used in these cases");
    }
    /// <summary>
    /// Partitions twice: first by EdgeInFirstBoxTest, then the leftover edges by
    /// EdgeInSecondBoxTest, with both tests built from firstbox. The result is (first-box matches,
    /// second-box matches among the rest, edges matching neither), so each edge lands in exactly
    /// one set. Empty input gives three empty sets.
    /// </summary>
    internal static Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> partition(RectilinearRectangle firstbox, FSharpSet<TriangulationEdge> edgesToHandle) {
      FSharpFunc<TriangulationEdge, bool> inFirstBox = new EdgeInFirstBoxTest(firstbox);
      Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> firstBoxSplit = SetModule.Partition(inFirstBox, edgesToHandle);
      FSharpSet<TriangulationEdge> allEdgesNotStartOnFirstBoxAndNotEndOnOneEither = firstBoxSplit.Item2;
      FSharpSet<TriangulationEdge> firstBoxEdgesUnfiltered = firstBoxSplit.Item1;
      FSharpFunc<TriangulationEdge, bool> inSecondBox = new EdgeInSecondBoxTest(firstbox);
      Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>> restSplit = SetModule.Partition(inSecondBox, allEdgesNotStartOnFirstBoxAndNotEndOnOneEither);
      return new Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>(firstBoxEdgesUnfiltered, restSplit.Item1, restSplit.Item2);
    }
    /// <summary>
    /// Yields None when pointOnLeftSubtendingBiggestAngle finds no point. Otherwise
    /// EdgeTriangleFinder decides from that point whether a triangle results.
    /// </summary>
    internal static FSharpOption<Triangle2DRecord> tryMakeTriangle<a>(SignPostTree<Tuple<RectilinearRectangle, a, RectilinearRectangle>, Bare2DPoint> tree, TwoDEdge edge) {
      return OptionModule.Bind(new EdgeTriangleFinder(edge), pointOnLeftSubtendingBiggestAngle(tree, edge));
    }
    /// <summary>
    /// Once the collections are None they stay None. Otherwise BoxEdgePartitioner, built from
    /// firstbox and triEdge, produces the next option.
    /// </summary>
    internal static FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> processEdge(RectilinearRectangle firstbox, FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>> maybefirstBoxEdgesWallCrossingEdgesSecondBoxEdges, TriangulationEdge triEdge) {
      return OptionModule.Bind(new BoxEdgePartitioner(firstbox, triEdge), maybefirstBoxEdgesWallCrossingEdgesSecondBoxEdges);
    }
    /// <summary>
    /// Wraps firstbox and edge as a function from option to option, so that edge processing can be
    /// chained across several edges.
    /// </summary>
    internal static FSharpFunc<FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>, FSharpOption<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>>> CreateEdgeProcessor(RectilinearRectangle firstbox, TriangulationEdge edge) {
      return new EdgeProcessorFunc(firstbox, edge);
    }
    /// <summary>
    /// PassFailEdgeFolder, built from firstbox, is applied once per classified edge, starting from
    /// the incoming PassFail. The triangle is added to the returned set whatever the fold's
    /// outcome.
    /// </summary>
    internal static Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>> processTriangle(RectilinearRectangle firstbox, Triangle2DRecord triangle, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge> passfailEdgeColections, FSharpSet<Triangle2DRecord> triangles) {
      FSharpFunc<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpFunc<TriangulationEdge, PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>>> folder = new PassFailEdgeFolder(firstbox);
      // The triangle's edges are classified by the side test alone and folded into the
      // collections in list order. Adding the triangle to a set that already holds it leaves the
      // set unchanged.
      return new Tuple<PassFail<Tuple<FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>, FSharpSet<TriangulationEdge>>, TwoDEdge>, FSharpSet<Triangle2DRecord>>(ListModule.Fold(folder, passfailEdgeColections, classifiedEdges(0.0, triangle)), triangles.Add(triangle));
    }
  }
}
