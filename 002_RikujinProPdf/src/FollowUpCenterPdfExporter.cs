/*
 * Builds a follow-up PDF with QuestPDF and writes it to the requested folder. The PDF has one
 * summary page listing every detected turning point, then one letter page per client in request
 * order. Export creates the shared report context and the total event count once, passes both to
 * the page builders inside Document.Create, then reads the written file back for its size and page
 * count. The builders only read the request and keep no state between calls.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;
using System.Globalization;

namespace RikujinPro.Pdf;

public sealed class FollowUpCenterPdfExporter : IFollowUpCenterPdfExporter
{
    /// <summary>
    /// When false, Export returns a result with an empty path, zero counts and a notice instead of
    /// writing anything, and the directory check is skipped.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;

    public FollowUpCenterPdfResult Export(FollowUpCenterPdfRequest request)
    {
        if (!IsPremiumBuild) return new FollowUpCenterPdfResult("", 0, 0, 0, 0, DateTimeOffset.Now, "フォローセンターPDFはプロプレミアム版限定の機能です。");
        if (String.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        // The folder must exist before GeneratePdf writes into it; calling this on an existing
        // folder leaves it as is.
        Directory.CreateDirectory(request.OutputDirectory);
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
        // Computed once so the summary table, its empty-state test and the returned result all
        // show the same number.
        var eventCount = request.Letters.Sum(l => l.Events.Count);

        // Pages appear in call order, so the summary is always page one and the letters follow in
        // the order of request.Letters.
        var document = Document.Create(container =>
        {
            AddSummaryPage(container, ctx, request, eventCount);
            foreach (var letter in request.Letters)
                AddLetterPage(container, ctx, request, letter);
        });

        // The name joins Today's date with the current clock time as HHmmss and passes through
        // MakeSafeFileName before it is combined with the folder.
        var fileName = PdfReportComponents.MakeSafeFileName($"フォローセンター_{request.Today:yyyyMMdd}_{DateTime.Now:HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(path);
        // Size and page count are read from the file just written, so this must stay after
        // GeneratePdf.
        return new FollowUpCenterPdfResult(
            path, new FileInfo(path).Length, RikujinToolsPdfCommon.CountPages(path),
            request.Letters.Count, eventCount, DateTimeOffset.Now,
            $"フォローセンターを作成しました（フォロー対象 {request.Letters.Count} 名・検出 {eventCount} 件）。");
    }

    private static void AddSummaryPage(IDocumentContainer container, PdfReportContext ctx, FollowUpCenterPdfRequest request, int eventCount)
    {
        var p = ctx.Palette;
        // A fixed ja-JP culture makes the (ddd) weekday in the table Japanese whatever the machine
        // culture is.
        var jp = CultureInfo.GetCultureInfo("ja-JP");
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "フォローセンター",
                    $"{request.Today:yyyy年M月d日}〜{request.ToDate:yyyy年M月d日}（{request.Months}か月）の転機の目安");

                column.Item().PaddingTop(16).Table(table =>
                {
                    table.ColumnsDefinition(c => { c.ConstantColumn(140); c.RelativeColumn(); });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象期間", $"{request.Today:yyyy年M月d日} 〜 {request.ToDate:yyyy年M月d日}（{request.Months}か月）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "登録顧客数", $"{request.TotalCustomerCount} 名");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "フォロー対象", $"{request.Letters.Count} 名");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "検出した転機", $"{eventCount} 件");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                // At most eight skipped names are shown, joined by a middle dot. With ten names,
                // the first eight appear with a trailing marker for the rest, while the count
                // still says ten.
                if (request.SkippedCustomerNames.Count > 0)
                {
                    column.Item().PaddingTop(10).Text(
                            $"※ 氏名が未登録のため、{request.SkippedCustomerNames.Count}名を検出対象から除外しています" +
                            $"（{String.Join("・", request.SkippedCustomerNames.Take(8))}" +
                            (request.SkippedCustomerNames.Count > 8 ? " ほか）" : "）"))
                        .FontSize(8.4f).FontColor(p.SubInk).LineHeight(1.5f);
                }

                column.Item().PaddingTop(16).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, "検出した転機の一覧"));

                // No letters, or letters that hold no events, gives a single notice box instead of
                // the table. Its wording depends on whether any clients are registered, so zero
                // clients and zero events get different messages.
                if (request.Letters.Count == 0 || eventCount == 0)
                {
                    column.Item().PaddingTop(8)
                        .Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                        .Text(request.TotalCustomerCount == 0
                            ? "現在、登録されている顧客がいません。顧客をご登録いただくと、転機の検出とお便りの作成ができます。"
                            : "対象期間内に、フォローの目印になる転機（月将の切替わり・誕生日）は見つかりませんでした。")
                        .FontSize(10.5f).LineHeight(1.6f);
                }
                else
                {
                    // Suppose three letters each carry a 月将切替 event with the same date and title.
                    // Those three collapse into one row whose name shows the count 3. Events that
                    // differ in date or title stay as separate rows.
                    var all = request.Letters.SelectMany(l => l.Events).ToList();
                    // 月将切替の日は全員共通でまとめ、誕生日は顧客ごとに1行ずつ出す
                    var groups = all.Where(e => e.Kind == RikujinFollowUpKinds.GetsushoSwitch)
                        .GroupBy(e => (e.Date, e.Kind, e.Title))
                        .Select(g => (Date: g.Key.Date, Name: $"全員共通（{g.Count()}名）", Kind: g.Key.Kind, Title: g.Key.Title));
                    var singles = all.Where(e => e.Kind != RikujinFollowUpKinds.GetsushoSwitch).Select(e => (e.Date, Name: e.CustomerName, e.Kind, e.Title));
                    // Rows sort by date first, then by name compared ordinally. On a shared date,
                    // a common row and a birthday row are ordered by the code points of their name
                    // strings.
                    var rows = groups.Concat(singles).OrderBy(e => e.Date).ThenBy(e => e.Name, StringComparer.Ordinal).ToList();

                    column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.30f)).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(74); c.RelativeColumn(); c.ConstantColumn(58); c.RelativeColumn(1.7f);
                        });
                        RikujinToolsPdfCommon.HeaderCells(table, p, ["日付", "お名前", "区分", "内容"]);
                        for (var i = 0; i < rows.Count; i++)
                        {
                            var r = rows[i];
                            // Odd indexes get the Washi shade and even indexes get white, so the
                            // stripes alternate starting with a white first row.
                            var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                            RikujinToolsPdfCommon.Cell(table, p, bg, r.Date.ToString("yyyy/M/d(ddd)", jp), 8.4f);
                            RikujinToolsPdfCommon.Cell(table, p, bg, r.Name, 8.6f, bold: true, color: p.Navy);
                            RikujinToolsPdfCommon.Cell(table, p, bg, r.Kind, 8.4f);
                            RikujinToolsPdfCommon.Cell(table, p, bg, r.Title, 8.2f, color: p.SubInk);
                        }
                    });
                }

                column.Item().PaddingTop(10)
                    .Text("※ 月将の切替わりと誕生日のみを示すもので、吉凶を断定するものではありません。月将は採用流派の基準（既定は中気基準）に従います。")
                    .FontSize(8.2f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddLetterPage(IDocumentContainer container, PdfReportContext ctx, FollowUpCenterPdfRequest request, FollowUpLetterInput letter)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The month in this heading comes from the current clock, not from request.Today.
                PdfReportComponents.AddHeading(column, ctx, "フォローレター", $"{letter.CustomerName} 様　{DateTime.Now:yyyy年M月}");

                column.Item().PaddingTop(12).Text(letter.Greeting).FontSize(10.2f).LineHeight(1.55f);

                column.Item().PaddingTop(14).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, "現在の課式"));
                column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(letter.CurrentStatusLine).FontSize(10.2f).FontColor(p.Ink).LineHeight(1.5f);

                column.Item().PaddingTop(14).Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, "これからの転機のご案内"));

                // A client with no events still gets a page, which shows a short notice in place
                // of the table.
                if (letter.Events.Count == 0)
                {
                    column.Item().PaddingTop(6).Text("対象期間内に、月将の切替わりや誕生日などの目印はありませんでした。")
                        .FontSize(9.6f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(60); c.ConstantColumn(66); c.RelativeColumn();
                        });
                        RikujinToolsPdfCommon.HeaderCells(table, p, ["時期", "区分", "内容"]);
                        for (var i = 0; i < letter.Events.Count; i++)
                        {
                            var e = letter.Events[i];
                            var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                            // Year and weekday are dropped here. The slash becomes the current
                            // culture's date separator, since no culture is passed.
                            RikujinToolsPdfCommon.Cell(table, p, bg, e.Date.ToString("M/d"), 9f);
                            RikujinToolsPdfCommon.Cell(table, p, bg, e.Kind, 9f, bold: true, color: p.Navy);
                            RikujinToolsPdfCommon.Cell(table, p, bg, e.Title, 9f);
                        }
                    });
                }

                column.Item().PaddingTop(6)
                    .Text("※ 転機の時期のみをお知らせするもので、吉凶を断定するものではありません。詳しくは改めての鑑定でご案内いたします。")
                    .FontSize(8.4f).FontColor(p.SubInk);

                column.Item().PaddingTop(16).Text(letter.Closing).FontSize(10.2f).LineHeight(1.55f);

                // The request's disclaimer ends every letter page and comes after the client's
                // closing text.
                column.Item().PaddingTop(10).Text(request.Disclaimer)
                    .FontSize(8.2f).FontColor(p.SubInk).LineHeight(1.45f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
