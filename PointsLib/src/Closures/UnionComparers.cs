namespace PointsLib.Closures
{
    using System.Collections;
    using Microsoft.FSharp.Core;
    using PointsLib.Units;

    /// <summary>
    /// Structural ordering of the union types: by case tag first, then by the case's value.
    /// </summary>
    internal static class UnionComparers
    {
        internal static int CompareDistance(Distance @this, Distance other, Unit unit) =>
            other == null ? 1 : @this.Tag != other.Tag ? @this.Tag.CompareTo(other.Tag) : @this.UnitValue.CompareTo(other.UnitValue);

        internal static int CompareDistanceWith(IComparer comp, Distance @this, object obj, Distance other, Unit unit) =>
            other == null ? 1 : @this.Tag != other.Tag ? @this.Tag.CompareTo(other.Tag) : comp.Compare(@this.UnitValue, other.UnitValue);
    }
}
