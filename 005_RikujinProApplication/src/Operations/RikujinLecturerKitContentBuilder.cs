/*
 * Turns a finished reading document into teaching material: seven walkthrough steps, glossary
 * questions and answers, and multiple-choice quizzes. Every item restates values the document
 * already holds, such as the overview, day pillar and three transmissions, rather than
 * recalculating them. Quiz choices come from fixed tables or the text repository's lists and are
 * shuffled with a seed taken from the chart's moment, so one chart gives the same quiz each time.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Text;

namespace RikujinPro.Application.Operations;

public static class RikujinLecturerKitContentBuilder
{
    /// <summary>
    /// Names are in the same "name（branch）" form as the correct answer built in BuildQuiz, so
    /// distractors look alike; the order runs from 亥 back to 子.
    /// </summary>
    static readonly string[] GetsushoBranchTable =
        { "登明（亥）", "河魁（戌）", "従魁（酉）", "伝送（申）", "小吉（未）", "勝光（午）", "太乙（巳）", "天罡（辰）", "太衝（卯）", "功曹（寅）", "大吉（丑）", "神后（子）" };
    static readonly string[] Branches = { "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥" };
    static readonly string[] Rokushin = { "兄弟", "父母", "子孫", "妻財", "官鬼" };

    public static IReadOnlyList<LecturerKitStepDto> BuildSteps(RikujinReadingDocument doc, LecturerKitLevel level)
    {
        ArgumentNullException.ThrowIfNull(doc);
        var chart = doc.Chart;
        var ov = doc.Overview;
        // Steps 1 and 3 always pass true as their final flag; the other steps pass true only at
        // Intermediate level.
        var inter = level == LecturerKitLevel.Intermediate;
        string dayStem = RikujinTextKeys.ToKanji(chart.Pillars.Day.Stem), dayBranch = RikujinTextKeys.ToKanji(chart.Pillars.Day.Branch);

        // Lists each lesson as its index with upper and lower kanji; when the overview marks the
        // four lessons as incomplete, a note that they reduce to three is appended.
        string ShikaUse() => string.Join("、", doc.Shika.Select(r => $"第{r.Index}課＝上{r.UpperKanji}／下{r.LowerKanji}")) + (ov.IsFubi ? "（四課は不備＝三課化）" : "");

        return new List<LecturerKitStepDto>
        {
            new("1", "月将の決定", "直近の中気（節基準の流派は節）の交節を基準に、その時点の月将を決めます。",
                $"占う日時の直近は「{chart.SolarTerm.TermName}」（{chart.SolarTerm.OnsetJst:yyyy-MM-dd HH:mm}交節）です。",
                $"月将は{ov.GetsushoName}（{ov.GetsushoBranchKanji}）", true),
            new("2", "天地盤の作成（月将加時）", "月将を占時に加え、その回転量(offset)を全ての地盤支へ一様に加えて天盤を作ります。",
                $"占時は{ov.SenJiKanji}、月将は{ov.GetsushoBranchKanji}。回転量＝月将−占時。",
                $"offset＝{ov.Offset}", inter),
            new("3", "十干寄宮", "日干ごとに決まっている寄宮支（十干寄宮の表）を引き、第一課の起点にします。",
                $"日柱は{ov.DayPillarKanji}、日干は{dayStem}、日支は{dayBranch}です。",
                "日干の寄宮は" + ov.KiguBranchKanji, true),
            new("4", "四課の立式", "寄宮支（干上）と日支（支上）それぞれの天盤支と地盤支を取り、第一課〜第四課を立てます。",
                $"寄宮{ov.KiguBranchKanji}と日支{dayBranch}を起点に、天地盤から上神・下神を読みます。", ShikaUse(), inter),
            new("5", "貴人・十二天将の配布", "占時が卯〜申なら昼貴人、酉〜寅なら夜貴人。貴人の位置から順布または逆布で十二天将を配ります。",
                $"占時は{ov.SenJiKanji}で{ov.DayNightLabel}を用います。",
                "貴人は" + ov.KijinBranchKanji + "に乗り、" + ov.JunpuGyakuFuLabel, inter),
            new("6", "宗門判定（三伝の導き方）", "四課の剋（賊剋）の有無や関係から、九宗門のどの方法で三伝を導くかを決めます。",
                "四課の上神・下神の剋の関係を順に確かめます。",
                ov.SomonMethodName + "。" + ov.SomonReason, inter),
            new("7", "三伝の確定", "宗門の方法で初伝（発端）→中伝（経過）→末伝（結末）の三つの支を導きます。",
                $"課体は{ov.Katai.Name}（{ov.Katai.Method}）です。",
                string.Join("・", doc.Sanden.Select(d => d.PositionLabel + d.BranchKanji)) + "（天将・六親・旬空は課式盤で確認）", inter),
        };
    }

    public static IReadOnlyList<LecturerKitFaqDto> BuildFaq(RikujinTextRepository text, RikujinReadingDocument doc)
    {
        // Fixed teaching order; the chart's school term is inserted at index 5, after 四課 and
        // before 三伝, and Distinct drops it if it repeats a listed term.
        var terms = new List<string> { "月将", "天地盤", "占時", "寄宮", "四課", "三伝", "貴人", "十二天将", "旬空", "課体", "年命", "行年" };
        terms.Insert(5, RikujinTextKeys.ToGlossaryTerm(doc.Chart.Somon));
        var list = new List<LecturerKitFaqDto>();
        foreach (var t in terms.Distinct())
        {
            // Terms without a glossary entry are skipped, so the result may be shorter than the
            // term list or empty.
            var entry = text.FindGlossaryTerm(t);
            if (entry is not null)
                list.Add(new LecturerKitFaqDto(entry.Term + "とは？", entry.Meaning));
        }
        return list;
    }

    public static IReadOnlyList<LecturerKitQuizDto> BuildQuiz(RikujinTextRepository text, RikujinReadingDocument doc, LecturerKitLevel level)
    {
        ArgumentNullException.ThrowIfNull(doc);
        var ov = doc.Overview;
        var kataiNames = text.Katai.Select(k => k.Name).Distinct().ToList();
        var tenshouNames = text.Tenshou.Select(t => t.Name).Distinct().ToList();
        // Requires at least one transmission; with exactly one, first and last are the same entry.
        var first = doc.Sanden[0];
        var last = doc.Sanden[^1];

        string getsu = ov.GetsushoName + "（" + ov.GetsushoBranchKanji + "）";
        // 600,000,000 ticks make one minute, so the seed is the moment's whole minutes modulo
        // 1,000,003, which always fits an int; each quiz then adds its own number so the questions
        // shuffle differently.
        int seed = (int)(doc.Chart.Moment.Ticks / 600_000_000L % 1_000_003L);

        var quizzes = new List<LecturerKitQuizDto>
        {
            new("1", "この課式の月将は？", MakeChoices(getsu, GetsushoBranchTable, seed + 1), getsu, $"直近の{doc.Chart.SolarTerm.TermName}を基準に決まる月将は{getsu}です。"),
            new("2", "日干（" + RikujinTextKeys.ToKanji(doc.Chart.Pillars.Day.Stem) + "）の寄宮支は？", MakeChoices(ov.KiguBranchKanji, Branches, seed + 2), ov.KiguBranchKanji, $"十干寄宮の表で日干{RikujinTextKeys.ToKanji(doc.Chart.Pillars.Day.Stem)}の寄宮は{ov.KiguBranchKanji}です。四課の第一課の起点になります。"),
            new("3", "三伝の初伝（発端）の支は？", MakeChoices(first.BranchKanji, Branches, seed + 3), first.BranchKanji, $"{ov.SomonMethodName}で導かれた初伝は{first.BranchKanji}（{first.TenshouName}）です。"),
            new("4", "この課式の課体は？", MakeChoices(ov.Katai.Name, kataiNames, seed + 4), ov.Katai.Name, $"課体は{ov.Katai.Name}（{ov.Katai.Method}）です。"),
            new("5", "初伝に乗る十二天将は？", MakeChoices(first.TenshouName, tenshouNames, seed + 5), first.TenshouName, $"貴人を{ov.KijinBranchKanji}に置き{ov.JunpuGyakuFuLabel}で配ると、初伝{first.BranchKanji}には{first.TenshouName}が乗ります。"),
            new("6", ov.DayNightLabel + "（占時" + ov.SenJiKanji + "）が乗る支は？", MakeChoices(ov.KijinBranchKanji, Branches, seed + 6), ov.KijinBranchKanji, $"占時{ov.SenJiKanji}では{ov.DayNightLabel}を用い、貴人の乗る支は{ov.KijinBranchKanji}です。"),
            new("7", "末伝の六親（日干から見た関係）は？", MakeChoices(last.RokushinLabel, Rokushin, seed + 7), last.RokushinLabel, $"末伝{last.BranchKanji}は日干から見て{last.RokushinLabel}にあたります。"),
        };

        // Beginners get only the first four quizzes: month general, lodging branch, first
        // transmission and lesson type.
        return level == LecturerKitLevel.Intermediate ? quizzes : quizzes.Take(4).ToList();
    }

    static IReadOnlyList<LecturerKitQuizChoiceDto> MakeChoices(string correct, IReadOnlyList<string> pool, int seed)
    {
        var items = new List<(string Text, bool Correct)> { (correct, true) };
        // The seed picks where distractors start in the pool, wrapping around. Math.Max avoids
        // division by zero on an empty pool, where only the correct answer comes back. Example:
        // seed 14 with the twelve branches gives idx 2, so 寅, 卯 and 辰 are tried first.
        int idx = Math.Abs(seed) % Math.Max(1, pool.Count);
        for (int i = 0; i < pool.Count && items.Count < 4; i++)
        {
            var cand = pool[(idx + i) % pool.Count];
            // The correct text and repeats are skipped, so a pool with fewer than three other
            // distinct values yields fewer than four choices.
            if (cand != correct && items.All(x => x.Text != cand)) items.Add((cand, false));
        }
        // A Fisher–Yates shuffle seeded with the same value, so the right answer's position
        // repeats for a given chart.
        var rnd = new Random(seed);
        for (int i = items.Count - 1; i > 0; i--)
        {
            int j = rnd.Next(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }
        string[] labels = { "①", "②", "③", "④" };
        return items.Select((x, i) => new LecturerKitQuizChoiceDto(labels[i], x.Text, x.Correct)).ToList();
    }
}
