using System;
using System.Linq;
using Microsoft.FSharp.Core;
using PointsLib.DataStructures;
using Xunit;

namespace Program.Tests
{
    public class PointsLibFoundationTests
    {
        [Fact]
        public void PriorityQueuePopsHighestPriorityFirstAndDrainsLowestFirst()
        {
            var q = PriorityQ<string>.Empty;
            foreach (var (v, p) in new[] { ("c", 3.0), ("a", 1.0), ("e", 5.0), ("b", 2.0), ("d", 4.0) })
                q.Add(Tuple.Create(v, p));
            Assert.Equal("e", q.Peek().Value);
            q.Pop();
            Assert.Equal(4.0, q.TopPriority().Value);
            Assert.Equal(new[] { "a", "b", "c", "d" }, q.Drain());
            Assert.Equal(0, q.Count());
            Assert.Null(q.Peek());
            Assert.Throws<Exception>(() => q.Pop());
        }

        [Theory]
        [InlineData(3, new[] { 1.0, 2.0, 3.0 })]
        [InlineData(0, new double[0])]
        public void SmallestNKeepsTheNLeastSizes(int n, double[] expected)
        {
            var box = SmallestNImperative<double>.Create(FuncConvert.FromFunc<double, double>(Math.Abs), n);
            Assert.Equal(double.PositiveInfinity, n > 0 ? box.EntryCutoff() : double.PositiveInfinity);
            foreach (var x in new[] { 7.0, 3.0, 9.0, 1.0, 2.0, 8.0 })
                SmallestNImperative<double>.ConditionalAdd(box, x);
            Assert.Equal(n > 0 ? 3.0 : double.NegativeInfinity, box.EntryCutoff());
            Assert.Equal(expected, box.Drain().ToArray());
        }
    }
}
