/*
 * Immutable record that gathers one chart's moment, pillars, setting labels and result tags into a
 * single value for display. Every property is required and init-only, so all of them must be set
 * when the section is built and none can change afterwards.
 */
using System;
using System.Collections.Generic;

namespace RikujinPro.Application.Readings;

/// <summary>
/// 命式（四柱・月将）＋ 局（月将／貴人／六占法）＋ 象（克体タグ）を 1 レコードに。
/// </summary>
public sealed record RikujinOverviewSection
{
    public required DateTime MomentJst { get; init; }

    /// <summary>年柱干支漢字（例: 甲戌）。</summary>
    public required string YearPillarKanji { get; init; }

    public required string MonthPillarKanji { get; init; }
    public required string DayPillarKanji { get; init; }
    public required string HourPillarKanji { get; init; }

    public required string GetsushoName { get; init; }
    public required string GetsushoBranchKanji { get; init; }

    public required string SolarTermName { get; init; }

    public required string SenJiKanji { get; init; }
    /// <summary>
    /// A plain int with no range check here, so any value given at construction is kept as is.
    /// </summary>
    public required int Offset { get; init; }
    public required string KiguBranchKanji { get; init; }
    public required string DayNightLabel { get; init; }
    public required string KijinBranchKanji { get; init; }
    public required string JunpuGyakuFuLabel { get; init; }

    /// <summary>六占法の名称。</summary>
    public required string SomonMethodName { get; init; }

    public required string SomonReason { get; init; }

    public required RikujinKataiText Katai { get; init; }
    public required bool IsFubi { get; init; }
    /// <summary>
    /// The generated record equality compares this list by reference, so two sections whose lists
    /// hold equal kanji in separate instances are not equal.
    /// </summary>
    public required IReadOnlyList<string> KuBoKanji { get; init; }

    public required string ProfileDisplayName { get; init; }
}
