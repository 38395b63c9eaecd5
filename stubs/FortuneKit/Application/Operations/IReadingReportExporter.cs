/*
 * Stand-in for the maker's kit (stubs/FortuneKit): writes a reading report file for a request.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書をファイルに書き出す。</summary>
public interface IReadingReportExporter
{
    /// <summary>依頼内容の鑑定書を出力先フォルダへ書き出す。</summary>
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}
