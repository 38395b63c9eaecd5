/*
 * Builds the monthly almanac PDF. Export checks the build flag and output directory, then creates
 * the directory and a report context. It lays out the calendar page or pages, followed by the
 * closing page. The PDF is written under a timestamped file name, and the result reports the path,
 * file size and page count read back from disk. AddCalendarPages takes the rows and the
 * general-change list from the request and adds nothing of its own.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>六壬暦（指定した月の日ごとに、正午盤の日柱・月将・昼夜貴人・旬空を並べた表）をPDF化する。</summary>
public sealed class RikujinCalendarPdfExporter : IRikujinCalendarPdfExporter
{
    static readonly bool IsPremiumBuild = true;

    public RikujinCalendarPdfResult Export(RikujinCalendarPdfRequest request)
    {
        // ビルドスイッチだけで判別する。
        if (!IsPremiumBuild)
        {
            // Returns an empty path and zero size and pages, without writing any file.
            return new RikujinCalendarPdfResult("", 0, 0, DateTimeOffset.Now, "六壬暦PDFはプロプレミアム版限定の機能です。");
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            // Validation happens before any directory or font work begins.
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Does nothing if the directory already exists.
        Directory.CreateDirectory(request.OutputDirectory);
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        // Pages come out in the order they are added: first the almanac table, then the closing
        // page.
        var doc = Document.Create(container =>
        {
            AddCalendarPages(container, ctx, request);
            RikujinToolsPdfCommon.ClosingPage(container, ctx, "ご利用にあたって", "六壬暦は、指定した月の日ごとに、正午に月将を加えた盤の日柱・月将・昼夜貴人・旬空を並べた資料です。月将は採用した流派（中気基準または節基準）に従い、切り替わる日時は備考欄に記しています。昼貴人は占時が卯〜申、夜貴人は酉〜寅のときに貴人が乗る天盤支です。実際の占断は、占う時刻で立てた課式を基準にしてください。");
        });

        // The local time to the second makes separate exports get separate names. MakeSafeFileName
        // adjusts the name before it is joined to the directory.
        var fileName = PdfReportComponents.MakeSafeFileName($"六壬暦_{request.Year}年{request.Month}月_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);

        // Size and page count are read from the written file, so GeneratePdf must finish first.
        return new RikujinCalendarPdfResult(path, new FileInfo(path).Length, RikujinToolsPdfCommon.CountPages(path), DateTimeOffset.Now, $"六壬暦（{request.Year}年{request.Month}月）を作成しました。");
    }

    private static void AddCalendarPages(IDocumentContainer container, PdfReportContext ctx, RikujinCalendarPdfRequest request)
    {
        var p = ctx.Palette;

        // One page descriptor is enough: when the table runs long, QuestPDF flows it onto more
        // pages and repeats the header row on each.
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"六壬暦　{request.Year}年{request.Month}月", "日ごとの月将・昼夜貴人・旬空（" + request.ProfileName + "）");

                column.Item().PaddingTop(8)
                    .DefaultTextStyle(style => style.LineHeight(1.15f))
                    .Table(table =>
                    {
                        // The fixed widths add up to 282 points. The notes column takes whatever
                        // page width is left.
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(26);              // 日
                            columns.ConstantColumn(24);              // 曜
                            columns.ConstantColumn(40);              // 日柱
                            columns.ConstantColumn(74);              // 月将
                            columns.ConstantColumn(40);              // 昼貴人
                            columns.ConstantColumn(40);              // 夜貴人
                            columns.ConstantColumn(38);              // 旬空
                            columns.RelativeColumn();                // 備考 残り
                        });
                        RikujinToolsPdfCommon.HeaderCells(table, p, "日", "曜", "日柱", "月将", "昼貴人", "夜貴人", "旬空", "備考");

                        // Eight cells are added per day in column order. Skipping or adding a cell
                        // would shift every later row.
                        for (var index = 0; index < request.Days.Count; index++)
                        {
                            var row = request.Days[index];
                            // A day with a note is always yellow. Otherwise odd indexes get Washi
                            // and even ones white, so index 1 without a note is Washi and index 2
                            // with a note is yellow.
                            var background = row.Note.Length > 0 ? "#FBF3DC" : index % 2 == 1 ? p.Washi : "#FFFFFF";

                            // Only the day of the month is shown, for example 7 for the 7th.
                            RikujinToolsPdfCommon.Cell(table, p, background, row.Date.Day.ToString());
                            RikujinToolsPdfCommon.Cell(table, p, background, row.Weekday);
                            RikujinToolsPdfCommon.Cell(table, p, background, row.DayPillar, size: 8.8f, bold: true, color: p.Navy);
                            // 月将名と将支を1列にまとめて「月将名（将支）」にする。
                            RikujinToolsPdfCommon.Cell(table, p, background, $"{row.GetsushoName}（{row.GetsushoBranch}）");
                            RikujinToolsPdfCommon.Cell(table, p, background, row.DayKijinBranch);
                            RikujinToolsPdfCommon.Cell(table, p, background, row.NightKijinBranch);
                            RikujinToolsPdfCommon.Cell(table, p, background, row.KuBo);
                            RikujinToolsPdfCommon.Cell(table, p, background, row.Note, size: 7.4f);
                        }
                    });

                // 切替一覧のボックスは途中で切らずに次ページへ送る。
                column.Item().PaddingTop(10).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Column(box =>
                {
                    box.Item().Text("この月の月将切替").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    // When the request lists no changes, a single sentence replaces the list.
                    if (request.Switches.Count == 0)
                    {
                        box.Item().PaddingTop(4).Text("この暦月に月将の切替はありません（月を通して同じ月将です）。").FontSize(9.5f);
                    }
                    else
                    {
                        foreach (var item in request.Switches)
                        {
                            // Moment is formatted as month/day and 24-hour time, for example 3月20日
                            // 17:06, followed by the term and the from and to generals with their
                            // branches.
                            box.Item().PaddingTop(4).Text($"{item.Moment:M月d日 HH:mm}　{item.TermName}で{item.FromName}（{item.FromBranch}）から{item.ToName}（{item.ToBranch}）へ").FontSize(9.5f);
                        }
                    }

                    // This legend describes the yellow rows produced by the background rule above.
                    box.Item().PaddingTop(6).Text("備考欄の黄色の行は、節気の交節または月将の切替がある日です。").FontSize(8.6f).FontColor(p.SubInk);
                });
            });

            // The footer is added after the content, as on the closing page.
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
