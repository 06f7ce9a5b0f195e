namespace PointsLib.ColourMaps
{
    /// <summary>
    /// A named pair of colour-map limits the user can pick again.
    /// </summary>
    public class ColourMapRangePreset
    {
        /// <summary>An empty preset (for serialisers).</summary>
        public ColourMapRangePreset() { }

        /// <summary>A preset called name from minimum to maximum.</summary>
        public ColourMapRangePreset(string name, double minimum, double maximum)
        {
            Name = name;
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>The name shown to the user.</summary>
        public string Name { get; set; }

        /// <summary>The lower limit.</summary>
        public double Minimum { get; set; }

        /// <summary>The upper limit.</summary>
        public double Maximum { get; set; }
    }
}
