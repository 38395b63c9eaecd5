using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>PDF 書き出しで面付けする1項目（比較対象）。</summary>
/// <param name="Name">項目名（例: 命術流派採用プリセット）。</param>
/// <param name="Axes">軸（例: 鑑術 / 天文暦法 / 命術）。</param>
/// <param name="Getsusho">月将。</param>
/// <param name="Kijin">貴人。</param>
/// <param name="Somon">宗門。</param>
/// <param name="Katai">課体。</param>
/// <param name="Shoden">初伝。</param>
/// <param name="Chuden">中伝。</param>
/// <param name="Matsuden">末伝。</param>
/// <param name="Level">総合レベル。</param>
/// <param name="DifferenceMemo">標準との違いの注記。</param>
/// <param name="IsBaseline">比較の基準行か。</param>
public sealed record RuleSetComparisonPdfEntry(
    string Name,
    string Axes,
    string Getsusho,
    string Kijin,
    string Somon,
    string Katai,
    string Shoden,
    string Chuden,
    string Matsuden,
    string Level,
    string DifferenceMemo,
    bool IsBaseline);

/// <summary>ルールセットの差分比較表の PDF 書き出し要求（研究参照用）。</summary>
/// <param name="CustomerName">依頼者の姓名（依頼者）。空なら匿名注記。</param>
/// <param name="Moment">課式の基準日時。</param>
/// <param name="PurposeLabel">依頼目的。空白なら「ルールセット差分比較」。</param>
/// <param name="Entries">比較対象（先頭が基準）。</param>
/// <param name="AxisNotes">軸別の差（記述可能な範囲のみ。数値・判定は示さない）。</param>
/// <param name="OutputDirectory">出力ディレクトリ。空なら既定。</param>
/// <param name="Profile">使用者プロフィール（書き出し主体）。</param>
/// <param name="IsTrial">試用書き出しか。true なら「試用結果ハッシュ」署名・ウォーターマーク。</param>
/// <param name="DesignThemeId">表装テーマ ID（null なら無地）。</param>
public sealed record RuleSetComparisonPdfRequest(
    string CustomerName,
    DateTime Moment,
    string PurposeLabel,
    IReadOnlyList<RuleSetComparisonPdfEntry> Entries,
    IReadOnlyList<string> AxisNotes,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>書き出し結果（利用ログへ記録しやすい形）。</summary>
public sealed record RuleSetComparisonPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int DifferingCount,
    DateTimeOffset CreatedAt,
    string Message);
