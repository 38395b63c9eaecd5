/*
 * Small layout parts shared by the office PDFs (follow-up centre, lecturer kit, monthly deep
 * report, prep sheet): a section title with a thin rule under it, and a dense two-column
 * label/value table row. Both take their colours from the report context's palette.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace RikujinPro.Pdf;

/// <summary>業務系PDF（フォローセンター・講師キット・月筮深掘り・準備シート）の共通部品。</summary>
internal static class RikujinOfficePdfCommon
{
    /// <summary>紺の小見出しと、その下の細い罫線。</summary>
    public static void SectionTitle(IContainer container, PdfReportContext ctx, string title)
    {
        var p = ctx.Palette;
        container.BorderBottom(0.8f).BorderColor(p.Line).PaddingBottom(2)
            .Text(title).FontSize(11).SemiBold().FontColor(p.Navy);
    }

    /// <summary>
    /// 2列の表に詰めた1行（和紙色の見出しセルと白の値セル、下端に細い罫線）を足す。
    /// </summary>
    public static void CompactRow(TableDescriptor table, PdfReportContext ctx, string label, string value)
    {
        var p = ctx.Palette;
        table.Cell().Background(p.Washi).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
            .Text(label).FontSize(9).SemiBold().FontColor(p.Navy);
        table.Cell().Background("#FFFFFF").BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
            .Text(value).FontSize(9).FontColor(p.Ink);
    }
}
