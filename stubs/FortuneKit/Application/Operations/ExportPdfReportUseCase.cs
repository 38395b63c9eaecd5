/*
 * Stand-in for the maker's kit (stubs/FortuneKit): the use case that hands a report request to
 * the registered exporter.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書 PDF を出力するユースケース。</summary>
public sealed class ExportPdfReportUseCase
{
    private readonly IReadingReportExporter _exporter;

    /// <summary>出力に使うエクスポーターを受け取る。</summary>
    public ExportPdfReportUseCase(IReadingReportExporter exporter) => _exporter = exporter;

    /// <summary>依頼内容の鑑定書を書き出し、その結果を返す。</summary>
    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request) =>
        _exporter.ExportAsync(request);
}
