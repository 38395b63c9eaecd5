/*
 * Stand-in for QuestPDF, which is not served here: fonts, text measurement, colours and the page
 * numbers of the page being drawn, shared by the layout elements. Fonts come from whatever
 * PDFsharp font resolver the program registered; a semi-bold face is asked for as the family
 * name followed by " SemiBold".
 */
using System.Collections.Concurrent;
using System.Globalization;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>Font, measurement and colour helpers for the layout elements.</summary>
internal static class Gfx
{
    /// <summary>Family used when no DefaultTextStyle names one.</summary>
    internal const string DefaultFamily = "sans-serif";

    /// <summary>Measurement context per thread: XGraphics is not shared between threads.</summary>
    [ThreadStatic] private static XGraphics? measureContext;

    [ThreadStatic] private static Dictionary<(string, int, double), XFont>? fonts;

    /// <summary>Advance widths at 1pt, by family, weight and token.</summary>
    private static readonly ConcurrentDictionary<(string, int, string), double> Widths = new();

    /// <summary>Number of the page being drawn (1-based), read by page-number text.</summary>
    [ThreadStatic] internal static int PageNumber;

    /// <summary>Number of pages of the document being drawn.</summary>
    [ThreadStatic] internal static int TotalPages;

    /// <summary>The PDFsharp font for a family, weight (400/600/700) and size.</summary>
    internal static XFont Font(string? family, int weight, double size)
    {
        fonts ??= new();
        var key = (family ?? DefaultFamily, weight, size);
        if (!fonts.TryGetValue(key, out var font))
        {
            // Semi-bold has no XFontStyleEx of its own, so the resolver gets it by family name.
            var name = weight == TextStyle.SemiBoldWeight ? key.Item1 + " SemiBold" : key.Item1;
            font = new XFont(name, size, weight >= TextStyle.BoldWeight ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            fonts[key] = font;
        }

        return font;
    }

    /// <summary>Width of <paramref name="text"/> in points at <paramref name="size"/>.</summary>
    internal static double Width(string text, string? family, int weight, double size)
    {
        var perPoint = Widths.GetOrAdd((family ?? DefaultFamily, weight, text), key =>
        {
            measureContext ??= XGraphics.CreateMeasureContext(new XSize(1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
            return measureContext.MeasureString(key.Item3, Font(key.Item1, key.Item2, 100)).Width / 100;
        });
        return perPoint * size;
    }

    /// <summary>Distance from the top of the em box to the baseline, and the em box height, at 1pt.</summary>
    internal static (double Ascent, double Height) VerticalMetrics(XFont font)
    {
        var m = font.Metrics;
        var ascent = (double)m.Ascent / m.UnitsPerEm;
        return (ascent, ascent + (double)m.Descent / m.UnitsPerEm);
    }

    /// <summary>Parses #RGB, #RRGGBB, #AARRGGBB, white and black; null or "none" gives null.</summary>
    internal static XColor? Color(string? text)
    {
        var t = text?.Trim() ?? "none";
        if (t.Equals("none", StringComparison.OrdinalIgnoreCase) || t.Length == 0) return null;
        if (t.Equals("white", StringComparison.OrdinalIgnoreCase)) return XColors.White;
        var hex = t.TrimStart('#');
        if (hex.Length == 3) hex = string.Concat(hex.Select(c => $"{c}{c}"));
        if (hex.Length == 6) hex = "FF" + hex;
        if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
            return XColors.Black;
        return XColor.FromArgb((int)(v >> 24), (int)((v >> 16) & 255), (int)((v >> 8) & 255), (int)(v & 255));
    }

    /// <summary>A solid brush for a colour string, or null for none.</summary>
    internal static XBrush? Brush(string? text) => Color(text) is { } c ? new XSolidBrush(c) : null;
}
