/*
 * Picks the three transmissions (sho, chu, matsu) of a chart by first splitting on the plate
 * offset: zero goes to the fukugin rule, six to the hengin rule, and every other value to the
 * ordinary path. The ordinary path classifies each of the four lessons by which side kills the
 * other, then tries zokkoku, hiyou and shogai in that order. When no lesson has a koku, it tries
 * hassen, besseki, yokoku and bosei in that order. Every path returns a SandenResult carrying the
 * Somon rule, a katai id string and a Japanese reason built with KanjiText.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

internal static class SandenResolver
{
    /// <summary>
    /// The rows of shika are read by position later (rows 0, 2 and 3), so the caller must keep the
    /// fixed lesson order. A count other than four is rejected before any rule runs.
    /// </summary>
    public static SandenResult Resolve(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch, int offset, ShogaiMethod shogaiMethod)
    {
        if (shika.Count != 4)
            throw new ArgumentException("Four-ka must contain exactly 4 rows.", nameof(shika));

        // Normalises a possibly negative offset into 0..11. For example, -1 gives ((-1 % 12) + 12)
        // % 12 = 11, and 14 gives 2.
        int o = ((offset % 12) + 12) % 12;

        // Offsets 0 and 6 take their own rules before the koku analysis, so ResolveNormal only
        // ever sees offsets 1–5 and 7–11 from here.
        if (o == 0) return ResolveFukugin(shika, dayStem, dayBranch);
        if (o == 6) return ResolveHengin(shika, dayStem, dayBranch, o, shogaiMethod);
        return ResolveNormal(shika, dayStem, dayBranch, o, shogaiMethod);
    }

    private static SandenResult ResolveNormal(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch, int offset, ShogaiMethod shogaiMethod)
    {
        // Classifies each lesson while keeping its row index, so later lists of indices point back
        // into shika.
        var kokus = shika.Select(r => ComputeKoku(r)).ToList();
        var lowerKills = Indices(kokus, KokuKind.LowerKillsUpper);
        var upperKills = Indices(kokus, KokuKind.UpperKillsLower);

        // A single lower-kills-upper row wins even if upper-kills-lower rows also exist, because
        // zoku is checked first.
        if (lowerKills.Count == 1)
        {
            var upper = shika[lowerKills[0]].Upper;
            return Chain(upper, offset, Somon.Zokkoku, "juushin",
                $"四課中、下剋上（賊）が{KanjiText.ToKanji(upper)}の1つだけのため、賊剋法（重審課）で発用します。");
        }

        // An upper-kills-lower row is used alone only when there is no zoku row at all.
        if (lowerKills.Count == 0 && upperKills.Count == 1)
        {
            var upper = shika[upperKills[0]].Upper;
            return Chain(upper, offset, Somon.Zokkoku, "genshu",
                $"四課中、上剋下（剋）が{KanjiText.ToKanji(upper)}の1つだけのため、賊剋法（元首課）で発用します。");
        }

        int kokuCount = lowerKills.Count + upperKills.Count;
        if (kokuCount == 0)
            return ResolveNoKoku(shika, dayStem, dayBranch, offset);

        // Zoku outranks koku here too: two or more lower-kill rows compete alone, and the
        // upper-kill rows compete only when there is no zoku row.
        var candidates = lowerKills.Count > 0 ? lowerKills : upperKills;

        // 1) 日干陰陽法: 相剋候補のうち口上神の陰陽が日干の陰陽と一致するものが1つなら採用。
        var yinYangFiltered = candidates
            .Where(i => BranchRelations.IsYangBranch(shika[i].Upper) == BranchRelations.IsYangStem(dayStem))
            .ToList();
        if (yinYangFiltered.Count == 1)
        {
            var upper = shika[yinYangFiltered[0]].Upper;
            // The katai id records whether the winning row was a zoku or a koku row.
            string id = lowerKills.Contains(yinYangFiltered[0]) ? "hiyou" : "chiitsu";
            return Chain(upper, offset, Somon.Hiyo, id,
                $"賊剋の候補が複数あり、日干と陰陽が一致する{KanjiText.ToKanji(upper)}を比用法で発用します。");
        }

        // 2) 渉害法。
        int winner = ResolveShogaiWinner(yinYangFiltered.Count > 0 ? yinYangFiltered : candidates, shika, dayStem, offset, shogaiMethod);
        // The winner comes from the yin-yang-matched subset when it has two or more members, or
        // from every candidate when none match. Only its upper is used for the chain.
        var winnerUpper = shika[winner].Upper;
        return Chain(winnerUpper, offset, Somon.Shogai, "shougai",
            $"複数の剋の候補が日干との陰陽で1つに絞れないため、渉害法で{KanjiText.ToKanji(winnerUpper)}を発用します。");
    }

    private static SandenResult ResolveNoKoku(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch, int offset)
    {
        // Hassen applies only when the day branch equals the Kigu of the day stem and there is no
        // koku either way between stem and branch.
        bool hasKigu = BranchRelations.Kigu(dayStem) == dayBranch;
        bool hasDayBranchKoku = BranchRelations.HasKokuEitherWay(dayStem, dayBranch);

        if (hasKigu && !hasDayBranchKoku)
            return ResolveHassen(shika, dayStem, offset);

        // Duplicated uppers (three or fewer distinct values) send the chart to besseki before any
        // yokoku test.
        int uniqueUpperCount = shika.Select(r => r.Upper).Distinct().ToList().Count;
        if (uniqueUpperCount <= 3)
            return ResolveBesseki(shika, dayStem, dayBranch, offset);

        return ResolveYokokuOrBosei(shika, dayStem, offset);
    }

    private static SandenResult ResolveYokokuOrBosei(IReadOnlyList<KaPair> shika, Stem dayStem, int offset)
    {
        // First looks for uppers whose element kills the day stem (koushi). Stem-kills-upper
        // (dansha) is considered only when none exist.
        var yokokuCandidates = Enumerable.Range(0, 4)
            .Where(i => KokusuruBranchToStem(shika[i].Upper, dayStem))
            .ToList();
        if (yokokuCandidates.Count > 0)
        {
            // Ties among yokoku candidates use yin-yang matching first, then shogai.
            int pick = yokokuCandidates.Count == 1 ? yokokuCandidates[0] : ResolveYinYangOrShogai(yokokuCandidates, shika, dayStem, offset);
            var upper = shika[pick].Upper;
            return Chain(upper, offset, Somon.Yokoku, "koushi",
                $"四課に相剋は無く、{KanjiText.ToKanji(upper)}が日干を剋すため遥剋法（蒿矢課）で発用します。");
        }

        var dansha = Enumerable.Range(0, 4)
            .Where(i => KokusuruStemToBranch(dayStem, shika[i].Upper))
            .ToList();
        if (dansha.Count > 0)
        {
            int pick = dansha.Count == 1 ? dansha[0] : ResolveYinYangOrShogai(dansha, shika, dayStem, offset);
            var upper = shika[pick].Upper;
            return Chain(upper, offset, Somon.Yokoku, "dansha",
                $"四課に相剋は無く、日干が{KanjiText.ToKanji(upper)}を剋すため遥剋法（弾射課）で発用します。");
        }

        // Bosei is the last resort when no lesson has a koku with the stem in either direction.
        return ResolveBosei(shika, dayStem, offset);
    }

    /// <summary>
    /// Always scores shogai with ShogaiMethod.Shinsen, whatever method the caller chose. It scores
    /// the full candidate list, not only the yin-yang-matched part.
    /// </summary>
    private static int ResolveYinYangOrShogai(
        IReadOnlyList<int> candidates, IReadOnlyList<KaPair> shika, Stem dayStem, int offset)
    {
        var yinYangFiltered = candidates
            .Where(i => BranchRelations.IsYangBranch(shika[i].Upper) == BranchRelations.IsYangStem(dayStem))
            .ToList();
        if (yinYangFiltered.Count == 1) return yinYangFiltered[0];
        return ResolveShogaiWinner(candidates, shika, dayStem, offset, ShogaiMethod.Shinsen);
    }

    /// <summary>
    /// Both overloads compare elements obtained through BranchRelations.Of, so a branch and a stem
    /// can be checked against each other.
    /// </summary>
    private static bool KokusuruBranchToStem(Branch branch, Stem stem) =>
        BranchRelations.Kokusuru(BranchRelations.Of(branch), BranchRelations.Of(stem));

    private static bool KokusuruStemToBranch(Stem stem, Branch branch) =>
        BranchRelations.Kokusuru(BranchRelations.Of(stem), BranchRelations.Of(branch));

    private static SandenResult ResolveBosei(IReadOnlyList<KaPair> shika, Stem dayStem, int offset)
    {
        // Yang days take the branch offset steps ahead of Tori, then chu from lesson 2 and matsu
        // from lesson 0. Yin days step back from Tori and swap chu and matsu.
        bool isYang = BranchRelations.IsYangStem(dayStem);
        var ka0 = shika[0].Upper;
        var ka2 = shika[2].Upper;

        if (isYang)
        {
            var yangSho = BranchRelations.BranchAt(BranchRelations.Idx(Branch.Tori) + offset);
            return new SandenResult(yangSho, ka2, ka0, Somon.Bosei, "bousei",
                $"四課の上下にも日干との間にも相剋が無く、四課がすべて相異なるため昴星法（虎視転蓬課・陽日）で" +
                $"地盤酉の上神{KanjiText.ToKanji(yangSho)}を初伝とします。中伝は支上神{KanjiText.ToKanji(ka2)}、末伝は干上神{KanjiText.ToKanji(ka0)}です。");
        }

        var yinSho = BranchRelations.BranchAt(BranchRelations.Idx(Branch.Tori) - offset);
        return new SandenResult(yinSho, ka0, ka2, Somon.Bosei, "bousei",
            $"四課の上下にも日干との間にも相剋が無く、四課がすべて相異なるため昴星法（冬蛇掩目課・陰日）で" +
            $"天盤酉の下神{KanjiText.ToKanji(yinSho)}を初伝とします。中伝は干上神{KanjiText.ToKanji(ka0)}、末伝は支上神{KanjiText.ToKanji(ka2)}です。");
    }

    private static SandenResult ResolveBesseki(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch, int offset)
    {
        var ka0 = shika[0].Upper;
        Branch sho;
        string reason;

        if (BranchRelations.IsYangStem(dayStem))
        {
            // On a yang day, the Kigu of the GouStem partner of the day stem is shifted by the
            // plate offset to give sho.
            var kigu = BranchRelations.Kigu(BranchRelations.GouStem(dayStem));
            sho = BranchRelations.BranchAt(BranchRelations.Idx(kigu) + offset);
            reason = $"四課が実質三課（不備）で相剋・遥剋も無いため別責法（陽日）で、日干の干合先の寄宮支{KanjiText.ToKanji(kigu)}の" +
                     $"天盤支{KanjiText.ToKanji(sho)}を初伝とします。";
        }
        else
        {
            // On a yin day, sho is the day branch advanced by 4 positions, whatever the offset is.
            sho = BranchRelations.BranchAt(BranchRelations.Idx(dayBranch) + 4);
            reason = $"四課が実質三課（不備）で相剋・遥剋も無いため別責法（陰日）で、日支の三合方向に4つ進めた" +
                     $"{KanjiText.ToKanji(sho)}を初伝とします。";
        }

        // Besseki uses the lesson-0 upper for both chu and matsu.
        return new SandenResult(sho, ka0, ka0, Somon.Besseki, "bessaku", reason);
    }

    private static SandenResult ResolveHassen(IReadOnlyList<KaPair> shika, Stem dayStem, int offset)
    {
        var ka0 = shika[0].Upper;
        Branch sho;
        string reason;

        if (BranchRelations.IsYangStem(dayStem))
        {
            // Counting the start as 1, the third position is two steps on. For example, a ka0 at
            // index 5 gives sho at index 7.
            sho = BranchRelations.BranchAt(BranchRelations.Idx(ka0) + 2);
            reason = $"日干支が干支同位で相剋が無いため八専法（陽日）で、干上神{KanjiText.ToKanji(ka0)}から順に3位（自身を1として）進めた" +
                     $"{KanjiText.ToKanji(sho)}を初伝とします。";
        }
        else
        {
            var ka3 = shika[3].Upper;
            // Yin days count backwards from the lesson-3 upper instead of the lesson-0 upper.
            sho = BranchRelations.BranchAt(BranchRelations.Idx(ka3) - 2);
            reason = $"日干支が干支同位で相剋が無いため八専法（陰日）で、支陰課上神{KanjiText.ToKanji(ka3)}から逆に3位（自身を1として）進めた" +
                     $"{KanjiText.ToKanji(sho)}を初伝とします。";
        }

        // Chu and matsu are always ka0, so when sho also equals ka0 all three transmissions are
        // the same branch, and the reason string notes this.
        if (sho == ka0)
            reason += " 逆算した初伝が干上神と一致するため、三伝はすべて同一支（独足格）になります。";

        return new SandenResult(sho, ka0, ka0, Somon.Hassen, "hassen", reason);
    }

    private static SandenResult ResolveFukugin(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch)
    {
        // Sho is the Kigu when the stem and its Kigu kill each other in either direction.
        // Otherwise it is the Kigu on yang days and the day branch on yin days.
        var kigu = BranchRelations.Kigu(dayStem);
        bool isYang = BranchRelations.IsYangStem(dayStem);
        Branch sho;
        string reason;

        if (BranchRelations.HasKokuEitherWay(dayStem, kigu))
        {
            sho = kigu;
            reason = $"占時と月将が同支（伏吟）で、日干と寄宮支{KanjiText.ToKanji(kigu)}の間に剋があるため、" +
                     $"賊剋法と同じ優先度でその上神{KanjiText.ToKanji(sho)}を初伝とします。";
        }
        else if (isYang)
        {
            sho = kigu;
            reason = "占時と月将が同支（伏吟）で相剋も無いため、陽日の作法（自任課）で干上神" + KanjiText.ToKanji(sho) + "を初伝とします。";
        }
        else
        {
            sho = dayBranch;
            reason = "占時と月将が同支（伏吟）で相剋も無いため、陰日の作法（自信課）で支上神" + KanjiText.ToKanji(sho) + "を初伝とします。";
        }

        Branch chu, matsu;
        // A self-punishing (IsJikei) sho cannot chain by Xing, so chu switches to the other of day
        // branch and Kigu. Matsu is then the Chong of chu if chu is also IsJikei, or its Xing
        // otherwise.
        if (BranchRelations.IsJikei(sho))
        {
            chu = isYang ? dayBranch : kigu;
            matsu = BranchRelations.IsJikei(chu) ? BranchRelations.Chong(chu) : BranchRelations.Xing(chu);
            reason += $" 初伝{KanjiText.ToKanji(sho)}は自刑にあたるため、中伝は{KanjiText.ToKanji(chu)}、末伝は" +
                      (BranchRelations.IsJikei(chu) ? "中伝の対冲" : "中伝の刑") + $"である{KanjiText.ToKanji(matsu)}とします。";
        }
        else
        {
            // Otherwise the chain follows Xing twice: chu is Xing(sho) and matsu is Xing(chu).
            chu = BranchRelations.Xing(sho);
            matsu = BranchRelations.Xing(chu);
            reason += $" 中伝は初伝の刑である{KanjiText.ToKanji(chu)}、末伝は中伝の刑である{KanjiText.ToKanji(matsu)}とします。";
        }

        return new SandenResult(sho, chu, matsu, Somon.Fukugin, "fukugin", reason);
    }

    private static SandenResult ResolveHengin(IReadOnlyList<KaPair> shika, Stem dayStem, Branch dayBranch, int offset, ShogaiMethod shogaiMethod)
    {
        // Any koku row means ResolveNormal can never reach ResolveNoKoku here.
        bool hasKoku = shika.Select(r => ComputeKoku(r)).Any(k => k != KokuKind.None);
        if (hasKoku)
        {
            var normal = ResolveNormal(shika, dayStem, dayBranch, offset, shogaiMethod);
            // Only the Sho of the normal result is kept; chu and matsu are rebuilt by applying
            // Chong twice.
            var chu = BranchRelations.Chong(normal.Sho);
            var matsu = BranchRelations.Chong(chu);
            return new SandenResult(normal.Sho, chu, matsu, Somon.Hengin, "hangin",
                $"占時と月将が対冲（返吟）で四課に剋があるため、賊剋法と同じ優先順位で{KanjiText.ToKanji(normal.Sho)}を初伝（無依課）とし、" +
                $"中伝は初伝の対冲{KanjiText.ToKanji(chu)}、末伝は中伝の対冲{KanjiText.ToKanji(matsu)}とします。");
        }

        // 剋が無い場合は駅馬を初伝・支上神を中伝・干上神を末伝とする（井欄の特殊処理は搭載しない）。
        var eki = BranchRelations.Ekiba(dayBranch);
        var ka2 = shika[2].Upper;
        var ka0 = shika[0].Upper;
        return new SandenResult(eki, ka2, ka0, Somon.Hengin, "hangin",
            $"占時と月将が対冲（返吟）で四課に剋が無いため、日支の駅馬{KanjiText.ToKanji(eki)}を初伝とし、" +
            $"中伝は支上神{KanjiText.ToKanji(ka2)}、末伝は干上神{KanjiText.ToKanji(ka0)}とします（井欄の特殊処理は搭載せず通常の返吟処理に含める）。");
    }

    /// <summary>
    /// 渉害法。候補（四課の上神インデックス）から勝者インデックスを返す。
    /// </summary>
    private static int ResolveShogaiWinner(IReadOnlyList<int> candidates, IReadOnlyList<KaPair> shika, Stem dayStem, int offset, ShogaiMethod method)
    {
        // A single candidate returns at once, with no scoring.
        if (candidates.Count == 1) return candidates[0];

        // The Kizai method skips the shogai count and goes straight to the Mou/Chu preference.
        if (method != ShogaiMethod.Kizai)
        {
            var scores = candidates.Select(i => (idx: i, score: ShogaiCount(shika[i].Upper, offset))).ToList();
            int max = scores.Max(s => s.score);
            var atMax = scores.Where(s => s.score == max).Select(s => s.idx).ToList();
            if (atMax.Count == 1) return atMax[0];
            candidates = atMax;
        }

        // Candidates whose upper is Ne, U, Uma or Tori are preferred. Ushi, Tatsu, Hitsuji or Inu
        // are used only when none of those exist. If neither set matches, the candidates stay as
        // they were.
        var mou = candidates.Where(i => IsMou(shika[i].Upper)).ToList();
        if (mou.Count > 0)
        {
            candidates = mou;
        }
        else
        {
            var chu = candidates.Where(i => IsChu(shika[i].Upper)).ToList();
            if (chu.Count > 0) candidates = chu;
        }

        if (candidates.Count == 1) return candidates[0];

        // A remaining tie falls back to row 0 on yang days or row 2 on yin days, provided that row
        // is still a candidate. Otherwise the first candidate is used.
        int fallback = BranchRelations.IsYangStem(dayStem) ? 0 : 2;
        return candidates.Contains(fallback) ? fallback : candidates[0];
    }

    private static bool IsMou(Branch b) => b is Branch.Ne or Branch.U or Branch.Uma or Branch.Tori;
    private static bool IsChu(Branch b) => b is Branch.Ushi or Branch.Tatsu or Branch.Hitsuji or Branch.Inu;

    /// <summary>
    /// Walks from the candidate by repeated offset steps, counting each step whose two branches
    /// kill each other in either direction. It stops when it returns to the start, and the 12-step
    /// cap bounds the loop either way.
    /// </summary>
    private static int ShogaiCount(Branch candidateUpper, int offset)
    {
        var current = candidateUpper;
        int count = 0;
        for (int step = 0; step < 12; step++)
        {
            var next = BranchRelations.BranchAt(BranchRelations.Idx(current) + offset);
            if (BranchRelations.HasKokuEitherWay(current, next))
                count++;
            current = next;
            if (current == candidateUpper) break;
        }
        return count;
    }

    /// <summary>
    /// Each step adds the plate offset to the previous index. For example, a sho at index 2 with
    /// offset 3 gives raw indices 5 and 8 for chu and matsu.
    /// </summary>
    private static SandenResult Chain(Branch sho, int offset, Somon somon, string kataiId, string reason)
    {
        var chu = BranchRelations.BranchAt(BranchRelations.Idx(sho) + offset);
        var matsu = BranchRelations.BranchAt(BranchRelations.Idx(chu) + offset);
        return new SandenResult(sho, chu, matsu, somon, kataiId, reason);
    }

    /// <summary>
    /// When both directions hold, lower-kills-upper is returned, because zoku outranks koku.
    /// </summary>
    private static KokuKind ComputeKoku(KaPair row)
    {
        bool upKillsLow = BranchRelations.BranchKokusuruBranch(row.Upper, row.Lower);
        bool lowKillsUp = BranchRelations.BranchKokusuruBranch(row.Lower, row.Upper);
        if (lowKillsUp) return KokuKind.LowerKillsUpper;
        if (upKillsLow) return KokuKind.UpperKillsLower;
        return KokuKind.None;
    }

    /// <summary>
    /// Returns matching row indices in ascending order, which the tie-breaks rely on.
    /// </summary>
    private static List<int> Indices(IReadOnlyList<KokuKind> kokus, KokuKind kind)
    {
        var result = new List<int>();
        for (int i = 0; i < kokus.Count; i++)
            if (kokus[i] == kind) result.Add(i);
        return result;
    }
}
