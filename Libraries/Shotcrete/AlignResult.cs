using System.Collections.Generic;

namespace Shotcrete
{
    /// <summary>
    /// The outcome of the latest successful georeferencing of a project from the targets of an
    /// align scan: what the Align Results window shows, and the matrix exports apply.
    /// </summary>
    public class AlignResult
    {
        /// <summary>
        /// The matched targets, in the order of the target control file.
        /// </summary>
        public List<AlignTargetResult> Targets { get; set; } = new List<AlignTargetResult>();

        /// <summary>
        /// The mean radial spherical error: the root mean square of the residuals, in millimetres.
        /// </summary>
        public double Mrse { get; set; }

        /// <summary>
        /// The 4x4 georeferencing matrix, row by row: the system offset followed by the fitted rigid
        /// transform, taking the scanner's coordinates to those of the target control file.
        /// </summary>
        public double[][] Matrix { get; set; }
    }

    /// <summary>
    /// A target of the control file matched to a detected target.
    /// </summary>
    public class AlignTargetResult
    {
        public string Name { get; set; }

        /// <summary>
        /// The distance, in millimetres, between the control point and the georeferenced centre of
        /// the detected target.
        /// </summary>
        public double Residual { get; set; }
    }
}
