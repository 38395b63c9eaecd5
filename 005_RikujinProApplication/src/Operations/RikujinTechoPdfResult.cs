namespace RikujinPro.Application.Operations;

/// <summary>PDF 生成結果。</summary>
/// <param name="OutputPath">出力先パス。</param>
/// <param name="BytesWritten">書き込んだバイト数。</param>
/// <param name="PageCount">ページ数。</param>
/// <param name="CreatedAt">生成日時。</param>
/// <param name="Message">結果メッセージ。</param>
public sealed record RikujinTechoPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
