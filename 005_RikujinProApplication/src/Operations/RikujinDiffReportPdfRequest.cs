using FortuneKit.Application.Operations;

namespace RikujinPro.Application.Operations;

/// <summary>過去と現在の差分項目。</summary>
/// <param name="Category">分類。</param>
/// <param name="Label">項目名。</param>
/// <param name="Past">過去の値。</param>
/// <param name="Now">現在の値。</param>
public sealed record RikujinDiffItem(string Category, string Label, string Past, string Now);

/// <summary>差分の読み解き。</summary>
/// <param name="Title">見出し。</param>
/// <param name="Body">本文。</param>
public sealed record RikujinDiffReading(string Title, string Body);

/// <summary>過去と現在の比較データ。</summary>
/// <param name="PastMoment">過去の時点。</param>
/// <param name="NowMoment">現在の時点。</param>
/// <param name="PastGetsusho">過去の月将。</param>
/// <param name="NowGetsusho">現在の月将。</param>
/// <param name="PastKatai">過去の課体。</param>
/// <param name="NowKatai">現在の課体。</param>
/// <param name="Changes">変化した項目。</param>
/// <param name="UnchangedLabels">変化しなかった項目名。</param>
/// <param name="Readings">読み解き。</param>
public sealed record RikujinDiffData(
    DateTime PastMoment,
    DateTime NowMoment,
    string PastGetsusho,
    string NowGetsusho,
    string PastKatai,
    string NowKatai,
    IReadOnlyList<RikujinDiffItem> Changes,
    IReadOnlyList<string> UnchangedLabels,
    IReadOnlyList<RikujinDiffReading> Readings);

/// <summary>差分レポート PDF の請求。</summary>
/// <param name="CustomerName">顧客名。</param>
/// <param name="PurposeLabel">目的ラベル。</param>
/// <param name="ProfileName">プロファイル名。</param>
/// <param name="Data">比較データ。</param>
/// <param name="OutputDirectory">出力先ディレクトリ。</param>
/// <param name="Profile">鑑定者プロファイル。</param>
/// <param name="IsTrial">試用版かどうか。</param>
/// <param name="DesignThemeId">デザインテーマ ID。</param>
public sealed record RikujinDiffReportPdfRequest(
    string CustomerName,
    string PurposeLabel,
    string ProfileName,
    RikujinDiffData Data,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
