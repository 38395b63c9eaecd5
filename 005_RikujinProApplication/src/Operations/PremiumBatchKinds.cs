/*
 * Works out which premium report kinds a batch should produce and which customers it covers. Parse
 * maps comma-separated English or Japanese tokens to kinds without repeats, and falls back to All
 * when nothing valid remains. SelectTargets filters customer tuples by optional IDs, skips rows
 * with blank names and turns a default birth date into null. CustomerFolderName then derives a
 * file-name-safe folder name for each target.
 */
using System.IO;

namespace RikujinPro.Application.Operations;

/// <summary>バッチ対象となるプレミアム生成種別。</summary>
public static class PremiumBatchKinds
{
    /// <summary>
    /// This is the fallback list, and its order is returned whenever the input is blank or has no
    /// recognised kind.
    /// </summary>
    public static readonly IReadOnlyList<PremiumBatchKind> All =
    [
        PremiumBatchKind.Techo,
        PremiumBatchKind.Diff,
        PremiumBatchKind.Monthly
    ];

    /// <summary>カンマ区切り文字列から種別リストを解釈（不正値は無視し、既定は全種）。</summary>
    public static IReadOnlyList<PremiumBatchKind> Parse(string? kindsText)
    {
        if (string.IsNullOrWhiteSpace(kindsText))
        {
            return All;
        }

        var result = new List<PremiumBatchKind>();
        foreach (var token in kindsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Invariant lowercasing lets "TECHO" match, while Japanese tokens pass unchanged; the
            // nullable cast lets unknown tokens become null and be ignored.
            var parsed = token.ToLowerInvariant() switch
            {
                "techo" or "手帳" or "年間手帳" => (PremiumBatchKind?)PremiumBatchKind.Techo,
                "diff" or "差分" or "リピーター差分レポート" => PremiumBatchKind.Diff,
                "monthly" or "月運" or "月筮" or "月筮深掘り" => PremiumBatchKind.Monthly,
                _ => null
            };
            // Keeps the order of first occurrence and drops repeats, so "diff, 差分, techo" gives
            // Diff, then Techo.
            if (parsed.HasValue && !result.Contains(parsed.Value))
            {
                result.Add(parsed.Value);
            }
        }

        // Input such as "foo,,bar" yields no kinds and so returns All rather than an empty list.
        return result.Count > 0 ? result : All;
    }
}

/// <summary>バッチ対象 1 件（UI に依存しない最小モデル）。</summary>
public sealed record PremiumBatchTarget(
    string CustomerId,
    string DisplayName,
    DateOnly? BirthDate,
    FortuneKit.Domain.Gender Gender);

/// <summary>対象抽出の純粋ロジック（インサイト算出・ファイル生成は行わない）。</summary>
public static class PremiumBatchPlanner
{
    public sealed record SelectionResult(
        IReadOnlyList<PremiumBatchTarget> Targets,
        IReadOnlyList<string> SkippedNames);

    /// <summary>
    /// 顧客行から対象を抽出する。氏名が空の行は非対象（SkippedNames に記録）。
    /// selectedCustomerIds が空なら全件対象。
    /// </summary>
    public static SelectionResult SelectTargets(
        IEnumerable<(string CustomerId, string DisplayName, DateOnly BirthDate, FortuneKit.Domain.Gender Gender)> customers,
        IReadOnlyCollection<string>? selectedCustomerIds = null)
    {
        // A null or empty ID set selects every customer; otherwise only tuples whose ID the set
        // contains are kept.
        var selected = selectedCustomerIds is null || selectedCustomerIds.Count <= 0
            ? customers
            : customers.Where(c => selectedCustomerIds.Contains(c.CustomerId));

        var targets = new List<PremiumBatchTarget>();
        var skipped = new List<string>();
        foreach (var c in selected)
        {
            if (string.IsNullOrWhiteSpace(c.DisplayName))
            {
                // The customer ID is recorded here, not the blank name.
                skipped.Add(c.CustomerId);
                continue;
            }

            // A BirthDate equal to default(DateOnly) is treated as unknown and stored as null.
            targets.Add(new PremiumBatchTarget(
                c.CustomerId,
                c.DisplayName,
                c.BirthDate == default ? null : c.BirthDate,
                c.Gender));
        }

        return new SelectionResult(targets, skipped);
    }

    /// <summary>
    /// Splitting on invalid file-name characters and rejoining with underscores replaces each such
    /// character with "_", so the name "A/B" with ID "7" gives "A_B_7".
    /// </summary>
    public static string CustomerFolderName(PremiumBatchTarget target) =>
        string.Join("_", (target.DisplayName + "_" + target.CustomerId)
            .Split(Path.GetInvalidFileNameChars()));
}
