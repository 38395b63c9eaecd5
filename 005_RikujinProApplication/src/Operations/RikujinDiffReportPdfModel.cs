using FortuneKit.Application.Operations;
using RikujinPro.Core;
using RikujinPro.Text;

namespace RikujinPro.Application.Operations;

/// <summary>PDF 差分書き出しで面付けする1項目の事実情報。</summary>
/// <param name="Location">Place（項目の所在）。</param>
/// <param name="Title">整形済みタイトル（例: 【金の星と銀の星人体星図】）。摘要はここに含まれるためタイトルのみ表示する。</param>
/// <param name="Reason">見出し（理の要旨）。</param>
/// <param name="ChangedFields">変更されたフィールドキーのスナップショット単位の一覧。</param>
public sealed record RikujinDiffReportPdfEntry(
    ProvenancePlace Location, string Title, string Reason, IReadOnlyList<string> ChangedFields);

/// <summary>六珍術 改訂履歴差分の PDF 書き出し要求。</summary>
public sealed record RikujinDiffReportPdfRequest(
    string CustomerName,
    DateTime Moment,
    string PurposeLabel,
    IReadOnlyList<RikujinDiffReportPdfEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>六珍術 改訂履歴差分の PDF 書き出し結果。</summary>
public sealed record RikujinDiffReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int ChangeCount,
    DateTimeOffset CreatedAt,
    string Message);
