/*
 * Builds a multi-page yearly handbook PDF from precomputed data carried in the request, writes it
 * to disk and returns the path, byte size, page count, creation time and a status message. Export
 * checks the output directory, builds one shared report context from the profile, trial flag and
 * theme, then composes the pages in a fixed order: cover, the year's switch table, the convention
 * comparison with the day-stem table, one page per entry of data.Months, and a closing memo page.
 * Every page builder receives the same context, so palette, page setup and footer are consistent
 * across pages. The builders only read their inputs and compute no calendar values themselves.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// Stateless exporter: all members are static except Export, so one instance can be reused for any
/// number of requests.
/// </summary>
public sealed class RikujinTechoPdfExporter : IRikujinTechoPdfExporter
{
    /// <summary>
    /// Edition flag read first in Export; when it is false, Export returns a result with an empty
    /// path, zero size, zero pages and a message instead of throwing, and no directory or file is
    /// touched.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;
    #region edition-guard
    public RikujinTechoPdfResult Export(RikujinTechoPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new RikujinTechoPdfResult(
                "",
                0,
                0,
                DateTimeOffset.Now,
                "年間手帳PDFはプロプレミアム版限定の機能です。");
        }

        // Checked before anything touches the disk, so whitespace-only paths are rejected as well
        // as null or empty ones.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists, so repeated exports into
        // the same folder work.
        Directory.CreateDirectory(request.OutputDirectory);

        // Built once and passed to every page builder; the palette, profile brand and disclaimer
        // used on all pages come from this one object.
        PdfReportContext ctx = RikujinToolsPdfCommon.CreateContext(
            request.Profile, request.IsTrial, request.DesignThemeId);

        RikujinTechoData data = request.Data;

        // The order of calls here is the page order of the PDF. Month pages follow the order of
        // data.Months, so an empty list yields only the four fixed pages: cover, switch table,
        // comparison and memo.
        Document doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddSwitchPage(container, ctx, data);
            AddComparePage(container, ctx, data);
            foreach (RikujinTechoMonth m in data.Months)
            {
                AddMonthPage(container, ctx, data, m);
            }

            AddMemoPage(container, ctx);
        });

        // When the customer name reduces to an empty string, neither the name nor its trailing
        // underscore is added to the file name.
        string safeName = RikujinToolsPdfCommon.SafeName(request.CustomerName);
        string directory = request.OutputDirectory;
        // Only the file name goes through MakeSafeFileName; the directory is joined afterwards and
        // left as given. The timestamp runs to the second, so exports made in different seconds
        // get different names.
        string outputPath = Path.Combine(directory,
            PdfReportComponents.MakeSafeFileName(
                (safeName.Length > 0 ? safeName + "_" : "")
                + $"六壬年間手帳_{data.Year}年_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));

        // Page layout runs during this call, not when Document.Create returns, so layout errors
        // surface here, before any size or page count is read.
        doc.GeneratePdf(outputPath);

        // Size and page count are read back from the written file, so they describe the actual
        // output rather than an estimate.
        long size = new FileInfo(outputPath).Length;
        int pageCount = RikujinToolsPdfCommon.CountPages(outputPath);
        return new RikujinTechoPdfResult(
            outputPath, size, pageCount, DateTimeOffset.Now, $"{data.Year}年の年間手帳を作成しました。");
    }

    #endregion
    /// <summary>
    /// Takes the whole request rather than just the data because the cover also needs the customer
    /// name.
    /// </summary>
    private static void AddCoverPage(
        IDocumentContainer container, PdfReportContext ctx, RikujinTechoPdfRequest request)
    {
        PdfPalette p = ctx.Palette;
        RikujinTechoData data = request.Data;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column, ctx, "六壬　年間手帳", $"{data.Year}年　{ctx.Profile.Brand}");

                column.Item().PaddingTop(30, Unit.Point).AlignCenter()
                    .Text($"{data.Year}")
                    .FontSize(48).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(6, Unit.Point).AlignCenter()
                    .Text("年の手帳")
                    .FontSize(13).FontColor(p.SubInk);

                // The name line appears only for a non-blank name, the same condition under which
                // the name prefixes the file name.
                if (!string.IsNullOrWhiteSpace(request.CustomerName))
                {
                    column.Item().PaddingTop(36, Unit.Point).AlignCenter()
                        .Text(request.CustomerName + "　様")
                        .FontSize(20).Bold().FontColor(p.Navy);
                }

                // Decorative gold rule, 220 points wide and centred, separating the title block
                // from the profile and date lines.
                column.Item().PaddingTop(26, Unit.Point).AlignCenter()
                    .Width(220, Unit.Point)
                    .LineHorizontal(0.8f, Unit.Point).LineColor(p.Gold);

                column.Item().PaddingTop(16, Unit.Point).AlignCenter()
                    .Text($"採用流派　{data.ProfileName}（月将は{data.BoundaryLabel}）")
                    .FontSize(10).FontColor(p.SubInk);

                column.Item().PaddingTop(6, Unit.Point).AlignCenter()
                    .Text($"作成日　{DateTime.Now:yyyy年M月d日}")
                    .FontSize(10).FontColor(p.SubInk);

                // Explanation box drawn with the same washi background, line-coloured border and
                // padding as the boxes on the other pages.
                column.Item().PaddingTop(34, Unit.Point)
                    .Background(p.Washi).Border(1, Unit.Point).BorderColor(p.Line)
                    .Padding(12, Unit.Point).Column(box =>
                    {
                        box.Item().Text("この手帳の使い方").FontSize(11).SemiBold()
                            .FontColor(p.Navy);
                        box.Item().PaddingTop(6, Unit.Point)
                            .Text("六壬では、占う時刻の月将（太陽の位置にあたる十二の将）を占時に加えて天地盤を作ります。"
                                + "月将は1年に12回切り替わり、その切り替わりが暦の月とずれるため、本手帳に1年分の切替日時を一覧にしました。"
                                + "各月のページには、その月の旬（10日ごとの区切り）と旬空、月将の切替を記しています。")
                            .FontSize(9.8f).LineHeight(1.65f);
                    });
            });
            // Every page builder adds the footer after its content, so all pages, including the
            // cover, carry it.
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lists the year's active switches in list order and numbers them from i + 1, so the first
    /// switch is numbered 1 and not 0.
    /// </summary>
    private static void AddSwitchPage(
        IDocumentContainer container, PdfReportContext ctx, RikujinTechoData data)
    {
        PdfPalette p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column, ctx, $"{data.Year}年の月将切替（12回）",
                    data.BoundaryLabel + "で月将が切り替わる日時");

                column.Item().PaddingTop(10, Unit.Point).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(34, Unit.Point);
                        columns.ConstantColumn(110, Unit.Point);
                        columns.ConstantColumn(60, Unit.Point);
                        columns.RelativeColumn();
                    });

                    // Four header labels for the four columns defined above; each row below must
                    // add exactly four cells or the rows would shift.
                    RikujinToolsPdfCommon.HeaderCells(table, p, "回", "切替の日時", "交節", "月将の切替わり");
                    for (int i = 0; i < data.ActiveSwitches.Count; i++)
                    {
                        RikujinGetsushoSwitchRow w = data.ActiveSwitches[i];
                        // Zebra striping: odd indexes (the second, fourth and later rows) get the
                        // washi colour, even indexes plain white.
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg, $"{i + 1}", 9);
                        // The format shows month, day and 24-hour time with no year, so a switch
                        // at 14:05 on 20 March reads 3月20日 14:05.
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            $"{w.Moment:M月d日 HH:mm}", 9, bold: true, color: p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, bg, w.TermName, 9);
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            $"{w.FromName}（{w.FromBranch}）から{w.ToName}（{w.ToBranch}）へ", 9);
                    }
                });

                // ShowEntire keeps the explanation box in one piece; if it does not fit below the
                // table, the whole box moves to the next page.
                column.Item().PaddingTop(14, Unit.Point).ShowEntire()
                    .Background(p.Washi).Border(1, Unit.Point).BorderColor(p.Line)
                    .Padding(12, Unit.Point).Column(box =>
                    {
                        box.Item().Text("月将の読み方").FontSize(10.5f).SemiBold()
                            .FontColor(p.Navy);
                        box.Item().PaddingTop(5, Unit.Point)
                            .Text("月将は、中気基準では「中気（春分・夏至など）の入り」で、節基準では「節（立春・啓蟄など）の入り」で切り替わります。"
                                + "切替日時の前後に占う場合は、どちらの月将で課式を立てたかを必ず確認してください。")
                            .FontSize(9.6f).LineHeight(1.6f);
                    });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Puts the two conventions side by side for each entry of data.Compare, then shows the
    /// day-stem table on the same page.
    /// </summary>
    private static void AddComparePage(
        IDocumentContainer container, PdfReportContext ctx, RikujinTechoData data)
    {
        PdfPalette p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column, ctx, "中気基準と節基準のズレ",
                    "同じ月将に切り替わる日時を、2つの基準で並べて比べます");

                column.Item().PaddingTop(8, Unit.Point).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(80, Unit.Point);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.ConstantColumn(50, Unit.Point);
                    });

                    RikujinToolsPdfCommon.HeaderCells(
                        table, p, "月将", "中気基準で切り替わる日時", "節基準で切り替わる日時", "ズレ");
                    for (int i = 0; i < data.Compare.Count; i++)
                    {
                        RikujinGetsushoCompareRow c = data.Compare[i];
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            c.GetsushoName + "（" + c.GetsushoBranch + "）", 8.8f, bold: true);
                        // A missing moment on either side prints "-" rather than a date, and its
                        // term name is then left out as well.
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            c.ChukiMoment is { } ca ? $"{ca:M月d日 HH:mm}（{c.ChukiTerm}）" : "-", 8.6f);
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            c.SetsuMoment is { } su ? $"{su:M月d日 HH:mm}（{c.SetsuTerm}）" : "-", 8.6f);
                        // A difference is shown only when both moments exist. Math.Abs makes the
                        // order of subtraction irrelevant, and 0.# keeps at most one decimal: a
                        // gap of 15 days 12 hours prints 15.5日, and exactly 15 days prints 15日.
                        string diff = c.ChukiMoment is { } c2 && c.SetsuMoment is { } s2
                            ? $"{Math.Abs((c2 - s2).TotalDays):0.#}日"
                            : "-";
                        RikujinToolsPdfCommon.Cell(table, p, bg, diff, 8.6f);
                    }
                });

                column.Item().PaddingTop(5, Unit.Point)
                    .Text("※ ズレ＝2つの基準の切替日時の差（日数）。中気基準が既定の流派、節基準は月建と六合で月将を定める古法です。")
                    .FontSize(8.4f).FontColor(p.SubInk);

                // 日干別の貴人対応表
                column.Item().PaddingTop(14, Unit.Point)
                    .Text("日干別の昼貴人・夜貴人").FontSize(11).SemiBold().FontColor(p.Navy);
                // Three columns: the stem, then the day and night entries taken straight from each
                // KijinTable row without any lookup here.
                column.Item().PaddingTop(6, Unit.Point).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(60, Unit.Point);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });

                    RikujinToolsPdfCommon.HeaderCells(
                        table, p, "日干", "昼貴人（占時が卯〜申）", "夜貴人（占時が酉〜寅）");
                    // Same zebra striping as the tables above, restarting at white for the first
                    // row.
                    for (int i = 0; i < data.KijinTable.Count; i++)
                    {
                        RikujinKijinRef k = data.KijinTable[i];
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg, k.Stem, 8.8f, bold: true, color: p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, bg, k.DayBranch, 8.8f);
                        RikujinToolsPdfCommon.Cell(table, p, bg, k.NightBranch, 8.8f);
                    }
                });
                column.Item().PaddingTop(5, Unit.Point)
                    .Text($"※ 貴人の新旧法は採用流派（{data.ProfileName}）に従います。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Called once per month entry; everything shown comes from that month, apart from the
    /// profile-wide palette and context.
    /// </summary>
    private static void AddMonthPage(
        IDocumentContainer container, PdfReportContext ctx, RikujinTechoData data,
        RikujinTechoMonth month)
    {
        PdfPalette p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column, ctx, $"{month.Month}月", "月初の月将　" + month.FirstGetsusho);

                column.Item().PaddingTop(12, Unit.Point)
                    .Text("この月の月将切替").FontSize(11).SemiBold().FontColor(p.Navy);

                // A month without switches gets one explanatory box, so the section is never left
                // empty.
                if (month.Switches.Count == 0)
                {
                    column.Item().PaddingTop(5, Unit.Point)
                        .Background(p.Washi).Border(1, Unit.Point).BorderColor(p.Line)
                        .Padding(9, Unit.Point)
                        .Text($"この暦月に月将の切替はありません（月を通して{month.FirstGetsusho}）。")
                        .FontSize(10);
                }
                else
                {
                    // Each switch gets its own box, so a month holding two switches shows two
                    // boxes in list order.
                    foreach (RikujinGetsushoSwitchRow w in month.Switches)
                    {
                        // The second sentence repeats the switch moment without the month to mark
                        // the cut: readings before it use the FromName value and readings from it
                        // on use the ToName value.
                        column.Item().PaddingTop(5, Unit.Point)
                            .Background(p.Washi).Border(1, Unit.Point).BorderColor(p.Line)
                            .Padding(9, Unit.Point)
                            .Text(
                                $"{w.Moment:M月d日 HH:mm}　{w.TermName}で{w.FromName}（{w.FromBranch}）から{w.ToName}（{w.ToBranch}）へ"
                                + $"。{w.Moment:d日 HH:mm}より前は{w.FromName}、それ以降は{w.ToName}の月将で立てます。")
                            .FontSize(10).LineHeight(1.5f);
                    }
                }

                column.Item().PaddingTop(16, Unit.Point)
                    .Text("旬と旬空").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6, Unit.Point).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.4f);
                        columns.RelativeColumn();
                        columns.ConstantColumn(70, Unit.Point);
                    });

                    RikujinToolsPdfCommon.HeaderCells(table, p, "期間", "旬", "旬空");
                    // Only month and day of Start and End are printed, so a segment crossing into
                    // the next month shows both months, e.g. 3月28日 〜 4月6日.
                    for (int i = 0; i < month.Xun.Count; i++)
                    {
                        RikujinXunSegment x = month.Xun[i];
                        string bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg,
                            $"{x.Start.Month}月{x.Start.Day}日 〜 {x.End.Month}月{x.End.Day}日", 9);
                        RikujinToolsPdfCommon.Cell(table, p, bg, x.XunName, 9, bold: true, color: p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, bg, x.KuBo, 9);
                    }
                });

                column.Item().PaddingTop(10, Unit.Point)
                    .Text("昼貴人・夜貴人は日干で決まります（前の「中気基準と節基準のズレ」ページの早見表をご覧ください）。"
                        + "旬空の支は、その旬の間、力が及びにくいとされます。")
                    .FontSize(9).LineHeight(1.5f).FontColor(p.SubInk);

                column.Item().PaddingTop(14, Unit.Point)
                    .Text("メモ").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                // Fixed-height box holding an empty text as blank writing space; the 230-point
                // height reserves the space even though no content fills it.
                column.Item().PaddingTop(4, Unit.Point)
                    .Border(1, Unit.Point).BorderColor(p.Line)
                    .Height(230, Unit.Point)
                    .Padding(8, Unit.Point)
                    .Text("").FontSize(10);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Closing page with a larger blank note box and the disclaimer, the same for every export
    /// since it takes only the context.
    /// </summary>
    private static void AddMemoPage(IDocumentContainer container, PdfReportContext ctx)
    {
        PdfPalette p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "巻末メモ");

                // Blank note area 360 points high, built the same way as the month memo box.
                column.Item().PaddingTop(10, Unit.Point)
                    .Border(1, Unit.Point).BorderColor(p.Line)
                    .Height(360, Unit.Point)
                    .Padding(10, Unit.Point)
                    .Text("").FontSize(10);

                column.Item().PaddingTop(16, Unit.Point)
                    .Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer text comes first, then a newline and a fixed line about
                // reproduction, so that line appears even when the profile text is empty.
                column.Item().PaddingTop(4, Unit.Point)
                    .Text(ctx.Profile.Disclaimer +
                          "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
