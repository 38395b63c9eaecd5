/*
 * Builds a single mail-reading PDF from a drafted reply: a heading with customer, category and
 * target length, then the greeting, and the draft split into headed sections with empty ones
 * dropped. The closing and disclaimer follow last. Customer name, output directory and draft are
 * all validated before any folder is created, so rejected input leaves nothing on disk. The output
 * name combines customer name, timestamp and category, sanitized as a whole.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    private static readonly bool IsPremiumBuild = true;

    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new MailReadingPdfResult(
                string.Empty,
                0,
                0,
                0,
                DateTimeOffset.Now,
                "メール鑑定パックPDFはプロプレミアム版限定の機能です。");
        }

        // All three checks run before CreateDirectory, so a failing request creates no folder.
        if (string.IsNullOrWhiteSpace(request.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(request));

        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));

        if (string.IsNullOrWhiteSpace(request.DraftBody)) throw new ArgumentException("Draft body is required (先に「ドラフトを生成」してください).", nameof(request));

        Directory.CreateDirectory(request.OutputDirectory);
        // No design theme id is passed, so this document does not take a theme choice from the
        // request.
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, null);

        // 本文を見出しごとに分け、空は除く
        var paragraphs = PdfReportComponents.SplitReadingTextOrdered(request.DraftBody)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // Only one page is declared; a long draft flows onto further physical pages, which
        // CountPages picks up afterwards.
        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);
                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(
                        column, ctx, "メール鑑定",
                        $"{request.CustomerName} 様　テーマ：{request.CategoryLabel}　（目標 {request.TargetChars}字）");

                    column.Item().PaddingTop(10).Text(request.Greeting)
                        .FontSize(9.8f).LineHeight(1.5f);

                    // Each section header is wrapped in brackets and set bold in the accent
                    // colour, followed by its body text.
                    foreach (var (header, body) in paragraphs)
                    {
                        column.Item().PaddingTop(9).Text($"【{header}】")
                            .FontSize(10.5f).Bold().FontColor(ctx.Palette.Enji);
                        column.Item().PaddingTop(2).Text(body)
                            .FontSize(9.8f).LineHeight(1.52f).FontColor(ctx.Palette.Ink);
                    }

                    column.Item().PaddingTop(10).Text(request.Closing)
                        .FontSize(9.8f).LineHeight(1.5f);

                    column.Item().PaddingTop(8).Text(request.Disclaimer)
                        .FontSize(8.2f).FontColor(ctx.Palette.SubInk).LineHeight(1.45f);
                });
                PdfReportComponents.AddFooter(page, ctx);
            });
        });

        // CustomerName and CategoryLabel go into the name unchanged; MakeSafeFileName is applied
        // to the whole string.
        var fileName = $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_メール鑑定_{request.CategoryLabel}.pdf";
        var outputPath = Path.Combine(request.OutputDirectory, PdfReportComponents.MakeSafeFileName(fileName));
        document.GeneratePdf(outputPath);
        var pages = RikujinToolsPdfCommon.CountPages(outputPath);
        // CharCount is the length of the raw DraftBody in UTF-16 code units, headings and
        // whitespace included, and it excludes the greeting, closing and disclaimer.
        return new MailReadingPdfResult(
            OutputPath: outputPath,
            BytesWritten: new FileInfo(outputPath).Length,
            PageCount: pages,
            CharCount: request.DraftBody.Length,
            CreatedAt: DateTimeOffset.Now,
            Message: $"メール鑑定PDF（{request.CategoryLabel}・{pages}頁）を作成しました。");
    }
}
