/*
 * Stand-in for the maker's kit (stubs/FortuneKit): renders a reading report to page images for
 * the on-screen preview, without writing a file.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書のプレビュー画像を作る。</summary>
public interface IReadingReportPreviewer
{
    /// <summary>依頼内容の鑑定書を1ページ1枚の PNG にして返す。</summary>
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}
