/*
 * Stand-in for QuestPDF, which is not served here: the QuestPDF.Infrastructure types the Pdf part
 * names (containers, text style, unit, image settings). Layout and drawing live in Elements.cs
 * and Document.cs, over PDFsharp.
 */
namespace QuestPDF.Infrastructure;

/// <summary>A slot that takes exactly one child through the fluent extension methods.</summary>
public interface IContainer
{
}

/// <summary>The document being composed; pages are added with <c>Page(...)</c>.</summary>
public interface IDocumentContainer
{
}

/// <summary>A table cell slot; <c>ColumnSpan</c> applies to it.</summary>
public interface ITableCellContainer : IContainer
{
}

/// <summary>Length unit of the sizing overloads. Only points are used.</summary>
public enum Unit
{
    /// <summary>1/72 inch.</summary>
    Point,
}

/// <summary>Raster format of <c>GenerateImages</c>. Only PNG is used.</summary>
public enum ImageFormat
{
    /// <summary>PNG (lossless).</summary>
    Png,
}

/// <summary>Encoder quality of <c>GenerateImages</c> (ignored for PNG). Only High is used.</summary>
public enum ImageCompressionQuality
{
    /// <summary>Quality 80.</summary>
    High,
}

/// <summary>Settings for rendering the pages to images.</summary>
public sealed class ImageGenerationSettings
{
    /// <summary>Resolution in dots per inch.</summary>
    public int RasterDpi { get; set; } = 288;

    /// <summary>Image format of every page.</summary>
    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;

    /// <summary>Encoder quality for lossy formats.</summary>
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
}

/// <summary>
/// Text style. Unset values are inherited from the enclosing DefaultTextStyle; each method returns
/// a new style.
/// </summary>
public sealed record TextStyle
{
    internal string? Family { get; init; }
    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal float? LineHeightFactor { get; init; }
    internal int? Weight { get; init; }

    internal const int NormalWeight = 400;
    internal const int SemiBoldWeight = 600;
    internal const int BoldWeight = 700;

    /// <summary>An empty style: everything inherited.</summary>
    public static TextStyle Default { get; } = new();

    /// <summary>Font family as registered with the PDFsharp font resolver.</summary>
    public TextStyle FontFamily(string family) => this with { Family = family };

    /// <summary>Font size in points.</summary>
    public TextStyle FontSize(float size) => this with { Size = size };

    /// <summary>Colour as #RRGGBB or #AARRGGBB.</summary>
    public TextStyle FontColor(string color) => this with { Color = color };

    /// <summary>Line pitch as a multiple of the font size; null inherits.</summary>
    public TextStyle LineHeight(float? factor) => this with { LineHeightFactor = factor };

    /// <summary>Semi-bold weight.</summary>
    public TextStyle SemiBold() => this with { Weight = SemiBoldWeight };

    /// <summary>Bold weight.</summary>
    public TextStyle Bold() => this with { Weight = BoldWeight };

    /// <summary>This style with unset values taken from <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        LineHeightFactor = LineHeightFactor ?? parent.LineHeightFactor,
        Weight = Weight ?? parent.Weight,
    };
}
