/*
 * Computes a full chart for one moment in a fixed sequence. Calendar lookups supply the pillars,
 * the solar term and the monthly general. One rotation offset then builds the heaven plate, and
 * every later step (four lessons, generals, voids, transmissions) reuses that offset and the day
 * pillar. The only instance state is the calendar and the noble-person table, and all helpers are
 * static, so Calculate needs no call order. SandenResolver takes the raw lesson pairs and the
 * offset and returns the transmissions, school, reason text and pattern id that are copied into
 * the chart.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

namespace RikujinPro.Core.Services;

public sealed class RikujinChartCalculator : IRikujinChartCalculator {
    private readonly IRikujinCalendar _calendar;
    private readonly KijinTable _kijin;

    public RikujinChartCalculator(IRikujinCalendar calendar, string kijinCsvPath)
    {
        _calendar = calendar;
        // The table is built once per calculator from the given CSV path and is consulted on every
        // Calculate call through Lookup.
        _kijin = new KijinTable(kijinCsvPath);
    }

    /// <summary>
    /// senJiOverride replaces the hour branch as the divination hour, so it changes the offset, the
    /// day/night choice and everything derived from them.
    /// </summary>
    public RikujinChart Calculate(DateTime momentJst, RikujinProfile profile,
        Branch? senJiOverride = null)
    {
        // 1. 四柱干支・二十四節・月将の特定
        var pillars = _calendar.GetFourPillars(momentJst, profile.DayBoundary); // DayBoundary に従って日を切り替える
        var term = _calendar.GetSolarTerm(momentJst); // 節入/中入どちらかの最新起点
        var (getsusho, getsushoBranch) = _calendar.GetGetsusho(momentJst, profile.Yuejiang);

        // 2. 占時(明示指定があればそれを優先し、なければ時柱の支)
        var senJi = senJiOverride ?? pillars.Hour.Branch;

        // 3. 天地盤(全地盤を一様にoffsetだけ回す)
        var offset = Mod(BranchRelations.Idx(getsushoBranch) - BranchRelations.Idx(senJi), 12);
        // With the general at index 10 and the hour at index 3, offset is 7, so each earth branch
        // carries the branch 7 places later. Mod keeps a negative difference such as 3−10 inside
        // 0..11.
        var tenPan = new Dictionary<Branch, Branch>();
        foreach (var b in Enum.GetValues<Branch>())
        {
            tenPan[b] = Tp(b, offset);
        }

        // 4. 四課の上下(寄宮と日支から天盤で順に立てる)
        var stem = pillars.Day.Stem;
        var dayBranch = pillars.Day.Branch;
        var kigu = BranchRelations.Kigu(stem);
        // The lodging branch is both the chart's KiguBranch and the lower of the first lesson.
        // Each lesson's upper is the heaven branch over its lower. The second lesson takes the
        // first upper as its lower, and lessons three and four repeat the same chain starting from
        // the day branch.
        var upper1 = Tp(kigu, offset);
        var upper2 = Tp(upper1, offset);
        var upper3 = Tp(dayBranch, offset);
        var upper4 = Tp(upper3, offset);
        var ka = new List<KaPair>
        {
            new(upper1, kigu),
            new(upper2, upper1),
            new(upper3, dayBranch),
            new(upper4, upper3),
        };

        // Any repeated upper makes this true, even when the lowers all differ.
        var isFubi = ka.Select(p => p.Upper).Distinct().Count() < 4;

        // 5. 貴人(昼夜で選び、天盤から地盤位置を逆算)
        var isDayHour = IsDayHour(senJi);
        var dayNight = isDayHour ? DayNight.Day : DayNight.Night;
        var kijinRow = _kijin.Lookup(profile.Kijin, stem);
        // The table row for the day stem gives the noble's heaven-plate branch, and the day/night
        // flag picks which one is used.
        var kijinBranch = dayNight == DayNight.Day ? kijinRow.DayBranch : kijinRow.NightBranch;

        // The earth position is found by rotating back by the offset. With offset 7 and the noble
        // at index 9, it lands on earth index 2.
        var kijinEarthPos = TpInverse(kijinBranch, offset);
        // The earth position alone decides placement direction: forward when IsJunpuPosition
        // holds, reverse otherwise.
        var isJunpu = IsJunpuPosition(kijinEarthPos);
        var tenshouByEarth = BuildTenshouByEarth(kijinEarthPos, isJunpu);

        // 5b. 旬空・神殺
        var kuBo = ComputeKuBo(pillars.Day);
        // Voids are computed before the markers because ComputeShinsatsu lists them first.
        var shinsatsu = ComputeShinsatsu(dayBranch, kuBo);

        // 6. 四課(剋・十二天将・遁干)
        var shika = new List<KaRow>();
        for (var i = 0; i < 4; i++)
        {
            var pair = ka[i];
            var koku = ComputeKoku(pair);
            // The general is read at the lower (earth) branch, which is the general riding this
            // lesson's upper.
            var tenshou = tenshouByEarth[pair.Lower];
            shika.Add(new KaRow
            {
                Index = i + 1,
                Upper = pair.Upper,
                Lower = pair.Lower,
                Tenshou = tenshou,
                TonkanUpper = TonkanOf(pillars.Day, pair.Upper),
                TonkanLower = TonkanOf(pillars.Day, pair.Lower),
                Koku = koku,
            });
        }

        // 7. 三伝(宗門判定)
        var sandenResult = SandenResolver.Resolve(ka, stem, dayBranch, offset, profile.Shogai);

        // 8. 三伝行(旬空表示・六親・遁干)
        var sanDen = new List<DenRow>
        {
            BuildDenRow(1, sandenResult.Sho, offset, tenshouByEarth, stem, pillars.Day, kuBo),
            BuildDenRow(2, sandenResult.Chu, offset, tenshouByEarth, stem, pillars.Day, kuBo),
            BuildDenRow(3, sandenResult.Matsu, offset, tenshouByEarth, stem, pillars.Day, kuBo),
        };

        // 9. チャート結果を組み立て
        return new RikujinChart
        {
            Moment = momentJst,
            Pillars = pillars,
            SolarTerm = term,
            Getsusho = getsusho,
            GetsushoBranch = getsushoBranch,
            SenJi = senJi,
            Offset = offset,
            TenPan = tenPan,
            TenshouByEarth = tenshouByEarth,
            KijinBranch = kijinBranch,
            DayNight = dayNight,
            IsKijinJunpu = isJunpu,
            KiguBranch = kigu,
            ShiKa = shika,
            IsFubi = isFubi,
            SanDen = sanDen,
            Somon = sandenResult.Somon,
            SomonReason = sandenResult.Reason,
            Katai = new KataiId(sandenResult.KataiId),
            KuBo = kuBo,
            Shinsatsu = shinsatsu,
        };
    }

    // -- 内部ヘルパー --------------------------------------------------

    private static Branch Tp(Branch location, int offset) =>
        BranchRelations.BranchAt(BranchRelations.Idx(location) + offset);

    private static Branch TpInverse(Branch tenBanValue, int offset) =>
        BranchRelations.BranchAt(BranchRelations.Idx(tenBanValue) - offset);

    /// <summary>
    /// This relies on Branch enum order: U through Saru count as day, and every other branch
    /// counts as night.
    /// </summary>
    private static bool IsDayHour(Branch senJi) => senJi is >= Branch.U and <= Branch.Saru;

    /// <summary>
    /// This is true for enum values up to Tatsu plus I, which gives forward placement.
    /// </summary>
    private static bool IsJunpuPosition(Branch branch) =>
        branch is <= Branch.Tatsu or Branch.I;

    /// <summary>貴人の地盤位置から十二天将を順布/逆布で地盤位置ごとに埋める。</summary>
    private static IReadOnlyDictionary<Branch, Tenshou> BuildTenshouByEarth(Branch kijinEarthPos, bool isJunpu)
    {
        // The first Tenshou value always lands on the noble's earth position, so the enum must
        // list twelve generals in placement order. With the noble at index 2, earth index 5 gets
        // diff 3 when forward and diff 9 when reversed.
        var tenshouArr = Enum.GetValues<Tenshou>();
        var dict = new Dictionary<Branch, Tenshou>();
        foreach (var earthPos in Enum.GetValues<Branch>())
        {
            var diff = isJunpu
                ? Mod(BranchRelations.Idx(earthPos) - BranchRelations.Idx(kijinEarthPos), 12)
                : Mod(BranchRelations.Idx(kijinEarthPos) - BranchRelations.Idx(earthPos), 12);
            dict[earthPos] = tenshouArr[diff];
        }

        return dict;
    }

    private static DenRow BuildDenRow(int order, Branch branch, int offset,
        IReadOnlyDictionary<Branch, Tenshou> tenshouByEarth,
        Stem dayStem, GanZhi day,
        IReadOnlyList<Branch> kubo)
    {
        // Transmissions arrive as heaven-plate values, unlike lesson lowers, so the earth position
        // must be recovered before looking up the general.
        var earthPos = TpInverse(branch, offset); // この位置に乗る地盤位置を天盤から逆算
        var tenshou = tenshouByEarth[earthPos];
        var rokushin = RokushinOf(dayStem, branch);
        var tonkan = TonkanOf(day, branch);
        return new DenRow
        {
            Order = order,
            Branch = branch,
            Tenshou = tenshou,
            Rokushin = rokushin,
            Tonkan = tonkan,
            IsKuBo = kubo.Contains(branch),
        };
    }

    /// <summary>六親: 自己=比(同五行) / 我が生≡食傷 / 我が剋≡財 / 剋我≡官 / 生我≡印。</summary>
    private static Rokushin RokushinOf(Stem dayStem, Branch branch)
    {
        var self = BranchRelations.Of(dayStem);
        var target = BranchRelations.Of(branch);
        if (self == target)
        {
            return Rokushin.Kyodai;
        }

        if (BranchRelations.Sho(target, self))
        {
            return Rokushin.Fubo; // 生我=印
        }

        if (BranchRelations.Sho(self, target))
        {
            return Rokushin.Shison; // 我が生=食傷
        }

        if (BranchRelations.Kokusuru(self, target))
        {
            return Rokushin.Saizai; // 我が剋=財
        }

        return Rokushin.Kanki; // 剋我=官
    }

    private static KokuKind ComputeKoku(KaPair row)
    {
        var lowerOverUpper = BranchRelations.BranchKokusuruBranch(row.Lower, row.Upper);
        var upperOverLower = BranchRelations.BranchKokusuruBranch(row.Upper, row.Lower);
        // If both directions held, lower-over-upper would win because it is tested first.
        if (lowerOverUpper)
        {
            return KokuKind.LowerKillsUpper;
        }

        if (upperOverLower)
        {
            return KokuKind.UpperKillsLower;
        }

        return KokuKind.None;
    }

    /// <summary>旬空: 日干支の属する旬で残る2支。</summary>
    private static IReadOnlyList<Branch> ComputeKuBo(GanZhi day)
    {
        // 干支インデックスを10単位で切り捨てて旬の初日を求め、その支から10・11番目の支を空亡とする。
        var sexIdx = day.SexagenaryIndex();
        // For sexIdx 23, sexStart is 20 and branchGroup is 8, so the voids come from BranchAt(18)
        // and BranchAt(19).
        var sexStart = sexIdx - (sexIdx % 10); // 旬の初日の干支インデックス
        var branchGroup = sexStart % 12;
        var kubo1 = BranchRelations.BranchAt(branchGroup + 10);
        var kubo2 = BranchRelations.BranchAt(branchGroup + 11);
        return [kubo1, kubo2];
    }

    /// <summary>遁干: 日干支の属する旬で支に配される干(旬空の支には干が無い)。</summary>
    private static Stem? TonkanOf(GanZhi day, Branch branch)
    {
        // This uses the same decade start as ComputeKuBo. With branchGroup 8, a branch at index 8
        // gives stem 0 and index 5 gives 9.
        var sexStart = day.SexagenaryIndex() - (day.SexagenaryIndex() % 10);
        var branchGroup = sexStart % 12;
        var stemIndex = Mod(BranchRelations.Idx(branch) - branchGroup, 12);
        // Distances 10 and 11 are exactly the branches ComputeKuBo returns, so void branches never
        // get a stem.
        if (stemIndex >= 10)
        {
            return null; // 無
        }

        return (Stem)stemIndex;
    }

    /// <summary>神殺: 日支を基準に駅馬・桃花・華蓋・劫殺 + 旬空</summary>
    private static IReadOnlyList<ShinsatsuHit> ComputeShinsatsu(Branch dayBranch, IReadOnlyList<Branch> kubo)
    {
        // The order is fixed: void entries first, then travel horse, peach blossom, canopy and
        // robbery, each keyed by day branch.
        var hits = new List<ShinsatsuHit>();
        foreach (var branch in kubo)
        {
            hits.Add(new ShinsatsuHit("kubou", "空亡", branch));
        }

        hits.Add(new ShinsatsuHit("ekiba", "駅馬", BranchRelations.Ekiba(dayBranch)));
        hits.Add(new ShinsatsuHit("touka", "桃花", BranchRelations.Touka(dayBranch)));
        hits.Add(new ShinsatsuHit("kagai", "華蓋", BranchRelations.Kagai(dayBranch)));
        hits.Add(new ShinsatsuHit("gousatsu", "劫殺", BranchRelations.Gousatsu(dayBranch)));
        return hits;
    }

    /// <summary>
    /// C# % keeps the dividend's sign, so this wraps negatives. For example, Mod(-7, 12) is 5.
    /// </summary>
    private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;
}
