using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using MathsLib;
using Microsoft.FSharp.Collections;
using PdfSharp.Pdf;
using PointsLib;
using PointsLib.Expressions;
using PointsLib.Monitoring;
using PointsLib.Rendering;
using PointsLib.Triangulations;
using Shotcrete.Settings;
using UtilitiesLib.Extensions;
using UtilitiesLib.Logs;

namespace Shotcrete.Reports.ShotcreteReport
{
    /// <summary>
    /// The thickness figures of a change map (metres; the volume in cubic metres).
    /// </summary>
    public sealed class ThicknessStatistics
    {
        public int PointCount { get; init; }
        public double RequiredThickness { get; init; }
        public double Mean { get; init; }
        public double Minimum { get; init; }
        public double Maximum { get; init; }

        /// <summary>
        /// The share of the points, in percent, at or above the required thickness.
        /// </summary>
        public double PercentageAboveRequired { get; init; }

        /// <summary>
        /// The shotcrete volume, or null when it was not asked for or the points could not be
        /// triangulated.
        /// </summary>
        public double? Volume { get; set; }
    }

    /// <summary>
    /// Writes the shotcrete report of a change map as a PDF: a summary page (site, location, logo,
    /// thickness statistics, volume), a plan of the change map coloured by the colour map, and for
    /// georeferenced projects the Align page.
    /// </summary>
    public sealed partial class ShotcreteReportWriter
    {
        private const string s_LogSource = "ShotcreteReportWriter";
        private const string s_FontName = "Arial";
        private const int s_LabelGridSize = 6;
        private const double s_Margin = 40;

        private static XFont TitleFont => Font(18, true);
        private static XFont HeadingFont => Font(12, true);
        private static XFont TextFont => Font(10, false);
        private static XFont LabelFont => Font(7, false);

        public string MineSite { get; set; }
        public string Location { get; set; }

        /// <summary>
        /// The image file drawn as the logo; none is drawn when empty.
        /// </summary>
        public string LogoPath { get; set; }

        public ReportTypes ReportType { get; set; } = ReportTypes.WithLabels;
        public DownSamplingOptions DownsampleOption { get; set; } = DownSamplingOptions.Medium;
        public bool IsCalculateVolume { get; set; }
        public bool IncludeAlignPage { get; set; }

        /// <summary>
        /// The thickness, in metres, the statistics count the points at or above.
        /// </summary>
        public double RequiredThickness { get; set; }

        /// <summary>
        /// The figures of the report written last.
        /// </summary>
        public ThicknessStatistics Statistics { get; private set; }

        /// <summary>
        /// Where a report is saved without asking: the Reports folder of the project directory,
        /// named after the change map and the time.
        /// </summary>
        public static string AutomaticReportPath(ShotcreteProject project, string changeMapName) =>
            Path.Combine(project.ProjectDirectory, "Reports", $"{changeMapName.RemoveInvalidFileNameCharacters()} {DateTime.Now:yyyy-MM-dd HHmmss}.pdf");

        /// <summary>
        /// Writes the report of the change map's points to path; progress receives each step.
        /// False with the reason in message when there are no points or the file can't be written.
        /// </summary>
        public bool Write(string path, ShotcreteProject project, string changeMapName, IReadOnlyCollection<IDisplacedPoint> points, ColourMap colourMap, Action<string> progress, out string message)
        {
            if (points.Count == 0)
            {
                message = $"The change map {changeMapName} holds no points.";
                return false;
            }

            progress("Computing the thickness statistics...");
            Statistics = ComputeStatistics(points, RequiredThickness);
            var plane = OnBestFitPlane(points);
            if (IsCalculateVolume)
            {
                progress("Calculating the shotcrete volume...");
                Statistics.Volume = ShotcreteVolume(points, plane);
            }

            XImage logo = null;
            try
            {
                if (!string.IsNullOrEmpty(LogoPath))
                {
                    logo = XImage.FromFile(LogoPath);
                }
                ReportFontResolver.Install();
                using var document = new PdfDocument();
                document.Info.Title = $"Shotcrete Report - {changeMapName}";
                document.Info.Subject = $"{MineSite} - {Location}";

                progress("Writing the summary page...");
                DrawSummaryPage(document.AddPage(), project, changeMapName, logo);
                progress("Drawing the change map...");
                DrawPlanPage(document.AddPage(), points, plane, colourMap);
                if (IncludeAlignPage)
                {
                    progress("Writing the Align page...");
                    DrawAlignPage(document.AddPage(), project);
                }

                progress("Saving the report...");
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                document.Save(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is InvalidOperationException)
            {
                message = $"The report could not be written: {e.Message}";
                return false;
            }
            finally
            {
                logo?.Dispose();
            }

            Logger.Log($"Report of {changeMapName} written to {path}.", s_LogSource);
            message = $"The report was saved to {path}.";
            return true;
        }

        /// <summary>
        /// Mean, extremes and the share at or above the required thickness.
        /// </summary>
        private static ThicknessStatistics ComputeStatistics(IReadOnlyCollection<IDisplacedPoint> points, double requiredThickness)
        {
            double[] thickness = points.Select(p => p.GetThickness()).ToArray();
            return new ThicknessStatistics
            {
                PointCount = thickness.Length,
                RequiredThickness = requiredThickness,
                Mean = thickness.Average(),
                Minimum = thickness.Min(),
                Maximum = thickness.Max(),
                PercentageAboveRequired = 100.0 * thickness.Count(t => t >= requiredThickness) / thickness.Length
            };
        }

        /// <summary>
        /// Each point's coordinates on the best-fit plane of the points (a wall or roof as well as a floor).
        /// </summary>
        private static Func<IDisplacedPoint, (double, double)> OnBestFitPlane(IReadOnlyCollection<IDisplacedPoint> points)
        {
            var centre = new Vector3d(points.Average(p => p.X), points.Average(p => p.Y), points.Average(p => p.Z));
            RealMatrix axes = RealMatrix.FromColumnVectors(points.Select(p => (p.AsVector3d() - centre).Elements.ToArray())).GetSingularValueDecomposition().LeftSingularVectors;
            var u = new Vector3d(axes[0, 0], axes[1, 0], axes[2, 0]);
            var v = new Vector3d(axes[0, 1], axes[1, 1], axes[2, 1]);
            return p => (u.Dot(p.AsVector3d() - centre), v.Dot(p.AsVector3d() - centre));
        }

        /// <summary>
        /// The shotcrete volume over the Delaunay triangulation of the points laid out on their
        /// best-fit plane: each triangle's area, between its corners' positions on the reference
        /// surface (each point plus its displacement, which leads to that surface), times the mean
        /// thickness of its corners (points sharing a position on the plane count with their mean).
        /// Null when the points can't be triangulated.
        /// </summary>
        private static double? ShotcreteVolume(IReadOnlyCollection<IDisplacedPoint> points, Func<IDisplacedPoint, (double, double)> plane)
        {
            var onPlane = points.GroupBy(plane)
                                .ToDictionary(g => g.Key, g => (Position: Vector3d.DivideByInt(g.Aggregate(Vector3d.Zero, (sum, p) => sum + p.AsVector3d() + p.Displacement), g.Count()), Thickness: g.Average(p => p.GetThickness())));
            if (onPlane.Count < 3)
            {
                return null;
            }
            var triangulation = Triangulation2D.triangulate(onPlane.Keys.Select(k => Point2D.Create(k.Item1, k.Item2)));
            if (triangulation is not PassFail<IEnumerable<I2DTriangle>, FSharpList<TwoDEdge>>.Pass triangles)
            {
                return null;
            }
            (Vector3d Position, double Thickness) Corner(I2DCoordinate corner) => onPlane[(corner.X, corner.Y)];
            return triangles.Item.Sum(t =>
            {
                var (a, b, c) = (Corner(t.Vertex1), Corner(t.Vertex2), Corner(t.Vertex3));
                return (b.Position - a.Position).Cross(c.Position - a.Position).Magnitude / 2 * (a.Thickness + b.Thickness + c.Thickness) / 3;
            });
        }

        private void DrawSummaryPage(PdfPage page, ShotcreteProject project, string changeMapName, XImage logo)
        {
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            if (logo != null)
            {
                double scale = Math.Min(150 / logo.PointWidth, 75 / logo.PointHeight);
                gfx.DrawImage(logo, page.Width.Point - s_Margin - logo.PointWidth * scale, s_Margin, logo.PointWidth * scale, logo.PointHeight * scale);
            }
            gfx.DrawString("Shotcrete Report", TitleFont, XBrushes.Black, s_Margin, s_Margin + 20);

            double y = s_Margin + 130;
            var rows = new List<(string, string)>
            {
                ("Site", MineSite), ("Location", Location), ("Project", project.Name), ("Change map", changeMapName),
                ("Date", DateTime.Now.ToString("g", CultureInfo.CurrentCulture)), ("Report type", ReportType.TranslatedDescription()),
            };
            y = DrawTable(gfx, "Report", rows, y);

            ThicknessStatistics s = Statistics;
            rows = new List<(string, string)>
            {
                ("Points", s.PointCount.ToString(CultureInfo.CurrentCulture)), ("Required thickness (mm)", Millimetres(s.RequiredThickness)),
                ("Mean thickness (mm)", Millimetres(s.Mean)), ("Minimum thickness (mm)", Millimetres(s.Minimum)),
                ("Maximum thickness (mm)", Millimetres(s.Maximum)), ("At or above required thickness (%)", s.PercentageAboveRequired.ToString("F1", CultureInfo.CurrentCulture)),
            };
            if (IsCalculateVolume)
            {
                rows.Add(("Shotcrete volume (m³)", s.Volume?.ToString("F3", CultureInfo.CurrentCulture) ?? "not available: the change map could not be triangulated"));
            }
            DrawTable(gfx, "Thickness", rows, y + 20);
        }

        /// <summary>
        /// A heading and rows of label and value; returns the height reached.
        /// </summary>
        private static double DrawTable(XGraphics gfx, string heading, IEnumerable<(string Label, string Value)> rows, double y)
        {
            gfx.DrawString(heading, HeadingFont, XBrushes.Black, s_Margin, y);
            foreach (var (label, value) in rows)
            {
                y += 18;
                gfx.DrawString(label, TextFont, XBrushes.Black, s_Margin, y);
                gfx.DrawString(value ?? string.Empty, TextFont, XBrushes.Black, s_Margin + 220, y);
            }
            return y;
        }

        /// <summary>
        /// The change map on its best-fit plane, each kept point a square in its thickness colour, with
        /// the mean thickness of each cell of a grid written on it for reports with labels, and
        /// the colour scale below.
        /// </summary>
        private void DrawPlanPage(PdfPage page, IReadOnlyCollection<IDisplacedPoint> changeMap, Func<IDisplacedPoint, (double, double)> plane, ColourMap colourMap)
        {
            var points = changeMap.Select(p => { var (x, y) = plane(p); return (X: x, Y: y, Thickness: p.GetThickness()); }).ToList();
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            gfx.DrawString("Change map (plan)", HeadingFont, XBrushes.Black, s_Margin, s_Margin + 12);

            var area = new XRect(s_Margin, s_Margin + 30, page.Width.Point - 2 * s_Margin, page.Height.Point - 2 * s_Margin - 110);
            double minX = points.Min(p => p.X), minY = points.Min(p => p.Y);
            double spanX = Math.Max(points.Max(p => p.X) - minX, 1e-9), spanY = Math.Max(points.Max(p => p.Y) - minY, 1e-9);
            double scale = Math.Min(area.Width / spanX, area.Height / spanY);
            double left = area.Left + (area.Width - spanX * scale) / 2, bottom = area.Bottom - (area.Height - spanY * scale) / 2;
            XPoint ToPage(double x, double y) => new XPoint(left + (x - minX) * scale, bottom - (y - minY) * scale);

            int stride = (int)Math.Ceiling(points.Count / (double)MaximumPointsDrawn(DownsampleOption));
            var drawn = points.Where((p, i) => i % stride == 0).ToList();
            double dot = Math.Clamp(Math.Sqrt(spanX * spanY / drawn.Count) * scale, 0.5, 6);
            foreach (var colour in drawn.GroupBy(p => colourMap.GetColour(p.Thickness).ToArgb()))
            {
                var brush = new XSolidBrush(XColor.FromArgb(colour.Key));
                foreach (var point in colour)
                {
                    XPoint at = ToPage(point.X, point.Y);
                    gfx.DrawRectangle(brush, at.X - dot / 2, at.Y - dot / 2, dot, dot);
                }
            }

            if (ReportType == ReportTypes.WithLabels)
            {
                var cells = points.GroupBy(p => (Math.Min((int)((p.X - minX) / spanX * s_LabelGridSize), s_LabelGridSize - 1),
                                                 Math.Min((int)((p.Y - minY) / spanY * s_LabelGridSize), s_LabelGridSize - 1)));
                foreach (var cell in cells)
                {
                    XPoint at = ToPage(cell.Average(p => p.X), cell.Average(p => p.Y));
                    gfx.DrawString(Millimetres(cell.Average(p => p.Thickness)), LabelFont, XBrushes.Black, at, XStringFormats.Center);
                }
            }

            gfx.DrawString($"{spanX:F2} x {spanY:F2} m on the best-fit plane; {drawn.Count} of {points.Count} points drawn",
                           LabelFont, XBrushes.Black, s_Margin, area.Bottom + 14);
            DrawLegend(gfx, colourMap, new XRect(s_Margin, area.Bottom + 40, area.Width, 14));
        }

        /// <summary>
        /// The colour scale from the map's minimum to its maximum, marked at both ends and at its
        /// midpoint.
        /// </summary>
        private static void DrawLegend(XGraphics gfx, ColourMap colourMap, XRect bar)
        {
            const int steps = 100;
            for (int i = 0; i < steps; i++)
            {
                double value = colourMap.Minimum + (colourMap.Maximum - colourMap.Minimum) * (i + 0.5) / steps;
                gfx.DrawRectangle(new XSolidBrush(XColor.FromArgb(colourMap.GetColour(value).ToArgb())), bar.Left + bar.Width * i / steps, bar.Top, bar.Width / steps + 0.5, bar.Height);
            }
            gfx.DrawString("Thickness (mm)", TextFont, XBrushes.Black, bar.Left, bar.Top - 6);
            gfx.DrawString(Millimetres(colourMap.Minimum), TextFont, XBrushes.Black, new XPoint(bar.Left, bar.Bottom + 12), XStringFormats.BaseLineLeft);
            gfx.DrawString(Millimetres(colourMap.Midpoint), TextFont, XBrushes.Black, new XPoint(bar.Center.X, bar.Bottom + 12), XStringFormats.BaseLineCenter);
            gfx.DrawString(Millimetres(colourMap.Maximum), TextFont, XBrushes.Black, new XPoint(bar.Right, bar.Bottom + 12), XStringFormats.BaseLineRight);
        }

        /// <summary>
        /// The project's latest georeferencing: each target's residual, the MRSE and the matrix,
        /// and the reason when the latest attempt failed.
        /// </summary>
        private static void DrawAlignPage(PdfPage page, ShotcreteProject project)
        {
            using XGraphics gfx = XGraphics.FromPdfPage(page);
            gfx.DrawString("Align", TitleFont, XBrushes.Black, s_Margin, s_Margin + 20);
            double y = s_Margin + 50;
            if (!project.GeoreferencingWasSuccessful && !string.IsNullOrEmpty(project.Settings.Project.AlignFailureReason))
            {
                gfx.DrawString($"The latest georeferencing failed: {project.Settings.Project.AlignFailureReason}", TextFont, XBrushes.Black, s_Margin, y);
                y += 24;
            }
            AlignResult result = project.LatestAlignResult;
            if (result == null)
            {
                gfx.DrawString("The project has no georeferencing result.", TextFont, XBrushes.Black, s_Margin, y);
                return;
            }

            y = DrawTable(gfx, "Target residuals (mm)", result.Targets.Select(t => (t.Name, t.Residual.ToString("F1", CultureInfo.CurrentCulture))), y);
            y = DrawTable(gfx, "MRSE (mm)", new[] { ("MRSE", result.Mrse.ToString("F1", CultureInfo.CurrentCulture)) }, y + 30);
            DrawTable(gfx, "Georeferencing matrix", result.Matrix.Select((row, i) => ($"Row {i + 1}", string.Join("   ", row.Select(v => v.ToString("F6", CultureInfo.CurrentCulture))))), y + 30);
        }

        /// <summary>
        /// How many points the plan draws at most: the higher the option, the more points are left out.
        /// </summary>
        private static int MaximumPointsDrawn(DownSamplingOptions option) => option switch
        {
            DownSamplingOptions.Low => 50000,
            DownSamplingOptions.High => 5000,
            _ => 20000
        };

        private static string Millimetres(double metres) => (metres * 1000).ToString("F1", CultureInfo.CurrentCulture);

        private static XFont Font(double size, bool bold) => new XFont(s_FontName, size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
    }
}
