using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataModel.Scans;
using MathsLib;
using PointsLib;
using PointsLib.Images.ImageProcessing;
using PointsLib.Maths;
using PointsLib.Monitoring;
using Shotcrete.Localisation;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    public partial class ShotcreteProject
    {
        /// <summary>
        /// How far, in metres, a distance between two detected targets may differ from the distance
        /// between the control points they are matched to.
        /// </summary>
        private const double s_TargetMatchTolerance = 0.05;
        private const double s_MillimetresPerMetre = 1000.0;

        /// <summary>
        /// Whether an align scan is selected, the project has target control points and is not
        /// locked.
        /// </summary>
        public bool CanProcessAlign => GetSelectedAlignScan() != null && TargetControlPoints.Count > 0 && !IsLocked;

        /// <summary>
        /// The outcome of the latest successful georeferencing, or null when there is none (or its
        /// align scan was removed).
        /// </summary>
        public AlignResult LatestAlignResult => m_Data.LatestAlignResult;

        /// <summary>
        /// Georeferences the project from the targets of the align scan: detects the targets, puts
        /// their centres through the system offset matrix, matches them to the target control
        /// points by their distances to one another, and fits the rigid transform onto the control
        /// points. On success the project keeps the result and the scan as its active align scan;
        /// on failure it keeps its last matrix and records the reason. The caller saves.
        /// </summary>
        public bool GeoreferenceAlignScan(ISelectableScan scan, TargetDetectionOptions options, out AlignResult result, out string failureReason, out string detailedReason, CancellationToken cancellationToken)
        {
            try
            {
                result = Georeference(scan, options, out failureReason, out detailedReason, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                result = null;
                failureReason = ErrorStrings.GEOREFERENCING_CANCELLED;
                detailedReason = null;
            }
            Settings.Project.LatestAlignResult = result != null;
            Settings.Project.AlignFailureReason = failureReason;
            if (result != null)
            {
                m_Data.LatestAlignResult = result;
                Settings.Project.ActiveAlignScanUniqueID = ((ShotcreteScan)scan).UniqueID;
            }
            Logger.Log($"Georeferencing project {Name} from {scan?.DisplayName}: {(result != null ? $"MRSE {result.Mrse} mm" : failureReason)}", s_LogSource);
            return result != null;
        }

        /// <summary>
        /// Whether the scan is the align scan the current georeferencing comes from.
        /// </summary>
        public bool IsActiveAlignScan(IScan scan) =>
            scan is ShotcreteScan entry && AlignScans.Contains(entry) && entry.UniqueID == Settings.Project.ActiveAlignScanUniqueID;

        /// <summary>
        /// The points of the active align scan, georeferenced by the latest matrix.
        /// </summary>
        public bool ApplyLatestAlignMatrix(IScan scan, out I3DPointSet<IMonitorable> points, out string error) =>
            ApplyLatestGeoreferenceMatrix(scan, out points, out error);

        /// <summary>
        /// The points of the scan, georeferenced by the latest matrix; false when the project has none.
        /// </summary>
        public bool ApplyLatestGeoreferenceMatrix(IScan scan, out I3DPointSet<IMonitorable> points, out string error)
        {
            points = null;
            if (!TryLoadForGeoreferencing(scan, out double[][] m, out var read, out error))
            {
                return false;
            }
            points = read.Select(p =>
            {
                var v = Apply(m, p.AsVector3d(), 1.0);
                return (IMonitorable)new GeoreferencedPoint(v, p);
            }).AsI3DPointSet();
            return true;
        }

        /// <summary>
        /// The points of the change map, georeferenced by the latest matrix: the displacements turn
        /// with the points and the thicknesses stay; false when the project has none.
        /// </summary>
        public bool ApplyLatestGeoreferenceMatrix(IChangeMap changeMap, out IDisplacedPointSet<IDisplacedPoint> points, out string error)
        {
            points = null;
            if (!TryLoadForGeoreferencing(changeMap, out double[][] m, out var read, out error))
            {
                return false;
            }
            points = new PointSet<IDisplacedPoint>(read.Select(p => GeoreferencedDisplacedPoint.Moved(m, p)));
            return true;
        }

        private bool TryLoadForGeoreferencing(IScan scan, out double[][] matrix, out I3DPointSet<IMonitorable> points, out string error)
        {
            matrix = LatestAlignResult?.Matrix;
            points = null;
            error = matrix == null ? ErrorStrings.NO_GEOREFERENCING_MATRIX : null;
            return matrix != null && LoadScan(scan, out points, out error);
        }

        private AlignResult Georeference(ISelectableScan scan, TargetDetectionOptions options, out string failureReason, out string detailedReason, CancellationToken cancellationToken)
        {
            failureReason = null;
            detailedReason = null;
            if (TargetControlPoints.Count < s_MinimumNumberOfControlPoints)
            {
                failureReason = ErrorStrings.TARGET_CONTROL_FILE_MISSING;
                return null;
            }
            if (!LoadScan(scan, out var points, out failureReason))
            {
                return null;
            }

            RealMatrix offset = GetSystemOffsetMatrix(0) ?? new RealMatrix(new double[,] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });
            double[][] offsetRows = ToRows(offset.ToArray());
            var centres = TargetDetection.detectTargets(points, options, cancellationToken).Select(c => Apply(offsetRows, c.AsVector3d(), 1.0)).ToList();
            var control = TargetControlPoints.Select(p => new Vector3d(p.X, p.Y, p.Z)).ToList();
            var matches = MatchTargets(centres, control, cancellationToken);
            if (matches.Count < s_MinimumNumberOfControlPoints)
            {
                failureReason = string.Format(ErrorStrings.TOO_FEW_TARGETS_MATCHED, s_MinimumNumberOfControlPoints, matches.Count);
                detailedReason = string.Format(ErrorStrings.TARGETS_DETECTED, centres.Count, control.Count);
                return null;
            }

            var fit = Fit(matches, centres, control, out double[] residuals);
            var q = fit.rotation.Versor();
            var columns = new[] { Vector3d.Xhat, Vector3d.Yhat, Vector3d.Zhat }.Select(q.Rotate).ToArray();
            var rigid = new RealMatrix(new double[,]
            {
                { columns[0].X, columns[1].X, columns[2].X, fit.translation.X },
                { columns[0].Y, columns[1].Y, columns[2].Y, fit.translation.Y },
                { columns[0].Z, columns[1].Z, columns[2].Z, fit.translation.Z },
                { 0, 0, 0, 1 }
            });
            return new AlignResult
            {
                Targets = matches.Select((m, i) => new AlignTargetResult { Name = TargetControlPoints[m.Item2].Name, Residual = residuals[i] * s_MillimetresPerMetre }).ToList(),
                Mrse = Math.Sqrt(residuals.Average(r => r * r)) * s_MillimetresPerMetre,
                Matrix = ToRows((rigid * offset).ToArray())
            };
        }

        /// <summary>
        /// The correspondence (detected index, control index) that matches the most targets while
        /// every distance between two matched targets agrees with the distance between their control
        /// points; of equal ones, the one the rigid transform fits best. In the order of the control points.
        /// </summary>
        private static List<Tuple<int, int>> MatchTargets(List<Vector3d> detected, List<Vector3d> control, CancellationToken cancellationToken)
        {
            var best = new List<Tuple<int, int>>();
            double bestError = double.MaxValue;
            var pairs = new List<Tuple<int, int>>();
            void Search(int i)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (pairs.Count + detected.Count - i < best.Count)
                {
                    return;
                }
                if (i == detected.Count)
                {
                    double[] residuals = new double[0];
                    if (pairs.Count >= s_MinimumNumberOfControlPoints)
                    {
                        Fit(pairs, detected, control, out residuals);
                    }
                    double error = residuals.Sum(r => r * r);
                    if (pairs.Count > best.Count || error < bestError)
                    {
                        best = pairs.ToList();
                        bestError = error;
                    }
                    return;
                }
                for (int j = 0; j < control.Count; j++)
                {
                    if (pairs.All(p => p.Item2 != j && Math.Abs((detected[i] - detected[p.Item1]).Magnitude - (control[j] - control[p.Item2]).Magnitude) <= s_TargetMatchTolerance))
                    {
                        pairs.Add(Tuple.Create(i, j));
                        Search(i + 1);
                        pairs.RemoveAt(pairs.Count - 1);
                    }
                }
                Search(i + 1);
            }
            Search(0);
            return best.OrderBy(p => p.Item2).ToList();
        }

        /// <summary>
        /// The rigid transform taking the matched detected targets onto their control points, and
        /// the distance left between each pair after it.
        /// </summary>
        private static RigidTransform Fit(List<Tuple<int, int>> matches, List<Vector3d> detected, List<Vector3d> control, out double[] residuals)
        {
            var fit = RigidTransform.FromCors(matches.Select(m => Tuple.Create<I3DCoordinate, I3DCoordinate>(new Point3D(detected[m.Item1]), new Point3D(control[m.Item2]))));
            residuals = matches.Select(m => (fit.Apply(new Point3D(detected[m.Item1])).AsVector3d() - control[m.Item2]).Magnitude).ToArray();
            return fit;
        }

        /// <summary>
        /// The 4x4 matrix applied to (v, w): w = 1 moves a point, w = 0 turns a direction.
        /// </summary>
        private static Vector3d Apply(double[][] m, Vector3d v, double w)
        {
            double Row(int r) => m[r][0] * v.X + m[r][1] * v.Y + m[r][2] * v.Z + m[r][3] * w;
            return new Vector3d(Row(0), Row(1), Row(2));
        }

        /// <summary>
        /// A scanned point moved by a georeferencing matrix: it keeps its range from the scanner.
        /// </summary>
        private class GeoreferencedPoint : MonitoredPoint
        {
            private readonly double m_Range;

            public GeoreferencedPoint(Vector3d position, IMonitorable point)
                : base(position.X, position.Y, position.Z, point.Intensity, point.Red, point.Green, point.Blue)
            {
                m_Range = point.R;
            }

            public override double R => m_Range;
        }

        /// <summary>
        /// A point of a change map moved by a georeferencing matrix: its displacement turns with it
        /// and it keeps the thickness measured from the scanner.
        /// </summary>
        private class GeoreferencedDisplacedPoint : GeoreferencedPoint, IDisplacedPoint
        {
            private readonly double m_Thickness;

            private GeoreferencedDisplacedPoint(Vector3d position, IMonitorable point, Vector3d displacement, double thickness)
                : base(position, point)
            {
                Displacement = displacement;
                m_Thickness = thickness;
            }

            /// <summary>
            /// The point moved by the matrix; a point with no displacement gets none.
            /// </summary>
            public static GeoreferencedDisplacedPoint Moved(double[][] matrix, IMonitorable point)
            {
                var displaced = point as IDisplacedPoint;
                return new GeoreferencedDisplacedPoint(Apply(matrix, point.AsVector3d(), 1.0), point,
                    displaced == null ? Vector3d.Zero : Apply(matrix, displaced.Displacement, 0.0), displaced?.GetThickness() ?? 0.0);
            }

            public Vector3d Displacement { get; }

            public double GetThickness() => m_Thickness;
        }

        private partial class ProjectData
        {
            public AlignResult LatestAlignResult { get; set; }
        }
    }
}
