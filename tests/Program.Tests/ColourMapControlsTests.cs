/*
 * Tests two view models over a RedGreenBlue map from 0 to 0.1 m: the selector that builds a new
 * map from a preset, a required thickness and a type, and the legend that lists labelled colour
 * rows.
 */
using System.Drawing;
using System.Linq;
using PointsLib.ColourMaps;
using PointsLib.Rendering;
using UserInterfaceLibrary.ColourMaps.Controls;
using Xunit;

namespace Program.Tests
{
    public class ColourMapControlsTests
    {
        /// <summary>A thickness map from 0 to 0.1 m with a neutral zone of the given width.</summary>
        private static ColourMap Map(double neutralZone)
        {
            // MinimumNeutralZone is static, so it is set here before each map is built.
            ColourMap.MinimumNeutralZone = 0.005;
            var map = ColourMapFactory.CreateColourMap(ColourMapType.RedGreenBlue);
            map.ChangeLimits(0.0, 0.1);
            map.SetNeutralZone(neutralZone);
            return map;
        }

        [Fact]
        public void SelectorSetsUpTheMapFromAPresetTheRequiredThicknessAndAType()
        {
            var given = Map(0.02);
            var selector = new SelectConfigurableColourMapViewModel(given, new[] { new ColourMapRangePreset("thin", 0.0, 0.06) }, true, true, false, false);
            selector.SelectedPreset = selector.ColourRange[0];
            // The selector edits its own settings: the map it was given keeps its 0.02 neutral
            // zone.
            selector.NeutralZone = 0.03;
            Assert.Equal(0.02, given.NeutralZone);
            selector.NeutralZone = 0.02;
            // The preset spans 0.06, so the new limits are centred on the required thickness: 0.08
            // ± 0.03 gives 0.05 to 0.11.
            selector.RequiredThickness = 0.08;
            selector.SelectedType = ColourMapType.BlueGreenRed;
            var map = selector.ChangeColourMap;
            Assert.Equal((ColourMapType.BlueGreenRed, 0.05, 0.11, 0.02), (map.Type, System.Math.Round(map.Minimum, 9), System.Math.Round(map.Maximum, 9), map.NeutralZone));

            // The spaces around the name are trimmed, and the stored preset is called "sprayed".
            selector.PresetName = " sprayed ";
            selector.AddPresetCommand.Execute(null);
            Assert.Equal(new[] { "thin", "sprayed" }, selector.ColourRange.Select(p => p.Name));
            selector.RemovePresetCommand.Execute(null);
            Assert.Equal(new[] { "thin" }, selector.ColourRange.Select(p => p.Name));
        }

        [Theory]
        [InlineData(0.025, 13)]
        [InlineData(0.02, 11)]
        public void LegendRowsRunDownTheLimitsWithTheNeutralZoneEdgesShownOnce(double neutralZone, int rows)
        {
            // The 1000 factor and "mm" turn metres into millimetre labels, so the 0.1 m top row
            // reads 100.0.
            var legend = new ColourMapRendererViewModel(Map(neutralZone), 1000, "mm", 1);
            var entries = legend.Entries;
            Assert.Equal(rows, entries.Count);
            Assert.Equal((100.0).ToString("F1"), entries[0].Label);
            // The neutral zone is centred on the 50 mm midpoint, so its upper edge is at 50 +
            // neutralZone × 500: 62.5 for 0.025 and 60.0 for 0.02. Its row shows pure green.
            var top = entries.Single(e => e.Label == (50 + neutralZone * 500).ToString("F1"));
            Assert.Equal(Color.Lime.ToArgb(), top.Colour.ToArgb());
        }
    }
}
