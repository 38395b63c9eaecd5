/*
 * Stand-in for the maker's kit (stubs/FortuneKit): what a report export wrote (path, size, time and
 * a message for the user). An empty path with zero bytes means nothing was written.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書出力の結果。</summary>
/// <param name="OutputPath">書き出したファイルのパス（書き出さなかったときは空）。</param>
/// <param name="BytesWritten">書き出したバイト数。</param>
/// <param name="CreatedAt">作成日時。</param>
/// <param name="Message">利用者向けのメッセージ。</param>
public sealed record ReportExportResultDto(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
