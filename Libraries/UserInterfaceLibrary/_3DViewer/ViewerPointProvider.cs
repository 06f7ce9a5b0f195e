using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PointsLib;
using UserInterfaceLibrary.MVVMComponents;

namespace UserInterfaceLibrary._3DViewer
{
    /// <summary>
    /// The points a 3D viewer shows, and the ones the user selected among them. Raises PropertyChanged
    /// with "PointSource" and "SelectedPoints".
    /// </summary>
    public interface I3DViewerPointProvider<T> : INotifyPropertyChanged where T : I3DCoordinate
    {
        I3DPointSet<T> PointSource { get; set; }
        IReadOnlyCollection<T> SelectedPoints { get; }

        /// <summary>
        /// Called by the viewer when the user selects points.
        /// </summary>
        void SetSelection(IEnumerable<T> points);

        void ClearSelection();
    }

    /// <summary>
    /// Holds the shown points and the selection; a new point source drops the selection, whose points
    /// may no longer be shown.
    /// </summary>
    public class ViewerPointProvider<T> : ViewModel, I3DViewerPointProvider<T> where T : I3DCoordinate
    {
        private I3DPointSet<T> m_PointSource;
        private IReadOnlyCollection<T> m_SelectedPoints = new T[0];

        public ViewerPointProvider() : base(false)
        {
        }

        public I3DPointSet<T> PointSource
        {
            get => m_PointSource;
            set
            {
                m_PointSource = value;
                notifyPropertyChanged(nameof(PointSource));
                ClearSelection();
            }
        }

        public IReadOnlyCollection<T> SelectedPoints => m_SelectedPoints;

        public void SetSelection(IEnumerable<T> points)
        {
            m_SelectedPoints = points.ToList();
            notifyPropertyChanged(nameof(SelectedPoints));
        }

        public void ClearSelection() => SetSelection(new T[0]);
    }
}
