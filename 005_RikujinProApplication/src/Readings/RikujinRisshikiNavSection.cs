/*
 * Pairs the step list with its guide line; both are required, so neither can be left unset.
 */
using System.Collections.Generic;
using RikujinPro.Core.Services;

namespace RikujinPro.Application.Readings;

public sealed record RikujinRisshikiNavSection
{
    public required IReadOnlyList<RisshikiStep> Steps { get; init; }

    /// <summary>現在位置の一行ガイド。</summary>
    public required string PositionGuideText { get; init; }
}
