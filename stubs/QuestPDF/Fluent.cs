/*
 * Stand-in for QuestPDF, which is not served here: the QuestPDF.Fluent calls the Pdf part makes on
 * containers, columns, rows, tables and text. Each call puts an element of the layout tree
 * (Elements.cs) into the container it is called on; decorator calls return the slot inside the
 * new element, so the order of the chain is the order of nesting.
 */
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

/// <summary>The container calls.</summary>
public static class ElementExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element
    {
        ((Decorator)container).Child = element;
        return element;
    }

    /// <summary>Padding on all four sides.</summary>
    public static IContainer Padding(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Padding(value, value, value, value));

    /// <summary>Padding above.</summary>
    public static IContainer PaddingTop(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Padding(0, value, 0, 0));

    /// <summary>Padding below.</summary>
    public static IContainer PaddingBottom(this IContainer container, float value) =>
        Put(container, new Padding(0, 0, 0, value));

    /// <summary>Padding on the left.</summary>
    public static IContainer PaddingLeft(this IContainer container, float value) =>
        Put(container, new Padding(value, 0, 0, 0));

    /// <summary>Fills the box with a colour (#RRGGBB).</summary>
    public static IContainer Background(this IContainer container, string color) =>
        Put(container, new Background(color));

    /// <summary>A border on all four sides; BorderColor right after it sets its colour.</summary>
    public static IContainer Border(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new Border(value, value, value, value));

    /// <summary>A border along the bottom edge.</summary>
    public static IContainer BorderBottom(this IContainer container, float value) =>
        Put(container, new Border(0, 0, 0, value));

    /// <summary>Colour of the border this is called right after.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        if (container is Border border) border.Color = color;
        return container;
    }

    /// <summary>Centres the content horizontally at its natural width.</summary>
    public static IContainer AlignCenter(this IContainer container) => Put(container, new Align(0.5f, -1));

    /// <summary>Puts the content at the right at its natural width.</summary>
    public static IContainer AlignRight(this IContainer container) => Put(container, new Align(1, -1));

    /// <summary>Centres the content vertically at its natural height.</summary>
    public static IContainer AlignMiddle(this IContainer container) => Put(container, new Align(-1, 0.5f));

    /// <summary>Fixed width, clamped to the space available.</summary>
    public static IContainer Width(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new FixedWidth(value));

    /// <summary>Fixed height.</summary>
    public static IContainer Height(this IContainer container, float value, Unit unit = Unit.Point) =>
        Put(container, new FixedHeight(value));

    /// <summary>Keeps the content on one page, moving it to the next when it does not fit.</summary>
    public static IContainer ShowEntire(this IContainer container) => Put(container, new ShowEntire());

    /// <summary>Changes the default text style inside.</summary>
    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> change) =>
        Put(container, new StyleScope(change));

    /// <summary>Hands the container to a helper.</summary>
    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    /// <summary>A vertical stack of items.</summary>
    public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
        handler(new ColumnDescriptor(Put(container, new ColumnElement())));

    /// <summary>Items side by side.</summary>
    public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
        handler(new RowDescriptor(Put(container, new RowElement())));

    /// <summary>A table.</summary>
    public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
        handler(new TableDescriptor(Put(container, new TableElement())));

    /// <summary>A text block; \n breaks the line. Null prints nothing.</summary>
    public static TextBlockDescriptor Text(this IContainer container, string? text)
    {
        var value = text ?? "";
        return new TextBlockDescriptor(Put(container, new TextElement(() => value)));
    }

    /// <summary>Text made of spans and page numbers, in the container's default text style.</summary>
    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Put(container, new TextElement(() => string.Concat(descriptor.Parts.Select(p => p()))));
    }

    /// <summary>An SVG picture filling the width.</summary>
    public static void Svg(this IContainer container, string svg) => Put(container, new SvgElement(svg));

    /// <summary>A horizontal rule of the given thickness.</summary>
    public static LineDescriptor LineHorizontal(this IContainer container, float thickness, Unit unit = Unit.Point) =>
        new(Put(container, new LineElement(thickness)));

    /// <summary>How many columns the cell spans.</summary>
    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).Span = (int)columns;
        return cell;
    }
}

/// <summary>Items of a column.</summary>
public sealed class ColumnDescriptor
{
    private readonly ColumnElement column;

    internal ColumnDescriptor(ColumnElement column) => this.column = column;

    /// <summary>Adds an item below the previous ones.</summary>
    public IContainer Item()
    {
        var slot = new Decorator();
        column.Items.Add(slot);
        return slot;
    }
}

/// <summary>Items of a row.</summary>
public sealed class RowDescriptor
{
    private readonly RowElement row;

    internal RowDescriptor(RowElement row) => this.row = row;

    private IContainer Add(float size, bool constant)
    {
        var slot = new Decorator();
        row.Items.Add((size, constant, slot));
        return slot;
    }

    /// <summary>An item sharing the width left by the constant items equally with the other relative items.</summary>
    public IContainer RelativeItem() => Add(1, false);

    /// <summary>An item of fixed width.</summary>
    public IContainer ConstantItem(float size) => Add(size, true);
}

/// <summary>Columns, header and cells of a table.</summary>
public sealed class TableDescriptor
{
    private readonly TableElement table;

    internal TableDescriptor(TableElement table) => this.table = table;

    /// <summary>Defines the columns.</summary>
    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
        handler(new TableColumnsDefinitionDescriptor(table));

    /// <summary>Header cells, repeated at the top of every page the table spans.</summary>
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(table.HeaderCells));

    /// <summary>The next body cell, in row order.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        table.Cells.Add(cell);
        return cell;
    }
}

/// <summary>Column widths of a table.</summary>
public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement table;

    internal TableColumnsDefinitionDescriptor(TableElement table) => this.table = table;

    /// <summary>A column of fixed width.</summary>
    public void ConstantColumn(float width, Unit unit = Unit.Point) => table.Columns.Add((width, true));

    /// <summary>A column sharing the width left by the constant columns, by weight.</summary>
    public void RelativeColumn(float size = 1) => table.Columns.Add((size, false));
}

/// <summary>Cells of a table header.</summary>
public sealed class TableCellDescriptor
{
    private readonly List<TableCell> cells;

    internal TableCellDescriptor(List<TableCell> cells) => this.cells = cells;

    /// <summary>The next header cell.</summary>
    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        cells.Add(cell);
        return cell;
    }
}

/// <summary>Style of a text block; each call changes this block and returns it.</summary>
public sealed class TextBlockDescriptor
{
    private readonly TextElement text;

    internal TextBlockDescriptor(TextElement text) => this.text = text;

    private TextBlockDescriptor Set(Func<TextStyle, TextStyle> change)
    {
        text.Own = change(text.Own);
        return this;
    }

    /// <summary>Font size in points.</summary>
    public TextBlockDescriptor FontSize(float size) => Set(s => s.FontSize(size));

    /// <summary>Text colour (#RRGGBB).</summary>
    public TextBlockDescriptor FontColor(string color) => Set(s => s.FontColor(color));

    /// <summary>Semi-bold weight.</summary>
    public TextBlockDescriptor SemiBold() => Set(s => s.SemiBold());

    /// <summary>Bold weight.</summary>
    public TextBlockDescriptor Bold() => Set(s => s.Bold());

    /// <summary>Line pitch as a multiple of the font size.</summary>
    public TextBlockDescriptor LineHeight(float? factor) => Set(s => s.LineHeight(factor));
}

/// <summary>Parts of a text that shows page numbers.</summary>
public sealed class TextDescriptor
{
    internal readonly List<Func<string>> Parts = new();

    /// <summary>Plain text.</summary>
    public void Span(string? text) => Parts.Add(() => text ?? "");

    /// <summary>The number of the page it is drawn on.</summary>
    public void CurrentPageNumber() => Parts.Add(() => Gfx.PageNumber.ToString());

    /// <summary>The number of pages in the document.</summary>
    public void TotalPages() => Parts.Add(() => Gfx.TotalPages.ToString());
}

/// <summary>Style of a horizontal rule.</summary>
public sealed class LineDescriptor
{
    private readonly LineElement line;

    internal LineDescriptor(LineElement line) => this.line = line;

    /// <summary>Colour of the rule (#RRGGBB).</summary>
    public LineDescriptor LineColor(string color)
    {
        line.Color = color;
        return this;
    }
}
