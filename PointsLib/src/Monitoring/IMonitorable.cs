namespace PointsLib.Monitoring
{
    using MathsLib;

    /// <summary>
    /// A scanned point: its position, its range R from the scanner, the return intensity, and the
    /// colour it is shown in.
    /// </summary>
    public interface IMonitorable : I3DCoordinate
    {
        double R { get; }
        double Intensity { get; }
        byte Red { get; set; }
        byte Green { get; set; }
        byte Blue { get; set; }
    }

    /// <summary>
    /// A scanned point with its displacement to another scan's surface.
    /// </summary>
    public interface IDisplacedPoint : IMonitorable
    {
        Vector3d Displacement { get; }

        /// <summary>
        /// The signed length of the displacement: positive when the point stands nearer the
        /// scanner than the other surface (material added), negative when further away.
        /// </summary>
        double GetThickness();
    }

    /// <summary>
    /// A point set of displaced points (a change map).
    /// </summary>
    public interface IDisplacedPointSet<T> : I3DPointSet<T> where T : I3DCoordinate
    {
    }
}
