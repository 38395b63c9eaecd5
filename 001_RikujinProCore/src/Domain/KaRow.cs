using System;

namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">課の表の1行。</para>
/// <para xml:lang="en">Row in the table of 課.</para>
/// </summary>
public sealed record KaRow
{
    /// <summary>
    /// <para xml:lang="ja">表示順。</para>
    /// <para xml:lang="en">Display order.</para>
    /// </summary>
    public required int Index { get; init; }

    /// <summary>
    /// <para xml:lang="ja">上段の地支。</para>
    /// <para xml:lang="en">Upper branch.</para>
    /// </summary>
    public required Branch Upper { get; init; }

    /// <summary>
    /// <para xml:lang="ja">下段の地支。</para>
    /// <para xml:lang="en">Lower branch.</para>
    /// </summary>
    public required Branch Lower { get; init; }

    /// <summary>
    /// <para xml:lang="ja">天将。</para>
    /// <para xml:lang="en">Tenshou.</para>
    /// </summary>
    public required Tenshou Tenshou { get; init; }

    /// <summary>
    /// <para xml:lang="ja">上段の遁干。</para>
    /// <para xml:lang="en">Tonkan of the upper branch.</para>
    /// </summary>
    public required Stem? TonkanUpper { get; init; }

    /// <summary>
    /// <para xml:lang="ja">下段の遁干。</para>
    /// <para xml:lang="en">Tonkan of the lower branch.</para>
    /// </summary>
    public required Stem? TonkanLower { get; init; }

    /// <summary>
    /// <para xml:lang="ja">この行の剋の区分。</para>
    /// <para xml:lang="en">Koku classification for this row.</para>
    /// </summary>
    public required KokuKind Koku { get; init; }
}
