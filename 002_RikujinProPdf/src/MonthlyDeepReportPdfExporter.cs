/*
 * Turns a prepared year of monthly readings into one PDF, writes it to disk and returns its path,
 * byte size and page count. Export checks the edition flag and the required fields, creates the
 * output folder, then builds one shared style context that every page builder uses. Pages are
 * added in a fixed order: cover, an overview table of all months, one detail page per entry in
 * request.Months, and a closing notes page. The page builders only read the request, and the month
 * records supply every label, level and reading as ready-made strings.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>月筮深掘りレポートのPDF。プレミアム版限定の機能。</summary>
public sealed class MonthlyDeepReportPdfExporter : IMonthlyDeepReportPdfExporter
{
    /// <summary>
    /// Gates Export: when false, Export returns a result with an empty path, zero size, zero pages
    /// and an edition message instead of writing anything.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;

    /// <summary>
    /// Validation runs after the edition check and before any folder or file is touched, so
    /// rejected input leaves the disk unchanged.
    /// </summary>
    public MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new MonthlyDeepReportPdfResult("", 0, 0, DateTimeOffset.Now,
                "月筮深掘りPDFはプロプレミアム版限定の機能です。");
        }
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing if the folder already exists and creates any missing
        // parents, so GeneratePdf below always has a folder to write into.
        Directory.CreateDirectory(request.OutputDirectory);
        // One context built from the profile, trial flag and theme is passed to every page, so
        // palette, page setup and footer stay identical across the document.
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddOverviewPage(container, ctx, request);
            // Detail pages follow the order of request.Months, which is the same order the
            // overview table lists its rows in.
            foreach (var month in request.Months)
            {
                AddMonthPage(container, ctx, request, month);
            }
            // The closing notes page is always the last page, after every month page.
            RikujinToolsPdfCommon.ClosingPage(container, ctx, "ご利用にあたって",
                "月筮は、各月の月将が切り替わった直後（中気基準なら中気の入り）の瞬間に立てた課式を、その月の代表盤として読んだ資料です。" +
                "月の途中でも占う時刻によって課式は変わります。実際の占断は、占う時刻で立てた課式を基準にしてください。" +
                "吉凶の段階は鑑定文と同じ計算結果で、結果を保証するものではありません。");
        });

        // The name joins the customer name, the year and a second-resolution local timestamp. The
        // customer part goes through SafeName and the whole name through MakeSafeFileName before
        // it is joined to the folder.
        var path = Path.Combine(request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName($"{RikujinToolsPdfCommon.SafeName(request.CustomerName)}_月筮深掘り_{request.Year}年_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));
        document.GeneratePdf(path);
        // Size and page count are read back from the written file rather than computed from the
        // document. The timestamp here is taken separately from the one in the file name.
        return new MonthlyDeepReportPdfResult(path, new FileInfo(path).Length, RikujinToolsPdfCommon.CountPages(path), DateTimeOffset.Now,
            $"{request.Year}年の月筮深掘りを作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, MonthlyDeepReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "月筮深掘りレポート",
                    $"{request.Year}年　12か月の月筮");
                // The full-width name line has a fixed honorific appended; the centred gold rule
                // below it is fixed at 220 points wide.
                column.Item().AlignCenter().PaddingTop(30)
                    .Text(request.CustomerName + "　様").FontSize(22).Bold().FontColor(p.Navy);
                column.Item().AlignCenter().PaddingTop(10).Width(220).LineHorizontal(0.8f).LineColor(p.Gold);
                // Two columns: a fixed 130-point label column and the value column taking the
                // remaining width.
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(130);
                        c.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象年", $"{request.Year}年");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "採用流派", request.ProfileName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "月将の切替基準", request.BoundaryLabel);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "着目する占的", request.FocusLabel);
                    // The creation date is local time at export, formatted in year-month-day
                    // order.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("月筮とは").FontSize(11).SemiBold().FontColor(p.Navy);
                    box.Item().PaddingTop(5).Text(
                        "各月の月将が切り替わった直後に立てた課式を、その月の代表盤とする読み方です。" +
                        "毎月のページには、その瞬間の月将・課体・三伝（天将・六親つき）・占的ごとの吉凶段階と、" +
                        "着目する占的の読みを並べています。").FontSize(9.8f).LineHeight(1.65f);
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddOverviewPage(IDocumentContainer container, PdfReportContext ctx, MonthlyDeepReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "12か月の一覧", "着目する占的：" + request.FocusLabel);
                // Six columns in total: month number, moment, and the result column have fixed
                // widths, while 月将, 課体 and 三伝 share the rest in the ratio 1 : 0.8 : 2.2. The
                // header list below must keep exactly six labels to match.
                column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(26);
                        c.ConstantColumn(78);
                        c.RelativeColumn();
                        c.RelativeColumn(0.8f);
                        c.RelativeColumn(2.2f);
                        c.ConstantColumn(30);
                    });
                    RikujinToolsPdfCommon.HeaderCells(table, p, ["月", "月筮の時刻", "月将", "課体", "三伝（初→中→末）", "吉凶"]);
                    for (var i = 0; i < request.Months.Count; i++)
                    {
                        var month = request.Months[i];
                        // A 不備 month always gets its own highlight fill, overriding the stripe;
                        // otherwise odd indexes get Washi and even ones white. For example, i = 0
                        // is white and i = 1 is Washi, but i = 1 with IsFubi set gets the
                        // highlight. The footnote under the table describes that highlight, so the
                        // two must stay in step.
                        var fill = month.IsFubi ? "#FBF3DC" : i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, fill, $"{month.Month}", 8.8f, true, p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, fill, $"{month.Moment:M/d HH:mm}\n{month.TermName}", 7.6f);
                        // The column header already names 月将, so the prefix is stripped from the
                        // line. A line without the prefix passes through unchanged.
                        RikujinToolsPdfCommon.Cell(table, p, fill, month.GetsushoLine.Replace("月将 ", ""), 8.2f);
                        RikujinToolsPdfCommon.Cell(table, p, fill, month.KataiName, 8.2f, true);
                        // Each transmission renders as branch plus its 天将 in brackets, joined by
                        // arrows. For example, three entries give "A（x） → B（y） → C（z）", and an
                        // empty Den gives an empty cell.
                        RikujinToolsPdfCommon.Cell(table, p, fill, string.Join(" → ", month.Den.Select(d => d.Branch + "（" + d.Tenshou + "）")), 7.6f);
                        RikujinToolsPdfCommon.Cell(table, p, fill, month.FocusLevel, 8.6f, true, p.Enji);
                    }
                });
                column.Item().PaddingTop(6).Text("※ 黄色の行は四課が不備（三課化）の月です。三伝の括弧内は乗る十二天将。").FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx, MonthlyDeepReportPdfRequest request, MonthlyDeepMonth m)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{m.Month}月の月筮",
                    $"{m.Moment:yyyy年M月d日 HH:mm}　{m.TermName}の入り直後の課式");
                // Key–value summary of the month's chart, with an 86-point label column.
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(86);
                        c.RelativeColumn();
                    });
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "月将", m.GetsushoLine.Replace("月将 ", ""));
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "四柱", m.PillarsLine);
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "占時・貴人", m.SenjiKijinLine);
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "旬空", m.KuBoLine.Replace("旬空 ", ""));
                    // The 三課化 note is appended only when IsFubi is set, matching the highlighted
                    // row in the overview table.
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "宗門・課体", $"{m.SomonName}・{m.KataiName}（{m.KataiMethod}）{(m.IsFubi ? "　四課は不備（三課化）" : "")}");
                });
                column.Item().PaddingTop(10).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(9)
                    .Text(m.KataiMeaning).FontSize(9.4f).LineHeight(1.55f);

                column.Item().PaddingTop(10).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, "三伝の時系列（発端→経過→結末）"));
                // One heading-and-reading block per 三伝 entry, in list order. The section title
                // presents them as start, middle and end, so Den must already be in that order.
                foreach (var d in m.Den)
                {
                    column.Item().PaddingTop(5).Column(c =>
                    {
                        // The 旬空 marker is added only for entries whose IsKuBo is set.
                        c.Item().Text($"{d.Position}　{d.Branch}（{d.Tenshou}・{d.Rokushin}{(d.IsKuBo ? "・旬空" : "")}）").FontSize(9.8f).SemiBold().FontColor(p.Navy);
                        c.Item().PaddingTop(1).Text(d.BranchReading).FontSize(9).LineHeight(1.5f);
                    });
                }

                column.Item().PaddingTop(10).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, "占的別の吉凶段階"));
                column.Item().PaddingTop(4).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // One equal-width column per level. Because the header and body loops walk
                        // the same list, the labels and levels line up as a single row.
                        foreach (var _ in m.SentekiLevels) c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var level in m.SentekiLevels)
                            header.Cell().Background(p.Navy).Padding(3).AlignCenter()
                                .Text(level.Label).FontSize(8.2f).SemiBold().FontColor(Colors.White);
                    });
                    // Cells fill row by row, so with one cell per level and one column per level
                    // they form exactly one row under the header.
                    foreach (var level in m.SentekiLevels)
                        table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(3).AlignCenter()
                            .Text(level.Level).FontSize(9.2f).SemiBold().FontColor(p.Enji);
                });

                // The section title repeats the focus label from the request together with this
                // month's focus level, the same value shown in the overview's last column.
                column.Item().PaddingTop(10).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, $"{request.FocusLabel}の読み（{m.FocusLevel}）"));
                column.Item().PaddingTop(4).Text(m.FocusLead).FontSize(9.4f).LineHeight(1.6f);
                column.Item().PaddingTop(3).Text(m.FocusConclusion).FontSize(9.4f).LineHeight(1.6f);
                column.Item().PaddingTop(8).Text("神殺：" + m.ShinsatsuLine).FontSize(8.8f).FontColor(p.SubInk).LineHeight(1.5f);
                // The 年命 line is optional: a null value omits the line entirely, while any
                // non-null value is printed as is.
                if (m.NenmeiLine is not null)
                    column.Item().PaddingTop(2).Text(m.NenmeiLine).FontSize(8.8f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
