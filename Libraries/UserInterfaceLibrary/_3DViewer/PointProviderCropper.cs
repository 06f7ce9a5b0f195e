using System;
using System.Collections.Generic;
using System.Linq;
using PointsLib;
using UserInterfaceLibrary.MVVMComponents;

namespace UserInterfaceLibrary._3DViewer
{
    /// <summary>
    /// Crops the points of a provider to, or away from, its selection. A crop is a preview shown in the
    /// provider: StopCrop keeps it, AbortCrop puts back the points there were before the crop began.
    /// Raises PropertyChanged(nameof(IsCropping)) when a crop begins or ends.
    /// </summary>
    public class PointProviderCropper<T> : ViewModel where T : I3DCoordinate
    {
        private readonly I3DViewerPointProvider<T> m_PointProvider;
        private I3DPointSet<T> m_PointsBeforeCrop;
        private bool m_IsCropping;

        public PointProviderCropper(I3DViewerPointProvider<T> pointProvider) : base(false)
        {
            m_PointProvider = pointProvider ?? throw new ArgumentNullException(nameof(pointProvider));
        }

        public bool IsCropping
        {
            get => m_IsCropping;
            private set
            {
                m_IsCropping = value;
                notifyPropertyChanged(nameof(IsCropping));
            }
        }

        /// <summary>
        /// Shows only the selected points.
        /// </summary>
        public void KeepOnlySelected() => Crop(true);

        /// <summary>
        /// Shows all but the selected points.
        /// </summary>
        public void RemoveSelected() => Crop(false);

        /// <summary>
        /// Ends the crop, keeping the points shown.
        /// </summary>
        public void StopCrop()
        {
            m_PointsBeforeCrop = null;
            IsCropping = false;
        }

        /// <summary>
        /// Ends the crop, showing again the points there were before it began.
        /// </summary>
        public void AbortCrop()
        {
            if (IsCropping)
            {
                m_PointProvider.PointSource = m_PointsBeforeCrop;
                StopCrop();
            }
        }

        private void Crop(bool keepSelected)
        {
            var selected = new HashSet<T>(m_PointProvider.SelectedPoints);
            var points = m_PointProvider.PointSource;
            if (!IsCropping)
            {
                m_PointsBeforeCrop = points;
            }
            m_PointProvider.PointSource = points.Where(p => selected.Contains(p) == keepSelected).AsI3DPointSet();
            IsCropping = true;
        }
    }
}
