namespace PointsLib.Monitoring
{
    using System;
    using MathsLib;

    /// <summary>
    /// A scanned point; the scanner stands at the origin of its coordinates.
    /// </summary>
    [Serializable]
    public class MonitoredPoint : IMonitorable
    {
        public MonitoredPoint(double x, double y, double z, double intensity, byte red, byte green, byte blue)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.Intensity = intensity;
            this.Red = red;
            this.Green = green;
            this.Blue = blue;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public virtual double R => Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
        public double Intensity { get; }
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }
    }

    /// <summary>
    /// A scanned point with its displacement to the surface of another scan.
    /// </summary>
    [Serializable]
    public class DisplacedPoint : MonitoredPoint, IDisplacedPoint
    {
        public DisplacedPoint(IMonitorable point, Vector3d displacement)
            : base(point.X, point.Y, point.Z, point.Intensity, point.Red, point.Green, point.Blue)
        {
            this.Displacement = displacement;
        }

        public Vector3d Displacement { get; }

        /// <summary>
        /// The displacement leads from this point to the other surface; it points away from the
        /// scanner (along the point's position) when this point is the nearer one.
        /// </summary>
        public double GetThickness() =>
            this.Displacement.Dot(new Vector3d(this.X, this.Y, this.Z)) >= 0.0 ? this.Displacement.Magnitude : -this.Displacement.Magnitude;
    }
}
