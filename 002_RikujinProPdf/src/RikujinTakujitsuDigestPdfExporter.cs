using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using RikujinPro.Application.Operations;

namespace RikujinPro.Pdf;

/// <summary>
/// 課式ダイジェスト（日取りの下見資料）PDF。
/// 各日の正午起課の課体・四課・三伝を並べ、課体の内訳と占的別の目安を添える。
/// プロプレミアム版のみ出力。
/// </summary>
public sealed class RikujinTakujitsuDigestPdfExporter : IRikujinTakujitsuDigestPdfExporter
{
#if RIKUJIN_PREMIUM
    private static readonly bool IsPremiumBuild = true;
#else
    private static readonly bool IsPremiumBuild;
#endif

    public RikujinTakujitsuDigestPdfResult Export(RikujinTakujitsuDigestPdfRequest request)
    {
        if (!IsPremiumBuild)
        {
            return new RikujinTakujitsuDigestPdfResult(
                "",
                0,
                0,
                0,
                DateTimeOffset.Now,
                "課式ダイジェストPDFはプロプレミアム版限定の機能です。");
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);

        var ctx = RikujinToolsPdfCommon.CreateContext(request.Profile, request.IsTrial, request.DesignThemeId);

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddRowsPages(container, ctx, request);
            RikujinToolsPdfCommon.ClosingPage(container, ctx,
                                      "ご利用にあたって",
                                      "課式ダイジェストは、期間内の各日の正午に立てた課式の課体・三伝・天将を、そのまま並べた資料です。新しい吉凶の判定は加えていません。「目安」の列は、課式の概要から求めた占的別鑑定（鑑定文と同じ計算）の吉凶段階です。実際の日取りは、占う時刻で立てた課式と、ご自身のご都合を優先してお決めください。");
        });

        var name = RikujinToolsPdfCommon.SafeName(request.CustomerName);
        var path = Path.Combine(
            request.OutputDirectory,
            PdfReportComponents.MakeSafeFileName(
                $"{(name.Length > 0 ? name + "_" : "")}課式ダイジェスト_{request.FromDate:yyyyMMdd}_{request.Days}日_{DateTime.Now:yyyyMMdd_HHmmss}.pdf"));

        document.GeneratePdf(path);

        return new RikujinTakujitsuDigestPdfResult(
            path,
            new FileInfo(path).Length,
            RikujinToolsPdfCommon.CountPages(path),
            request.Rows.Count,
            DateTimeOffset.Now,
            $"課式ダイジェスト（{request.FromDate:yyyy年M月d日}から{request.Days}日間）を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, RikujinTakujitsuDigestPdfRequest request)
    {
        var p = ctx.Palette;
        var toDate = request.FromDate.AddDays(request.Days - 1);

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "課式ダイジェスト", "日ごとの正午起課を並べた、日取りの下見資料");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    if (!string.IsNullOrWhiteSpace(request.CustomerName))
                    {
                        PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", request.CustomerName + " 様");
                    }

                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象期間", $"{request.FromDate:yyyy年M月d日} 〜 {toDate:yyyy年M月d日}（{request.Days}日間）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "起課の基準", "各日の正午（占時は午）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.ProfileName);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "目安の占的", request.PurposeLabel);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                // 課体の内訳（期間内）。
                var groups = request.Rows.GroupBy(r => r.Katai).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).ToList();
                column.Item().PaddingTop(18).Text("期間内の課体の内訳").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn();
                        columns.ConstantColumn(60);
                    });
                    RikujinToolsPdfCommon.HeaderCells(table, p, new[] { "課体", "日数" });

                    for (var i = 0; i < groups.Count; i++)
                    {
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        RikujinToolsPdfCommon.Cell(table, p, bg, groups[i].Key, 9);
                        RikujinToolsPdfCommon.Cell(table, p, bg, $"{groups[i].Count()}日", 9);
                    }
                });

                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("各日の正午に月将を加えた天地盤から四課・三伝を立て、課体・三伝（支・天将・六親・旬空）を一覧にしています。占的の吉凶段階（目安）は鑑定文と同じ計算結果です。択日専用の新しい採点は行っていません。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddRowsPages(IDocumentContainer container, PdfReportContext ctx, RikujinTakujitsuDigestPdfRequest request)
    {
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "日ごとの課式", "課体・三伝（支・天将・六親）・占的別の吉凶段階");

                column.Item()
                    .PaddingTop(8)
                    .DefaultTextStyle(x => x.LineHeight(1.2f))
                    .Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(46); // 日付
                        columns.ConstantColumn(20); // 曜
                        columns.ConstantColumn(32); // 日柱
                        columns.ConstantColumn(34); // 月将
                        columns.ConstantColumn(46); // 課体
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.ConstantColumn(26); // 目安
                    });

                    RikujinToolsPdfCommon.HeaderCells(table, p,
                        new[] { "日付", "曜", "日柱", "月将", "課体", "初伝", "中伝", "末伝", "目安" });

                    for (var i = 0; i < request.Rows.Count; i++)
                    {
                        var row = request.Rows[i];
                        var bg = row.IsFubi ? "#FBF3DC" : i % 2 == 1 ? p.Washi : "#FFFFFF";

                        RikujinToolsPdfCommon.Cell(table, p, bg, $"{row.Date.Month}/{row.Date.Day}", 7.8f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Weekday, 7.8f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.DayPillar, 7.8f, true, p.Navy);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.GetsushoName, 7.4f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Katai, 7.6f, true);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Shoden, 7.2f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Chuden, 7.2f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Matsuden, 7.2f, false);
                        RikujinToolsPdfCommon.Cell(table, p, bg, row.Level, 7.6f, true, p.Enji);
                    }
                });

                column.Item().PaddingTop(8)
                    .Text("※ 黄色の行は四課が不備（三課化）の日です。三伝の括弧内は天将・六親（旬空にあたるときは「旬空」）。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
