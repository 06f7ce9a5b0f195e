using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PointsLib.Rendering;

namespace PointsLib.ColourMaps
{
    /// <summary>
    /// Makes colour maps by type.
    /// </summary>
    public static class ColourMapFactory
    {
        /// <summary>Default limits of thickness maps in metres; the midpoint (required thickness) is 75 mm.</summary>
        private const double s_ThicknessMinimum = 0.0, s_ThicknessMaximum = 0.15;

        /// <summary>Default limits of the intensity map: the 8-bit range.</summary>
        private const double s_IntensityMinimum = 0.0, s_IntensityMaximum = 255.0;

        /// <summary>
        /// A new map of the given type with its default limits; maps with a neutral zone start with
        /// ColourMap.MinimumNeutralZone.
        /// </summary>
        public static ColourMap CreateColourMap(ColourMapType type)
        {
            Color[] under = { Color.Red, Color.Yellow }, over = { Color.Cyan, Color.Blue };
            switch (type)
            {
                case ColourMapType.Greyscale:
                    return new ColourMap(type, s_IntensityMinimum, s_IntensityMaximum, new[] { Color.Black, Color.White }, null, null);
                case ColourMapType.BlueGreenRed:
                    return new ColourMap(type, s_ThicknessMinimum, s_ThicknessMaximum, over.Reverse().ToArray(), Color.Lime, under.Reverse().ToArray());
                default:
                    return new ColourMap(type, s_ThicknessMinimum, s_ThicknessMaximum, under, Color.Lime, over);
            }
        }
    }
}
