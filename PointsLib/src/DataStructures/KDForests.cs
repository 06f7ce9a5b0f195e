namespace PointsLib.DataStructures {
  using System;

  /// <summary>
  /// Approximate nearest-neighbour search over a forest of k-d trees. Each tree node holds the left
  /// subtree, a tuple of (split point, split coordinate index, bounding cuboid), and the right
  /// subtree. Unexplored subtrees from every tree share one priority queue, so the leaf search
  /// visits branches across all trees in order of box distance.
  /// </summary>
  public static class KDForests {

    /// <summary>
    /// Queues the root of one tree at its box distance. This is the single-tree form of the first
    /// stage of approximateNN; approxNNFromPQ can then run on the filled queue.
    /// </summary>
    internal static void trackDown(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxDist, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> boxTree, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> PQ, global::MathsLib.VectorNd point) {
      global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Core.Unit> descend = new PriorityQueueDescent(boxDist, PQ, point);
      descend.Invoke(boxTree);
    }

    /// <summary>
    /// Second stage on a queue that is already filled: pops subtrees until maxNumberOfLeaves leaves
    /// have been visited or the queue is empty, and returns the kept points as vectors. Zero leaves
    /// yields no points; zero neighbours keeps none.
    /// </summary>
    internal static global::System.Collections.Generic.IEnumerable<global::MathsLib.VectorNd> approxNNFromPQ(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxdist, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist, int maxNumberOfLeaves, int numberOfNeighbours, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd point) {
      // Checked here because this entry point can be called without approximateNN, which checks
      // the same rules itself.
      if (numberOfNeighbours < 0) {
        global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
          global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<int>(global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<int>(numberOfNeighbours, "numberOfNeighbours")),
          "Number of neighbours cannot be negative");
      }
      if (maxNumberOfLeaves < 0) {
        global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
          global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<int>(global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<int>(maxNumberOfLeaves, "maxNumberOfLeaves")),
          "Max number of leaves cannot be negative");
      }
      var neighbourQ = SmallestNImperative<global::MathsLib.VectorNd>.Create(new QueryPointDistance(pointDist, point), numberOfNeighbours);
      // Records every point already offered to neighbourQ. A point stored in several trees, or
      // reached again by a later descent, is offered only once.
      var set = new global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd>();
      global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> leafSearch = new ApproxLeafSearch(boxdist, treeQueue, point, neighbourQ, set);
      // The leaf budget counts only nodes with two empty children. Inner nodes popped on the way
      // are also offered as candidates but cost nothing.
      leafSearch.Invoke(maxNumberOfLeaves);
      return neighbourQ.Drain();
    }

    /// <summary>
    /// Embeds the query, queues the root of every tree of the forest in parallel to seed the shared
    /// queue, then searches leaves and maps the nearest vectors back to stored items. box gives the
    /// distance from a cuboid to a vector; pointDist gives the distance between two vectors.
    /// </summary>
    public static global::System.Collections.Generic.IEnumerable<a> approximateNN<a>(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist, int maxNumberOfLeaves, KDForest<a> searchForest, int numberOfNeighbours, a point) {
      var treeQueue = new SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>();
      global::MathsLib.VectorNd pointAsVectorNd = searchForest.Embedding.Invoke(point);
      // Builds one deferred descent per tree. Nothing runs until Parallel starts them.
      var descents = global::Microsoft.FSharp.Collections.ArrayModule.Map<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>>(
        new DescentAsync(box, treeQueue, pointAsVectorNd), searchForest.Trees);
      // All descents push into the same treeQueue at the same time, so that queue must accept
      // pushes from several threads. RunSynchronously blocks until every root has been queued.
      // Only then does the single-threaded leaf search start popping.
      global::Microsoft.FSharp.Control.FSharpAsync.RunSynchronously<global::Microsoft.FSharp.Core.Unit[]>(
        global::Microsoft.FSharp.Control.FSharpAsync.Parallel<global::Microsoft.FSharp.Core.Unit>(descents), null, null);

      // The query is embedded a second time here. pointAsVectorNd was used for the descents; this
      // result is used for distances during the leaf search.
      global::MathsLib.VectorNd queryPoint = searchForest.Embedding.Invoke(point);
      // These checks run only after the parallel stage has queued the roots.
      if (numberOfNeighbours < 0) {
        global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
          global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<int>(global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<int>(numberOfNeighbours, "numberOfNeighbours")),
          "Number of neighbours cannot be negative");
      }
      if (maxNumberOfLeaves < 0) {
        global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
          global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<int>(global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<int>(maxNumberOfLeaves, "maxNumberOfLeaves")),
          "Max number of leaves cannot be negative");
      }
      var neighbourQ = SmallestNImperative<global::MathsLib.VectorNd>.Create(new PointDistanceCache(pointDist, queryPoint), numberOfNeighbours);
      var set = new global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd>();
      // treeQueue is passed in both queue slots. Only the first is read by the loop.
      global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> leafSearch = new LeafSearchLoop(box, treeQueue, treeQueue, queryPoint, neighbourQ, set);
      leafSearch.Invoke(maxNumberOfLeaves);
      var nearest = neighbourQ.Drain();
      // Maps each kept vector back to its stored item. The order is whatever Drain yields.
      return global::Microsoft.FSharp.Collections.SeqModule.Map<global::MathsLib.VectorNd, a>(new ForestLookup<a>(searchForest), nearest);
    }

    /// <summary>
    /// Queues a subtree at the negated distance from the query to its cuboid, so nearer boxes are
    /// popped first. An empty subtree is not queued.
    /// </summary>
    [global::System.Serializable]
    internal sealed class PriorityQueueDescent
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxDist;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> PQ;
      public global::MathsLib.VectorNd point;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PriorityQueueDescent(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxDist, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> PQ, global::MathsLib.VectorNd point) {
        this.boxDist = boxDist;
        this.PQ = PQ;
        this.point = point;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        // The subtree itself is queued at its box distance. The leaf search offers the point of
        // each node it pops and queues that node's children, so every node on the way down to
        // the query is offered, the root and the leaf reached included.
        if ((object)tree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node root) {
          PQ.Push(tree, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(boxDist, root.Item2.Item3, point));
        }
        return null;
      }
    }

    /// <summary>
    /// Distance from the fixed query to a candidate. This is the ordering key for neighbourQ.
    /// </summary>
    [global::System.Serializable]
    internal sealed class QueryPointDistance
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist;
      public global::MathsLib.VectorNd point;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal QueryPointDistance(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist, global::MathsLib.VectorNd point) {
        this.pointDist = pointDist;
        this.point = point;
      }

      public override double Invoke(global::MathsLib.VectorNd otherpoint) {
        return global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::MathsLib.VectorNd>.InvokeFast<double>(pointDist, point, otherpoint);
      }
    }

    /// <summary>
    /// Queues both children of a node popped during approxNNFromPQ, each at its own box distance.
    /// Ties on the split coordinate count the right child as the near one.
    /// </summary>
    [global::System.Serializable]
    internal sealed class TreeQueueDescent
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxdist;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      public global::MathsLib.VectorNd point;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal TreeQueueDescent(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxdist, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd point) {
        this.boxdist = boxdist;
        this.treeQueue = treeQueue;
        this.point = point;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        while ((object)tree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node) {
          var patternInput = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)tree;
          var bound = patternInput.Item3;
          var p1 = patternInput.Item2.Item1;
          var tree1 = patternInput.Item1;
          var i = patternInput.Item2.Item2;
          global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> patternInput1 = (
            (point[i] < p1[i])
              ? new global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>(tree1, bound)
              : new global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>(bound, tree1)
          );
          var newCycle = patternInput1.Item1;
          var parentTree = patternInput1.Item2;
          if ((object)parentTree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node) {
            var pn = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)parentTree;
            var parentBound = pn.Item2.Item3;
            treeQueue.Push(parentTree, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(boxdist, parentBound, point));
          }
          // The near child is queued too, at its own box distance, rather than walked into, so
          // its point is offered when it is popped.
          if ((object)newCycle is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node near) {
            treeQueue.Push(newCycle, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(boxdist, near.Item2.Item3, point));
          }
          break;
        }
        return null;
      }
    }

    /// <summary>
    /// Leaf-search loop for approxNNFromPQ. remainingLeaves is the leaf budget.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ApproxLeafSearch
      : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxdist;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      public global::MathsLib.VectorNd point;
      public SmallestNImperative<global::MathsLib.VectorNd> neighbourQ;
      public global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd> set;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ApproxLeafSearch(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> boxdist, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd point, SmallestNImperative<global::MathsLib.VectorNd> neighbourQ, global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd> set) {
        this.boxdist = boxdist;
        this.treeQueue = treeQueue;
        this.point = point;
        this.neighbourQ = neighbourQ;
        this.set = set;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(int remainingLeaves) {
        while (true) {
          // The pop comes before the budget check. When the budget is already spent, the popped
          // entry is dropped.
          var outMatch = treeQueue.Pop();
          if (remainingLeaves < 1) {
            return null;
          }
          if (outMatch == null) {
            return null;
          }
          // Descents push only Node values, so an empty entry means the queue was filled by
          // something else.
          if (!((object)outMatch.Value is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)) {
            return global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
              global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>>(
                global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>>(treeQueue, "treeQueue")),
              "There should not be empty nodes in the priority queue");
          }
          var popped = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)outMatch.Value;

          // Item3 is the right subtree and Item1 the left one, despite the names pair and node.
          var pair = popped.Item3;
          var node = popped.Item1;
          var tuple = popped.Item2;
          var nodePoint = tuple.Item1;
          var i = tuple.Item2;
          var bound = tuple.Item3;
          global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> empty = global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Empty;
          bool flag;
          // A leaf is a node whose two children are both Empty. Only leaves use up the budget.
          if (node.Equals((object)empty, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer)) {
            flag = pair.Equals((object)empty, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
          }
          else {
            flag = false;
          }
          if (flag) {
            // The check against set comes before ConditionalAdd, so a repeated point never enters
            // neighbourQ twice.
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<global::MathsLib.VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            remainingLeaves += -1;
          }
          else {
            // An inner node's own point is also a candidate. It is offered before its subtrees are
            // explored.
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<global::MathsLib.VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            // Rebuilds a node equal to the popped one and queues its two children, so each comes
            // out of the queue later by distance.
            var newTree = global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.NewNode(
              node, new global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>(nodePoint, i, bound), pair);
            new TreeQueueDescent(boxdist, treeQueue, point).Invoke(newTree);
          }
        }
      }
    }

    /// <summary>
    /// Per-tree descent used by the parallel stage of approximateNN. The logic matches
    /// PriorityQueueDescent; pointAsVectorNd is the embedded query.
    /// </summary>
    [global::System.Serializable]
    internal sealed class PointTreeQueueDescent
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      public global::MathsLib.VectorNd pointAsVectorNd;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PointTreeQueueDescent(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd pointAsVectorNd) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        // The subtree itself is queued at its box distance. The leaf search offers the point of
        // each node it pops and queues that node's children, so every node on the way down to
        // the query is offered, the root and the leaf reached included.
        if ((object)tree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node root) {
          treeQueue.Push(tree, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(box, root.Item2.Item3, pointAsVectorNd));
        }
        return null;
      }
    }

    /// <summary>
    /// Shared completion step that reports unit success. It is safe to reuse because it holds no
    /// state.
    /// </summary>
    [global::System.Serializable]
    internal sealed class AsyncSuccessContinuation
      : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit>, global::Microsoft.FSharp.Control.AsyncReturn> {
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal AsyncSuccessContinuation() {
      }

      public override global::Microsoft.FSharp.Control.AsyncReturn Invoke(global::Microsoft.FSharp.Control.AsyncActivation<global::Microsoft.FSharp.Core.Unit> ctxt) {
        return ctxt.OnSuccess((global::Microsoft.FSharp.Core.Unit)null);
      }

      internal static readonly AsyncSuccessContinuation SuccessContinuation = new AsyncSuccessContinuation();
    }

    /// <summary>
    /// Body of one deferred descent. The whole descent runs synchronously when the async is
    /// started. The async it returns completes immediately.
    /// </summary>
    [global::System.Serializable]
    internal sealed class DescentAsyncBody
      : global::Microsoft.FSharp.Core.FSharpFunc<global::Microsoft.FSharp.Core.Unit, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      public global::MathsLib.VectorNd pointAsVectorNd;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DescentAsyncBody(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd pointAsVectorNd, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
        this.tree = tree;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::Microsoft.FSharp.Core.Unit unitVar) {
        new PointTreeQueueDescent(box, treeQueue, pointAsVectorNd).Invoke(tree);
        return global::Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<global::Microsoft.FSharp.Core.Unit>(AsyncSuccessContinuation.SuccessContinuation);
      }
    }

    /// <summary>
    /// Wraps the descent of one tree in Delay, so the work starts only when Parallel runs it and
    /// not when Array.map builds the list.
    /// </summary>
    [global::System.Serializable]
    internal sealed class DescentAsync
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit>> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      public global::MathsLib.VectorNd pointAsVectorNd;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal DescentAsync(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd pointAsVectorNd) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.pointAsVectorNd = pointAsVectorNd;
      }

      public override global::Microsoft.FSharp.Control.FSharpAsync<global::Microsoft.FSharp.Core.Unit> Invoke(global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        return global::Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<global::Microsoft.FSharp.Core.Unit>(new DescentAsyncBody(box, treeQueue, pointAsVectorNd, tree));
      }
    }

    /// <summary>
    /// Distance from the embedded query to a candidate vector. neighbourQ in approximateNN ranks
    /// points by it.
    /// </summary>
    [global::System.Serializable]
    internal sealed class PointDistanceCache
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::MathsLib.VectorNd point;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PointDistanceCache(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> pointDist, global::MathsLib.VectorNd point) {
        this.pointDist = pointDist;
        this.point = point;
      }

      public override double Invoke(global::MathsLib.VectorNd otherpoint) {
        return global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, global::MathsLib.VectorNd>.InvokeFast<double>(pointDist, point, otherpoint);
      }
    }

    /// <summary>
    /// Queues both children of a node popped by LeafSearchLoop, as TreeQueueDescent does. It runs on
    /// the search thread after the parallel stage has finished.
    /// </summary>
    [global::System.Serializable]
    internal sealed class PointQueueDescent
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::MathsLib.VectorNd point;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal PointQueueDescent(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, global::MathsLib.VectorNd point) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.point = point;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> tree) {
        while ((object)tree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node) {
          var patternInput = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)tree;
          var bound = patternInput.Item3;
          var p1 = patternInput.Item2.Item1;
          var tree1 = patternInput.Item1;
          var i = patternInput.Item2.Item2;
          global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> patternInput1 = (
            (point[i] < p1[i])
              ? new global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>(tree1, bound)
              : new global::System.Tuple<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>, global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>(bound, tree1)
          );
          var newCycle = patternInput1.Item1;
          var parentTree = patternInput1.Item2;
          if ((object)parentTree is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node) {
            var pn = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)parentTree;
            var parentBound = pn.Item2.Item3;
            treeQueue.Push(parentTree, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(box, parentBound, point));
          }
          // The near child is queued too, at its own box distance, rather than walked into, so
          // its point is offered when it is popped.
          if ((object)newCycle is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node near) {
            treeQueue.Push(newCycle, -global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::MathsLib.VectorNd>.InvokeFast<double>(box, near.Item2.Item3, point));
          }
          break;
        }
        return null;
      }
    }

    /// <summary>
    /// Leaf-search loop for approximateNN. Its behaviour matches ApproxLeafSearch, with
    /// remainingLeaves as the leaf budget.
    /// </summary>
    [global::System.Serializable]
    internal sealed class LeafSearchLoop
      : global::Microsoft.FSharp.Core.FSharpFunc<int, global::Microsoft.FSharp.Core.Unit> {
      public global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box;
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue0;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::MathsLib.VectorNd point;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public SmallestNImperative<global::MathsLib.VectorNd> neighbourQ;
      [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
      public global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd> set;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal LeafSearchLoop(global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.Geometry.NDimensionalCuboid, global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, double>> box, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue, SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>> treeQueue0, global::MathsLib.VectorNd point, SmallestNImperative<global::MathsLib.VectorNd> neighbourQ, global::System.Collections.Generic.HashSet<global::MathsLib.VectorNd> set) {
        this.box = box;
        this.treeQueue = treeQueue;
        this.treeQueue0 = treeQueue0;
        this.point = point;
        this.neighbourQ = neighbourQ;
        this.set = set;
      }

      public override global::Microsoft.FSharp.Core.Unit Invoke(int remainingLeaves) {
        while (true) {
          // Pop before the budget check: once the budget reaches zero, one more entry is taken off
          // the queue and dropped.
          var outMatch = treeQueue.Pop();
          if (remainingLeaves < 1) {
            return null;
          }
          if (outMatch == null) {
            return null;
          }
          // Only Node values are ever pushed, so an empty entry here throws rather than being
          // skipped.
          if (!((object)outMatch.Value is global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)) {
            return global::PointsLib.Utility.ReflectionUtils.raiseReflectiveArgumentException<global::Microsoft.FSharp.Core.Unit>(
              global::Microsoft.FSharp.Quotations.FSharpExpr.Cast<SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>>(
                global::Microsoft.FSharp.Quotations.FSharpExpr.ValueWithName<SharedPQImperative<global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>>>(treeQueue, "treeQueue")),
              "There should not be empty nodes in the priority queue");
          }
          var popped = (global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Node)(object)outMatch.Value;

          // pair is the right subtree (Item3) and node the left one (Item1). A leaf has both
          // Empty.
          var pair = popped.Item3;
          var node = popped.Item1;
          var tuple = popped.Item2;
          var nodePoint = tuple.Item1;
          var i = tuple.Item2;
          var bound = tuple.Item3;
          global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>> empty = global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.Empty;
          bool flag;
          if (node.Equals((object)empty, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer)) {
            flag = pair.Equals((object)empty, global::Microsoft.FSharp.Core.LanguagePrimitives.GenericEqualityComparer);
          }
          else {
            flag = false;
          }
          // Only true leaves reduce the budget. Inner nodes cost nothing but are still offered as
          // candidates.
          if (flag) {
            // set stops a point found in several trees from being offered twice.
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<global::MathsLib.VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            remainingLeaves += -1;
          }
          else {
            if (!set.Contains(nodePoint)) {
              SmallestNImperative<global::MathsLib.VectorNd>.ConditionalAdd(neighbourQ, nodePoint);
              set.Add(nodePoint);
            }
            // Queuing from this rebuilt copy of the popped node puts both children in the queue at
            // their box distances.
            var newTree = global::MathsLib.DataStructures.BinaryTree<global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>>.NewNode(
              node, new global::System.Tuple<global::MathsLib.VectorNd, int, global::MathsLib.Geometry.NDimensionalCuboid>(nodePoint, i, bound), pair);
            new PointQueueDescent(box, treeQueue, point).Invoke(newTree);
          }
        }
      }
    }

    /// <summary>
    /// Maps a result vector back to the stored item through the forest's own lookup.
    /// </summary>
    [global::System.Serializable]
    internal sealed class ForestLookup<a>
      : global::Microsoft.FSharp.Core.FSharpFunc<global::MathsLib.VectorNd, a> {
      public KDForest<a> searchForest;

      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      internal ForestLookup(KDForest<a> searchForest) {
        this.searchForest = searchForest;
      }

      public override a Invoke(global::MathsLib.VectorNd arg00) {
        return searchForest.Item(arg00);
      }
    }
  }
}
