/*
 * Stand-in for QuestPDF, which is not served here: the layout tree that the fluent calls build.
 * Each element measures itself at a width and splits at an available height into the part that
 * goes on this page and the rest for the next one; decorators (padding, background, border,
 * alignment, size, ShowEntire, text style) wrap one child. Drawing is done with PDFsharp.
 */
using System.Text;
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>A node of the layout tree.</summary>
internal abstract class Element
{
    /// <summary>Tolerance for comparing heights.</summary>
    internal const float Epsilon = 0.01f;

    /// <summary>Resolves text styles against the inherited default style before layout.</summary>
    internal virtual void Prepare(TextStyle inherited)
    {
    }

    /// <summary>Width the element needs when it may take up to <paramref name="width"/>.</summary>
    internal abstract float NaturalWidth(float width);

    /// <summary>Full height at <paramref name="width"/>.</summary>
    internal abstract float Height(float width);

    /// <summary>
    /// Splits at the available height: Head goes on this page (null when nothing fits), Remainder goes
    /// on (null when everything fits). With <paramref name="force"/> (a fresh page) something must
    /// be placed. By default an element does not break.
    /// </summary>
    internal virtual (Element? Head, Element? Remainder) Split(float width, float height, bool force) =>
        force || Height(width) <= height + Epsilon ? (this, null) : (null, this);

    /// <summary>Draws into the box at (x, y) of size w × h.</summary>
    internal abstract void Draw(XGraphics g, float x, float y, float w, float h);
}

/// <summary>Nothing: the child of a slot that was never filled.</summary>
internal sealed class Empty : Element
{
    internal static readonly Empty Instance = new();

    internal override float NaturalWidth(float width) => 0;

    internal override float Height(float width) => 0;

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
    }
}

/// <summary>A one-child container; on its own it is a plain slot (column item, cell, page part).</summary>
internal class Decorator : Element, IContainer
{
    internal Element Child = Empty.Instance;

    /// <summary>Space taken on each side (padding).</summary>
    protected virtual (float L, float T, float R, float B) Inset => default;

    private float Inner(float width) => Math.Max(0, width - Inset.L - Inset.R);

    internal override void Prepare(TextStyle inherited) => Child.Prepare(inherited);

    internal override float NaturalWidth(float width) => Child.NaturalWidth(Inner(width)) + Inset.L + Inset.R;

    internal override float Height(float width) => Child.Height(Inner(width)) + Inset.T + Inset.B;

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        var (head, rest) = Child.Split(Inner(width), height - Inset.T - Inset.B, force);
        return (With(head), With(rest));
    }

    /// <summary>A copy of this decorator around another child (a split part).</summary>
    protected Element? With(Element? child)
    {
        if (child is null) return null;
        if (ReferenceEquals(child, Child)) return this;
        var copy = (Decorator)MemberwiseClone();
        copy.Child = child;
        return copy;
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        DrawBehind(g, x, y, w, h);
        Child.Draw(g, x + Inset.L, y + Inset.T, Math.Max(0, w - Inset.L - Inset.R), Math.Max(0, h - Inset.T - Inset.B));
        DrawOver(g, x, y, w, h);
    }

    protected virtual void DrawBehind(XGraphics g, float x, float y, float w, float h)
    {
    }

    protected virtual void DrawOver(XGraphics g, float x, float y, float w, float h)
    {
    }
}

/// <summary>Empty space around the child; repeated on every page part.</summary>
internal sealed class Padding(float left, float top, float right, float bottom) : Decorator
{
    protected override (float L, float T, float R, float B) Inset => (left, top, right, bottom);
}

/// <summary>Fills the whole box behind the child.</summary>
internal sealed class Background(string color) : Decorator
{
    protected override void DrawBehind(XGraphics g, float x, float y, float w, float h)
    {
        if (Gfx.Brush(color) is { } brush) g.DrawRectangle(brush, x, y, w, h);
    }
}

/// <summary>Lines along the inside of the box edges; takes no layout space.</summary>
internal sealed class Border(float left, float top, float right, float bottom) : Decorator
{
    internal string Color = "#000000";

    protected override void DrawOver(XGraphics g, float x, float y, float w, float h)
    {
        if (Gfx.Brush(Color) is not { } brush) return;
        if (top > 0) g.DrawRectangle(brush, x, y, w, top);
        if (bottom > 0) g.DrawRectangle(brush, x, y + h - bottom, w, bottom);
        if (left > 0) g.DrawRectangle(brush, x, y, left, h);
        if (right > 0) g.DrawRectangle(brush, x + w - right, y, right, h);
    }
}

/// <summary>
/// Positions the child: a horizontal factor (0 left, 0.5 centre, 1 right) shrinks it to its
/// natural width; a vertical factor places it at its natural height. -1 leaves an axis alone.
/// </summary>
internal sealed class Align(float horizontal, float vertical) : Decorator
{
    private float ChildWidth(float width) => horizontal < 0 ? width : Math.Min(width, Child.NaturalWidth(width));

    internal override float Height(float width) => Child.Height(ChildWidth(width));

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        var (head, rest) = Child.Split(ChildWidth(width), height, force);
        return (With(head), With(rest));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var cw = ChildWidth(w);
        var ch = vertical < 0 ? h : Math.Min(h, Child.Height(cw));
        Child.Draw(g, x + (w - cw) * Math.Max(0, horizontal), y + (h - ch) * Math.Max(0, vertical), cw, ch);
    }
}

/// <summary>Fixes the width, clamped to the space there is.</summary>
internal sealed class FixedWidth(float width) : Decorator
{
    internal override float NaturalWidth(float available) => Math.Min(width, available);

    internal override float Height(float available) => Child.Height(Math.Min(width, available));

    internal override (Element? Head, Element? Remainder) Split(float available, float height, bool force)
    {
        var (head, rest) = Child.Split(Math.Min(width, available), height, force);
        return (With(head), With(rest));
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h) =>
        Child.Draw(g, x, y, Math.Min(width, w), h);
}

/// <summary>Fixes the height; the box does not break.</summary>
internal sealed class FixedHeight(float height) : Decorator
{
    internal override float Height(float width) => height;

    internal override (Element? Head, Element? Remainder) Split(float width, float available, bool force) =>
        force || height <= available + Epsilon ? (this, null) : (null, this);
}

/// <summary>Moves the child whole to the next page; splits it only when an empty page is too small.</summary>
internal sealed class ShowEntire : Decorator
{
    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        if (Child.Height(width) <= height + Epsilon) return (this, null);
        return force ? base.Split(width, height, true) : (null, this);
    }
}

/// <summary>Changes the default text style for everything inside.</summary>
internal sealed class StyleScope(Func<TextStyle, TextStyle> change) : Decorator
{
    internal override void Prepare(TextStyle inherited) => Child.Prepare(change(inherited));
}

/// <summary>A table cell slot with its column span.</summary>
internal sealed class TableCell : Decorator, ITableCellContainer
{
    internal int Span = 1;
}

/// <summary>
/// A text block: wraps between any two CJK characters, at spaces between Latin words, and at
/// \n. Closing punctuation stays with the character before it and opening brackets with the one
/// after. Splits between lines.
/// </summary>
internal sealed class TextElement(Func<string> source) : Element
{
    private const string Closing = "、。，．,.）」』】〕〉》!?！？ー…・：；:;%％";
    private const string Opening = "（「『【〔〈《";

    /// <summary>The style set on this text; unset values come from the default style.</summary>
    internal TextStyle Own = TextStyle.Default;

    private TextStyle style = TextStyle.Default;
    private List<(string Text, float Width)>? fixedLines;
    private readonly Dictionary<float, List<(string Text, float Width)>> cache = new();
    private string? cachedText;

    private float Size => style.Size ?? 12;

    private float Pitch => Size * (style.LineHeightFactor ?? 1.2f);

    private int Weight => style.Weight ?? TextStyle.NormalWeight;

    internal override void Prepare(TextStyle inherited) => style = Own.Over(inherited);

    private List<(string Text, float Width)> Lines(float width)
    {
        if (fixedLines is not null) return fixedLines;
        var text = source() ?? "";
        if (text != cachedText)
        {
            cache.Clear();
            cachedText = text;
        }

        if (!cache.TryGetValue(width, out var lines)) cache[width] = lines = Wrap(text, width);
        return lines;
    }

    private float Measure(string token) => (float)Gfx.Width(token, style.Family, Weight, Size);

    private List<(string Text, float Width)> Wrap(string text, float width)
    {
        var lines = new List<(string, float)>();
        foreach (var paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var line = new StringBuilder();
            float lineWidth = 0, trailingSpace = 0;
            var wrapped = false;

            void Flush()
            {
                lines.Add((line.ToString().TrimEnd(), lineWidth - trailingSpace));
                line.Clear();
                lineWidth = trailingSpace = 0;
                wrapped = true;
            }

            void Append(string token, float tokenWidth)
            {
                line.Append(token);
                lineWidth += tokenWidth;
                trailingSpace = token == " " ? trailingSpace + tokenWidth : 0;
            }

            foreach (var token in Tokens(paragraph))
            {
                if (token == " " && line.Length == 0 && wrapped) continue;
                var tokenWidth = Measure(token);
                if (lineWidth + tokenWidth <= width + Epsilon)
                {
                    Append(token, tokenWidth);
                    continue;
                }

                if (line.Length > 0) Flush();
                if (token == " ") continue;
                if (tokenWidth <= width + Epsilon)
                {
                    Append(token, tokenWidth);
                    continue;
                }

                // A token wider than the line (a long Latin word) is broken between characters.
                foreach (var ch in token)
                {
                    var charWidth = Measure(ch.ToString());
                    if (line.Length > 0 && lineWidth + charWidth > width + Epsilon) Flush();
                    Append(ch.ToString(), charWidth);
                }
            }

            lines.Add((line.ToString().TrimEnd(), lineWidth - trailingSpace));
        }

        return lines;
    }

    /// <summary>Unbreakable pieces: a Latin word, a space, or one other character with its punctuation.</summary>
    private static List<string> Tokens(string s)
    {
        var tokens = new List<string>();
        var prefix = "";
        for (var i = 0; i < s.Length;)
        {
            var j = i + 1;
            if (s[i] > ' ' && s[i] < 0x7F && !Opening.Contains(s[i]))
            {
                while (j < s.Length && s[j] > ' ' && s[j] < 0x7F) j++;
            }
            else if (char.IsHighSurrogate(s[i]) && j < s.Length)
            {
                j++;
            }

            var token = s[i] == '\t' ? " " : s[i..j];
            i = j;
            if (Closing.Contains(token[0]) && prefix.Length == 0 && tokens.Count > 0 && tokens[^1] != " ")
                tokens[^1] += token;
            else if (Opening.Contains(token[0]))
                prefix += token;
            else
            {
                tokens.Add(prefix + token);
                prefix = "";
            }
        }

        if (prefix.Length > 0) tokens.Add(prefix);
        return tokens;
    }

    internal override float NaturalWidth(float width)
    {
        var lines = Lines(width);
        return lines.Count == 0 ? 0 : Math.Min(width, lines.Max(l => l.Width));
    }

    internal override float Height(float width) => Lines(width).Count * Pitch;

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        var lines = Lines(width);
        var fit = (int)Math.Floor((height + Epsilon) / Pitch);
        if (fit >= lines.Count) return (this, null);
        if (fit <= 0)
        {
            if (!force) return (null, this);
            fit = 1;
        }

        return (Part(lines.GetRange(0, fit)), Part(lines.GetRange(fit, lines.Count - fit)));
    }

    private TextElement Part(List<(string, float)> lines) => new(source) { style = style, fixedLines = lines };

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var font = Gfx.Font(style.Family, Weight, Size);
        var brush = Gfx.Brush(style.Color ?? "#000000") ?? XBrushes.Black;
        var (ascent, emHeight) = Gfx.VerticalMetrics(font);
        var baseline = (Pitch - emHeight * Size) / 2 + ascent * Size;
        var lines = Lines(w);
        for (var i = 0; i < lines.Count; i++)
        {
            if (lines[i].Text.Length > 0)
                g.DrawString(lines[i].Text, font, brush, x, y + i * Pitch + baseline, XStringFormats.BaseLineLeft);
        }
    }
}

/// <summary>A horizontal rule across the width.</summary>
internal sealed class LineElement(float thickness) : Element
{
    internal string Color = "#000000";

    internal override float NaturalWidth(float width) => width;

    internal override float Height(float width) => thickness;

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        if (Gfx.Brush(Color) is { } brush) g.DrawRectangle(brush, x, y, w, thickness);
    }
}

/// <summary>Items stacked vertically; a page break may fall inside any item that can split.</summary>
internal sealed class ColumnElement : Element
{
    internal readonly List<Element> Items = new();

    internal override void Prepare(TextStyle inherited) => Items.ForEach(i => i.Prepare(inherited));

    internal override float NaturalWidth(float width) => Items.Count == 0 ? 0 : Items.Max(i => i.NaturalWidth(width));

    internal override float Height(float width) => Items.Sum(i => i.Height(width));

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        var head = new ColumnElement();
        float used = 0;
        for (var k = 0; k < Items.Count; k++)
        {
            var itemHeight = Items[k].Height(width);
            if (used + itemHeight <= height + Epsilon)
            {
                head.Items.Add(Items[k]);
                used += itemHeight;
                continue;
            }

            var (part, rest) = Items[k].Split(width, height - used, force && head.Items.Count == 0);
            if (part is not null) head.Items.Add(part);
            if (head.Items.Count == 0) return (null, this);
            var next = new ColumnElement();
            if (rest is not null) next.Items.Add(rest);
            next.Items.AddRange(Items.Skip(k + 1));
            return (head, next.Items.Count > 0 ? next : null);
        }

        return (this, null);
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        foreach (var item in Items)
        {
            var itemHeight = item.Height(w);
            item.Draw(g, x, y, w, itemHeight);
            y += itemHeight;
        }
    }
}

/// <summary>Items side by side, all as tall as the tallest; a row does not break.</summary>
internal sealed class RowElement : Element
{
    internal readonly List<(float Size, bool Constant, Decorator Slot)> Items = new();

    private float[] Widths(float width)
    {
        var constant = Items.Where(i => i.Constant).Sum(i => i.Size);
        var relative = Items.Where(i => !i.Constant).Sum(i => i.Size);
        var remaining = Math.Max(0, width - constant);
        return Items.Select(i => i.Constant ? i.Size : relative > 0 ? remaining * i.Size / relative : 0).ToArray();
    }

    internal override void Prepare(TextStyle inherited) => Items.ForEach(i => i.Slot.Prepare(inherited));

    internal override float NaturalWidth(float width) =>
        Items.Any(i => !i.Constant) ? width : Math.Min(width, Items.Sum(i => i.Size));

    internal override float Height(float width)
    {
        var widths = Widths(width);
        return Items.Count == 0 ? 0 : Items.Select((item, k) => item.Slot.Height(widths[k])).Max();
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var widths = Widths(w);
        for (var k = 0; k < Items.Count; k++)
        {
            Items[k].Slot.Draw(g, x, y, widths[k], h);
            x += widths[k];
        }
    }
}

/// <summary>
/// A table: cells flow into rows by column count and span, every cell of a row is stretched to
/// the row height, page breaks fall between rows and the header rows repeat on each page.
/// </summary>
internal sealed class TableElement : Element
{
    internal readonly List<(float Size, bool Constant)> Columns = new();
    internal readonly List<TableCell> HeaderCells = new();
    internal readonly List<TableCell> Cells = new();
    private List<List<TableCell>> headerRows = new();
    private List<List<TableCell>> rows = new();

    internal override void Prepare(TextStyle inherited)
    {
        HeaderCells.Concat(Cells).ToList().ForEach(c => c.Prepare(inherited));
        headerRows = ToRows(HeaderCells);
        rows = ToRows(Cells);
    }

    private List<List<TableCell>> ToRows(List<TableCell> cells)
    {
        var result = new List<List<TableCell>>();
        var filled = 0;
        foreach (var cell in cells)
        {
            if (filled == 0) result.Add(new List<TableCell>());
            result[^1].Add(cell);
            filled += Math.Max(1, cell.Span);
            if (filled >= Columns.Count) filled = 0;
        }

        return result;
    }

    private float[] ColumnWidths(float width)
    {
        var constant = Columns.Where(c => c.Constant).Sum(c => c.Size);
        var relative = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        var remaining = Math.Max(0, width - constant);
        return Columns.Select(c => c.Constant ? c.Size : relative > 0 ? remaining * c.Size / relative : 0).ToArray();
    }

    /// <summary>Each cell of the row with its x offset and width.</summary>
    private static IEnumerable<(TableCell Cell, float X, float Width)> Place(List<TableCell> row, float[] widths)
    {
        var column = 0;
        float x = 0;
        foreach (var cell in row)
        {
            var span = Math.Min(Math.Max(1, cell.Span), Math.Max(1, widths.Length - column));
            var width = widths.Skip(column).Take(span).Sum();
            yield return (cell, x, width);
            x += width;
            column += span;
        }
    }

    private static float RowHeight(List<TableCell> row, float[] widths) =>
        Place(row, widths).Select(p => p.Cell.Height(p.Width)).DefaultIfEmpty(0).Max();

    internal override float NaturalWidth(float width) => width;

    internal override float Height(float width)
    {
        var widths = ColumnWidths(width);
        return headerRows.Concat(rows).Sum(r => RowHeight(r, widths));
    }

    internal override (Element? Head, Element? Remainder) Split(float width, float height, bool force)
    {
        var widths = ColumnWidths(width);
        var used = headerRows.Sum(r => RowHeight(r, widths));
        var fit = 0;
        while (fit < rows.Count && used + RowHeight(rows[fit], widths) <= height + Epsilon)
        {
            used += RowHeight(rows[fit], widths);
            fit++;
        }

        if (fit == rows.Count) return (this, null);
        if (fit == 0)
        {
            if (!force) return (null, this);
            fit = 1;
        }

        return (Part(rows.GetRange(0, fit)), Part(rows.GetRange(fit, rows.Count - fit)));
    }

    private TableElement Part(List<List<TableCell>> part)
    {
        var table = new TableElement { headerRows = headerRows, rows = part };
        table.Columns.AddRange(Columns);
        return table;
    }

    internal override void Draw(XGraphics g, float x, float y, float w, float h)
    {
        var widths = ColumnWidths(w);
        foreach (var row in headerRows.Concat(rows))
        {
            var rowHeight = RowHeight(row, widths);
            foreach (var (cell, cellX, cellWidth) in Place(row, widths))
                cell.Draw(g, x + cellX, y, cellWidth, rowHeight);
            y += rowHeight;
        }
    }
}
