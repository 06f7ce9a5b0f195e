using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Shotcrete.Reports.ShotcreteReport
{
    /// <summary>
    /// Fonts for the report. Under Windows PDFsharp takes the Windows fonts itself; elsewhere
    /// every family is drawn with DejaVu Sans from the system fonts (Debian: fonts-dejavu-core).
    /// </summary>
    internal sealed class ReportFontResolver : IFontResolver
    {
        private static readonly string[] s_FontDirectories =
        {
            "/usr/share/fonts/truetype/dejavu", "/usr/share/fonts/dejavu", "/usr/share/fonts/TTF", "/usr/local/share/fonts"
        };

        private static bool s_IsSet;

        /// <summary>
        /// Installs the resolver once, before the first font is used.
        /// </summary>
        internal static void Install()
        {
            lock (s_FontDirectories)
            {
                if (!s_IsSet)
                {
                    GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                    GlobalFontSettings.FallbackFontResolver = new ReportFontResolver();
                    s_IsSet = true;
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo(bold ? "DejaVuSans-Bold" : "DejaVuSans", false, italic);

        public byte[] GetFont(string faceName)
        {
            string path = s_FontDirectories.Select(d => Path.Combine(d, faceName + ".ttf")).FirstOrDefault(File.Exists);
            return path == null ? throw new FileNotFoundException($"The font {faceName}.ttf was not found; install fonts-dejavu-core.") : File.ReadAllBytes(path);
        }
    }
}
