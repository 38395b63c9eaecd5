
namespace RikujinPro.Application.Operations;

/// <summary>差分レポート PDF の書き出し結果。</summary>
public sealed record RikujinDiffReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int ChangeCount,
    DateTimeOffset CreatedAt,
    string Message);
