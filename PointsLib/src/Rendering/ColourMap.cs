using System;
using System.Collections.Generic;
using System.Drawing;
using PointsLib.ColourMaps;
using PointsLib.Monitoring;

namespace PointsLib.Rendering
{
    /// <summary>
    /// Gives a colour to each value between Minimum and Maximum (values beyond them take the end colours).
    /// A map with a neutral colour shows the values within NeutralZone / 2 of Midpoint in that colour, and the
    /// values under and over that zone along their own gradients. For a thickness map, Midpoint is the
    /// required thickness. Made by ColourMapFactory.
    /// </summary>
    public class ColourMap
    {
        /// <summary>
        /// The smallest neutral zone SetNeutralZone accepts (metres for thickness maps); shared by all maps.
        /// </summary>
        public static double MinimumNeutralZone { get; set; }

        /// <summary>Gradient from Minimum to the bottom of the neutral zone (to Maximum when there is no neutral colour).</summary>
        private readonly Color[] m_Under;

        /// <summary>Colour of the neutral zone, or null for a map without one.</summary>
        private readonly Color? m_Neutral;

        /// <summary>Gradient from the top of the neutral zone to Maximum.</summary>
        private readonly Color[] m_Over;

        /// <summary>
        /// A map of the given type and limits. under runs evenly from minimum up to the neutral zone; over
        /// runs on to maximum; with neutral null, under spans all the range and over is unused.
        /// </summary>
        internal ColourMap(ColourMapType type, double minimum, double maximum, Color[] under, Color? neutral, Color[] over)
        {
            Type = type;
            m_Under = under;
            m_Neutral = neutral;
            m_Over = over;
            ChangeLimits(minimum, maximum);
            SetNeutralZone(MinimumNeutralZone);
        }

        /// <summary>The kind of map.</summary>
        public ColourMapType Type { get; }

        /// <summary>The lower limit.</summary>
        public double Minimum { get; private set; }

        /// <summary>The upper limit.</summary>
        public double Maximum { get; private set; }

        /// <summary>The centre of the limits: the required thickness of a thickness map.</summary>
        public double Midpoint => (Minimum + Maximum) / 2;

        /// <summary>The full width of the band around Midpoint shown in the neutral colour (0 when there is none).</summary>
        public double NeutralZone { get; private set; }

        /// <summary>Whether the map has a neutral colour.</summary>
        public bool HasNeutralZone => m_Neutral.HasValue;

        /// <summary>Sets the limits.</summary>
        public void ChangeLimits(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>Sets the neutral zone, no narrower than MinimumNeutralZone; a map without a neutral colour keeps 0.</summary>
        public void SetNeutralZone(double neutralZone)
        {
            if (HasNeutralZone)
                NeutralZone = Math.Max(neutralZone, MinimumNeutralZone);
        }

        /// <summary>The colour of a value.</summary>
        public Color GetColour(double value)
        {
            if (!m_Neutral.HasValue)
                return Blend(m_Under, Fraction(value, Minimum, Maximum));
            double bottom = Midpoint - NeutralZone / 2, top = Midpoint + NeutralZone / 2;
            if (value < bottom)
                return Blend(m_Under, Fraction(value, Minimum, bottom));
            if (value > top)
                return Blend(m_Over, Fraction(value, top, Maximum));
            return m_Neutral.Value;
        }

        /// <summary>
        /// Colours each point by its value: setColour receives the point and the colour of value(point).
        /// </summary>
        public void ColourPoints<T>(IEnumerable<T> points, Func<T, double> value, Action<T, Color> setColour)
        {
            foreach (var point in points)
                setColour(point, GetColour(value(point)));
        }

        /// <summary>
        /// Writes into Red, Green and Blue of each point the colour of value(point), e.g. p => p.Intensity.
        /// </summary>
        public void ColourPoints<T>(IEnumerable<T> points, Func<T, double> value) where T : IMonitorable =>
            ColourPoints(points, value, (point, colour) =>
            {
                point.Red = colour.R;
                point.Green = colour.G;
                point.Blue = colour.B;
            });

        /// <summary>Where value lies from 'from' (0) to 'to' (1), held to that span.</summary>
        private static double Fraction(double value, double from, double to) =>
            value <= from ? 0.0 : value >= to ? 1.0 : (value - from) / (to - from);

        /// <summary>The colour a fraction t along evenly spaced stops.</summary>
        private static Color Blend(Color[] stops, double t)
        {
            if (stops.Length == 1)
                return stops[0];
            double position = t * (stops.Length - 1);
            int i = Math.Min((int)position, stops.Length - 2);
            double f = position - i;
            Color a = stops[i], b = stops[i + 1];
            return Color.FromArgb((int)Math.Round(a.R + (b.R - a.R) * f),
                                  (int)Math.Round(a.G + (b.G - a.G) * f),
                                  (int)Math.Round(a.B + (b.B - a.B) * f));
        }
    }
}
