using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DataModel.Scans;
using MathsLib;
using Microsoft.FSharp.Core;
using PointsLib;
using PointsLib.DataStructures;
using PointsLib.Maths;
using PointsLib.Monitoring;
using PointsLib.Monitoring.Technical;
using PointsLib.Registration;
using Shotcrete.Localisation;
using Shotcrete.Options;
using Shotcrete.Settings;
using UtilitiesLib.Logs;

namespace Shotcrete
{
    public partial class ShotcreteProject
    {
        /// <summary>
        /// The radius (m) of the reference surface around a point that its local normal is fitted
        /// to: a point further than this from the reference surface gets no thickness.
        /// </summary>
        private const double s_NeighbourhoodRadius = 0.25;

        /// <summary>
        /// How many points are measured between two progress reports.
        /// </summary>
        private const int s_MeasuringBatchSize = 10000;

        /// <summary>
        /// Raised when a change map was added.
        /// </summary>
        public event EventHandler ChangeDataListChanged;

        /// <summary>
        /// Whether a change map can be computed: the raw scans hold two captures and the project is
        /// not being processed.
        /// </summary>
        public bool CanProcess => LatestCaptures().Length == 2 && !IsLocked;

        /// <summary>
        /// The raw scans that stand for the two latest captures, newest first: the scans are
        /// grouped by creation time (a scan and its crops are one capture), and the last one added
        /// stands for its capture.
        /// </summary>
        private ShotcreteScan[] LatestCaptures() =>
            RawData.GroupBy(s => s.Metadata.CreationTime).OrderByDescending(g => g.Key).Take(2).Select(g => g.Last()).ToArray();

        /// <summary>
        /// "Change Map n", with the smallest n no change map of the project is named with.
        /// </summary>
        public string GetValidChangeMapName()
        {
            int n = 1;
            while (ChangeMaps.Any(c => c.Name == string.Format(ChangeMapStrings.CHANGE_MAP_NAME, n)))
            {
                n++;
            }
            return string.Format(ChangeMapStrings.CHANGE_MAP_NAME, n);
        }

        /// <summary>
        /// Compares the newest capture (after spraying) with the one taken before it (the
        /// reference), see LatestCaptures: fine registers it to the reference when the settings
        /// ask for it, measures each of its points' thickness along the local normal of the reference surface, stores
        /// the result as a new change map of the project and saves the project. False with the
        /// reason when cancelled or failing; the project is then left as it was.
        /// </summary>
        public bool ComputeChangeMap(string name, Action<string> progress, CancellationToken cancellationToken, out ShotcreteScan changeMap, out string message)
        {
            changeMap = null;
            ShotcreteScan[] captures = LatestCaptures();
            if (captures.Length < 2)
            {
                message = ChangeMapStrings.TOO_FEW_SCANS;
                return false;
            }
            ShotcreteScan reference = captures[1], comparison = captures[0];
            try
            {
                progress?.Invoke(string.Format(ChangeMapStrings.LOADING_SCANS, reference.Name, comparison.Name));
                if (!LoadScan(reference, out I3DPointSet<IMonitorable> referencePoints, out message) || !LoadScan(comparison, out I3DPointSet<IMonitorable> comparisonPoints, out message))
                {
                    return false;
                }
                var surface = new KDSpatialTree<IMonitorable>(referencePoints);
                IMonitorable[] compared = comparisonPoints.ToArray();
                if (Settings.IsFineRegistration)
                {
                    progress?.Invoke(string.Format(ChangeMapStrings.REGISTERING, comparison.Name, reference.Name));
                    GeneralisedICPNode icp = Settings.GetGeneralisedICPSettings(Settings.Project.ScanEnvironmentType);
                    bool optimised = Settings.Project.ICPAlignmentType == ICPAlignmentTypeOptions.Optimised;
                    RigidTransform transform = IterativeClosestPoint.Register(compared, surface,
                        optimised && icp.EnableDownsampling ? icp.DownsamplingPercentageOfPoints : 100.0,
                        optimised && icp.EnableFinalOverlap ? icp.FinalOverlapPercentage : 100.0, cancellationToken);
                    compared = compared.Select(p => Moved(p, transform.Apply(p))).ToArray();
                }

                var detection = new SpatialTreeChangeDetection(s_NeighbourhoodRadius, FuncConvert.FromFunc<Tuple<IMonitorable, Vector3d>, IDisplacedPoint>(d => new DisplacedPoint(d.Item1, d.Item2)));
                var displaced = new List<IDisplacedPoint>(compared.Length);
                for (int i = 0; i < compared.Length; i += s_MeasuringBatchSize)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    progress?.Invoke(string.Format(ChangeMapStrings.MEASURING_THICKNESS, 100L * i / compared.Length));
                    displaced.AddRange(detection.DetectChanges(surface, compared.Skip(i).Take(s_MeasuringBatchSize)).Select(d => d.Item2));
                }
                if (displaced.Count == 0)
                {
                    message = string.Format(ChangeMapStrings.NO_OVERLAP, comparison.Name, s_NeighbourhoodRadius, reference.Name);
                    return false;
                }
                cancellationToken.ThrowIfCancellationRequested();
                progress?.Invoke(ChangeMapStrings.SAVING);
                if (!TryAddScan(ChangeMaps, name, displaced, out changeMap, out message))
                {
                    return false;
                }
            }
            catch (OperationCanceledException)
            {
                message = ChangeMapStrings.CANCELLED;
                return false;
            }
            Logger.Log($"Change map {name} of {comparison.Name} against {reference.Name} added to project {Name}.", s_LogSource);
            return true;
        }

        /// <summary>
        /// The displaced points of a change map of the project, or false with the reason.
        /// </summary>
        public bool LoadChangeData(IChangeMap changeMap, out IDisplacedPointSet<IDisplacedPoint> points, out string error)
        {
            points = null;
            if (!LoadScan(changeMap, out I3DPointSet<IMonitorable> read, out error))
            {
                return false;
            }
            points = new PointSet<IDisplacedPoint>(read.OfType<IDisplacedPoint>());
            return true;
        }

        private static IMonitorable Moved(IMonitorable point, I3DCoordinate to) =>
            new MonitoredPoint(to.X, to.Y, to.Z, point.Intensity, point.Red, point.Green, point.Blue);
    }
}
