/*
 * Tests foundation utilities: saving and loading recent projects through DatabaseManager and
 * ProjectInfo, attribute-driven validation in ValidationViewModel, file-dialog filter strings,
 * rounding to an increment, enum description lookups and file-name cleaning. The recent-projects
 * test creates a uniquely named database and deletes its file afterwards. The validation tests use
 * Parameters, whose setters decide which properties get revalidated when set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using DataModel.Enumerations;
using UserInterfaceLibrary.MVVMComponents;
using UtilitiesLib;
using UtilitiesLib.DatabaseManager;
using UtilitiesLib.Extensions;
using UtilitiesLib.Files;
using UtilitiesLib.Logs;
using UtilitiesLib.ProjectManagement;
using Xunit;

namespace Program.Tests
{
    public class LibrariesFoundationTests
    {
        /// <summary>
        /// Shaped like the app's target-detection dialog: a private lower bound, and a min/max pair.
        /// </summary>
        private class Parameters : ValidationViewModel
        {
            private string m_Count, m_Min, m_Max;
            public Parameters() : base(false) { }

            /// <summary>
            /// The cases below show that "1" is valid while Lowest is 1, so with false the bound
            /// itself is allowed.
            /// </summary>
            [Required, IsInt, GreaterThanProperty(nameof(Lowest), false)]
            public string Count { get => m_Count; set { m_Count = value; ValidateProperty(value, nameof(Count)); } }
            /// <summary>
            /// Private and only read by the attribute, through its name.
            /// </summary>
            private int Lowest { get; } = 1;

            /// <summary>
            /// The cases show that with true an equal Max is refused, and that a null Max lets any
            /// Min pass.
            /// </summary>
            [LessThanProperty(nameof(Max), true)]
            public string Min { get => m_Min; set { m_Min = value; ValidateProperty(value, nameof(Min)); } }

            [LoggableProperty(loggerSource: "ParametersVM")]
            public string Max { get => m_Max; set { m_Max = value; notifyPropertyChanged(nameof(Max)); } }

            public void Check() => ValidateModel();
            public bool Saveable => CanSave();
        }

        private enum Kind
        {
            [Description("With labels")] WithLabels,
            Plain
        }

        [Fact]
        public void RecentProjectsAreSavedAndLoadedBackNewestFirstUpToTheCount()
        {
            // A fresh name on each run keeps this test's rows apart from any other database.
            DatabaseManager.SetupDefaultDatabase("Test" + Guid.NewGuid().ToString("N"), typeof(LibrariesFoundationTests).Assembly);
            try
            {
                var start = new DateTime(2024, 5, 1, 8, 0, 0);
                // Projects are saved out of order (0, 2, 1), so the result cannot come from
                // insertion order.
                foreach (var i in new[] { 0, 2, 1 })
                {
                    // The assertions show ProjectName taken from the file name without its
                    // extension: "/data/p0.smp" gives "p0".
                    var info = ProjectInfo.CreateNew($"/data/p{i}.smp");
                    info.LastAccessed = start.AddDays(i);
                    // p0 gets a null creation time, to check that a null DateTime round-trips.
                    info.CreationTime = i == 0 ? (DateTime?)null : start;
                    info.Save();
                }
                var first = ProjectInfo.LoadAll().Single(x => x.ProjectName == "p0");
                // Re-saving p0 with a later access time updates its row: the total stays at 3 and
                // p0 moves to the top.
                first.LastAccessed = start.AddDays(5);
                first.IsProjectActive = true;
                first.Save();

                // Results come back newest first and are cut to 2: p0 (+5 days), then p2 (+2
                // days).
                var recent = DatabaseObject<ProjectInfo>.Load(x => true, x => x.LastAccessed, true, 2);
                Assert.Equal(new[] { "p0", "p2" }, recent.Select(x => x.ProjectName));
                Assert.Equal("/data/p0.smp", recent[0].ProjectPath);
                Assert.True(recent[0].IsProjectActive);
                Assert.Null(recent[0].CreationTime);
                Assert.Equal(start, recent[1].CreationTime);
                Assert.Equal(3, ProjectInfo.LoadAll().Count);
            }
            finally
            {
                // Pooled SQLite connections can keep the file open, so the pools are cleared
                // before the file is deleted.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Delete(DatabaseManager.DatabasePath);
            }
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("12", true)]
        [InlineData("0", false)]
        [InlineData("1.5", false)]
        [InlineData("abc", false)]
        [InlineData("", false)]
        public void CountMustBeAWholeNumberNotBelowItsLowerBound(string count, bool valid)
        {
            var model = new Parameters();
            var changed = new List<string>();
            // ErrorsChanged must fire exactly once, for Count, whether the value is valid or not.
            model.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);
            model.Count = count;
            Assert.Equal(valid, !model.HasErrors);
            Assert.Equal(valid, !model.GetErrors(nameof(Parameters.Count)).Cast<object>().Any());
            Assert.Equal(new[] { nameof(Parameters.Count) }, changed);
        }

        [Theory]
        [InlineData("10", "20", true)]
        [InlineData("20", "20", false)]
        [InlineData("30", "20", false)]
        [InlineData("30", null, true)]
        public void AnExclusiveComparisonRefusesEqualValues(string min, string max, bool valid)
        {
            // Count is valid, so only the Min against Max check decides Saveable.
            var model = new Parameters { Count = "3", Max = max };
            model.Min = min;
            Assert.Equal(valid, model.Saveable);
        }

        [Fact]
        public void ValidateModelFindsErrorsLeftByAChangeThatDidNotValidate()
        {
            var model = new Parameters { Count = "2", Min = "9" };
            Assert.True(model.Saveable);
            model.Max = "5";
            // Revalidating the whole model finds the Min error that setting Max missed.
            // GetErrors(null) returns the errors of every property: here just that one.
            model.Check();
            Assert.False(model.Saveable);
            Assert.Single(model.GetErrors(nameof(Parameters.Min)));
            Assert.Single(model.GetErrors(null));
        }

        [Fact]
        public void FileDialogFiltersListEachCategoryAndItsExtensions()
        {
            Assert.Equal("System Offset File (*.csv;*.txt;*.cal)|*.csv;*.txt;*.cal",
                         Files.FileDialogFilterCreator("System Offset File", new[] { ".csv", "txt", "*.cal" }));
            // XYZ is passed twice but appears once. With true the filter also gets an All Files
            // entry.
            var grouping = PointFileTypesMethods.FilterCategoryGrouping(new[] { PointFileTypes.XYZ, PointFileTypes.CSV, PointFileTypes.XYZ });
            Assert.Equal("XYZ Point Cloud (*.xyz)|*.xyz|CSV Point Cloud (*.csv)|*.csv", Files.FileDialogFilterCreator(grouping, false));
            Assert.EndsWith("|*.csv|All Files (*.*)|*.*", Files.FileDialogFilterCreator(grouping, true));
        }

        [Theory]
        [InlineData(37, 10u, 40)]
        [InlineData(45, 10u, 50)]
        [InlineData(12.4, 5u, 10)]
        public void RoundsToTheNearestIncrementHalvesAwayFromZero(double value, uint increment, double expected)
        {
            // 37 → 40, 45 → 50 (a half rounds away from zero) and 12.4 → 2.48 increments → 10.
            Assert.Equal(expected, value.RoundToNearestIncrement(increment));
        }

        [Fact]
        public void EnumTextsMapBothWaysAndUnknownTextKeepsTheValue()
        {
            // A Description attribute supplies the text, and an enum value without one falls back
            // to its name.
            Assert.Equal("With labels", Kind.WithLabels.TranslatedDescription());
            Assert.Equal("Plain", Kind.Plain.TranslatedDescription());
            var kind = Kind.Plain;
            "With labels".EnumValueFromTranslatedDescription(ref kind);
            Assert.Equal(Kind.WithLabels, kind);
            "nothing".EnumValueFromTranslatedDescription(ref kind);
            Assert.Equal(Kind.WithLabels, kind);
            // Both '/' and the NUL character are removed.
            Assert.Equal("ab.smp", "a/b\0.smp".RemoveInvalidFileNameCharacters());
        }
    }
}
