using FortuneKit.Application.Operations;
using RikujinPro.Core;
using RikujinPro.Text;

namespace RikujinPro.Application.Operations;

/// <summary>六珍術 改訂履歴差分の PDF 書き出し結果。</summary>
public sealed record RikujinDiffReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int ChangeCount,
    DateTimeOffset CreatedAt,
    string Message);
