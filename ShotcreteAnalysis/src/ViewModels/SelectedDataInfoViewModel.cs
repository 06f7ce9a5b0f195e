/*
 * Shows summary figures for the points currently selected in a 3D viewer. It listens to the point
 * provider's PropertyChanged event and, on every raised change, recomputes averages over the
 * provider's SelectedPoints. The type of the first selected point picks the mode: displaced points
 * give an average range and thickness, and other points give an average range and X, Y, Z. The
 * Show flags tell the view which figures to display, and the finaliser removes the subscription
 * made in the constructor.
 */
using PointsLib.Monitoring;
using System;
using System.Linq;
using UserInterfaceLibrary._3DViewer;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib.Logs;

namespace Shotcrete_Analysis.ViewModels
{
    public class SelectedDataInfoViewModel : ViewModel
    {
        private const string s_LogSource = "SelectedDataInfoVM";
        /// <summary>
        /// Kept so the finaliser can detach the handler; the calculations read the event sender
        /// instead.
        /// </summary>
        private I3DViewerPointProvider<IMonitorable> m_PointProvider;
        private double m_Range;
        /// <summary>
        /// Raw average thickness as a double; the Thickness property exposes it scaled and rounded.
        /// </summary>
        private double m_Thickness;
        private double m_X;
        private double m_Y;
        private double m_Z;
        private bool m_ShowRange;
        private bool m_ShowThickness;

        public double Range
        {
            get { return m_Range; }
            private set
            {
                m_Range = value;
                notifyPropertyChanged(nameof(Range));
            }
        }

        public double X
        {
            get { return m_X; }
            private set
            {
                m_X = value;
                notifyPropertyChanged(nameof(X));
            }
        }

        public double Y
        {
            get { return m_Y; }
            private set
            {
                m_Y = value;
                notifyPropertyChanged(nameof(Y));
            }
        }

        public double Z
        {
            get { return m_Z; }
            private set
            {
                m_Z = value;
                notifyPropertyChanged(nameof(Z));
            }
        }

        public string Thickness
        {
            get { return Math.Round(m_Thickness * 1000).ToString(); }
            private set
            {
                m_Thickness = Convert.ToDouble(value);
                notifyPropertyChanged(nameof(Thickness));
            }
        }

        public bool ShowRange
        {
            get { return m_ShowRange; }
            private set
            {
                m_ShowRange = value;
                notifyPropertyChanged(nameof(ShowRange));
            }
        }

        public bool ShowThickness
        {
            get { return m_ShowThickness; }
            private set
            {
                m_ShowThickness = value;
                notifyPropertyChanged(nameof(ShowThickness));
            }
        }

        #region Constructors and Destructors

        public SelectedDataInfoViewModel(I3DViewerPointProvider<IMonitorable> pointProvider)
            : base(false)
        {
            if (pointProvider == null)
            {
                throw new ArgumentNullException(nameof(pointProvider));
            }

            m_PointProvider = pointProvider;
            // Every property change on the provider triggers a recalculation, not only changes to
            // the selection.
            pointProvider.PropertyChanged += onSelectedPointChange;
        }

        ~SelectedDataInfoViewModel()
        {
            m_PointProvider.PropertyChanged -= onSelectedPointChange;
        }

        #endregion

        private void onSelectedPointChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Events from a sender that is not a point provider of this type are ignored.
            I3DViewerPointProvider<IMonitorable> provider = sender as I3DViewerPointProvider<IMonitorable>;
            if (provider == null)
            {
                return;
            }

            bool hasRange = provider.SelectedPoints.Count > 0;
            // Only the first selected point is type-checked to choose this branch, and inside it
            // every selected point is cast to IDisplacedPoint.
            if (hasRange && provider.SelectedPoints.FirstOrDefault() is IDisplacedPoint)
            {
                ShowRange = true;
                ShowThickness = true;
                Range = provider.SelectedPoints.Average(p => p.R);
                // The average is turned into a string to pass through the string setter, which
                // parses it back. X, Y and Z keep their previous values in this branch.
                Thickness = provider.SelectedPoints
                    .Select(p => (IDisplacedPoint)p)
                    .Average(dp => dp.GetThickness())
                    .ToString();

                // Thickness here reads the getter, so the log shows the scaled, rounded value and
                // not the raw average.
                Logger.Log($"Selection made. Average range of selected points: {Range}. Average thickness of selected points: {Thickness}", s_LogSource);
            }
            else if (hasRange)
            {
                ShowRange = true;
                ShowThickness = false;
                Range = provider.SelectedPoints.Average(p => p.R);
                X = provider.SelectedPoints.Average(p => p.X);
                Y = provider.SelectedPoints.Average(p => p.Y);
                Z = provider.SelectedPoints.Average(p => p.Z);

                Logger.Log("Selection made. Average range of selected points: " + Range.ToString(), s_LogSource);
            }
            else
            {
                // With nothing selected, the figures keep their last values and are only hidden.
                ShowRange = false;
                ShowThickness = false;
            }
        }
    }
}
