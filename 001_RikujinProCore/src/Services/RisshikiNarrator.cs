/*
 * Turns a finished chart into six numbered explanation steps in fixed order: month general,
 * plates, lessons, generals, school and transmissions. It reads chart fields only and recomputes
 * nothing. Step numbers come from a single counter incremented on each Add, so inserting a step
 * renumbers every later one.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Core.Services;

/// <summary>立式の各ステップを日本語で平易に説明する既定ナレーター。</summary>
public sealed class RisshikiNarrator : IRisshikiNarrator {
    public IReadOnlyList<RisshikiStep> Explain(RikujinChart chart)
    {
        var steps = new List<RisshikiStep>();
        var n = 1;

        // The onset is printed to the minute in yyyy-MM-dd HH:mm form.
        steps.Add(new RisshikiStep(n++, "月将の決定",
            $"直近の中気/節「{chart.SolarTerm.TermName}」（{chart.SolarTerm.OnsetJst:yyyy-MM-dd HH:mm}交節）を基準に、" +
            $"月将は{GetsushoName(chart.Getsusho)}（{KanjiText.ToKanji(chart.GetsushoBranch)}）と定まります。"));

        steps.Add(new RisshikiStep(n++, "天地盤の作成（月将加時）",
            $"占時は{KanjiText.ToKanji(chart.SenJi)}です。offset=月将（{KanjiText.ToKanji(chart.GetsushoBranch)}）−占時（{KanjiText.ToKanji(chart.SenJi)}）" +
            $"={chart.Offset}（12支中）を全ての地盤支へ一様に加えて天盤を作ります。"));

        // Lessons are sorted by Index before listing, and the incomplete-lessons sentence is
        // appended only when IsFubi is set.
        steps.Add(new RisshikiStep(n++, "十干寄宮と四課の立式",
            $"日干（{KanjiText.ToKanji(chart.Pillars.Day.Stem)}）の寄宮支は{KanjiText.ToKanji(chart.KiguBranch)}です。ここから四課（第一課〜第四課）を、" +
            string.Join("、", chart.ShiKa.OrderBy(r => r.Index).Select(r => $"第{r.Index}課＝上{KanjiText.ToKanji(r.Upper)}/下{KanjiText.ToKanji(r.Lower)}")) +
            "の順に立てます。" + (chart.IsFubi ? "四課のうち相異なる支が3種類以下のため、不備（三課化）にあたります。" : string.Empty)));

        // The hour-range wording depends only on DayNight, matching the U-to-Saru rule used by
        // the calculator.
        steps.Add(new RisshikiStep(n++, "貴人・十二天将の配布",
            $"占時が{(chart.DayNight == DayNight.Day ? "卯〜申（昼）" : "酉〜寅（夜）")}のため{DayNightLabel(chart.DayNight)}を用い、" +
            $"貴人は{KanjiText.ToKanji(chart.KijinBranch)}に乗ります。貴人の地盤位置から{(chart.IsKijinJunpu ? "順布" : "逆布")}で残り11天将を配ります。"));

        // The resolver's reason text is used as-is as the explanation body.
        steps.Add(new RisshikiStep(n++, "宗門判定（三伝の導出方法）", chart.SomonReason));

        steps.Add(new RisshikiStep(n++, "三伝の確定",
            string.Join(" ", chart.SanDen.OrderBy(r => r.Order)
                .Select(r => PositionLabel(r.Order) + "は" + KanjiText.ToKanji(r.Branch) + (r.IsKuBo ? "（旬空）" : string.Empty) + "。"))));

        return steps;
    }

    /// <summary>
    /// Any order other than 1 to 3 gets a generic numbered label.
    /// </summary>
    private static string PositionLabel(int order) => order switch
    {
        1 => "初伝",
        2 => "中伝",
        3 => "末伝",
        _ => $"第{order}伝",
    };

    private static string DayNightLabel(DayNight dayNight) =>
        dayNight == DayNight.Day ? "昼貴人" : "夜貴人";

    /// <summary>
    /// An unmapped value falls back to its enum name.
    /// </summary>
    private static string GetsushoName(Getsusho getsusho) => getsusho switch
    {
        Getsusho.Tomei => "登明",
        Getsusho.Kakai => "河魁",
        Getsusho.Jukai => "従魁",
        Getsusho.Denso => "伝送",
        Getsusho.Shokichi => "小吉",
        Getsusho.Shoko => "勝光",
        Getsusho.Taiotsu => "太乙",
        Getsusho.Tenko => "天罡",
        Getsusho.Taisho => "太衝",
        Getsusho.Koso => "功曹",
        Getsusho.Daikichi => "大吉",
        Getsusho.Jingo => "神后",
        _ => getsusho.ToString(),
    };
}
