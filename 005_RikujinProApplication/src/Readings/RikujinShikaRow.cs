/*
 * One row of a result table, kept as an immutable record; the two flags tell the view which of the
 * row's two kanji cells to mark.
 */
namespace RikujinPro.Application.Readings;

/// <summary>
/// 四課の 1 段。
/// </summary>
public sealed record RikujinShikaRow
{
    /// <summary>
    /// Nothing here checks the range or uniqueness of this value; whoever builds the rows must keep
    /// it consistent.
    /// </summary>
    public required int Index { get; init; }

    public required string UpperKanji { get; init; }
    public required string LowerKanji { get; init; }
    public required string TenshouName { get; init; }
    public required string? TonkanUpperKanji { get; init; }
    public required string? TonkanLowerKanji { get; init; }
    public required string KokuLabel { get; init; }

    /// <summary><see cref="UpperKanji"/> が空亡かどうか。</summary>
    public required bool IsUpperKuBo { get; init; }

    /// <summary><see cref="LowerKanji"/> が空亡かどうか。</summary>
    public required bool IsLowerKuBo { get; init; }
}
