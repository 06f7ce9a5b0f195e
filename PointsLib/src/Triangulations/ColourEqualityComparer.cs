namespace PointsLib.Triangulations
{
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>
    /// Colours are equal when their ARGB values are, whatever their names (Color.Red equals
    /// Color.FromArgb(255, 0, 0)).
    /// </summary>
    public sealed class ColourEqualityComparer : IEqualityComparer<Color>
    {
        public bool Equals(Color x, Color y) => x.ToArgb() == y.ToArgb();

        public int GetHashCode(Color c) => c.ToArgb();
    }
}
