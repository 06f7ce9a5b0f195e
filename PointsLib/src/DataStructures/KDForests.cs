/*
 * Answers approximate k-nearest-neighbour queries over KD-trees whose nodes each hold a point, a
 * split axis and a bounding cuboid. Every tree root is first pushed into one shared priority queue
 * at its negated box distance from the query. A single-threaded loop then pops subtrees
 * nearest-first and offers each node's point to a bounded neighbour queue keyed by point distance.
 * After each pop it pushes the node's children, until a leaf budget runs out or the queue empties.
 * approximateNN does this for a whole forest, seeding the roots in parallel and mapping the
 * resulting vectors back to stored items; trackDown followed by approxNNFromPQ does the same for
 * one tree and returns vectors.
 */
namespace PointsLib.DataStructures {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using MathsLib;
  using MathsLib.DataStructures;
  using MathsLib.Geometry;
  using Microsoft.FSharp.Collections;
  using Microsoft.FSharp.Control;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Quotations;
  using PointsLib.Utility;

  /// <summary>
  /// Holds the query entry points, plus the small function objects that carry their captured state
  /// (distance functions, queue, query vector) into the queue-seeding, descent and leaf-search
  /// steps.
  /// </summary>
  public static class KDForests {

    /// <summary>
    /// Queues the root of one tree at its box distance. This is the single-tree form of the first
    /// stage of approximateNN; approxNNFromPQ can then run on the filled queue.
    /// </summary>
    internal static void trackDown(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxDist, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> boxTree, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> PQ, VectorNd point) {
      // The descent object captures the box distance, the queue and the query, so invoking it on
      // the tree only pushes the root when the tree is a Node; an empty tree leaves the queue
      // unchanged.
      FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, Unit> descend = new PriorityQueueDescent(boxDist, PQ, point);
      descend.Invoke(boxTree);
    }

    /// <summary>
    /// Runs the leaf search on a queue the caller has already seeded, for example by trackDown, and
    /// returns the vectors left in the neighbour queue. The queue is consumed by the search, so it
    /// cannot be reused for a second query without seeding it again.
    /// </summary>
    internal static IEnumerable<VectorNd> approxNNFromPQ(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxdist, FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist, int maxNumberOfLeaves, int numberOfNeighbours, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd point) {
      // Negative counts are reported through ReflectionUtils, which receives the offending value
      // together with its parameter name as a quotation; zero passes both checks.
      if (numberOfNeighbours < 0) {
        ReflectionUtils.raiseReflectiveArgumentException<Unit>(
          FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(numberOfNeighbours, "numberOfNeighbours")),
          "Number of neighbours cannot be negative");
      }
      if (maxNumberOfLeaves < 0) {
        ReflectionUtils.raiseReflectiveArgumentException<Unit>(
          FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(maxNumberOfLeaves, "maxNumberOfLeaves")),
          "Max number of leaves cannot be negative");
      }
      // The neighbour queue keeps at most numberOfNeighbours vectors, ranked by pointDist from the
      // query point, as computed by QueryPointDistance.
      var neighbourQ = SmallestNImperative<VectorNd>.Create(new QueryPointDistance(pointDist, point), numberOfNeighbours);
      // Records every vector already offered to neighbourQ during this query, so a vector reached
      // a second time is not offered again.
      var set = new HashSet<VectorNd>();
      FSharpFunc<int, Unit> leafSearch = new ApproxLeafSearch(boxdist, treeQueue, point, neighbourQ, set);
      // maxNumberOfLeaves is the budget of leaves the search may pop; internal nodes popped on the
      // way do not spend it.
      leafSearch.Invoke(maxNumberOfLeaves);
      return neighbourQ.Drain();
    }

    /// <summary>
    /// Embeds the query, queues the root of every tree of the forest in parallel to seed the shared
    /// queue, then searches leaves and maps the nearest vectors back to stored items. box gives the
    /// distance from a cuboid to a vector; pointDist gives the distance between two vectors.
    /// </summary>
    public static IEnumerable<a> approximateNN<a>(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist, int maxNumberOfLeaves, KDForest<a> searchForest, int numberOfNeighbours, a point) {
      // A fresh queue per call keeps separate queries from seeing each other's subtrees.
      var treeQueue = new SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>();
      // Embedding maps the stored item type to the vector space the trees are built in; box
      // distances are measured to this vector.
      VectorNd pointAsVectorNd = searchForest.Embedding.Invoke(point);
      // Mapping only builds one delayed async per tree; no push happens until the asyncs are
      // started below.
      var descents = ArrayModule.Map<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, FSharpAsync<Unit>>(
        new DescentAsync(box, treeQueue, pointAsVectorNd), searchForest.Trees);
      // All descents push into the same treeQueue at the same time, so that queue must accept
      // pushes from several threads. RunSynchronously blocks until every root has been queued.
      // Only then does the single-threaded leaf search start popping.
      FSharpAsync.RunSynchronously<Unit[]>(
        FSharpAsync.Parallel<Unit>(descents), null, null);

      // The query is embedded again here, and this second vector is the one the neighbour key and
      // the leaf search use.
      VectorNd queryPoint = searchForest.Embedding.Invoke(point);
      // These checks run only after the parallel stage has queued the roots.
      if (numberOfNeighbours < 0) {
        ReflectionUtils.raiseReflectiveArgumentException<Unit>(
          FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(numberOfNeighbours, "numberOfNeighbours")),
          "Number of neighbours cannot be negative");
      }
      if (maxNumberOfLeaves < 0) {
        ReflectionUtils.raiseReflectiveArgumentException<Unit>(
          FSharpExpr.Cast<int>(FSharpExpr.ValueWithName<int>(maxNumberOfLeaves, "maxNumberOfLeaves")),
          "Max number of leaves cannot be negative");
      }
      // Each vector offered during the search is ranked by pointDist(queryPoint, vector), worked
      // out by PointDistanceCache.
      var neighbourQ = SmallestNImperative<VectorNd>.Create(new PointDistanceCache(pointDist, queryPoint), numberOfNeighbours);
      var set = new HashSet<VectorNd>();
      // The same queue object is passed for both queue parameters.
      FSharpFunc<int, Unit> leafSearch = new LeafSearchLoop(box, treeQueue, treeQueue, queryPoint, neighbourQ, set);
      leafSearch.Invoke(maxNumberOfLeaves);
      // Drain empties the neighbour queue into the sequence of kept vectors.
      var nearest = neighbourQ.Drain();
      // Each kept vector is turned back into a stored item by looking it up in the forest, so the
      // result has the caller's item type.
      return SeqModule.Map<VectorNd, a>(new ForestLookup<a>(searchForest), nearest);
    }

    /// <summary>
    /// Queues a subtree at the negated distance from the query to its cuboid, so nearer boxes are
    /// popped first. An empty subtree is not queued.
    /// </summary>
    [Serializable]
    internal sealed class PriorityQueueDescent
      : FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, Unit> {
      /// <summary>
      /// Curried distance from a cuboid to a vector; it is applied as boxDist(cuboid)(point).
      /// </summary>
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxDist;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> PQ;
      public VectorNd point;

      [DebuggerNonUserCode]
      internal PriorityQueueDescent(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxDist, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> PQ, VectorNd point) {
        this.boxDist = boxDist;
        this.PQ = PQ;
        this.point = point;
      }

      public override Unit Invoke(BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        // The subtree itself is queued at its box distance. The leaf search offers the point of
        // each node it pops and queues that node's children, so every node on the way down to
        // the query is offered, the root and the leaf reached included.
        if (tree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node root) {
          // Item2 is the node's (point, axis, cuboid) triple, and Item3 of that triple is the
          // cuboid. A box at distance 2.5 gets priority -2.5 and one at 0.4 gets -0.4, so the one
          // at 0.4 comes out first.
          PQ.Push(tree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(boxDist, root.Item2.Item3, point));
        }
        // Null is the value of F# unit, which is all this function returns.
        return null;
      }
    }

    /// <summary>
    /// Fixes the query vector so the neighbour queue can rank any other vector by a one-argument
    /// key: the key of v is pointDist(point, v).
    /// </summary>
    [Serializable]
    internal sealed class QueryPointDistance
      : FSharpFunc<VectorNd, double> {
      public FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist;
      public VectorNd point;

      [DebuggerNonUserCode]
      internal QueryPointDistance(FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist, VectorNd point) {
        this.pointDist = pointDist;
        this.point = point;
      }

      public override double Invoke(VectorNd otherpoint) {
        // InvokeFast applies the curried pointDist to both vectors in one call.
        return FSharpFunc<VectorNd, VectorNd>.InvokeFast<double>(pointDist, point, otherpoint);
      }
    }

    /// <summary>
    /// Queues both children of a node popped during approxNNFromPQ, each at its own box distance.
    /// Ties on the split coordinate count the right child as the near one.
    /// </summary>
    [Serializable]
    internal sealed class TreeQueueDescent
      : FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, Unit> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxdist;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      public VectorNd point;

      [DebuggerNonUserCode]
      internal TreeQueueDescent(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxdist, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd point) {
        this.boxdist = boxdist;
        this.treeQueue = treeQueue;
        this.point = point;
      }

      public override Unit Invoke(BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        // The break at the end means the body runs at most once: a Node has both children queued,
        // and an Empty tree pushes nothing.
        while (tree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node) {
          var node = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)tree;
          var right = node.Item3;
          var splitPoint = node.Item2.Item1;
          var left = node.Item1;
          var axis = node.Item2.Item2;
          // Compares the query with the node's point on the split axis only. With axis 0, a query
          // x of 3 and a split x of 5, left is near; with a query x of 5 or more, right is near.
          Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> nearAndFar = (
            (point[axis] < splitPoint[axis])
              ? new Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>(left, right)
              : new Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>(right, left)
          );
          var nearTree = nearAndFar.Item1;
          var farTree = nearAndFar.Item2;
          // An Empty child is never pushed, which keeps the rule the leaf search checks on every
          // pop: only Nodes are in the queue.
          if (farTree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node) {
            var farNode = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)farTree;
            var farBound = farNode.Item2.Item3;
            treeQueue.Push(farTree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(boxdist, farBound, point));
          }
          // The near child is queued too, at its own box distance, rather than walked into, so
          // its point is offered when it is popped.
          if (nearTree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node nearNode) {
            treeQueue.Push(nearTree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(boxdist, nearNode.Item2.Item3, point));
          }
          break;
        }
        return null;
      }
    }

    /// <summary>
    /// The leaf-search loop used by approxNNFromPQ. It pops subtrees nearest-box-first, offers each
    /// popped node's point to neighbourQ, and expands internal nodes into their children, stopping
    /// when the leaf budget is spent or the queue is empty.
    /// </summary>
    [Serializable]
    internal sealed class ApproxLeafSearch
      : FSharpFunc<int, Unit> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxdist;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      public VectorNd point;
      public SmallestNImperative<VectorNd> neighbourQ;
      public HashSet<VectorNd> set;

      [DebuggerNonUserCode]
      internal ApproxLeafSearch(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> boxdist, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd point, SmallestNImperative<VectorNd> neighbourQ, HashSet<VectorNd> set) {
        this.boxdist = boxdist;
        this.treeQueue = treeQueue;
        this.point = point;
        this.neighbourQ = neighbourQ;
        this.set = set;
      }

      /// <summary>
      /// remainingLeaves is the leaf budget. With a budget of 2, the loop keeps popping until two
      /// leaves have been popped, then returns on the next pass.
      /// </summary>
      public override Unit Invoke(int remainingLeaves) {
        while (true) {
          var top = treeQueue.Pop();
          if (remainingLeaves < 1) {
            return null;
          }
          // A null from Pop ends the search with whatever neighbourQ holds; this happens when
          // every subtree has been popped before the budget is spent.
          if (top == null) {
            return null;
          }
          // An Empty tree in the queue breaks the rule kept by every push in this file, so it is
          // reported as an argument error on the queue rather than skipped.
          if (!(top.Value is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)) {
            return ReflectionUtils.raiseReflectiveArgumentException<Unit>(
              FSharpExpr.Cast<SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>>(
                FSharpExpr.ValueWithName<SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>>(treeQueue, "treeQueue")),
              "There should not be empty nodes in the priority queue");
          }
          var popped = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)top.Value;

          // Item3 is the right subtree and Item1 the left one.
          var right = popped.Item3;
          var left = popped.Item1;
          var nodeValue = popped.Item2;
          var nodePoint = nodeValue.Item1;
          var axis = nodeValue.Item2;
          var bound = nodeValue.Item3;
          BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> empty = BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Empty;
          bool isLeaf;
          // A node is a leaf only when both children equal Empty under F# structural equality; a
          // node with one Empty child still counts as internal and is expanded.
          if (left.Equals(empty, LanguagePrimitives.GenericEqualityComparer)) {
            isLeaf = right.Equals(empty, LanguagePrimitives.GenericEqualityComparer);
          }
          else {
            isLeaf = false;
          }
          if (isLeaf) {
            // ConditionalAdd decides by the neighbourQ key whether the point is kept, but the set
            // records it either way, so it is not offered again.
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            // Only leaves spend the budget, so a search with a budget of 1 may pop many internal
            // nodes before it stops.
            remainingLeaves += -1;
          }
          else {
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            // Rebuilds a node equal to the popped one and queues its two children, so each comes
            // out of the queue later by distance.
            var newTree = BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.NewNode(
              left, new Tuple<VectorNd, int, NDimensionalCuboid>(nodePoint, axis, bound), right);
            // Pushes the rebuilt node's non-empty children at their own negated box distances; the
            // popped node itself is not pushed again.
            new TreeQueueDescent(boxdist, treeQueue, point).Invoke(newTree);
          }
        }
      }
    }

    /// <summary>
    /// Seeds the forest query's shared queue with one tree's root. It is run from DescentAsyncBody,
    /// so several instances push into the same queue at once.
    /// </summary>
    [Serializable]
    internal sealed class PointTreeQueueDescent
      : FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, Unit> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      public VectorNd pointAsVectorNd;

      [DebuggerNonUserCode]
      internal PointTreeQueueDescent(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd pointAsVectorNd) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
      }

      public override Unit Invoke(BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        // The subtree itself is queued at its box distance. The leaf search offers the point of
        // each node it pops and queues that node's children, so every node on the way down to
        // the query is offered, the root and the leaf reached included.
        if (tree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node root) {
          treeQueue.Push(tree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(box, root.Item2.Item3, pointAsVectorNd));
        }
        return null;
      }
    }

    /// <summary>
    /// An async body that completes at once with unit. It is used as the result of DescentAsyncBody
    /// after its push has already happened.
    /// </summary>
    [Serializable]
    internal sealed class AsyncSuccessContinuation
      : FSharpFunc<AsyncActivation<Unit>, AsyncReturn> {
      [DebuggerNonUserCode]
      internal AsyncSuccessContinuation() {
      }

      public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt) {
        return ctxt.OnSuccess(null);
      }

      /// <summary>
      /// One shared instance serves every descent, since the continuation holds no state.
      /// </summary>
      internal static readonly AsyncSuccessContinuation SuccessContinuation = new AsyncSuccessContinuation();
    }

    /// <summary>
    /// The body of one tree's delayed async: it captures the tree along with the shared queue and
    /// the query.
    /// </summary>
    [Serializable]
    internal sealed class DescentAsyncBody
      : FSharpFunc<Unit, FSharpAsync<Unit>> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      public VectorNd pointAsVectorNd;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree;

      [DebuggerNonUserCode]
      internal DescentAsyncBody(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd pointAsVectorNd, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
        this.tree = tree;
      }

      public override FSharpAsync<Unit> Invoke(Unit unit) {
        // The push runs synchronously on whatever thread the async is started on, which under
        // Parallel may be a different thread for each tree.
        new PointTreeQueueDescent(box, treeQueue, pointAsVectorNd).Invoke(tree);
        // The returned async has no further work; finishing it signals that this tree's root is
        // queued.
        return AsyncPrimitives.MakeAsync<Unit>(AsyncSuccessContinuation.SuccessContinuation);
      }
    }

    /// <summary>
    /// Maps a tree to a delayed async. Delay makes the root push happen only when Parallel starts
    /// the async, not while ArrayModule.Map is building the array.
    /// </summary>
    [Serializable]
    internal sealed class DescentAsync
      : FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, FSharpAsync<Unit>> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      public VectorNd pointAsVectorNd;

      [DebuggerNonUserCode]
      internal DescentAsync(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd pointAsVectorNd) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
      }

      public override FSharpAsync<Unit> Invoke(BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        // DefaultAsyncBuilder.Delay defers calling DescentAsyncBody until the async runs.
        return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Unit>(new DescentAsyncBody(box, treeQueue, pointAsVectorNd, tree));
      }
    }

    /// <summary>
    /// The neighbour key for the forest query: it returns pointDist(point, v) and computes the
    /// distance afresh on each call.
    /// </summary>
    [Serializable]
    internal sealed class PointDistanceCache
      : FSharpFunc<VectorNd, double> {
      public FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public VectorNd point;

      [DebuggerNonUserCode]
      internal PointDistanceCache(FSharpFunc<VectorNd, FSharpFunc<VectorNd, double>> pointDist, VectorNd point) {
        this.pointDist = pointDist;
        this.point = point;
      }

      public override double Invoke(VectorNd otherpoint) {
        return FSharpFunc<VectorNd, VectorNd>.InvokeFast<double>(pointDist, point, otherpoint);
      }
    }

    /// <summary>
    /// Queues both children of a node popped by LeafSearchLoop, as TreeQueueDescent does. It runs on
    /// the search thread after the parallel stage has finished.
    /// </summary>
    [Serializable]
    internal sealed class PointQueueDescent
      : FSharpFunc<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, Unit> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public VectorNd point;

      [DebuggerNonUserCode]
      internal PointQueueDescent(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, VectorNd point) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.point = point;
      }

      public override Unit Invoke(BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> tree) {
        // As in TreeQueueDescent, the break limits this to one pass, so only the given node's two
        // children are considered.
        while (tree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node) {
          var node = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)tree;
          var right = node.Item3;
          var splitPoint = node.Item2.Item1;
          var left = node.Item1;
          var axis = node.Item2.Item2;
          // Ties on the split coordinate send the right child to near. For example, with axis 1, a
          // query y of 7 and a split y of 7, right is near and left is far.
          Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> nearAndFar = (
            (point[axis] < splitPoint[axis])
              ? new Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>(left, right)
              : new Tuple<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>, BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>(right, left)
          );
          var nearTree = nearAndFar.Item1;
          var farTree = nearAndFar.Item2;
          // Far and near children are both pushed, so which is popped first depends only on their
          // box distances, not on near or far.
          if (farTree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node) {
            var farNode = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)farTree;
            var farBound = farNode.Item2.Item3;
            treeQueue.Push(farTree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(box, farBound, point));
          }
          // The near child is queued too, at its own box distance, rather than walked into, so
          // its point is offered when it is popped.
          if (nearTree is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node nearNode) {
            treeQueue.Push(nearTree, -FSharpFunc<NDimensionalCuboid, VectorNd>.InvokeFast<double>(box, nearNode.Item2.Item3, point));
          }
          break;
        }
        return null;
      }
    }

    /// <summary>
    /// The leaf-search loop of approximateNN. It uses the same pop, offer and expand steps and the
    /// same leaf budget as ApproxLeafSearch, but it runs on the queue seeded by the parallel stage.
    /// </summary>
    [Serializable]
    internal sealed class LeafSearchLoop
      : FSharpFunc<int, Unit> {
      public FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box;
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue0;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public VectorNd point;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public SmallestNImperative<VectorNd> neighbourQ;
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public HashSet<VectorNd> set;

      [DebuggerNonUserCode]
      internal LeafSearchLoop(FSharpFunc<NDimensionalCuboid, FSharpFunc<VectorNd, double>> box, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue, SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>> treeQueue0, VectorNd point, SmallestNImperative<VectorNd> neighbourQ, HashSet<VectorNd> set) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.treeQueue0 = treeQueue0;
        this.point = point;
        this.neighbourQ = neighbourQ;
        this.set = set;
      }

      /// <summary>
      /// Runs on the calling thread after RunSynchronously has returned, so no descent is still
      /// pushing while this loop pops and pushes.
      /// </summary>
      public override Unit Invoke(int remainingLeaves) {
        while (true) {
          var top = treeQueue.Pop();
          if (remainingLeaves < 1) {
            return null;
          }
          // A null pop means the queue is empty, which happens when the trees together hold fewer
          // leaves than the budget.
          if (top == null) {
            return null;
          }
          // Every push in this file skips Empty trees, so an Empty here is reported instead of
          // being treated as a leaf.
          if (!(top.Value is BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)) {
            return ReflectionUtils.raiseReflectiveArgumentException<Unit>(
              FSharpExpr.Cast<SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>>(
                FSharpExpr.ValueWithName<SharedPQImperative<BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>>>(treeQueue, "treeQueue")),
              "There should not be empty nodes in the priority queue");
          }
          var popped = (BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Node)top.Value;

          // right is the right subtree (Item3) and left the left one (Item1). A leaf has both
          // Empty.
          var right = popped.Item3;
          var left = popped.Item1;
          var nodeValue = popped.Item2;
          var nodePoint = nodeValue.Item1;
          var axis = nodeValue.Item2;
          var bound = nodeValue.Item3;
          BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>> empty = BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.Empty;
          bool isLeaf;
          // Both children must equal Empty for a leaf; otherwise the node is expanded, even if one
          // child is Empty.
          if (left.Equals(empty, LanguagePrimitives.GenericEqualityComparer)) {
            isLeaf = right.Equals(empty, LanguagePrimitives.GenericEqualityComparer);
          }
          else {
            isLeaf = false;
          }
          // A leaf's point is offered and the budget drops by one whether or not the point was
          // new.
          if (isLeaf) {
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            remainingLeaves += -1;
          }
          else {
            // Internal nodes hold points too, so their points are offered before the children are
            // queued.
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            // Queuing from this rebuilt copy of the popped node puts both children in the queue at
            // their box distances.
            var newTree = BinaryTree<Tuple<VectorNd, int, NDimensionalCuboid>>.NewNode(
              left, new Tuple<VectorNd, int, NDimensionalCuboid>(nodePoint, axis, bound), right);
            new PointQueueDescent(box, treeQueue, point).Invoke(newTree);
          }
        }
      }
    }

    /// <summary>
    /// Turns a result vector back into the forest's stored item.
    /// </summary>
    [Serializable]
    internal sealed class ForestLookup<a>
      : FSharpFunc<VectorNd, a> {
      public KDForest<a> searchForest;

      [DebuggerNonUserCode]
      internal ForestLookup(KDForest<a> searchForest) {
        this.searchForest = searchForest;
      }

      public override a Invoke(VectorNd embedded) {
        // The lookup is keyed by the embedded vector, so it relies on the search returning the
        // same vectors the forest stores.
        return searchForest.Item(embedded);
      }
    }
  }
}
