namespace Shotcrete.DTO
{
    /// <summary>
    /// A named, surveyed point: a target of the target control file.
    /// </summary>
    public class NamedPoint
    {
        public string Name { get; set; }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        /// <summary>
        /// Surveyors give northing before easting; swapping the first two values gives Cartesian
        /// X (easting), Y (northing), Z.
        /// </summary>
        public void ConvertFromSurveyorCoordinates()
        {
            (X, Y) = (Y, X);
        }
    }
}
