/*
 * The glossary and the master tables of the dictionary screen. The glossary and the twelve
 * generals come from the text master (RikujinTextRepository); the 貴人 rows come from the kijin
 * master CSV the chart calculator reads, for the school's 貴人 method, so the screen shows the
 * same table the chart uses. The stem and branch rows are the fixed traditional attributes.
 */
using RikujinPro.Rulesets;
using RikujinPro.Text;

namespace RikujinPro.Presentation.Models;

/// <summary>用語辞典と各種マスタの表。</summary>
public static class MasterCatalog
{
    private static readonly RikujinTextRepository Text = new();

    /// <summary>用語辞典に載せる基本用語（テキストマスタの用語集の見出し、この順に並べる）。</summary>
    private static readonly string[] GlossaryTerms =
    [
        "月将", "天地盤", "占時", "寄宮", "四課", "三伝", "貴人", "十二天将", "旬空", "課体", "年命", "行年",
        "賊剋", "比用", "渉害", "遥剋", "昴星", "別責", "八専", "伏吟", "返吟",
    ];

    private static readonly string[] StemRows =
    [
        "甲|木・陽|寄宮 寅", "乙|木・陰|寄宮 辰", "丙|火・陽|寄宮 巳", "丁|火・陰|寄宮 未", "戊|土・陽|寄宮 巳",
        "己|土・陰|寄宮 未", "庚|金・陽|寄宮 申", "辛|金・陰|寄宮 戌", "壬|水・陽|寄宮 亥", "癸|水・陰|寄宮 丑",
    ];

    private static readonly string[] BranchRows =
    [
        "子|水・陽|北", "丑|土・陰|北北東", "寅|木・陽|東北東", "卯|木・陰|東", "辰|土・陽|東南東", "巳|火・陰|南南東",
        "午|火・陽|南", "未|土・陰|南南西", "申|金・陽|西南西", "酉|金・陰|西", "戌|土・陽|西北西", "亥|水・陰|北北西",
    ];

    /// <summary>
    /// 用語辞典：基本用語、十二天将、課体の順（テキストマスタにない見出しは載せない）。
    /// </summary>
    public static IReadOnlyList<GlossaryEntry> Glossary { get; } =
    [
        .. GlossaryTerms.Select(Text.FindGlossaryTerm).OfType<RikujinPro.Text.Models.GlossaryEntry>()
            .Select(g => new GlossaryEntry(g.Term, g.Meaning)),
        .. Text.Tenshou.Select(t => new GlossaryEntry(t.Name, t.Meaning)),
        .. Text.Katai.Select(k => new GlossaryEntry(k.Name, k.Meaning)),
    ];

    /// <summary>
    /// 流派の設定、十二天将、その流派の貴人表、十干、十二支の行。
    /// </summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows(RikujinProfile profile)
    {
        var rows = new List<MasterRow>
        {
            new("流派", "月将基準", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Yuejiang, profile.Yuejiang), profile.DisplayName),
            new("流派", "貴人法", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Kijin, profile.Kijin), profile.DisplayName),
            new("流派", "渉害法", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shogai, profile.Shogai), profile.DisplayName),
        };
        rows.AddRange(Text.Tenshou.Select(t => new MasterRow("十二天将", t.Name, $"{t.Kikkyo}・{t.Gogyo}（本位 {t.HonI}）", t.Meaning)));

        // Rows of kijin.csv (method,stem,day,night) for this school's method, in file order.
        var method = profile.Kijin == KijinMethod.Kyuho ? "kyuho" : "shinpo";
        var group = profile.Kijin == KijinMethod.Kyuho ? "貴人（旧法）" : "貴人（新法）";
        if (File.Exists(RikujinAppPlatform.KijinCsvPath))
        {
            rows.AddRange(File.ReadLines(RikujinAppPlatform.KijinCsvPath).Skip(1)
                .Select(line => line.Split(','))
                .Where(f => f.Length >= 4 && f[0].Trim() == method)
                .Select(f => new MasterRow(group, f[1].Trim(), $"昼 {f[2].Trim()}・夜 {f[3].Trim()}", "日干ごとの昼貴人・夜貴人")));
        }

        rows.AddRange(StemRows.Select(r => r.Split('|')).Select(f => new MasterRow("十干", f[0], f[1], f[2])));
        rows.AddRange(BranchRows.Select(r => r.Split('|')).Select(f => new MasterRow("十二支", f[0], f[1], "方位 " + f[2])));
        return rows;
    }
}
