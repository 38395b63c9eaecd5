/*
 * Stand-in for QuestPDF, which is not served here: Document.Create, the page descriptor, and
 * GeneratePdf / GenerateImages. Each Page() is laid out on A4 and flows onto as many sheets as its
 * content needs; once every sheet is known, each is drawn with PDFsharp with its header, content,
 * footer and foreground, so page numbers can show the total. Images are the PDF's pages rendered
 * by PDFtoImage.
 */
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PDFtoImage;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>A document: a list of page sets composed when it is generated.</summary>
public sealed class Document
{
    private readonly Action<IDocumentContainer> compose;

    private Document(Action<IDocumentContainer> compose) => this.compose = compose;

    /// <summary>Creates a document whose pages <paramref name="handler"/> adds.</summary>
    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>Lays out every page set and writes the PDF to <paramref name="stream"/>.</summary>
    internal void Write(Stream stream)
    {
        var container = new DocumentContainer();
        compose(container);

        // First pass: split each page set's content into sheets.
        var sheets = new List<(PageDescriptor Page, Element Content)>();
        foreach (var page in container.Pages)
        {
            foreach (var slot in page.Slots) slot.Prepare(page.Style);
            Gfx.PageNumber = Gfx.TotalPages = 1;
            var width = page.ContentWidth;
            Element? rest = page.ContentSlot;
            var start = sheets.Count;
            do
            {
                var (head, next) = rest.Split(width, page.ContentHeight, force: true);
                sheets.Add((page, head ?? Empty.Instance));
                rest = next;
                if (sheets.Count - start > 5000) throw new InvalidOperationException("Layout does not converge.");
            }
            while (rest is not null);
        }

        // Second pass: draw, now that the total is known.
        using var document = new PdfDocument();
        for (var i = 0; i < sheets.Count; i++)
        {
            var (page, content) = sheets[i];
            var pdfPage = document.AddPage();
            pdfPage.Width = XUnit.FromPoint(PageDescriptor.A4Width);
            pdfPage.Height = XUnit.FromPoint(PageDescriptor.A4Height);
            using var g = XGraphics.FromPdfPage(pdfPage);
            Gfx.PageNumber = i + 1;
            Gfx.TotalPages = sheets.Count;
            if (Gfx.Brush(page.Color) is { } background)
                g.DrawRectangle(background, 0, 0, PageDescriptor.A4Width, PageDescriptor.A4Height);
            var (x, y, w) = (page.MarginSize, page.MarginSize, page.ContentWidth);
            page.HeaderSlot.Draw(g, x, y, w, page.HeaderHeight);
            content.Draw(g, x, y + page.HeaderHeight, w, content.Height(w));
            page.FooterSlot.Draw(g, x, PageDescriptor.A4Height - page.MarginSize - page.FooterHeight, w, page.FooterHeight);
            page.ForegroundSlot.Draw(g, x, y, w, PageDescriptor.A4Height - 2 * page.MarginSize);
        }

        document.Save(stream, false);
    }
}

/// <summary>Collects the page sets of a document.</summary>
internal sealed class DocumentContainer : IDocumentContainer
{
    internal readonly List<PageDescriptor> Pages = new();
}

/// <summary>
/// One page set: A4, a margin, a page colour, the default text style, and header, content, footer
/// and foreground slots. Its content flows onto as many sheets as it needs.
/// </summary>
public sealed class PageDescriptor
{
    internal const float A4Width = 595.28f;
    internal const float A4Height = 841.89f;

    internal float MarginSize;
    internal string? Color;
    internal TextStyle Style = TextStyle.Default;
    internal Decorator HeaderSlot = new(), ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();

    internal IEnumerable<Decorator> Slots => [HeaderSlot, ContentSlot, FooterSlot, ForegroundSlot];

    internal float ContentWidth => A4Width - 2 * MarginSize;

    internal float HeaderHeight => HeaderSlot.Height(ContentWidth);

    internal float FooterHeight => FooterSlot.Height(ContentWidth);

    internal float ContentHeight => Math.Max(1, A4Height - 2 * MarginSize - HeaderHeight - FooterHeight);

    /// <summary>The same margin on all four sides, in points.</summary>
    public void Margin(float value) => MarginSize = value;

    /// <summary>Background colour of the whole sheet (#RRGGBB).</summary>
    public void PageColor(string color) => Color = color;

    /// <summary>The text style every text on the page starts from.</summary>
    public void DefaultTextStyle(Func<TextStyle, TextStyle> change) => Style = change(Style);

    /// <summary>Drawn at the top of every sheet.</summary>
    public IContainer Header() => HeaderSlot;

    /// <summary>The flowing content.</summary>
    public IContainer Content() => ContentSlot;

    /// <summary>Drawn at the bottom of every sheet.</summary>
    public IContainer Footer() => FooterSlot;

    /// <summary>Drawn over the area inside the margins of every sheet, after everything else.</summary>
    public IContainer Foreground() => ForegroundSlot;
}

/// <summary>Adding pages to a document.</summary>
public static class DocumentContainerExtensions
{
    /// <summary>Adds a page set.</summary>
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }
}

/// <summary>Writing a document out.</summary>
public static class GenerateExtensions
{
    /// <summary>Lays out the document and writes it as a PDF file.</summary>
    public static void GeneratePdf(this Document document, string filePath)
    {
        using var file = File.Create(filePath);
        document.Write(file);
    }

    /// <summary>One image per PDF page, rendered from the generated PDF.</summary>
    public static IEnumerable<byte[]> GenerateImages(this Document document, ImageGenerationSettings settings)
    {
        using var pdf = new MemoryStream();
        document.Write(pdf);
        var images = new List<byte[]>();
        // PDFtoImage marks its API as platform-specific; the platforms it ships PDFium for cover
        // this program's.
#pragma warning disable CA1416
        // ImageFormat and ImageCompressionQuality each have one member: every page is PNG, at
        // High (80), a quality the lossless PNG encoder ignores.
        foreach (var bitmap in Conversion.ToImages(pdf.ToArray(), options: new RenderOptions(Dpi: settings.RasterDpi)))
        {
            using (bitmap)
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 80))
                images.Add(data.ToArray());
        }
#pragma warning restore CA1416
        return images;
    }
}
