/*
 * Bundles a finished analysis: the chart, the lists of matched 課体 and 格局 identifiers, and the
 * current year's fortune data. Every property is required, so the compiler rejects creating an
 * instance without setting all four.
 */
using System.Collections.Generic;

namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">六壬の解析結果。</para>
/// <para xml:lang="en">Rikujin analysis result.</para>
/// </summary>
public sealed record RikujinAnalysis
{
    /// <summary>
    /// <para xml:lang="ja">盤。</para>
    /// <para xml:lang="en">Chart.</para>
    /// </summary>
    public required RikujinChart Chart { get; init; }

    /// <summary>
    /// <para xml:lang="ja">該当する課体の識別子の一覧。</para>
    /// <para xml:lang="en">Identifiers of the matching 課体.</para>
    /// </summary>
    public required IReadOnlyList<string> KataiIds { get; init; }

    /// <summary>
    /// <para xml:lang="ja">該当する格局の識別子の一覧。</para>
    /// <para xml:lang="en">Identifiers of the matching 格局.</para>
    /// </summary>
    public required IReadOnlyList<string> KakukyokuIds { get; init; }

    /// <summary>
    /// Age plus the 年命 and 行年 branches for the current year.
    /// </summary>
    public required NenmeiInfo? Nenmei { get; init; }
}
