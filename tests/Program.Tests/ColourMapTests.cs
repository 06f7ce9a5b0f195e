/*
 * Tests ColourMap colouring: a thickness map rebuilt the way the colour-map window copies one,
 * with colours checked below, at the edge of and above the neutral zone. Further tests cover the
 * minimum neutral zone and greyscale colouring of intensities.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PointsLib.ColourMaps;
using PointsLib.Monitoring;
using PointsLib.Rendering;
using Xunit;

namespace Program.Tests
{
    public class ColourMapTests
    {
        /// <summary>The map as the colour-map window copies it: 0 to 0.1 m (midpoint 0.05), neutral zone 0.04 to 0.06.</summary>
        private static ColourMap ThicknessMap(ColourMapType type)
        {
            // MinimumNeutralZone is static and shared, so each test sets it before building a map.
            ColourMap.MinimumNeutralZone = 0.005;
            var saved = ColourMapFactory.CreateColourMap(type);
            saved.ChangeLimits(0.0, 0.1);
            saved.SetNeutralZone(0.02);
            // The copy is rebuilt only from the type, the limits and the neutral zone, so the
            // colours below show that those three values are enough.
            var copy = ColourMapFactory.CreateColourMap(saved.Type);
            copy.ChangeLimits(saved.Minimum, saved.Maximum);
            copy.SetNeutralZone(saved.NeutralZone);
            return copy;
        }

        [Theory]
        [InlineData(ColourMapType.RedGreenBlue, 0.02, 255, 128, 0)]
        [InlineData(ColourMapType.RedGreenBlue, 0.04, 0, 255, 0)]
        [InlineData(ColourMapType.RedGreenBlue, 0.08, 0, 128, 255)]
        [InlineData(ColourMapType.BlueGreenRed, 0.0, 0, 0, 255)]
        [InlineData(ColourMapType.BlueGreenRed, 0.1, 255, 0, 0)]
        public void ValuesUnderInAndOverTheNeutralZoneGetTheirColours(ColourMapType type, double value, int r, int g, int b)
        {
            var map = ThicknessMap(type);
            Assert.Equal(0.05, map.Midpoint, 12);
            Assert.Equal(Color.FromArgb(r, g, b).ToArgb(), map.GetColour(value).ToArgb());
        }

        [Theory]
        [InlineData(ColourMapType.RedGreenBlue, 0.001, 0.005)]
        [InlineData(ColourMapType.RedGreenBlue, 0.01, 0.01)]
        [InlineData(ColourMapType.Greyscale, 0.01, 0.0)]
        public void NeutralZoneIsNoNarrowerThanTheMinimum(ColourMapType type, double asked, double expected)
        {
            ColourMap.MinimumNeutralZone = 0.005;
            var map = ColourMapFactory.CreateColourMap(type);
            map.SetNeutralZone(asked);
            Assert.Equal(expected, map.NeutralZone);
        }

        [Fact]
        public void IntensityMapColoursPointsAlongTheIntensityScale()
        {
            // The trailing colour values of 9 are overwritten by ColourPoints.
            var points = new[] { 0.0, 127.5, 255.0 }.Select(i => new MonitoredPoint(1, 2, 3, i, 9, 9, 9)).ToList();
            var map = ColourMapFactory.CreateColourMap(ColourMapType.Greyscale);
            map.ColourPoints(points, p => p.Intensity);
            // Intensity 127.5 becomes grey 128, so the midpoint rounds up.
            Assert.Equal(new[] { 0, 128, 255 }, points.Select(p => (int)p.Red));
            Assert.All(points, p => Assert.True(p.Red == p.Green && p.Green == p.Blue));
        }
    }
}
