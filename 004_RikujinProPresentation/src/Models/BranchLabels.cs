/*
 * The branch labels offered where a branch is picked by hand (the 占時 override), in branch order.
 * ChartLabels.ParseBranch reads each of them back.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Presentation.Models;

/// <summary>地支の選択肢ラベル。</summary>
public static class BranchLabels
{
    /// <summary>子から亥までの12ラベル。</summary>
    public static IReadOnlyList<string> Labels { get; } = [.. Enum.GetValues<Branch>().Select(ChartLabels.ToKanji)];
}
