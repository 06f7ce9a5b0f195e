namespace MathsLib.Geometry
{
    using System;
    using System.Linq;

    /// <summary>
    /// A closed interval [Min, Max] on one axis.
    /// </summary>
    [Serializable]
    public sealed record Interval(double Min, double Max);

    /// <summary>
    /// An axis-aligned box in n dimensions: one interval per axis.
    /// </summary>
    [Serializable]
    public sealed record NDimensionalCuboid(Interval[] Intervals)
    {
        public int Dimension => this.Intervals.Length;

        public bool Equals(NDimensionalCuboid other) =>
            other != null && this.Intervals.SequenceEqual(other.Intervals);

        public override int GetHashCode() =>
            this.Intervals.Aggregate(17, (h, i) => h * 31 + i.GetHashCode());
    }
}
