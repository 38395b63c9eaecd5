/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the shared parts of the PDF reports. Page setup
 * (A4, margins, default text, trial watermark), the footer with brand and "n / N", headings,
 * key/value table rows, section headings, the classic cover page, and the text helpers that split
 * a reading into its 【heading】 sections and make a file name safe on Windows.
 */
using System.Text;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>帳票の共通部品。</summary>
public static class PdfReportComponents
{
    /// <summary>表紙の文言。</summary>
    /// <param name="Title">表題。</param>
    /// <param name="Tagline">表題の下の一文。</param>
    /// <param name="Emblem">中央の印に入れる文字。</param>
    /// <param name="Edition">版の名前。</param>
    /// <param name="Notice">表紙の下端の注記。</param>
    public sealed record ClassicCoverContent(string Title, string Tagline, string Emblem, string Edition, string Notice);

    /// <summary>Margin on every side; keeps 515pt of width, enough for the 500pt flow chart box.</summary>
    private const float PageMargin = 40;

    /// <summary>
    /// ページの共通設定：A4・余白・既定の文字（登録済みフォント、10pt、本文色）。体験版では各ページに透かしを重ねる。
    /// </summary>
    public static void ConfigurePage(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Margin(PageMargin);
        page.PageColor("#FFFFFF");
        page.DefaultTextStyle(x => x.FontFamily(ctx.FontFamily).FontSize(10).FontColor(p.Ink));
        if (ctx.IsTrial)
        {
            // A translucent colour (#AARRGGBB) so the text under the watermark stays readable.
            page.Foreground().AlignCenter().AlignMiddle().Text(ctx.TrialWatermark)
                .FontSize(54).FontColor("#38" + p.Enji.TrimStart('#'));
        }
    }

    /// <summary>フッター：細い罫の下に、左に屋号、右に「ページ / 総ページ」。</summary>
    public static void AddFooter(PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Footer().DefaultTextStyle(x => x.FontSize(8).FontColor(p.SubInk)).Column(column =>
        {
            column.Item().LineHorizontal(0.5f).LineColor(p.Line);
            column.Item().PaddingTop(4).Row(row =>
            {
                row.RelativeItem().Text(ctx.Profile.Brand);
                row.RelativeItem().AlignRight().Text(text =>
                {
                    text.CurrentPageNumber();
                    text.Span(" / ");
                    text.TotalPages();
                });
            });
        });
    }

    /// <summary>ページ見出し：大きな太字の表題（体験版は前置き付き）、あれば副題、金色の罫。</summary>
    public static void AddHeading(ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
    {
        var p = ctx.Palette;
        column.Item().Text((ctx.IsTrial ? ctx.TrialHeadingPrefix : "") + title)
            .FontSize(18).Bold().FontColor(p.Navy).LineHeight(1.3f);
        if (!string.IsNullOrWhiteSpace(subtitle))
        {
            column.Item().PaddingTop(3).Text(subtitle).FontSize(9.5f).FontColor(p.SubInk).LineHeight(1.4f);
        }

        column.Item().PaddingTop(6).LineHorizontal(1.2f).LineColor(p.Gold);
    }

    /// <summary>2列の表に「項目｜値」の1行を足す（項目は和紙色の地に紺の太字、下罫付き）。</summary>
    public static void AddKeyValueRow(TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        var p = ctx.Palette;
        table.Cell().Background(p.Washi).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
            .Text(key).FontSize(9.5f).SemiBold().FontColor(p.Navy);
        table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
            .Text(value).FontSize(9.5f).LineHeight(1.45f);
    }

    /// <summary>本文の小見出し：臙脂の縦帯と太字の見出し。</summary>
    public static void SectionHeading(IContainer container, PdfReportContext ctx, string text)
    {
        var p = ctx.Palette;
        container.Row(row =>
        {
            row.ConstantItem(4).Background(p.Enji);
            row.ConstantItem(8);
            row.RelativeItem().Text(text).FontSize(12).Bold().FontColor(p.Navy).LineHeight(1.35f);
        });
    }

    /// <summary>Windows で使えない文字（\ / : * ? " &lt; &gt; | と制御文字）を「_」に置き換えたファイル名。</summary>
    public static string MakeSafeFileName(string fileName) =>
        new((fileName ?? "").Select(c => c < ' ' || "\\/:*?\"<>|".Contains(c) ? '_' : c).ToArray());

    /// <summary>
    /// 鑑定文を【見出し】ごとの節に分ける（本文順）。【で始まり】を含む行が節の始まりで、】より後ろは本文の
    /// 1行目になる。最初の見出しより前の行は捨て、本文は前後の空白を除く。
    /// </summary>
    public static IReadOnlyList<(string Heading, string Body)> SplitReadingTextOrdered(string readingText)
    {
        var result = new List<(string Heading, string Body)>();
        if (string.IsNullOrWhiteSpace(readingText)) return result;

        string? heading = null;
        var body = new StringBuilder();

        void Flush()
        {
            if (heading is not null) result.Add((heading, body.ToString().Trim()));
            body.Clear();
        }

        foreach (var rawLine in readingText.Replace("\r\n", "\n").Split('\n'))
        {
            var line = rawLine.TrimEnd();
            if (line.StartsWith('【') && line.Contains('】'))
            {
                Flush();
                var close = line.IndexOf('】');
                heading = line.Substring(1, close - 1);
                var rest = line.Substring(close + 1).Trim();
                if (rest.Length > 0) body.Append(rest).Append('\n');
            }
            else if (heading is not null)
            {
                body.Append(line).Append('\n');
            }
        }

        Flush();
        return result;
    }

    /// <summary>
    /// 見出しが <paramref name="heading"/> と完全に一致する節の最初の段落（空行まで）。該当がなければ定型文。
    /// </summary>
    public static string FirstParagraph(string readingText, string heading)
    {
        var body = SplitReadingTextOrdered(readingText).FirstOrDefault(s => s.Heading == heading).Body ?? "";
        var paragraph = body.Split("\n\n").Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0);
        return paragraph ?? "総合所見は、本書の各章の読み解きをあわせてご覧ください。";
    }

    /// <summary>
    /// 表紙ページ：金の二重枠の中に、表題・一文・印・版・お名前（様）・鑑定テーマ・流派・作成日・屋号・注記。
    /// <paramref name="extra"/> があれば作成日の下に項目を足す。
    /// </summary>
    public static void AddClassicCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        string customerName,
        string theme,
        string ruleSetName,
        ClassicCoverContent content,
        Action<ColumnDescriptor>? extra)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            ConfigurePage(page, ctx);
            if (!string.IsNullOrWhiteSpace(ctx.Theme.CoverBackground)) page.PageColor(ctx.Theme.CoverBackground);
            page.Content().Height(760).Border(1.6f).BorderColor(p.Gold).Padding(5).Border(0.6f).BorderColor(p.Gold)
                .Padding(32).Column(column =>
                {
                    if (ctx.IsTrial)
                    {
                        column.Item().AlignCenter().Text(ctx.TrialHeadingPrefix.Trim()).FontSize(11).Bold().FontColor(p.Enji);
                    }

                    column.Item().PaddingTop(44).AlignCenter().Text(content.Title).FontSize(25).Bold().FontColor(p.Navy);
                    column.Item().PaddingTop(14).AlignCenter().Text(content.Tagline).FontSize(11).FontColor(p.SubInk);
                    column.Item().PaddingTop(40).AlignCenter().Width(86).Height(86).Border(2.4f).BorderColor(p.Enji)
                        .AlignMiddle().AlignCenter().Text(content.Emblem).FontSize(46).Bold().FontColor(p.Enji);
                    column.Item().PaddingTop(34).AlignCenter().Text(content.Edition).FontSize(14).SemiBold().FontColor(p.Enji);
                    var name = customerName.TrimEnd().EndsWith('様') ? customerName : customerName + "　様";
                    column.Item().PaddingTop(44).AlignCenter().Text(name).FontSize(22).Bold().FontColor(p.Ink);
                    column.Item().PaddingTop(8).AlignCenter().Width(260).LineHorizontal(0.8f).LineColor(p.Gold);
                    column.Item().PaddingTop(18).AlignCenter()
                        .Text("鑑定テーマ　" + (string.IsNullOrWhiteSpace(theme) ? "（未設定）" : theme)).FontSize(11);
                    column.Item().PaddingTop(6).AlignCenter().Text("採用流派　" + ruleSetName).FontSize(11);
                    column.Item().PaddingTop(6).AlignCenter().Text("作成日　" + DateTime.Now.ToString("yyyy年M月d日")).FontSize(11);
                    extra?.Invoke(column);
                    column.Item().PaddingTop(44).AlignCenter().Text(ctx.Profile.Brand).FontSize(12).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(10).AlignCenter().Text(content.Notice).FontSize(8.5f).FontColor(p.SubInk);
                });
        });
    }
}
