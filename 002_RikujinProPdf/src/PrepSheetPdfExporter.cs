/*
 * Builds one dated preparation PDF: a single "no readings today" page when there are no
 * appointments, otherwise one page per appointment in ScheduledAt order. Each appointment page
 * starts with booking rows. It then shows either a plain note when Snapshot is null, or the
 * reading summary, last-reading notes and turning points. Every appointment page ends with a blank
 * notes box. The file is written under a timestamped, sanitized name and then read back to count
 * its pages for the result.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// Gates the export; when false, Export writes nothing and returns a result with an empty path,
    /// zero size and zero pages plus a premium-only message.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;

    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new PrepSheetPdfResult(
                string.Empty,
                0,
                0,
                DateTimeOffset.Now,
                "鑑定準備シートPDFはプロプレミアム版限定の機能です。");
        }

        // A blank or whitespace directory is rejected before any folder is created;
        // CreateDirectory is a no-op when the folder already exists.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);
        // The same context is handed to every page builder, so all pages share one palette, page
        // setup and footer.
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        var document = Document.Create(container =>
        {
            // An empty list still yields one page, so the PDF never has zero pages; OrderBy is
            // stable, so appointments at the same time keep their input order.
            if (request.Appointments.Count == 0) AddEmptyDayPage(container, ctx, request.TargetDate);
            else
                foreach (var appt in request.Appointments.OrderBy(a => a.ScheduledAt))
                    AddAppointmentPage(container, ctx, request.TargetDate, appt);
        });

        // Target date as yyyyMMdd plus the current clock time as HHmmss, so repeat exports for one
        // day get distinct names unless they fall in the same second.
        var fileName = $"{request.TargetDate:yyyyMMdd}_{DateTime.Now:HHmmss}_鑑定準備シート.pdf";
        var outputPath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(fileName));
        document.GeneratePdf(outputPath);
        // Counted from the written file because a page whose content overflows continues onto
        // further physical pages, so the count can exceed the number of appointments.
        var pages = RikujinToolsPdfCommon.CountPages(outputPath);
        return new PrepSheetPdfResult(
            OutputPath: outputPath,
            BytesWritten: new FileInfo(outputPath).Length,
            PageCount: pages,
            CreatedAt: DateTimeOffset.Now,
            Message: $"{request.TargetDate:yyyy年M月d日}の鑑定準備シートを作成しました（予約 {request.Appointments.Count} 件・{pages}頁）。");
    }

    private static void AddEmptyDayPage(IDocumentContainer container, PdfReportContext ctx, DateOnly targetDate)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The ddd weekday name follows the current culture.
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート", $"{targetDate:yyyy年M月d日（ddd）}");
                column.Item()
                    .PaddingTop(20)
                    .Background(p.Washi)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Padding(14)
                    .Text("本日の鑑定予定はありません。")
                    .FontSize(11)
                    .LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddAppointmentPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        DateOnly targetDate,
        PrepSheetAppointmentInput appt)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // LocalDateTime converts the booking time to the machine's time zone before
                // formatting.
                PdfReportComponents.AddHeading(
                    column, ctx, "鑑定準備シート",
                    $"{targetDate:yyyy年M月d日（ddd）}　{appt.ScheduledAt.LocalDateTime:HH:mm}〜");

                // Fixed 90pt label column with the value taking the remaining width; a blank Theme
                // or Memo becomes a dash.
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(90);
                        c.RelativeColumn();
                    });
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "お名前", $"{appt.CustomerName} 様");
                    RikujinOfficePdfCommon.CompactRow(table, ctx, "時刻", $"{appt.ScheduledAt.LocalDateTime:HH:mm}");
                    RikujinOfficePdfCommon.CompactRow(
                        table, ctx, "メニュー", string.IsNullOrWhiteSpace(appt.Theme) ? "—" : appt.Theme);
                    RikujinOfficePdfCommon.CompactRow(
                        table, ctx, "予約メモ", string.IsNullOrWhiteSpace(appt.Memo) ? "—" : appt.Memo);
                });

                // A null Snapshot means only booking data is available; UnmatchedReason, when
                // given, replaces the default explanation.
                if (appt.Snapshot is null)
                {
                    column.Item()
                        .PaddingTop(12)
                        .Background(p.Washi)
                        .Border(1)
                        .BorderColor(p.Line)
                        .Padding(10)
                        .Text(appt.UnmatchedReason ?? "この方は顧客DBに氏名が一致する登録がないため、予約情報のみを表示しています。")
                        .FontSize(9.8f)
                        .LineHeight(1.5f)
                        .FontColor(p.SubInk);
                }
                else
                {
                    var snap = appt.Snapshot;
                    column.Item().PaddingTop(10).Element(e =>
                        RikujinOfficePdfCommon.SectionTitle(e, ctx, "当日の課式（コックピットの要約）"));
                    // Eight fixed rows whose snapshot strings are passed through as-is, with no
                    // dash fallback like the booking rows have.
                    column.Item().PaddingTop(4).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(90);
                            c.RelativeColumn();
                        });
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "課式", snap.SummaryLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "四柱", snap.PillarsLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "月将・占時", snap.GetsushoLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "課体", snap.KataiLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "三伝", snap.SandenLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "神殺", snap.ShinsatsuLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "年命・行年", snap.NenmeiLine);
                        RikujinOfficePdfCommon.CompactRow(table, ctx, "月将の周期", snap.NextSwitchLine);
                    });

                    column.Item().PaddingTop(10).Element(e =>
                        RikujinOfficePdfCommon.SectionTitle(e, ctx, "前回鑑定の要点"));
                    column.Item()
                        .PaddingTop(4)
                        .Background(p.Washi)
                        .Border(1)
                        .BorderColor(p.Line)
                        .Padding(8)
                        .Column(inner =>
                        {
                            // A null LastReadingSummary prints the first-visit note instead; the
                            // recent-memo line is added only when LastCockpitNoteSummary is
                            // present.
                            inner.Item().Text(appt.LastReadingSummary is null
                                    ? "前回の鑑定履歴は見つかりませんでした（初回の可能性があります）。"
                                    : $"前回鑑定：{appt.LastReadingSummary}")
                                .FontSize(9.4f)
                                .FontColor(p.Ink);
                            if (appt.LastCockpitNoteSummary is not null)
                            {
                                inner.Item().PaddingTop(3).Text($"直近の鑑定メモ：{appt.LastCockpitNoteSummary}")
                                    .FontSize(9)
                                    .FontColor(p.SubInk)
                                    .LineHeight(1.4f);
                            }
                        });

                    column.Item().PaddingTop(10).Element(e =>
                        RikujinOfficePdfCommon.SectionTitle(e, ctx, "直近の転機（上位3件）"));
                    // Every entry in UpcomingTurningPoints is rendered in the order given; nothing
                    // here trims or sorts the list.
                    if (appt.UpcomingTurningPoints.Count == 0)
                    {
                        column.Item().PaddingTop(4).Text("当面、月将の切替わりや誕生日などの転機の目印はありません。")
                            .FontSize(9.4f)
                            .FontColor(p.SubInk);
                    }
                    else
                    {
                        column.Item().PaddingTop(4).Table(table =>
                        {
                            // Date and kind each get 70pt, and the title takes the rest of the
                            // width.
                            table.ColumnsDefinition(c =>
                            {
                                c.ConstantColumn(70);
                                c.ConstantColumn(70);
                                c.RelativeColumn();
                            });
                            foreach (var ev in appt.UpcomingTurningPoints)
                            {
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(ev.Date.ToString("yyyy/M/d")).FontSize(8.4f);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(ev.Kind).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(ev.Title).FontSize(8.4f);
                            }
                        });
                    }
                }

                // The notes box is drawn on every appointment page, matched or not, at a fixed
                // 90pt height, so the writing area is the same size on each page.
                column.Item().PaddingTop(10).Element(e =>
                    RikujinOfficePdfCommon.SectionTitle(e, ctx, "当日の話題メモ"));
                column.Item()
                    .PaddingTop(4)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Height(90)
                    .Padding(8)
                    .Text("")
                    .FontSize(10);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
