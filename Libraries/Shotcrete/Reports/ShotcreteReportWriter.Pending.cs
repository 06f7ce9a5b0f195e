using System.Collections.Generic;
using PdfSharp.Pdf;
using PointsLib.Monitoring;
namespace Shotcrete.Reports.ShotcreteReport
{
    public sealed partial class ShotcreteReportWriter
    {
        internal static double ShotcreteVolume(IReadOnlyCollection<IDisplacedPoint> points) => double.NaN;
    }
}
