/*
 * A rule set (流派) as one record: the day boundary and the three axes that schools disagree on,
 * 月将 boundary, 貴人 method and 渉害 method. Callers derive variants with `with`.
 */
namespace RikujinPro.Rulesets;

using RikujinPro.Core.Domain;

/// <summary>流派プロファイル。ID・表示名と、日の境界・月将基準・貴人法・渉害法の各軸。</summary>
public sealed record RikujinProfile(
    string Id,
    string DisplayName,
    DayBoundaryMode DayBoundary,
    YuejiangBoundary Yuejiang,
    KijinMethod Kijin,
    ShogaiMethod Shogai);
