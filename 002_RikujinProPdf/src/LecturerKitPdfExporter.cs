/*
 * Builds a printable lecturer kit as a PDF from one request and writes it to the request's output
 * directory. Export checks the directory, creates a shared report context from the profile, trial
 * flag and theme, and then calls the page builders in a fixed order: cover, worksheet, quiz,
 * answers and glossary. That call order is the order of the sections in the PDF. Each builder sets
 * up its page with ConfigurePage first and adds a footer last. The masked-step count is computed
 * once and is used on the cover, in the summary and in the result.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// 講師キットPDF（プロ限定）。
/// 表紙、立式ワークシート（7手順の穴埋め）、練習問題（4択）、解答と解説、用語メモで構成する。
/// </summary>
public sealed class LecturerKitPdfExporter : ILecturerKitPdfExporter
{
    /// <summary>
    /// This is the write-in space that replaces the conclusion of a masked step on the worksheet;
    /// the answer page still prints the real result.
    /// </summary>
    private const string Blank = "（　　　　　　　　　　）";

    private static readonly bool IsPremiumBuild = true;

    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        // When the flag is off, nothing is written and no directory is created; the result has an
        // empty path, zero counts and only a summary message.
        if (!IsPremiumBuild)
        {
            return new LecturerKitPdfResult(
                OutputPath: string.Empty, BytesWritten: 0, PageCount: 0, MaskedCellCount: 0,
                CreatedAt: DateTimeOffset.Now,
                Message: "講師キットPDFはプロプレミアム版限定の機能です。");
        }

        // Validation runs before any file-system call, so a blank or whitespace path throws
        // ArgumentException instead of creating a directory.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory also succeeds when the directory already exists; it makes sure
        // GeneratePdf has a folder to write into.
        Directory.CreateDirectory(request.OutputDirectory);
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        // For example, if two of the seven steps are flagged IsMasked, this is 2, and both the
        // cover and the summary say "2 箇所".
        var masked = request.Steps.Count(s => s.IsMasked);
        // Every level other than Beginner gets the intermediate label, both in the file name and
        // on the cover.
        var levelLabel = request.Level == LecturerKitLevel.Beginner ? "初級" : "中級";

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, levelLabel, masked);
            AddWorksheetPage(container, ctx, request);
            AddQuizPage(container, ctx, request);
            AddAnswerPage(container, ctx, request);
            AddFaqPage(container, ctx, request);
        });

        // The name combines the level, the chart moment to the minute and the export time to the
        // second, so repeated exports for the same chart get different names.
        var fileName = $"六壬講師キット_{levelLabel}_{request.Moment:yyyyMMdd_HHmm}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf";
        // Only the file name is sanitised; the output directory is combined unchanged.
        var path = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(fileName));
        document.GeneratePdf(path);
        // The FileInfo is read after GeneratePdf, so Length is the size of the file just written.
        var fileInfo = new FileInfo(path);

        return new LecturerKitPdfResult(
            OutputPath: path,
            BytesWritten: fileInfo.Length,
            PageCount: RikujinToolsPdfCommon.CountPages(path),
            MaskedCellCount: masked,
            CreatedAt: DateTimeOffset.Now,
            Message: $"講師キット（{levelLabel}・穴埋め{masked}箇所・練習問題{request.Quiz.Count}問）を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx,
        LecturerKitPdfRequest request, string levelLabel, int masked)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "六壬神課　講師キット", levelLabel + "　" + request.MaterialLabel);

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // A fixed 130-point key column leaves the remaining width for the values.
                        columns.ConstantColumn(130);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "教材の課式", $"{request.Moment:yyyy年M月d日 HH:mm} に立てた課式");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "レベル", levelLabel);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "穴埋め箇所", $"{masked} 箇所（立式7手順のうち）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "練習問題", $"{request.Quiz.Count} 問（4択）");
                    // The creation date comes from the current clock, not from request.Moment,
                    // which is the time of the chart.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                column.Item().PaddingTop(18).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("この教材の使い方").FontSize(11).SemiBold().FontColor(p.Navy);
                    // The last guide line follows the same Beginner test as levelLabel, so the
                    // cover text always matches the level label.
                    box.Item().PaddingTop(5).Text(
                        "1) 「立式ワークシート」で、月将→天地盤→寄宮→四課→貴人・天将→宗門→三伝の順に手順を追い、空欄に結論を書き込みます。根拠と導出は手順ごとに示してあります。\n"
                        + "2) 「練習問題」で、課式の要点を4択で確かめます。\n"
                        + "3) 「解答と解説」で答え合わせをします。\n"
                        + "4) 「用語メモ」は、この課式に出てくる用語の復習用です。\n"
                        + (request.Level == LecturerKitLevel.Beginner
                            ? "初級は立式の起点となる「月将の決定」と「十干寄宮」の結論を穴埋めします。"
                            : "中級は立式7手順のすべての結論を穴埋めします。")).FontSize(9.8f).LineHeight(1.65f);
                });

                column.Item().PaddingTop(16).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n"
                    + "・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.2f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// 手順ごとに「根拠（なぜこうなるか）」と「導出（どう出すか）」を先に示し、
    /// 下部の空欄に結論を書き込む。
    /// </summary>
    private static void AddWorksheetPage(IDocumentContainer container, PdfReportContext ctx,
        LecturerKitPdfRequest request)
    {
        var p = ctx.Palette;
        // 1ページに4手順ずつ載せる。
        var chunks = request.Steps.Chunk(4).ToList();
        // With seven steps, Chunk(4) gives groups of 4 and 3, which makes two worksheet pages; an
        // empty step list makes no worksheet pages.
        for (var page0 = 0; page0 < chunks.Count; page0++)
        {
            var chunk = chunks[page0];
            // The page counter appears only when there is more than one page, for example "（1/2）"
            // and "（2/2）"; a single page shows no counter.
            var label = chunks.Count > 1 ? $"（{page0 + 1}/{chunks.Count}）" : "";
            // The chunk and label are declared inside the loop, so each page's lambda keeps its
            // own group and counter.
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "立式ワークシート", "空欄に結論を書き込みましょう" + label);
                    foreach (var s in chunk)
                    {
                        // ShowEntire keeps each step card on one page instead of splitting it
                        // across a page break.
                        column.Item().PaddingTop(10).ShowEntire().Column(card =>
                        {
                            card.Item().Element(e => RikujinOfficePdfCommon.SectionTitle(e, ctx, $"手順{s.No}　{s.Title}"));
                            card.Item().PaddingTop(4).Text("根拠：" + s.Rule).FontSize(9.2f).LineHeight(1.5f);
                            card.Item().PaddingTop(2).Text("導出：" + s.Derivation).FontSize(9.2f).LineHeight(1.5f).FontColor(p.SubInk);
                            // A masked step gets a white box with the blank; an unmasked step gets
                            // the washi background with its result filled in.
                            card.Item().PaddingTop(4).Background(s.IsMasked ? "#FFFFFF" : p.Washi).Border(1).BorderColor(p.Line).Padding(7)
                                .Text(s.IsMasked ? "結論：" + Blank : "結論：" + s.Result).FontSize(9.8f);
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddQuizPage(IDocumentContainer container, PdfReportContext ctx,
        LecturerKitPdfRequest request)
    {
        // This uses the same four-per-page chunking and counter label as the worksheet; an empty
        // quiz list adds no quiz pages at all.
        var chunks = request.Quiz.Chunk(4).ToList();
        for (var page0 = 0; page0 < chunks.Count; page0++)
        {
            var chunk = chunks[page0];
            var label = chunks.Count > 1 ? $"（{page0 + 1}/{chunks.Count}）" : "";
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "練習問題", "正しいものを1つ選んでください" + label);
                    foreach (var q in chunk)
                    {
                        column.Item().PaddingTop(14).ShowEntire().Column(card =>
                        {
                            card.Item().Text("問" + q.No + "　" + q.Question).FontSize(10.4f).SemiBold().FontColor(ctx.Palette.Navy);
                            // Choices are printed in list order with their own labels, and the
                            // correct one is not marked here.
                            foreach (var choice in q.Choices)
                            {
                                card.Item().PaddingTop(3).PaddingLeft(14).Text(choice.Label + "　" + choice.Text).FontSize(9.8f);
                            }
                        });
                    }
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    private static void AddAnswerPage(IDocumentContainer container, PdfReportContext ctx,
        LecturerKitPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "解答と解説", "ワークシートの結論と練習問題の答え");

                column.Item().PaddingTop(8).Text("立式ワークシートの結論").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(5).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(26);
                        columns.RelativeColumn(1.1f);
                        columns.RelativeColumn(2f);
                    });
                    RikujinToolsPdfCommon.HeaderCells(table, p, "手順", "項目", "結論");
                    // Rows alternate backgrounds by index: index 0 is white, index 1 is washi,
                    // index 2 is white again.
                    for (var index = 0; index < request.Steps.Count; index++)
                    {
                        var s = request.Steps[index];
                        var bg = index % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg, s.No, 8.8f);
                        RikujinToolsPdfCommon.Cell(table, p, bg, s.Title, 8.8f, bold: true, color: p.Navy);
                        // Results that were blanks on the worksheet are printed bold, so they
                        // stand out when the answers are checked.
                        RikujinToolsPdfCommon.Cell(table, p, bg, s.Result, 8.6f, bold: s.IsMasked);
                    }
                });

                column.Item().PaddingTop(14).Text("練習問題の答え").FontSize(11).SemiBold().FontColor(p.Navy);
                foreach (var q in request.Quiz)
                {
                    // FirstOrDefault takes the first choice flagged correct; if none is flagged,
                    // correct is null and the answer line prints an empty label before AnswerText.
                    var correct = q.Choices.FirstOrDefault(c => c.IsCorrect);
                    column.Item().PaddingTop(6).ShowEntire().Column(card =>
                    {
                        card.Item().Text($"問{q.No}　答え：{correct?.Label} {q.AnswerText}").FontSize(9.8f).SemiBold();
                        card.Item().PaddingTop(1).Text(q.Explanation).FontSize(9f).LineHeight(1.5f).FontColor(p.SubInk);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddFaqPage(IDocumentContainer container, PdfReportContext ctx,
        LecturerKitPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "用語メモ", "この課式に出てくる用語");
                // Each glossary entry is a card kept whole on one page; with an empty glossary
                // list the page is still added, with only its heading.
                foreach (var f in request.Faq)
                {
                    column.Item().PaddingTop(8).ShowEntire().Column(card =>
                    {
                        card.Item().Text(f.Question).FontSize(10.2f).SemiBold().FontColor(p.Enji);
                        card.Item().PaddingTop(2).Text(f.Answer).FontSize(9.4f).LineHeight(1.55f);
                    });
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
