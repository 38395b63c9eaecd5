/*
 * Renders a family relation report into a PDF file and returns where it was written along with its
 * size and page count. Export checks the request and creates the output folder. It then fills the
 * document in a fixed order: the matrix page, the pair page and the closing note. Both page
 * builders read the same request. RelationAt and RelationBg turn the request's pair list into the
 * symmetric grid and its cell colours.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// 家族相性マトリクスPDF（★プレミアム限定機能）。
///
/// 年命（生まれ年の十二支の宮）について、六合・対冲の関係を全組み、
/// 家族のシートで一覧にする。判定は概算。断定しない。
/// </summary>
public sealed class FamilyMatrixPdfExporter : IFamilyMatrixPdfExporter
{
    /// <summary>
    /// When this is false, Export writes no file. It returns a result with an empty path, zero
    /// counts and a premium-only message.
    /// </summary>
    private static readonly bool IsPremiumBuild = true;

    public FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new FamilyMatrixPdfResult(
                "",
                0,
                0,
                0,
                DateTimeOffset.Now,
                "家族相性マトリクスPDFはプロプレミアム版限定の機能です。");
        }

        // The member count is checked before the output directory, so a bad count is reported even
        // when the directory is also missing.
        if (request.Members.Count < FamilyMatrixLimits.MinMembers || request.Members.Count > FamilyMatrixLimits.MaxMembers)
        {
            throw new ArgumentException("家族の人数は2〜6名です。", nameof(request));
        }
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory also creates any missing parent folders, and it does nothing if the
        // folder already exists.
        Directory.CreateDirectory(request.OutputDirectory);
        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        // Pages appear in the order they are added inside this lambda, so the closing note always
        // comes last.
        var doc = Document.Create(container =>
        {
            AddMatrixPage(container, ctx, request);
            AddPairPage(container, ctx, request);
            RikujinToolsPdfCommon.ClosingPage(container, ctx, "ご利用にあたって",
                "家族相性マトリクスは、ご家族それぞれの年命（生まれ年の十二支）を同じ課式の盤に重ね、年命同士の六合・対冲の関係を一覧にした資料です。六合は穏やかに支え合いやすい関係、対冲は価値観の違いが表に出やすい関係を示す傾向の目安であり、ご家族の関係の良し悪しを決めるものではありません。お互いの違いを知り、思いやりの手がかりとしてご活用ください。");
        });

        // The file name puts the family name first and a local-time stamp to the second at the
        // end. Exports for different families, or at different seconds, therefore get different
        // file names.
        var fileName = PdfReportComponents.MakeSafeFileName($"{RikujinToolsPdfCommon.SafeName(request.FamilyName)}_家族相性マトリクス_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(filePath);

        // The size and page count are read back from the written file. The pair count is taken as
        // given in request.Pairs and is not derived from the member count; four members would give
        // six pairs only if the caller supplies all six.
        return new FamilyMatrixPdfResult(
            filePath,
            new FileInfo(filePath).Length,
            RikujinToolsPdfCommon.CountPages(filePath),
            request.Pairs.Count,
            DateTimeOffset.Now,
            $"家族相性マトリクス（{request.Members.Count}名・{request.Pairs.Count}組）を作成しました。");
    }

    /// <summary>
    /// The indices are put in order first, so cells (3,1) and (1,3) both look up the pair with
    /// IndexA 1 and IndexB 3. This keeps the grid symmetric. If no pair matches, the result is an
    /// empty string; if several match, the first one wins.
    /// </summary>
    private static string RelationAt(FamilyMatrixPdfRequest request, int a, int b)
    {
        if (a == b)
        {
            return "—";
        }
        var lo = Math.Min(a, b);
        var hi = Math.Max(a, b);
        var pair = request.Pairs.FirstOrDefault(p => p.IndexA == lo && p.IndexB == hi);
        return pair?.Relation ?? "";
    }

    /// <summary>
    /// Any relation other than the three named here, including an empty string and "どちらでもない", gets
    /// a white cell.
    /// </summary>
    private static string RelationBg(string relation, PdfPalette p) => relation switch
    {
        "六合" => "#EAF3E6",
        "対冲" => "#F8E6E2",
        "—" => p.Washi,
        _ => "#FFFFFF"
    };

    private static void AddMatrixPage(IDocumentContainer container, PdfReportContext ctx, FamilyMatrixPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族相性マトリクス",
                    $"{request.FamilyName}　{request.Members.Count}名の年命の関係");
                // SharedChartLine is printed as it stands, under the heading.
                column.Item().PaddingTop(8).Text(request.SharedChartLine).FontSize(9.6f).LineHeight(1.6f).FontColor(p.SubInk);

                column.Item().PaddingTop(14).Text("ご家族の年命・行年").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    // The six column definitions must match the six header cells and the six cells
                    // added per row. Otherwise the cells shift into the next row.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(24);
                        columns.RelativeColumn(1.4f);
                        columns.RelativeColumn(1.0f);
                        columns.ConstantColumn(54);
                        columns.ConstantColumn(54);
                        columns.ConstantColumn(54);
                    });
                    RikujinToolsPdfCommon.HeaderCells(table, p, "No", "お名前", "生年月日", "年命", "行年", "虚歳");
                    for (var i = 0; i < request.Members.Count; i++)
                    {
                        var m = request.Members[i];
                        // Odd rows (the 2nd, 4th and so on) get the washi shade, which gives a
                        // striped table.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg, (i + 1).ToString(), 9);
                        RikujinToolsPdfCommon.Cell(table, p, bg, m.DisplayName, 9.4f, bold: true, color: p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, bg, m.BirthDate.ToString("yyyy年M月d日"), 9);
                        RikujinToolsPdfCommon.Cell(table, p, bg, m.NenmeiBranch, 9.4f, bold: true);
                        RikujinToolsPdfCommon.Cell(table, p, bg, m.KounenBranch, 9.4f);
                        RikujinToolsPdfCommon.Cell(table, p, bg, $"{m.Age}歳", 9);
                    }
                });

                column.Item().PaddingTop(16).Text("年命の関係マトリクス").FontSize(11).SemiBold().FontColor(p.Navy);
                // The grid has one label column plus one column per member. Each row adds 1 + n
                // cells, so cells fill row by row with no wrap-around.
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.5f);
                        for (var i = 0; i < request.Members.Count; i++)
                        {
                            columns.RelativeColumn(1f);
                        }
                    });
                    // Header row
                    table.Header(header =>
                    {
                        // The empty corner cell lines the member headers up above the value
                        // columns.
                        header.Cell().Background(p.Navy).Padding(3.5f).Text("").FontSize(8.4f);
                        for (var i = 0; i < request.Members.Count; i++)
                        {
                            header.Cell().Background(p.Navy).Padding(3.5f).AlignCenter()
                                .Text($"{i + 1} {request.Members[i].DisplayName}").FontSize(7.8f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var r = 0; r < request.Members.Count; r++)
                    {
                        table.Cell().Background(p.Washi).BorderBottom(0.7f).BorderColor(p.Line).Padding(3.5f)
                            .Text($"{r + 1} {request.Members[r].DisplayName}").FontSize(8.2f).SemiBold().FontColor(p.Navy);
                        for (var c = 0; c < request.Members.Count; c++)
                        {
                            var rel = RelationAt(request, r, c);
                            // Only "どちらでもない" is shown as "−". Every other relation string,
                            // including an empty one, is printed unchanged.
                            table.Cell().Background(RelationBg(rel, p)).BorderBottom(0.7f).BorderColor(p.Line).Padding(3.5f)
                                .AlignCenter().Text(rel == "どちらでもない" ? "−" : rel).FontSize(9.2f).SemiBold();
                        }
                    }
                });
                column.Item().PaddingTop(5).Text("※ 緑＝六合（穏やかに支え合いやすい傾向）／赤＝対冲（価値観の違いが表に出やすい傾向）／「−」＝どちらの関係でもない。年命同士の関係のみを示した目安です。")
                    .FontSize(8.4f).LineHeight(1.5f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lists the pairs in the order they appear in the request. IndexA and IndexB are used directly
    /// as positions in Members, with no bounds check here.
    /// </summary>
    private static void AddPairPage(IDocumentContainer container, PdfReportContext ctx, FamilyMatrixPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "二人ずつの関係", "全組み合わせの年命の関係");
                // The default line height applies to every cell in the table, so the two-line
                // combination cells get a little extra spacing.
                column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.35f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.2f);
                        columns.ConstantColumn(66);
                        columns.RelativeColumn(2.3f);
                    });
                    RikujinToolsPdfCommon.HeaderCells(table, p, "組み合わせ", "年命の関係", "傾向");
                    for (var i = 0; i < request.Pairs.Count; i++)
                    {
                        var pair = request.Pairs[i];
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        var a = request.Members[pair.IndexA];
                        var b = request.Members[pair.IndexB];
                        // The newline puts each member and their year branch on a separate line
                        // inside one cell.
                        RikujinToolsPdfCommon.Cell(table, p, bg, $"{a.DisplayName}（{a.NenmeiBranch}）\n{b.DisplayName}（{b.NenmeiBranch}）", 8.6f, bold: true, color: p.Navy);
                        // The relation is shown in the Enji colour so it stands out from the names
                        // in Navy.
                        RikujinToolsPdfCommon.Cell(table, p, bg, pair.Relation, 8.8f, bold: true, color: p.Enji);
                        RikujinToolsPdfCommon.Cell(table, p, bg, pair.Note, 8.4f);
                    }
                });
            });
            // The footer is added to the page, not to the content column, so it sits below the
            // table.
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
