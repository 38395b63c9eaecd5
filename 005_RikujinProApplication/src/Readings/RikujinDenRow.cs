/*
 * One row of the other result table: a branch with its labels, a flag and two reading texts, all
 * required and shown as given.
 */
namespace RikujinPro.Application.Readings;

/// <summary>
/// 三伝の 1 行。
/// </summary>
public sealed record RikujinDenRow
{
    /// <summary>
    /// Not validated here; the builder decides the ordering.
    /// </summary>
    public required int Order { get; init; }
    public required string PositionLabel { get; init; }
    public required string BranchKanji { get; init; }
    public required string TenshouName { get; init; }

    /// <summary>六親関係。</summary>
    public required string RokushinLabel { get; init; }

    public required string? TonkanKanji { get; init; }
    public required bool IsKuBo { get; init; }

    public required string BranchReadingText { get; init; }
    public required string RokushinReadingText { get; init; }
}
