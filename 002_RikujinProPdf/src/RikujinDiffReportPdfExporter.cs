/*
 * Builds a PDF that compares a client's past and current readings, saves it under a timestamped
 * file name, and returns the file's path, size, page count and number of changed items. Export
 * validates the request, creates the output folder and one shared report context, then gives
 * QuestPDF a document whose pages are added in a fixed order: cover, changes table, readings,
 * closing note. The three private page builders only read the request and the context's palette
 * and write no state, so page order comes only from the order of the calls inside Document.Create.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// リピーター差分レポートのPDF。
/// 同一人物の過去の課式と現在の課式を、同じ流派・同じ占的で立てて比べ、変わった項目だけを並べる。
///
/// <para>無料版では何もエクスポートしない。画面側でも出せないが、メソッド単体で呼ばれても
/// 生成物が増えないように防御を入れる。</para>
/// </summary>
public sealed class RikujinDiffReportPdfExporter : IRikujinDiffReportPdfExporter
{
    private static readonly bool IsPremiumBuild = true;

    /// <inheritdoc />
    public RikujinDiffReportPdfResult Export(RikujinDiffReportPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new RikujinDiffReportPdfResult(
                string.Empty,
                0,
                0,
                0,
                DateTimeOffset.Now,
                "リピーター差分レポートPDFはプロプレミアム版限定の機能です。");
        }

        // Both checks run before any folder or file is created, so a bad request fails with
        // ArgumentException and leaves the disk untouched.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        var directory = request.OutputDirectory;
        // CreateDirectory also creates missing parent folders and does nothing when the folder
        // already exists, so repeated exports into the same folder are fine.
        Directory.CreateDirectory(directory);
        // One context serves every page, so the cover, the body pages and the closing page share
        // the same profile, trial setting, theme and palette.
        var context = RikujinToolsPdfCommon.CreateContext(
            request.Profile,
            request.IsTrial,
            request.DesignThemeId);

        // Each page builder appends its own page to the container, so swapping these calls
        // reorders the finished PDF.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, context, request);
            AddChangesPage(container, context, request);
            AddReadingsPage(container, context, request);
            RikujinToolsPdfCommon.ClosingPage(
                container,
                context,
                "ご利用にあたって",
                $"本レポートは、{request.CustomerName} 様の過去の課式と現在の課式を、" +
                "同じ流派・同じ占的で立てて比べ、課体・三伝・用神のうち切り替わった項目だけを並べたものです。" +
                "吉凶を断定するものではなく、次回の鑑定でお話しする話題の目印としてご活用ください。");
        });

        // Sanitising is done twice: once on the customer name and once on the whole file name. The
        // local timestamp has only second precision, so two exports for the same customer within
        // one second get the same file name.
        var path = Path.Combine(
            directory,
            PdfReportComponents.MakeSafeFileName(
                $"{RikujinToolsPdfCommon.SafeName(request.CustomerName)}_差分レポート_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));

        document.GeneratePdf(path);

        // Size and page count are both read back from the written file, so they describe what is
        // actually on disk. The timestamp here is taken after generation and may differ from the
        // one in the file name.
        return new RikujinDiffReportPdfResult(
            path,
            new FileInfo(path).Length,
            RikujinToolsPdfCommon.CountPages(path),
            request.Data.Changes.Count,
            DateTimeOffset.Now,
            $"差分レポートを作成しました（切替わり {request.Data.Changes.Count} 件）。");
    }

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext context,
        RikujinDiffReportPdfRequest request)
    {
        var palette = context.Palette;
        var data = request.Data;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, context);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    context,
                    "リピーター差分レポート",
                    "前回の課式からの、課体・三伝・用神の切替わり");

                // A fixed 130-point key column, with the value column taking the rest of the page
                // width.
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(130);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, context, "お名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(table, context, "占的", request.PurposeLabel);
                    PdfReportComponents.AddKeyValueRow(table, context, "使用流派", request.ProfileName);
                    // Both times use the pattern year年month月day日 with no leading zeros on month
                    // and day, followed by 24-hour hours and minutes.
                    PdfReportComponents.AddKeyValueRow(table, context, "過去の課式", $"{data.PastMoment:yyyy年M月d日 HH:mm}");
                    PdfReportComponents.AddKeyValueRow(table, context, "現在の課式", $"{data.NowMoment:yyyy年M月d日 HH:mm}");
                    PdfReportComponents.AddKeyValueRow(table, context, "切替わった項目", $"{data.Changes.Count} 件");
                    PdfReportComponents.AddKeyValueRow(table, context, "変わらなかった項目", $"{data.UnchangedLabels.Count} 件");
                });

                column.Item().PaddingTop(16).Text("課式のあらまし").FontSize(11).SemiBold().FontColor(palette.Navy);

                // Each line shows the past value, an arrow, then the current value, so the client
                // sees both sides even where nothing changed.
                column.Item().PaddingTop(4)
                    .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(10)
                    .Column(box =>
                    {
                        box.Item().Text(
                            $"月将　{data.PastGetsusho} → {data.NowGetsusho}").FontSize(10);
                        box.Item().PaddingTop(4).Text(
                            $"課体　{data.PastKatai} → {data.NowKatai}").FontSize(10);
                    });

                column.Item().PaddingTop(18)
                    .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(12)
                    .Text(
                        "同じ流派・同じ占的で、過去と現在の課式を立てて比べました。" +
                        "月将は参考として載せ、切替わりの対象は課体・宗門・三伝・用神です。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, context);
        });
    }

    private static void AddChangesPage(
        IDocumentContainer container,
        PdfReportContext context,
        RikujinDiffReportPdfRequest request)
    {
        var palette = context.Palette;
        var data = request.Data;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, context);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    context,
                    "切替わった項目",
                    "過去の課式と現在の課式で異なる項目だけを並べています");

                // With no changes, a note replaces the table, so a header row never appears
                // without data rows.
                if (data.Changes.Count == 0)
                {
                    column.Item().PaddingTop(14)
                        .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(12)
                        .Text("課体・三伝・用神に切替わった項目はありませんでした。")
                        .FontSize(10.5f).LineHeight(1.6f);
                }
                else
                {
                    column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            // Two fixed narrow columns (44 and 80 points) for category and item,
                            // with the remaining width split equally between the past and current
                            // values.
                            columns.ConstantColumn(44);
                            columns.ConstantColumn(80);
                            columns.RelativeColumn();
                            columns.RelativeColumn();
                        });

                        RikujinToolsPdfCommon.HeaderCells(table, palette, "区分", "項目", "過去", "現在");

                        for (var i = 0; i < data.Changes.Count; i++)
                        {
                            var item = data.Changes[i];
                            // Striping starts white: rows at index 0, 2, … are white and rows at
                            // index 1, 3, … use the palette's Washi color. For three changes the
                            // rows are white, Washi, white.
                            var bg = i % 2 == 1 ? palette.Washi : "#FFFFFF";
                            // Only the category and current-value cells pass the extra flag and a
                            // color, which sets them apart from the label and past cells.
                            RikujinToolsPdfCommon.Cell(table, palette, bg, item.Category, 8.8f, true, palette.Navy);
                            RikujinToolsPdfCommon.Cell(table, palette, bg, item.Label, 8.8f);
                            RikujinToolsPdfCommon.Cell(table, palette, bg, item.Past, 8.8f);
                            RikujinToolsPdfCommon.Cell(table, palette, bg, item.Now, 8.8f, true, palette.Enji);
                        }
                    });
                }

                // ShowEntire keeps this box whole, so if it does not fit below the table it moves
                // to the next page instead of splitting.
                column.Item().PaddingTop(14).ShowEntire()
                    .Background(palette.Washi).Border(1).BorderColor(palette.Line).Padding(10)
                    .Column(box =>
                    {
                        box.Item().Text("変わらなかった項目").FontSize(10.5f).SemiBold().FontColor(palette.Navy);
                        // Labels are joined with "・". Labels A and B become "A・B", and an empty
                        // list prints "なし".
                        box.Item().PaddingTop(4).Text(
                                data.UnchangedLabels.Count == 0
                                    ? "なし"
                                    : string.Join("・", data.UnchangedLabels))
                            .FontSize(9.6f).LineHeight(1.55f);
                    });
            });

            PdfReportComponents.AddFooter(page, context);
        });
    }

    private static void AddReadingsPage(
        IDocumentContainer container,
        PdfReportContext context,
        RikujinDiffReportPdfRequest request)
    {
        var palette = context.Palette;
        var data = request.Data;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, context);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    context,
                    "切替わりの読み",
                    "切替わった項目について、現在の課式での読み");

                // The empty-state check uses the number of readings, not the number of changes.
                // With zero readings the loop below adds nothing, so only this note appears.
                if (data.Readings.Count == 0)
                {
                    column.Item().PaddingTop(14)
                        .Text("切替わった項目がないため、読みの追加はありません。")
                        .FontSize(10.5f).FontColor(palette.SubInk);
                }

                foreach (var reading in data.Readings)
                {
                    // Each reading is shown as a section heading from its title, followed by its
                    // body text, in list order.
                    column.Item().PaddingTop(14).Element(e =>
                        PdfReportComponents.SectionHeading(e, context, reading.Title));
                    column.Item().PaddingTop(5).Text(reading.Body)
                        .FontSize(10.5f).LineHeight(1.7f).FontColor(palette.Ink);
                }
            });

            PdfReportComponents.AddFooter(page, context);
        });
    }
}
