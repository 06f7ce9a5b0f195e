namespace PointsLib.ColourMaps
{
    /// <summary>
    /// The kinds of colour map ColourMapFactory makes.
    /// </summary>
    public enum ColourMapType
    {
        /// <summary>Red below the neutral zone (yellow near it), green within it, blue above it (cyan near it).</summary>
        RedGreenBlue,
        /// <summary>RedGreenBlue reversed: blue below the neutral zone, green within it, red above it.</summary>
        BlueGreenRed,
        /// <summary>Black at the minimum to white at the maximum, with no neutral zone; used for intensity.</summary>
        Greyscale
    }
}
