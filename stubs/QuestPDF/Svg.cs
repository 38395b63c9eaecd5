/*
 * Stand-in for QuestPDF, which is not served here: draws the SVG subset that the chart builder
 * emits (rect, line, circle, path with M/L, text with text-anchor) onto PDFsharp, scaled to the
 * width it is given and keeping the viewBox aspect ratio.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>An SVG picture; shrinks to the available height only when an empty page is too small.</summary>
internal sealed partial class SvgElement : Element
{
    private readonly XElement root;
    private readonly double viewX, viewY, viewWidth, viewHeight;
    private float? maxHeight;

    internal SvgElement(string content)
    {
        root = XElement.Parse(content);
        var box = ((string?)root.Attribute("viewBox") ?? "").Split([' ', ','], StringSplitOptions.RemoveEmptyEntries)
            .Select(Number).ToArray();
        (viewX, viewY, viewWidth, viewHeight) = box.Length == 4
            ? (box[0], box[1], box[2], box[3])
            : (0, 0, Number((string?)root.Attribute("width")), Number((string?)root.Attribute("height")));
        if (viewWidth <= 0 || viewHeight <= 0) (viewWidth, viewHeight) = (100, 100);
    }

    private static double Number(string? text) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;

    internal override float NaturalWidth(float width) => width;

    internal override float Height(float width) =>
        Math.Min((float)(width * viewHeight / viewWidth), maxHeight ?? float.MaxValue);

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        if (Height(width) <= height + Epsilon) return (this, null);
        if (!force) return (null, this);
        var scaled = (SvgElement)MemberwiseClone();
        scaled.maxHeight = Math.Max(1, height);
        return (scaled, null);
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var scale = Math.Min(w / viewWidth, h / viewHeight);
        var state = g.Save();
        g.TranslateTransform(x + (w - viewWidth * scale) / 2, y + (h - viewHeight * scale) / 2);
        g.ScaleTransform(scale);
        g.TranslateTransform(-viewX, -viewY);
        var family = (string?)root.Attribute("font-family");
        foreach (var e in root.Descendants()) DrawShape(g, e, family);
        g.Restore(state);
    }

    /// <summary>
    /// Only rect, line, circle, text and path elements are drawn, and paths only through their M
    /// and L commands. Curves, closepath, transforms, styles inherited from groups and CSS have no
    /// effect here, unlike QuestPDF, whose SVG support renders general SVG documents.
    /// </summary>
    private static void DrawShape(XGraphics g, XElement e, string? family)
    {
        double N(string name, double fallback = 0) =>
            e.Attribute(name) is { } a ? Number((string)a) : fallback;

        var fill = Gfx.Brush((string?)e.Attribute("fill") ?? "#000000");
        var pen = Gfx.Color((string?)e.Attribute("stroke")) is { } stroke ? new XPen(stroke, N("stroke-width", 1)) : null;
        switch (e.Name.LocalName)
        {
            case "rect" when pen is not null || fill is not null:
                g.DrawRectangle(pen, fill, N("x"), N("y"), N("width"), N("height"));
                break;
            case "line" when pen is not null:
                g.DrawLine(pen, N("x1"), N("y1"), N("x2"), N("y2"));
                break;
            case "circle" when pen is not null || fill is not null:
                var r = N("r");
                g.DrawEllipse(pen, fill, N("cx") - r, N("cy") - r, 2 * r, 2 * r);
                break;
            case "path":
                foreach (var points in PathPoints((string?)e.Attribute("d") ?? ""))
                {
                    if (fill is not null && points.Length > 2) g.DrawPolygon(pen, fill, points, XFillMode.Winding);
                    else if (pen is not null && points.Length > 1) g.DrawLines(pen, points);
                }

                break;
            case "text":
                var font = Gfx.Font((string?)e.Attribute("font-family") ?? family,
                    (string?)e.Attribute("font-weight") == "bold" ? TextStyle.BoldWeight : TextStyle.NormalWeight,
                    N("font-size", 16));
                var format = (string?)e.Attribute("text-anchor") switch
                {
                    "middle" => XStringFormats.BaseLineCenter,
                    "end" => XStringFormats.BaseLineRight,
                    _ => XStringFormats.BaseLineLeft,
                };
                g.DrawString(e.Value, font, fill ?? XBrushes.Black, N("x"), N("y"), format);
                break;
        }
    }

    /// <summary>The subpaths of a path made of M and L commands (absolute or relative).</summary>
    private static List<XPoint[]> PathPoints(string d)
    {
        var paths = new List<List<XPoint>>();
        var command = 'M';
        var current = new XPoint(0, 0);
        var tokens = PathToken().Matches(d).Select(m => m.Value).ToList();
        for (var i = 0; i < tokens.Count;)
        {
            if (char.IsLetter(tokens[i][0]))
            {
                command = tokens[i++][0];
                continue;
            }

            if (i + 1 >= tokens.Count) break;
            var point = new XPoint(Number(tokens[i]), Number(tokens[i + 1]));
            i += 2;
            if (char.IsLower(command)) point = new XPoint(current.X + point.X, current.Y + point.Y);
            if (char.ToUpperInvariant(command) == 'M' || paths.Count == 0) paths.Add(new List<XPoint>());
            paths[^1].Add(current = point);
            // Pairs after a moveto are linetos.
            command = char.IsLower(command) ? 'l' : 'L';
        }

        return paths.Select(p => p.ToArray()).ToList();
    }

    [GeneratedRegex(@"[MLml]|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?")]
    private static partial Regex PathToken();
}
