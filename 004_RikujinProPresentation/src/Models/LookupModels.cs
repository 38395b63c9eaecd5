/*
 * Maps stored ids and enum values to the Japanese labels shown in selectors, for consultation
 * topics and for the rule-set variant axes. Each table is an ordered array: its order is the
 * on-screen order, and its first entry is the default. Lookups with unknown or null input fall
 * back to that default instead of failing.
 */
using RikujinPro.Rulesets;

namespace RikujinPro.Presentation.Models;

/// <summary>自動判断の「相談内容」の一覧。</summary>
internal static class PurposeCatalog
{
    /// <summary>
    /// 相談内容の一覧（値とラベルの対。総合／求財／疾病／失物／待人／婚姻／出行）。
    /// 一覧にない値・ラベルは先頭＝総合として読み替える。
    /// </summary>
    public static readonly (string Id, string Label)[] All =
    [
        (General, "総合"),
        (Wealth, "求財"),
        (Illness, "疾病"),
        (Lost, "失物"),
        (Waiting, "待人"),
        (Marriage, "婚姻"),
        (Travel, "出行"),
    ];

    /// <summary>既定の相談内容（一覧の先頭＝総合）。</summary>
    public static (string Id, string Label) Default => All[0];

    /// <summary>相談内容の選択肢ラベル（画面の選択肢の並び）。</summary>
    public static IReadOnlyList<string> Labels { get; } = [.. All.Select(p => p.Label)];

    // 相談内容の値。
    public const string General = "general";
    public const string Wealth = "wealth";
    public const string Illness = "illness";
    public const string Lost = "lost";
    public const string Waiting = "waiting";
    public const string Marriage = "marriage";
    public const string Travel = "travel";

    /// <summary>
    /// When no entry matches, the result is a default tuple whose Label is null, which fails the
    /// length pattern. Unknown ids, and any entry with an empty label, therefore return 総合; for
    /// example, Label("x") gives 総合.
    /// </summary>
    public static string Label(string id)
        => All.FirstOrDefault(p => p.Id == id).Label is { Length: > 0 } s ? s : "総合";

    /// <summary>
    /// This is the same fallback in reverse: an unmatched label, such as null or one absent from
    /// the list, finds a null Id and returns General.
    /// </summary>
    public static string IdOf(string label)
        => All.FirstOrDefault(p => p.Label == label).Id is { Length: > 0 } s ? s : General;
}

/// <summary>
/// 規則集の判断の分岐軸の変種を、画面に出すラベルと値の対で持つ表。
/// ラベルはコンボ／セレクタの並びと一致する配列から取る（見つからなければ先頭
/// ＝既定側へ読み替える）。
/// </summary>
internal static class RuleSetAxisLabels
{
    /// <summary>
    /// LabelOf and Parse fall back to each axis array's first entry, so reordering entries changes
    /// both the selector order and the default.
    /// </summary>
    public static readonly ( string Label, YuejiangBoundary Value )[] Yuejiang =
    [
        ("中気基準（標準・雨水/春分/穀雨…で切替）", YuejiangBoundary.Chuki),
        ("節基準（古法・月建と六合の関係で切替）", YuejiangBoundary.Setsu),
    ];

    public static readonly ( string Label, KijinMethod Value )[] Kijin =
    [
        ("旧法（甲戊庚牛羊。歌訣の素直な読み・標準）", KijinMethod.Kyuho),
        ("新法（甲羊戊庚牛）", KijinMethod.Shinpo),
    ];

    /// <summary>
    /// Parse with an unrecognised label on this axis yields 深浅法.
    /// </summary>
    public static readonly ( string Label, ShogaiMethod Value )[] Shogai =
    [
        ("深浅法（標準・地盤を遡って剋の数を数える）", ShogaiMethod.Shinsen),
        ("孤虚法（候補と同じ向きの剋のみ経路上で数える）", ShogaiMethod.Kojo),
        ("『大六壬探源』式（剋の相手数で見る）", ShogaiMethod.Mokou),
        ("『大六壬占術』式（渉害数を数えず孟仲季で判定）", ShogaiMethod.Kizai),
    ];

    /// <summary>並び値のラベル列。</summary>
    public static IReadOnlyList<string> Labels<T>(( string Label, T Value )[] axis)
        => [.. axis.Select(a => a.Label)];

    /// <summary>値のラベル（見つからなければ先頭ラベル＝既定側）。</summary>
    public static string LabelOf<T>(( string Label, T Value )[] axis, T value)
        => axis.FirstOrDefault(a => a.Value!.Equals(value)).Label
           ?? axis[0].Label;

    /// <summary>ラベルから値（見つからなければ先頭の値＝既定側）。</summary>
    public static T Parse<T>(( string Label, T Value )[] axis, string? label)
        => axis.FirstOrDefault(a => a.Label == label) is { Label: not null } hit ? hit.Value : axis[0].Value;
}
