namespace RikujinPro.Application.Operations;

/// <summary>
/// 卓日表 PDF 出力の要求。
/// </summary>
public sealed record RikujinTakujitsuDigestPdfRequest(
    string CustomerName,
    DateOnly FromDate,
    int Days,
    string ProfileName,
    string PurposeLabel,
    IReadOnlyList<RikujinDigestRow> Rows,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// 卓日表 PDF 出力結果。
/// </summary>
public sealed record RikujinTakujitsuDigestPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int RowCount,
    DateTimeOffset CreatedAt,
    string Message);
