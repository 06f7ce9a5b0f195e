using System.Collections.Generic;
using System.Linq;
using MathsLib;
using PointsLib;
using UserInterfaceLibrary._3DViewer;
using Xunit;

namespace Program.Tests
{
    public class PointProviderTests
    {
        /// <summary>
        /// Four points along the x axis at 0 to 3.
        /// </summary>
        private static readonly Point3D[] s_Points = Enumerable.Range(0, 4).Select(i => new Point3D(new Vector3d(i, 0, 0))).ToArray();

        /// <summary>A provider showing the four points with the first two selected.</summary>
        private static ViewerPointProvider<Point3D> Provider()
        {
            var provider = new ViewerPointProvider<Point3D> { PointSource = s_Points.AsI3DPointSet() };
            provider.SetSelection(s_Points.Take(2));
            return provider;
        }

        /// <summary>
        /// Keeping the selection leaves points 0 and 1, and removing it leaves 2 and 3.
        /// </summary>
        [Theory]
        [InlineData(true, 0, 1)]
        [InlineData(false, 2, 3)]
        public void CropShowsTheKeptPointsAndStopCropKeepsThem(bool keepSelected, int first, int second)
        {
            var provider = Provider();
            var cropper = new PointProviderCropper<Point3D>(provider);
            var changes = new List<string>();
            cropper.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            if (keepSelected)
                cropper.KeepOnlySelected();
            else
                cropper.RemoveSelected();
            Assert.True(cropper.IsCropping);
            cropper.StopCrop();
            Assert.False(cropper.IsCropping);
            Assert.Equal(new[] { s_Points[first], s_Points[second] }, provider.PointSource);
            // IsCropping is announced exactly twice: once when the crop starts and once when it
            // stops.
            Assert.Equal(new[] { nameof(cropper.IsCropping), nameof(cropper.IsCropping) }, changes);
        }

        [Fact]
        public void AbortCropRestoresThePointsFromBeforeRepeatedCrops()
        {
            var provider = Provider();
            var original = provider.PointSource;
            var cropper = new PointProviderCropper<Point3D>(provider);
            cropper.RemoveSelected();
            // The second crop works on the already cropped set, so removing point 2 leaves only
            // point 3.
            provider.SetSelection(new[] { s_Points[2] });
            cropper.RemoveSelected();
            Assert.Equal(new[] { s_Points[3] }, provider.PointSource);
            cropper.AbortCrop();
            // Aborting restores the very same source object from before the first crop.
            Assert.Same(original, provider.PointSource);
            Assert.False(cropper.IsCropping);
        }
    }
}
