using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PointsLib.Rendering;
using UserInterfaceLibrary.MVVMComponents;

namespace UserInterfaceLibrary.ColourMaps.Controls
{
    /// <summary>
    /// One row of a colour-map legend: a value, its colour, and its text.
    /// </summary>
    public class ColourMapLegendEntry
    {
        public ColourMapLegendEntry(double value, Color colour, string label)
        {
            Value = value;
            Colour = colour;
            Label = label;
        }

        public double Value { get; }
        public Color Colour { get; }
        public string Label { get; }
    }

    /// <summary>
    /// The legend of a colour map: its title and rows from Maximum down to Minimum, evenly spaced, with
    /// the edges of the neutral zone among them. Values are shown times Scale, to DecimalPlaces places.
    /// </summary>
    public class ColourMapRendererViewModel : ViewModel
    {
        private const int s_Steps = 10;

        /// <summary>
        /// The legend of a thickness map in metres, with no title: values shown in millimetres, to one place.
        /// </summary>
        public ColourMapRendererViewModel(ColourMap colourMap) : this(colourMap, 1000.0, string.Empty, 1)
        {
        }

        public ColourMapRendererViewModel(ColourMap colourMap, double scale, string title, int decimalPlaces) : base(false)
        {
            ColourMap = colourMap ?? throw new ArgumentNullException(nameof(colourMap));
            Scale = scale;
            Title = title;
            DecimalPlaces = decimalPlaces;
        }

        public ColourMap ColourMap { get; }
        public double Scale { get; }
        public string Title { get; }
        public int DecimalPlaces { get; }

        public IReadOnlyList<ColourMapLegendEntry> Entries
        {
            get
            {
                double min = ColourMap.Minimum, max = ColourMap.Maximum, step = (max - min) / s_Steps;
                var values = Enumerable.Range(0, s_Steps + 1).Select(i => max - i * step).ToList();
                if (ColourMap.HasNeutralZone)
                {
                    values.Add(ColourMap.Midpoint - ColourMap.NeutralZone / 2);
                    values.Add(ColourMap.Midpoint + ColourMap.NeutralZone / 2);
                }
                // Values that show alike (a zone edge on a step) make one row.
                return values.Where(v => v >= min && v <= max).OrderByDescending(v => v)
                             .Select(v => new ColourMapLegendEntry(v, ColourMap.GetColour(v), (v * Scale).ToString("F" + DecimalPlaces)))
                             .GroupBy(e => e.Label).Select(g => g.First()).ToList();
            }
        }
    }
}
