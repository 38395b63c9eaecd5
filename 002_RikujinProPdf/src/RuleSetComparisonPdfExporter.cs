/*
 * Builds and saves a single PDF comparing one chart recast under several school rule variants,
 * then reports its path, byte size, page count and how many variants differ from the standard.
 * Export validates the output folder, counts the differing entries, and then adds pages in a fixed
 * order: an overview page, a results page and a closing usage note. Both page builders read the
 * same request and the same report context, which supplies the palette and theme. In the tables,
 * each cell is tinted yellow when its value differs from the entry flagged as the baseline.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf
{
    /// <summary>流派比較の結果を1枚のPDFにまとめて書き出します（プレミアム版の機能）。</summary>
    public sealed class RuleSetComparisonPdfExporter : IRuleSetComparisonPdfExporter
    {
        /// <summary>プレミアム版かどうか。</summary>
        private static readonly bool IsPremiumBuild = true;

        public RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request)
        {
            // When the flag is false, a result with an empty path, zero size, zero pages and zero
            // differences is returned with a message, and no file is written.
            if (!IsPremiumBuild)
            {
                return new RuleSetComparisonPdfResult("", 0L, 0, 0, DateTimeOffset.Now, "流派比較PDFはプロプレミアム版限定の機能です。");
            }
            if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            {
                throw new ArgumentException("Output directory is required.", nameof(request));
            }
            // CreateDirectory does nothing if the folder already exists, so repeated exports into
            // the same folder succeed.
            Directory.CreateDirectory(request.OutputDirectory);

            var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);
            // This count comes only from the memo text: a non-baseline entry counts as differing
            // unless its memo starts with the "same as standard" phrase. It is separate from the
            // cell-by-cell comparison that colours the tables. The overview page and the returned
            // result both show this figure.
            var differing = request.Entries.Count(e => !e.IsBaseline && !e.DifferenceMemo.StartsWith("標準と同一", StringComparison.Ordinal));

            var document = Document.Create(container =>
            {
                // The order of these three calls sets the page order in the PDF.
                AddOverviewPage(container, ctx, request, differing);
                AddTablePage(container, ctx, request);
                RikujinToolsPdfCommon.ClosingPage(container, ctx, "ご利用にあたって", "流派比較は、同じ日時の同じ課式を、月将の切替基準（中気／節）・貴人の新旧・渉害法の数え方の組合せで立て直し、結果の違いを並べた資料です。流派ごとの優劣を示すものではなく、どの条件で読んだ結果かを鑑定書に明記するための下調べとしてご利用ください。黄色の欄は標準条件と結果が異なる箇所です。");
            });
            var safeName = RikujinToolsPdfCommon.SafeName(request.CustomerName);
            // The file name is the sanitised customer name plus an underscore, then the label,
            // then the chart moment as yyyyMMdd_HHmm, then the export time as yyyyMMdd_HHmmss. The
            // export time keeps repeated exports of the same chart from overwriting each other.
            // When the sanitised name is empty, the name and its underscore are left out.
            var filePath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(
                $"{(safeName.Length > 0 ? safeName + "_" : "")}流派比較_{request.Moment:yyyyMMdd_HHmm}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));
            document.GeneratePdf(filePath);

            // The size and page count are read back from the saved file, so this must run after
            // GeneratePdf.
            return new RuleSetComparisonPdfResult(filePath, new FileInfo(filePath).Length, RikujinToolsPdfCommon.CountPages(filePath), differing, DateTimeOffset.Now, $"流派比較（{request.Entries.Count}流派・標準と異なる{differing}件）を作成しました。");
        }

        private static void AddOverviewPage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request, int differing)
        {
            PdfPalette p = ctx.Palette;
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "流派比較レポート", "同じ課式を、流派の条件を変えて立て直した比較表");
                    // The table has a fixed 130-point label column, and the value column takes the
                    // remaining width.
                    column.Item().PaddingTop(20).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(130);
                            columns.RelativeColumn();
                        });
                        PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", request.CustomerName + " 様");
                        PdfReportComponents.AddKeyValueRow(table, ctx, "基準日時", $"{request.Moment:yyyy年M月d日 HH:mm}");
                        PdfReportComponents.AddKeyValueRow(table, ctx, "占的", request.PurposeLabel);
                        PdfReportComponents.AddKeyValueRow(table, ctx, "比較した流派", $"{request.Entries.Count} 種");
                        PdfReportComponents.AddKeyValueRow(table, ctx, "標準と結果が異なる流派", $"{differing} 種");
                        PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                    });
                    column.Item().PaddingTop(18).Text("比較している3つの軸").FontSize(11).SemiBold().FontColor(p.Navy);
                    // Each axis note becomes its own bordered box, in request order. An empty list
                    // leaves only the heading.
                    foreach (string note in request.AxisNotes)
                    {
                        column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(9)
                            .Text(note).FontSize(9.6f).LineHeight(1.6f);
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }

        private static void AddTablePage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request)
        {
            PdfPalette p = ctx.Palette;
            // The first entry flagged IsBaseline is the reference for highlighting. When no entry
            // is flagged, baseline is null and every cell stays white.
            RuleSetComparisonPdfEntry? baseline = request.Entries.FirstOrDefault(e => e.IsBaseline);
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "流派ごとの結果", "月将・貴人・宗門・課体・吉凶");
                    column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(1.9f);
                            columns.RelativeColumn();
                            columns.RelativeColumn(1.35f);
                            columns.RelativeColumn(0.9f);
                            columns.RelativeColumn(0.9f);
                            // There are six columns, matching the six header labels. QuestPDF
                            // fills table cells in order, so each entry must add exactly six
                            // cells, or the following rows shift.
                            columns.ConstantColumn(30);
                        });
                        RikujinToolsPdfCommon.HeaderCells(table, p, ["流派", "月将", "貴人", "宗門", "課体", "吉凶"]);
                        foreach (RuleSetComparisonPdfEntry e in request.Entries)
                        {
                            // The first cell stacks the variant name above a smaller line listing
                            // its axes.
                            table.Cell().BorderBottom(0.7f).BorderColor(p.Line).Padding(3).Column(c =>
                            {
                                c.Item().Text(e.Name).FontSize(8.8f).SemiBold().FontColor(p.Navy);
                                c.Item().PaddingTop(1).Text(e.Axes).FontSize(6.8f).FontColor(p.SubInk);
                            });
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Getsusho, baseline?.Getsusho), e.Getsusho, 8.2f);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Kijin, baseline?.Kijin), e.Kijin, 8.2f);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Somon, baseline?.Somon), e.Somon, 8.2f);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Katai, baseline?.Katai), e.Katai, 8.2f, bold: true);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Level, baseline?.Level), e.Level, 8.4f, bold: true, color: p.Enji);

                            // This local function captures the current entry and the baseline. It
                            // returns pale yellow only for a non-baseline row whose value is not
                            // ordinally equal to the baseline's value, so the baseline row itself
                            // is never tinted. For example, if the baseline Kijin is "A" and this
                            // entry's Kijin is "B", the cell gets "#FBF3DC"; if both are "A", it
                            // gets "#FFFFFF".
                            string Diff(string value, string? baseValue) => baseline is not null && !e.IsBaseline && value != baseValue ? "#FBF3DC" : "#FFFFFF";
                        }
                    });

                    column.Item().PaddingTop(14).Text("三伝（支・天将・六親）").FontSize(11).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).DefaultTextStyle(x => x.LineHeight(1.25f)).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(1.5f);
                            columns.RelativeColumn();
                            columns.RelativeColumn();
                            columns.RelativeColumn();
                        });
                        RikujinToolsPdfCommon.HeaderCells(table, p, ["流派", "初伝", "中伝", "末伝"]);
                        foreach (RuleSetComparisonPdfEntry e in request.Entries)
                        {
                            // The name cell is always white, and the three branch cells that
                            // follow are compared with the same rule as the first table.
                            RikujinToolsPdfCommon.Cell(table, p, "#FFFFFF", e.Name, 8.2f, bold: true, color: p.Navy);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Shoden, baseline?.Shoden), e.Shoden, 8f);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Chuden, baseline?.Chuden), e.Chuden, 8f);
                            RikujinToolsPdfCommon.Cell(table, p, Diff(e.Matsuden, baseline?.Matsuden), e.Matsuden, 8f);

                            string Diff(string value, string? baseValue) => baseline is not null && !e.IsBaseline && value != baseValue ? "#FBF3DC" : "#FFFFFF";
                        }
                    });

                    // ShowEntire keeps the memo box whole, moving it to the next page instead of
                    // splitting it when it does not fit. Every entry's memo is listed here,
                    // including the baseline's.
                    column.Item().PaddingTop(12).ShowEntire().Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Column(box =>
                    {
                        box.Item().Text("標準条件との差").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        foreach (RuleSetComparisonPdfEntry e in request.Entries)
                        {
                            box.Item().PaddingTop(3).Text("・" + e.Name + "：" + e.DifferenceMemo).FontSize(9.2f).LineHeight(1.5f);
                        }
                    });
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }
}
