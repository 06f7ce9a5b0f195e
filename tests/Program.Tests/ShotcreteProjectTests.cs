/*
 * Exercises the shotcrete project model end to end against files in a temporary folder. Most tests
 * create a project through ShotcreteProjectPathService, change it, and then reopen it with
 * LoadProject to prove the change reached disk. The areas covered are settings and colour maps,
 * user acquisition settings, target control files, the system offset matrix, scan import and
 * removal, and the failures for a locked project, bad input files and a missing folder. The
 * Create, Reload and Write helpers share the per-test folder m_Dir.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MathsLib;
using PointsLib.ColourMaps;
using Shotcrete;
using Shotcrete.DTO;
using Shotcrete.Options;
using Shotcrete.Services;
using Shotcrete.Settings;
using Xunit;

namespace Program.Tests
{
    public class ShotcreteProjectTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, deleted recursively in Dispose, so
        /// files from one test never reach another.
        /// </summary>
        private readonly string m_Dir = Directory.CreateTempSubdirectory("proj").FullName;

        public void Dispose() => Directory.Delete(m_Dir, true);

        /// <summary>
        /// Creates a project in m_Dir and loads it back, failing the test with the service's or
        /// loader's message if either step fails.
        /// </summary>
        private ShotcreteProject Create(string name = "Tunnel A")
        {
            var service = new ShotcreteProjectPathService(null) { Name = name, Description = "North drive" };
            service.SetDirectory(m_Dir);
            Assert.True(service.CreateProject(), service.FailureReason);
            Assert.True(ShotcreteProject.LoadProject(service.FullPath, out var project, out string message), message);
            return project;
        }

        /// <summary>
        /// Reopens the project from its saved path as a new instance, so later assertions see only
        /// what was written to disk.
        /// </summary>
        private static ShotcreteProject Reload(ShotcreteProject project)
        {
            Assert.True(ShotcreteProject.LoadProject(project.ProjectPath, out var loaded, out string message), message);
            return loaded;
        }

        /// <summary>
        /// Writes a text file into the test folder and returns its full path, for use as import or
        /// control input.
        /// </summary>
        private string Write(string name, string text)
        {
            string path = Path.Combine(m_Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ACreatedProjectLoadsBackWithItsNameDescriptionAndDefaultSettings()
        {
            var project = Create();

            // The project file is named after the project with the .smp extension, inside the
            // folder given to SetDirectory.
            Assert.Equal(Path.Combine(m_Dir, "Tunnel A.smp"), project.ProjectPath);
            Assert.True(Directory.Exists(project.ProjectDirectory));
            Assert.Equal("Tunnel A", project.Name);
            Assert.Equal("North drive", project.ProjectInfo.Description);
            Assert.NotNull(project.ProjectInfo.CreationTime);
            Assert.True(project.Settings.IsFineRegistration);
            Assert.False(project.WasEverAGeoreferencedProject);
            Assert.Empty(project.RawData);
        }

        [Fact]
        public void CreatingIsRefusedForAnExistingProject()
        {
            Create("Tunnel A");

            var service = new ShotcreteProjectPathService(null) { Name = "Tunnel A" };
            service.SetDirectory(m_Dir);
            string reported = null;
            // ReportFailure is a static hook shared by every service instance, so it is reset in
            // finally; otherwise the lambda would stay in place for later tests.
            ShotcreteProjectPathService.ReportFailure = m => reported = m;
            try
            {
                Assert.False(service.CreateProject());
            }
            finally
            {
                ShotcreteProjectPathService.ReportFailure = null;
            }

            // The hook receives the same text that FailureReason holds.
            Assert.Equal(service.FailureReason, reported);
            Assert.Contains("already exists", reported);
        }

        [Fact]
        public void SettingsAndTheColourMapAreSavedAndReadBack()
        {
            var project = Create();
            var map = ColourMapFactory.CreateColourMap(ColourMapType.BlueGreenRed);
            // Limits 0.02 to 0.1 and a neutral zone of 0.01 are later compared field by field with
            // the reloaded map.
            map.ChangeLimits(0.02, 0.1);
            map.SetNeutralZone(0.01);
            project.Settings.Project.SetColourMap(map);
            project.Settings.Project.AlignTargetIntensityLowerLimit = 150;
            project.Settings.Scanner.ReportType = ReportTypes.WithoutLabels;
            project.Save();

            var loaded = Reload(project).Settings;
            var back = loaded.Project.GetColourMap();
            Assert.Equal((ColourMapType.BlueGreenRed, 0.02, 0.1, 0.01), (back.Type, back.Minimum, back.Maximum, back.NeutralZone));
            Assert.Equal(150, loaded.Project.AlignTargetIntensityLowerLimit);
            Assert.Equal(ReportTypes.WithoutLabels, loaded.Scanner.ReportType);
        }

        [Fact]
        public void AChangedRegistrationSettingOfACopySurvivesSaveAndLoad()
        {
            var project = Create();
            var copy = project.Settings.Copy();
            copy.Project.ScanEnvironmentType = ScanEnvironmentTypes.OpenAir;
            copy.Project.ICPAlignmentType = ICPAlignmentTypeOptions.Unoptimised;
            copy.GetGeneralisedICPSettings(ScanEnvironmentTypes.OpenAir).FinalOverlapPercentage = 40;
            // Changing the copy must leave the original untouched; the OpenAir environment maps to
            // RegistrationSettings.OpenTunnel, as the check after reloading shows.
            Assert.NotEqual(40, project.Settings.Project.RegistrationSettings.OpenTunnel.FinalOverlapPercentage);

            project.Settings = copy;
            // The settings are saved on their own, without a project Save, and the reload still
            // sees them.
            project.Settings.Save(project.ProjectDirectory);

            var loaded = Reload(project).Settings;
            Assert.Equal(40, loaded.Project.RegistrationSettings.OpenTunnel.FinalOverlapPercentage);
            // The Tunnel environment must return the very ClosedTunnel instance held in the
            // settings, not a copy of it.
            Assert.Same(loaded.Project.RegistrationSettings.ClosedTunnel, loaded.GetGeneralisedICPSettings(ScanEnvironmentTypes.Tunnel));
            Assert.Equal((ScanEnvironmentTypes.OpenAir, ICPAlignmentTypeOptions.Unoptimised), (loaded.Project.ScanEnvironmentType, loaded.Project.ICPAlignmentType));
        }

        [Fact]
        public void AcquisitionSettingsKeepTheLanguageAndPresets()
        {
            // The file and its user folder do not exist yet, so Load must hand back defaults, with
            // "en" as the language.
            string path = Path.Combine(m_Dir, "user", "settings.json");
            var settings = ShotcreteAcquisitonSettings.Load(path);
            Assert.Equal("en", settings.UILanguage);

            settings.UILanguage = "es";
            settings.SetColourMapRangePresets(new List<ColourMapRangePreset> { new ColourMapRangePreset("Thin", 0, 0.05) });
            settings.Save();

            var loaded = ShotcreteAcquisitonSettings.Load(path);
            Assert.Equal("es", loaded.UILanguage);
            Assert.Equal("Thin", loaded.ColourMapRangePresets.Single().Name);
        }

        [Fact]
        public void AControlFileIsReadIntoNamedPointsAndStoredAfterSurveyorConversion()
        {
            // Mixes comma, comma-plus-space and tab separators, with a blank line that must be
            // skipped, so three points are read.
            string path = Write("control.csv", "T1,100.5,200.25,3\n\nT2, 101, 201, 4\nT3\t102\t202\t5\n");
            Assert.True(TargetControlFileReader.TryRead(path, out var points, out string reason), reason);
            Assert.Equal(new[] { "T1", "T2", "T3" }, points.Select(p => p.Name));
            points[0].ConvertFromSurveyorCoordinates();
            // Surveyor conversion swaps the first two coordinates: the file's 100.5, 200.25 become
            // X 200.25 and Y 100.5, while Z stays 3.
            Assert.Equal((200.25, 100.5, 3.0), (points[0].X, points[0].Y, points[0].Z));

            var project = Create();
            // The project keeps the file name it is given and the points it is passed, already
            // converted, as the reloaded X of 200.25 shows.
            Assert.True(project.SetNewTargetControlFile("control.csv", points, out reason), reason);
            var loaded = Reload(project);
            Assert.Equal("control.csv", loaded.Settings.Project.TargetControlFileName);
            Assert.Equal(200.25, loaded.TargetControlPoints[0].X);
        }

        [Theory]
        [InlineData("T1,1,2,3\nT2,1,2\n", "Line 2")]
        [InlineData("T1,1,2,x\n", "Line 1")]
        [InlineData(null, "could not be read")]
        public void ABadControlFileGivesFalseAndAReason(string text, string expected)
        {
            string path = text == null ? Path.Combine(m_Dir, "missing.txt") : Write("bad.txt", text);
            Assert.False(TargetControlFileReader.TryRead(path, out var points, out string reason));
            // On failure the points output is null, not an empty list.
            Assert.Null(points);
            Assert.Contains(expected, reason);
        }

        [Fact]
        public void TheSystemOffsetMatrixIsStoredWithItsFileName()
        {
            var project = Create();
            // An identity rotation with a translation of 5, 6, 7, compared entry by entry after
            // reloading.
            var values = new double[,] { { 1, 0, 0, 5 }, { 0, 1, 0, 6 }, { 0, 0, 1, 7 }, { 0, 0, 0, 1 } };
            project.SetNewSystemOffsetMatrix(new RealMatrix(values), "offset.cal", 0);

            var loaded = Reload(project);
            Assert.Equal("offset.cal", loaded.Settings.Project.AlignProjectCalibrationMatrixName);
            Assert.Equal(values, loaded.GetSystemOffsetMatrix(0).ToArray());
            // Only slot 0 was set, so slot 1 has no matrix.
            Assert.Null(loaded.GetSystemOffsetMatrix(1));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnImportedScanIsStoredInTheProjectAndLoadsBackAfterReopening(bool isAlignData)
        {
            var project = Create();
            // Two comma-separated points whose fourth field reads back as intensity 40 and 50.
            string file = Write("wall.csv", "1,2,3,40,0,0,0\n4,5,6,50,0,0,0\n");
            project.IsLocked = true;
            Assert.False(project.ImportScan(file, isAlignData, out _, out string message));
            Assert.Contains("locked", message);
            project.IsLocked = false;
            // A file with a two-value line must be refused before the valid import is tried.
            Assert.False(project.ImportScan(Write("broken.xyz", "1 2"), isAlignData, out _, out message));

            Assert.True(project.ImportScan(file, isAlignData, out var scan, out message), message);

            project = Reload(project);
            var stored = (isAlignData ? project.AlignScans : project.RawData).Single();
            Assert.Equal("wall", stored.DisplayName);
            // Only an align import marks the project as georeferenced.
            Assert.Equal(isAlignData, project.WasEverAGeoreferencedProject);
            Assert.True(project.LoadScan(stored, out var points, out message), message);
            Assert.Equal(new[] { 40.0, 50.0 }, points.Select(p => p.Intensity));
        }

        [Fact]
        public void RemovingARawScanRemovesItsEntryAndFileButNotWhileLocked()
        {
            var project = Create();
            // The scan is added to the list directly and its file written at the path the project
            // assigns, so that removal has both an entry and a file to delete.
            var scan = new ShotcreteScan("Before", "before.xyz");
            project.RawData.Add(scan);
            project.Save();
            File.WriteAllText(project.GetFilePath(scan), "0 0 0");
            project = Reload(project);
            var stored = project.RawData.Single();
            int changes = 0;
            project.RawScanListChanged += (s, e) => changes++;

            project.IsLocked = true;
            Assert.False(project.RemoveRawData(stored, out string error));
            Assert.Contains("locked", error);
            project.IsLocked = false;

            Assert.True(project.RemoveRawData(stored, out error), error);
            Assert.False(File.Exists(project.GetFilePath(stored)));
            Assert.Empty(Reload(project).RawData);
            // The locked attempt raises no event, so the successful removal accounts for the
            // single change.
            Assert.Equal(1, changes);
        }

        [Fact]
        public void RemovingTheActiveAlignScanRemovesTheGeoreferencingButTheProjectStaysAnAlignProject()
        {
            var project = Create();
            var scan = new ShotcreteScan("Align", "align.xyz");
            project.AlignScans.Add(scan);
            // The active ID and the selection are both set, so the removal has to clear both.
            project.Settings.Project.ActiveAlignScanUniqueID = scan.UniqueID;
            project.SelectAlignScan(scan);
            Assert.Same(scan, project.GetSelectedAlignScan());

            Assert.True(project.RemoveAlignScan(scan, out string error), error);
            Assert.Null(project.GetSelectedAlignScan());
            var loaded = Reload(project);
            // Removing the active align scan resets the stored ID to Guid.Empty.
            Assert.Equal(Guid.Empty, loaded.Settings.Project.ActiveAlignScanUniqueID);
            // The georeferenced flag stays set even though no align scan is left.
            Assert.True(loaded.WasEverAGeoreferencedProject);
        }

        [Theory]
        [InlineData(null, "could not be found")]
        [InlineData("{ \"RawData\": [", "could not be read")]
        public void LoadingAMissingOrBrokenProjectFileGivesFalseWithAMessage(string text, string expected)
        {
            string path = text == null ? Path.Combine(m_Dir, "none.smp") : Write("broken.smp", text);
            Assert.False(ShotcreteProject.LoadProject(path, out var project, out string message));
            Assert.Null(project);
            Assert.Contains(expected, message);
        }

        [Fact]
        public void SavingAProjectWhoseFolderIsGoneThrowsAnIOException()
        {
            var project = Create();
            // The folder is deleted under a loaded project, so Save must throw an IOException
            // rather than return false.
            Directory.Delete(project.ProjectDirectory, true);
            Assert.ThrowsAny<IOException>(() => project.Save());
        }
    }
}
