/*
 * Shared parts for the almanac PDFs. CreateContext registers the bundled Mincho fonts and builds
 * the report context. It falls back to a built-in profile when none is given and resolves the
 * theme through RikujinPremiumDesignThemes. Cell and HeaderCells add styled cells to a QuestPDF
 * table in row order. ClosingPage appends a page with the closing text and the profile's
 * disclaimer. After generation, CountPages reads the written file back to count its page objects.
 */
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// 六壬の月次暦PDFのための共通部品。日本語フォント、PDFドキュメントコンテキスト、
/// 表のセル部品（Cell / HeaderCells）、締めページ、ページ数の算出を用意する。
/// </summary>
internal static class RikujinToolsPdfCommon
{
    /// <summary>
    /// The family name that the bundled font files are registered under, and the name the context
    /// uses for text.
    /// </summary>
    public const string FontName = "RikujinMincho";

    /// <summary>
    /// Files loaded from resources/fonts under the application base directory.
    /// </summary>
    public static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>
    /// Used by CreateContext whenever the caller passes no profile, so the disclaimer text is never
    /// missing.
    /// </summary>
    public static readonly PractitionerProfile FallbackProfile = new(
        "六壬神課プロ鑑定ソフト", "", "", "#8A2433", "壬",
        "本書は大六壬（六壬神課）に基づく参考資料です。結果や吉凶の的中を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");

    public static PdfReportContext CreateContext(PractitionerProfile? profile, bool isTrial, string? designThemeId)
    {
        // Registration has to happen before the context is used to lay out any text.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        return new PdfReportContext(profile ?? FallbackProfile, isTrial, FontName, RikujinPremiumDesignThemes.Resolve(designThemeId), "体験版\u3000SAMPLE", "【体験版・SAMPLE】 ");
    }

    /// <summary>
    /// 生成済みPDFのページ数。各ページオブジェクトの "/Type /Page" の数を数える
    /// （"/Type /Pages"（複数形）には誤検出しない）。見つからなければ 1 を返す。
    /// </summary>
    public static int CountPages(string pdfPath)
    {
        // Latin1 maps every byte to exactly one char, so binary stream data decodes without
        // errors.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        var count = PageObjectPattern.Matches(text).Count;
        // A file with no matching object still reports 1 page, never 0.
        return count > 0 ? count : 1;
    }

    /// <summary>表示名から全角・半角スペースと敬称「様」を除いた名前。</summary>
    public static string SafeName(string? displayName) => (displayName ?? "")
        .Replace("\u3000", "")
        .Replace(" ", "")
        .Replace("様", "");

    /// <summary>
    /// 内側の縦線を出さず、セルの下端に細い罫線だけを引く表セル。
    /// bold と color は省略可能で、指定があったときだけ当てる。
    /// </summary>
    public static void Cell(
        TableDescriptor table,
        PdfPalette p,
        string bg,
        string text,
        float size = 8.6f,
        bool bold = false,
        string? color = null)
    {
        // Keeps the text descriptor so the optional weight and colour below apply to this same
        // text span.
        var textBlock = table.Cell()
            .Background(bg)
            .BorderBottom(0.7f)
            .BorderColor(p.Line)
            .Padding(3)
            .Text(text)
            .FontSize(size);
        if (bold)
        {
            textBlock.SemiBold();
        }

        if (color is not null)
        {
            textBlock.FontColor(color);
        }
    }

    /// <summary>ヘッダー見出し行（紺背景に白の太字）。</summary>
    public static void HeaderCells(TableDescriptor table, PdfPalette p, params string[] titles)
    {
        table.Header(header =>
        {
            foreach (var text in titles)
            {
                // Adds one header cell per title, in order. The number of titles must equal the
                // table's column count, or the header row wraps.
                header.Cell().Background(p.Navy).Padding(3.5f).Text(text)
                    .FontColor(Colors.White).SemiBold().FontSize(8.6f);
            }
        });
    }

    /// <summary>締めページ（本文と免責事項）。</summary>
    public static void ClosingPage(IDocumentContainer container, PdfReportContext ctx, string title, string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            // Uses the same page setup and footer as the other report pages, so the closing page
            // matches them.
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title);

                column.Item().PaddingTop(12)
                    .Text(body)
                    .FontSize(10.5f)
                    .LineHeight(1.65f);

                column.Item().PaddingTop(18).Text("免責事項")
                    .FontSize(11f).SemiBold().FontColor(p.Enji);

                // The profile's disclaimer is printed first, followed by a fixed line about
                // copying.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f)
                    .LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// The \b keeps "/Type /Pages" from counting, because "s" after "Page" leaves no word boundary.
    /// "/Type/Page&gt;&gt;" still matches, since \s* allows no space.
    /// </summary>
    private static readonly Regex PageObjectPattern = new(@"/Type\s*/Page\b", RegexOptions.Compiled);
}
