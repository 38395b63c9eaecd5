/*
 * Composes one reading per rule profile for the same name, moment and senteki id, and reduces each
 * reading to eight display strings. Each column's strings are then compared position by position
 * with the first (standard) column. Profiles fixes the column order, Fields flattens each
 * document, and Build turns each row into a PDF entry with an axis label and a note naming the
 * fields that differ. The SNS records below are plain data holders with no logic here.
 */
using FortuneKit.Domain;
using RikujinPro.Application.Readings;
using RikujinPro.Rulesets;

namespace RikujinPro.Application.Operations;

/// <summary>流派の比較表と推論ベースの差分を組み立てる。
/// 判断エンジンは再計算しない。標準設定と1軸ずつだけを変えた派生プロファイルを
/// <see cref="RikujinReadingComposer"/> へ渡すだけで作る。
/// </summary>
public sealed class RikujinRuleSetComparisonBuilder
{
    /// <summary>
    /// Every column comes from one Compose call on this instance, so any difference between columns
    /// comes from the composer and the profile alone.
    /// </summary>
    private readonly RikujinReadingComposer _composer;

    public RikujinRuleSetComparisonBuilder(RikujinReadingComposer composer)
    {
        _composer = composer;
    }

    /// <summary>比較列。先頭は標準条件、残りは基準設定と1軸ずつ異なる派生プロファイル。
    /// <paramref name="userDefined"/> があれば最後の列として加える。</summary>
    public static IReadOnlyList<RikujinProfile> Profiles(RikujinProfile? userDefined = null)
    {
        // Build treats index 0 as the baseline, so the standard preset must stay first in this
        // list.
        var standard = RikujinProfilePresets.Standard;
        var profiles = new List<RikujinProfile>
        {
            standard,
            RikujinProfilePresets.Setsu,
            Variant("JP_STANDARD_SHINPO", "標準＋貴人新法", standard with { Kijin = KijinMethod.Shinpo }),
            Variant("JP_STANDARD_KOJO", "標準＋渉害法：孤虚法", standard with { Shogai = ShogaiMethod.Kojo }),
            Variant("JP_STANDARD_MOKOU", "標準＋渉害法：『大六壬探源』式", standard with { Shogai = ShogaiMethod.Mokou }),
            Variant("JP_STANDARD_KIZAI", "標準＋渉害法：『大六壬占術』式", standard with { Shogai = ShogaiMethod.Kizai }),
        };
        // A user profile is only ever appended last, so it is compared against the standard like
        // any variant and never becomes the baseline.
        if (userDefined is not null)
            profiles.Add(userDefined);
        return profiles;
    }

    /// <summary>
    /// The with expression keeps the changed axis from the caller and replaces only Id and
    /// DisplayName, so a variant is not labelled as the standard.
    /// </summary>
    private static RikujinProfile Variant(string id, string name, RikujinProfile baseProfile)
        => baseProfile with { Id = id, DisplayName = name };

    /// <summary>
    /// Any Yuejiang other than Chuki prints as 節基準, and any Kijin other than Kyuho prints
    /// as 新法. Any Shogai without its own arm falls through to the 大六壬占術 label.
    /// </summary>
    public static string AxesLabel(RikujinProfile p)
        => $"月将：{(p.Yuejiang == YuejiangBoundary.Chuki ? "中気基準" : "節基準")}／" +
           $"貴人：{(p.Kijin == KijinMethod.Kyuho ? "旧法" : "新法")}／" +
           $"渉害：{p.Shogai switch
           {
               ShogaiMethod.Shinsen => "深浅法",
               ShogaiMethod.Kojo => "孤虚法",
               ShogaiMethod.Mokou => "『大六壬探源』式",
               _ => "『大六壬占術』式",
           }}";

    public IReadOnlyList<RuleSetComparisonPdfEntry> Build(
        string displayName, DateTime moment,
        string sentekiId = RikujinSentekiIds.General, RikujinProfile? userDefined = null)
    {
        // ToList composes every profile up front; Profiles always returns at least the standard,
        // so rows[0] exists.
        var rows = Profiles(userDefined).Select(p => (p,
            doc: _composer.Compose(new RikujinReadingRequest(displayName, null, moment, p,
                sentekiId, null, null, Gender.Unknown)))).ToList();
        var baseline = Fields(rows[0].doc, sentekiId);

        var entries = new List<RuleSetComparisonPdfEntry>();
        for (var i = 0; i < rows.Count; i++)
        {
            var (p, doc) = rows[i];
            var f = Fields(doc, sentekiId);

            var changed = new List<string>();
            // Row 0 skips the comparison, and it uses ordinal equality. For example, if only the
            // 初伝 and 末伝 strings differ, diff becomes "初伝・末伝が標準と異なります".
            if (i > 0)
                for (var k = 0; k < FieldNames.Length; k++)
                    if (!string.Equals(f[k], baseline[k], StringComparison.Ordinal))
                        changed.Add(FieldNames[k]);

            var diff = i == 0
                ? "比較の基準（標準条件）"
                : changed.Count == 0
                    ? "標準と同一結果"
                    : string.Join("・", changed) + "が標準と異なります";

            // f's positions follow FieldNames, and IsBaseline is true only for the first row.
            entries.Add(new RuleSetComparisonPdfEntry(
                p.DisplayName,
                AxesLabel(p),
                f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7],
                diff,
                IsBaseline: i == 0));
        }

        return entries;
    }

    /// <summary>比較に出す推論フィールド。表示に使う推論セクションから取る（判定しない）。</summary>
    private static string[] Fields(RikujinReadingDocument doc, string sentekiId)
    {
        var o = doc.Overview;
        // If no section matches sentekiId, the first section is used; First throws when Senteki is
        // empty.
        var s = doc.Senteki.FirstOrDefault(x => x.SentekiId == sentekiId) ?? doc.Senteki.First();
        // The array order must match FieldNames, and doc.Sanden must hold at least three rows.
        return new[]
        {
            $"{o.GetsushoName}（{o.GetsushoBranchKanji}）",
            $"{o.KijinBranchKanji}（{o.DayNightLabel}・{o.JunpuGyakuFuLabel}）",
            o.SomonMethodName,
            o.Katai.Name,
            DenText(doc.Sanden[0]),
            DenText(doc.Sanden[1]),
            DenText(doc.Sanden[2]),
            s.Level,
        };
    }

    /// <summary>
    /// The 旬空 suffix appears only when IsKuBo is set, so a change in that flag alone makes the
    /// field count as different.
    /// </summary>
    private static string DenText(RikujinDenRow r)
        => $"{r.BranchKanji}（{r.TenshouName}・{r.RokushinLabel}{(r.IsKuBo ? "・旬空" : "")}）";

    /// <summary>同日比較で異なる軸を明示するための注記。</summary>
    public static readonly IReadOnlyList<string> AxisNotes = new[]
    {
        "月将の切替基準：中気基準（標準）は雨水・春分・穀雨…の中気の入りで月将が切り替わります。節基準（古法）は立春・啓蟄・清明…の節の入り（月建と六合の関係）で切り替わり、同じ日時でも月将が違う期間が生じます。",
        "貴人の新旧：旧法（標準）は甲戊庚牛羊の歌訣どおり、新法は甲羊戊庚牛。日干が甲・戊・庚のとき昼貴人・夜貴人の支が入れ替わります。",
        "渉害法の数え方：三伝の導き方が渉害法になる課だけに効く軸です（深浅法・孤虚法・『大六壬探源』式・『大六壬占術』式）。渉害法にならない課では4法とも同じ結果になります。",
    };

    /// <summary>
    /// These labels are matched to Fields by position, so a reorder in either array mislabels the
    /// diff note.
    /// </summary>
    private static readonly string[] FieldNames = { "月将", "貴人", "宗門", "課体", "初伝", "中伝", "末伝", "吉凶" };
}

/// <summary>SNS用カード。範囲内の日ごとに、課体とその意味を出す
/// 短いカード。吉凶・六親・本体部は載せない。</summary>
public sealed record SnsKataiCard(
    DateOnly Date,
    string DayPillar,
    string GetsushoLine,
    string KataiName,
    string KataiMethod,
    string SomonName,
    string Meaning,
    bool IsFubi);

/// <summary>SNS用三伝カード。</summary>
public sealed record SnsSandenRow(
    string Position,
    string Branch,
    string Tenshou,
    string Rokushin,
    string Reading,
    bool IsKuBo);

/// <summary>
/// Holds one date's rows in the order the producer supplies them, alongside the day pillar and 課体
/// name.
/// </summary>
public sealed record SnsSandenCard(
    DateOnly Date,
    string DayPillar,
    string KataiName,
    IReadOnlyList<SnsSandenRow> Rows);
