/*
 * Immutable records holding display-ready strings and flags for view binding; only the chart cell
 * row keeps core Branch and Tenshou values beside their kanji text.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Presentation.Models;

/// <summary>View binding 専用の履歴行。</summary>
public sealed record ReadingHistoryRow(string When, string Theme, string RuleSet);

/// <summary>天地盤1セル分。</summary>
public sealed record TenchibanRow(
    Branch EarthBranch,
    string EarthKanji,
    bool IsEarthKuBo,
    Branch HeavenBranch,
    string HeavenKanji,
    bool IsHeavenKuBo,
    Tenshou Tenshou,
    string TenshouKanji,
    bool IsKijin,
    IReadOnlyList<string> ShinsatsuMarks);

/// <summary>ルールセット比較行。</summary>
public sealed record RuleSetComparisonRow(
    string DisplayName,
    string GetsushoSummary,
    string KijinSummary,
    string SomonKataiSummary,
    string DifferenceMemo);

/// <summary>
/// Score keeps the raw number beside the Level text, and IsCurrent flags the present period.
/// </summary>
public sealed record FortuneCycleRow(string Label, string GanZhiKanji, string Level, double Score, bool IsCurrent);

/// <summary>
/// One row per pair of named members, with an integer Score and its Label.
/// </summary>
public sealed record GroupPairRow(string NameA, string NameB, int Score, string Label);
