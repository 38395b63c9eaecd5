/*
 * Collects interpretation passages for a RikujinChart from several static lookup libraries, groups
 * them under fixed Japanese headings, and writes them out as text. The *Key methods turn enum
 * values or ids into lowercase library keys and return null for anything they do not map. Each
 * *Entries method walks part of the chart (SanDen, ShiKa, Shinsatsu or Somon), converts values
 * through those key methods, skips nulls, and keeps only the passages the library actually finds.
 * Build and BuildForCompatibility call these in a fixed order and pass the results through
 * AddGroup, which drops empty groups; AppendTo then renders the groups. Nothing is stored between
 * calls, so the only order needed is building groups before rendering them.
 */
using FortuneKit.Domain;
using RikujinPro.Core.Domain;
using RikujinPro.Text.Library;

namespace RikujinPro.Application.Readings;

/// <summary>
/// Stateless and static; every method reads only its arguments and the static libraries, so the
/// same inputs always give the same passages in the same order.
/// </summary>
public static class RikujinDeepReadingSelector
{
    /// <summary>
    /// Used as the senteki scope when Build is called with allSenteki and by RelatedEntries; ids
    /// that SentekiKey does not map are silently skipped by the consumers.
    /// </summary>
    public static IReadOnlyList<string> SupportedSentekiIds => RikujinSentekiIds.All;

    /// <summary>
    /// Returns null for any Tenshou value outside the twelve listed, and every caller skips a den
    /// or pair whose key is null.
    /// </summary>
    public static string? TenshouKey(Tenshou tenshou) => tenshou switch
    {
        Tenshou.Kijin => "kijin", Tenshou.Tenja => "tousha", Tenshou.Sujaku => "suzaku", Tenshou.Rikugo => "rikugou",
        Tenshou.Kochin => "kouchin", Tenshou.Seiryu => "seiryuu", Tenshou.Tenku => "tenku", Tenshou.Byakko => "byakko",
        Tenshou.Taijo => "taijou", Tenshou.Genbu => "genbu", Tenshou.Taion => "taiin", Tenshou.Tengo => "tenkou",
        _ => null,
    };

    /// <summary>
    /// Only five Rokushin values map; anything else gives null, which makes TenshouRokushinEntries
    /// skip that den and RokushinSentekiEntries skip that kin relation.
    /// </summary>
    public static string? RokushinKey(Rokushin rokushin) => rokushin switch
    {
        Rokushin.Kyodai => "kyodai", Rokushin.Fubo => "fubo", Rokushin.Shison => "shison",
        Rokushin.Saizai => "saizai", Rokushin.Kanki => "kanki", _ => null,
    };

    /// <summary>
    /// Maps all twelve Branch values; an undefined enum value gives null and the den or year is
    /// dropped.
    /// </summary>
    public static string? BranchKey(Branch branch) => branch switch
    {
        Branch.Ne => "ne", Branch.Ushi => "ushi", Branch.Tora => "tora", Branch.U => "u",
        Branch.Tatsu => "tatsu", Branch.Mi => "mi", Branch.Uma => "uma", Branch.Hitsuji => "hitsuji",
        Branch.Saru => "saru", Branch.Tori => "tori", Branch.Inu => "inu", Branch.I => "i",
        _ => null,
    };

    /// <summary>
    /// Maps a den's Order of 1, 2 or 3 to a position key; any other Order, such as 0 or 4, gives
    /// null, so BranchPositionEntries skips that den.
    /// </summary>
    public static string? PositionKey(int order) => order switch
    {
        1 => "shoden",
        2 => "chuden",
        3 => "matsuden",
        _ => null,
    };

    /// <summary>占的IDを占的ライブラリのキーに変換する。未対応は<c>null</c>。</summary>
    public static string? SentekiKey(string sentekiId) => sentekiId switch
    {
        RikujinSentekiIds.General => "general",
        RikujinSentekiIds.Wealth => "wealth",
        RikujinSentekiIds.Illness => "illness",
        RikujinSentekiIds.Lost => "lost",
        RikujinSentekiIds.Waiting => "waiting",
        RikujinSentekiIds.Marriage => "marriage",
        RikujinSentekiIds.Travel => "travel",
        _ => null,
    };

    /// <summary>天将と六親のペア。占的に依存しないので、どの課式でも使える。</summary>
    public static IReadOnlyList<PremiumReadingEntry> TenshouRokushinEntries(RikujinChart chart)
    {
        var list = new List<PremiumReadingEntry>();
        // Sorting by Order puts passages in first, middle, last den order regardless of how SanDen
        // is stored.
        foreach (var den in chart.SanDen.OrderBy(r => r.Order))
        {
            var tenshou = TenshouKey(den.Tenshou);
            var rokushin = RokushinKey(den.Rokushin);
            // A den is only usable when both its Tenshou and Rokushin map, because the library is
            // keyed by the pair.
            if (tenshou is null || rokushin is null)
            {
                continue;
            }

            var entry = TenshouRokushinLibrary.Find(tenshou, rokushin);
            // The Contains check keeps a pair that recurs in two dens from being listed twice; it
            // relies on PremiumReadingEntry's equality.
            if (entry is not null && !list.Contains(entry))
            {
                list.Add(entry);
            }
        }

        return list;
    }

    /// <summary>課体と占的のペア。<paramref name="sentekiIds"/>が選択分か全種かは<see cref="Build"/>が呼び分ける。</summary>
    public static IReadOnlyList<PremiumReadingEntry> KataiSentekiEntries(string kataiId, IEnumerable<string> sentekiIds)
    {
        var list = new List<PremiumReadingEntry>();
        // Output follows the order of sentekiIds; unlike the SanDen-based methods there is no
        // Contains check, so a repeated id yields the same passage again.
        foreach (var id in sentekiIds)
        {
            var sentekiKey = SentekiKey(id);
            if (sentekiKey is null)
            {
                continue;
            }

            var entry = KataiSentekiLibrary.Find(kataiId, sentekiKey);
            if (entry is not null)
            {
                list.Add(entry);
            }
        }

        return list;
    }

    public static IReadOnlyList<PremiumReadingEntry> BranchPositionEntries(RikujinChart chart)
    {
        var list = new List<PremiumReadingEntry>();
        // Each den is looked up by its own branch and position, so the result holds at most one
        // passage per den.
        foreach (var den in chart.SanDen.OrderBy(r => r.Order))
        {
            var branch = BranchKey(den.Branch);
            var position = PositionKey(den.Order);
            if (branch is null || position is null)
            {
                continue;
            }

            var entry = SandenBranchPositionLibrary.Find(branch, position);
            if (entry is not null)
            {
                list.Add(entry);
            }
        }

        return list;
    }

    /// <summary>六親と占的のペア。与えられた課式の三伝に現れる六親の集合と、選ばれた占的の集合の組み合わせ。</summary>
    public static IReadOnlyList<PremiumReadingEntry> RokushinSentekiEntries(RikujinChart chart, IEnumerable<string> sentekiIds)
    {
        var list = new List<PremiumReadingEntry>();
        // Unknown senteki ids are dropped before the loop; the Cast only narrows string? to string
        // after the null filter.
        var sentekiKeys = sentekiIds.Select(SentekiKey).Where(k => k is not null).Cast<string>().ToList();
        // Distinct keeps the first-appearance order, so a Rokushin present in two dens is looked
        // up once and results are grouped by Rokushin, then by senteki order.
        var rokushins = chart.SanDen.OrderBy(r => r.Order).Select(r => r.Rokushin).Distinct();
        foreach (var rokushin in rokushins)
        {
            var rokushinKey = RokushinKey(rokushin);
            if (rokushinKey is null)
            {
                continue;
            }

            foreach (var sentekiKey in sentekiKeys)
            {
                var entry = RokushinSentekiLibrary.Find(rokushinKey, sentekiKey);
                if (entry is not null)
                {
                    list.Add(entry);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Groups come out in the fixed order of the AddGroup calls below, and a heading appears only
    /// if its list has at least one passage.
    /// </summary>
    public static IReadOnlyList<RikujinDeepReadingGroup> Build(
        RikujinChart chart,
        string kataiId,
        string sentekiId,
        bool allSenteki = false,
        NenmeiInfo? nenmei = null,
        Gender gender = Gender.Unknown)
    {
        var groups = new List<RikujinDeepReadingGroup>();

        // allSenteki widens only the Katai group; the Rokushin and Shinsatsu groups still use the
        // single sentekiId, and the Tenshou domain group receives allSenteki as its allDomains
        // flag.
        var sentekiScope = allSenteki ? SupportedSentekiIds : new[] { sentekiId };
        AddGroup(groups, RikujinDeepReadingHeadings.TenshouRokushin, TenshouRokushinEntries(chart));
        AddGroup(groups, RikujinDeepReadingHeadings.KataiSenteki, KataiSentekiEntries(kataiId, sentekiScope));
        AddGroup(groups, RikujinDeepReadingHeadings.BranchPosition, BranchPositionEntries(chart));
        AddGroup(groups, RikujinDeepReadingHeadings.RokushinSenteki, RokushinSentekiEntries(chart, new[] { sentekiId }));
        AddGroup(groups, RikujinDeepReadingHeadings.TenshouDomain, TenshouDomainEntries(chart, sentekiId, allSenteki));
        AddGroup(groups, RikujinDeepReadingHeadings.ShinsatsuContext, ShinsatsuContextEntries(chart, new[] { sentekiId }, gender));
        AddGroup(groups, RikujinDeepReadingHeadings.NenmeiKounen, NenmeiEntries(nenmei));
        AddGroup(groups, RikujinDeepReadingHeadings.SomonReading, SomonEntries(chart));

        // The reading guide group is added only in the all-senteki form.
        if (allSenteki)
        {
            AddGroup(groups, RikujinDeepReadingHeadings.ReadingGuide, GuideEntries(chart));
        }

        return groups;
    }

    /// <summary>相性（共通課）用。共通課の天将と六親・三伝の支の深読みと、二人の天将関係の深読みを組む。</summary>
    public static IReadOnlyList<RikujinDeepReadingGroup> BuildForCompatibility(
        RikujinChart sharedChart,
        NenmeiInfo? nenmeiA = null,
        NenmeiInfo? nenmeiB = null)
    {
        var groups = new List<RikujinDeepReadingGroup>();
        // The two lists are concatenated without removing duplicates between them.
        var shared = TenshouRokushinEntries(sharedChart).Concat(BranchPositionEntries(sharedChart)).ToList();
        AddGroup(groups, RikujinDeepReadingHeadings.CompatibilityCommon, shared);
        // The relation group needs both birth-year infos; if either is null only the shared chart
        // group is returned.
        if (nenmeiA is not null && nenmeiB is not null)
        {
            AddGroup(groups, RikujinDeepReadingHeadings.CompatibilityTenshou, CompatibilityTenshouEntries(sharedChart, nenmeiA, nenmeiB));
        }

        return groups;
    }

    /// <summary>
    /// Maps nine Somon values; anything else makes SomonEntries return an empty list.
    /// </summary>
    public static string? SomonKey(Somon somon) => somon switch
    {
        Somon.Zokkoku => "zokkoku", Somon.Hiyo => "hiyo",
        Somon.Shogai => "shogai", Somon.Yokoku => "yokoku",
        Somon.Bosei => "bosei", Somon.Besseki => "besseki",
        Somon.Hassen => "hassen", Somon.Fukugin => "fukugin",
        Somon.Hengin => "hengin", _ => null,
    };

    /// <summary>ライブラリに載っている神殺だけ対象にする。</summary>
    public static string? ShinsatsuKey(string shinsatsuId)
        => PremiumLibraryIds.Shinsatsu.Contains(shinsatsuId) ? shinsatsuId : null;

    /// <summary>人生領域ライブラリで引く領域キー。全領域指定ならライブラリの全領域、そうでなければgeneralと占的に対応する領域。</summary>
    public static IReadOnlyList<string> DomainsFor(string sentekiId, bool allDomains)
    {
        // The full-domain case returns the library's own list, bypassing the general-plus-one rule
        // below.
        if (allDomains)
        {
            return PremiumLibraryIds.Domain;
        }

        // general always comes first, and at most one extra domain follows: "wealth" gives
        // [general, money], while "lost" or "travel" give only [general].
        var domains = new List<string> { "general" };
        switch (sentekiId)
        {
            case RikujinSentekiIds.Wealth:
                domains.Add("money");
                break;
            case RikujinSentekiIds.Illness:
                domains.Add("health");
                break;
            case RikujinSentekiIds.Marriage:
                domains.Add("love");
                break;
        }

        return domains;
    }

    /// <summary>三伝の天将×人生領域。対象領域は<see cref="DomainsFor"/>で決まる。</summary>
    public static IReadOnlyList<PremiumReadingEntry> TenshouDomainEntries(RikujinChart chart, string sentekiId, bool allDomains)
    {
        var list = new List<PremiumReadingEntry>();
        var domains = DomainsFor(sentekiId, allDomains);
        // Distinct runs on the Tenshou values before key mapping, so a Tenshou carried by two dens
        // is read once; unmapped ones become null and are skipped inside the loop.
        foreach (var tenshouKey in chart.SanDen.OrderBy(r => r.Order).Select(r => r.Tenshou).Distinct().Select(TenshouKey))
        {
            if (tenshouKey is null)
            {
                continue;
            }

            foreach (var domain in domains)
            {
                var entry = TenshouDomainLibrary.Find(tenshouKey, domain);
                if (entry is not null)
                {
                    list.Add(entry);
                }
            }
        }

        return list;
    }

    /// <summary>占的の「要」に当たる三伝の支。占的ごとに六親または伝の順位で選ぶ。</summary>
    public static IReadOnlyList<Branch> YojinBranches(RikujinChart chart, string sentekiId, Gender gender)
    {
        // For "marriage" with gender Female the dens with Kanki are chosen, and for any other
        // gender (including Unknown) those with Saizai; "travel" takes Order 2 and every
        // unlisted id takes Order 1. If no den matches, the list is empty and no yojin passage can
        // follow.
        var dens = sentekiId switch
        {
            RikujinSentekiIds.Wealth or RikujinSentekiIds.Lost => chart.SanDen.Where(r => r.Rokushin == Rokushin.Saizai),
            RikujinSentekiIds.Illness => chart.SanDen.Where(r => r.Rokushin == Rokushin.Kanki),
            RikujinSentekiIds.Marriage => chart.SanDen.Where(r => r.Rokushin == (gender == Gender.Female ? Rokushin.Kanki : Rokushin.Saizai)),
            RikujinSentekiIds.Travel => chart.SanDen.Where(r => r.Order == 2),
            _ => chart.SanDen.Where(r => r.Order == 1),
        };
        return dens.Select(r => r.Branch).Distinct().ToList();
    }

    /// <summary>神殺が四課・三伝・要の支にかかるときの深読み。</summary>
    public static IReadOnlyList<PremiumReadingEntry> ShinsatsuContextEntries(RikujinChart chart, IEnumerable<string> sentekiIds, Gender gender)
    {
        var list = new List<PremiumReadingEntry>();
        // Both the Upper and Lower branch of every ShiKa row count as ka positions.
        var kaBranches = chart.ShiKa.SelectMany(r => new[] { r.Upper, r.Lower }).ToHashSet();
        var denBranches = chart.SanDen.Select(r => r.Branch).ToHashSet();
        // The yojin set is the union over all given senteki ids, so passing several ids widens
        // which branches count.
        var yojinBranches = sentekiIds.SelectMany(s => YojinBranches(chart, s, gender)).ToHashSet();

        // Each Shinsatsu hit can add up to three passages, one per context, when its branch lies
        // in that context's set.
        foreach (var hit in chart.Shinsatsu)
        {
            var key = ShinsatsuKey(hit.Id);
            if (key is null)
            {
                continue;
            }

            // The lookup runs even when the condition is false; AddIfFound then discards the
            // result.
            AddIfFound(list, ShinsatsuContextLibrary.Find(key, "ka"), kaBranches.Contains(hit.Branch));
            AddIfFound(list, ShinsatsuContextLibrary.Find(key, "den"), denBranches.Contains(hit.Branch));
            AddIfFound(list, ShinsatsuContextLibrary.Find(key, "yojin"), yojinBranches.Contains(hit.Branch));
        }

        return list;
    }

    /// <summary>
    /// Adds only when the condition holds and the lookup succeeded, and skips an entry already
    /// present, so a Shinsatsu id hit on two qualifying branches gives one passage per context.
    /// </summary>
    private static void AddIfFound(List<PremiumReadingEntry> list, PremiumReadingEntry? entry, bool condition)
    {
        if (condition && entry is not null && !list.Contains(entry))
        {
            list.Add(entry);
        }
    }

    /// <summary>
    /// Returns an empty list for null input; otherwise up to two passages, the Nenmei one first,
    /// then the Kounen one.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> NenmeiEntries(NenmeiInfo? nenmei)
    {
        var list = new List<PremiumReadingEntry>();
        if (nenmei is null)
        {
            return list;
        }

        var nenmeiBranch = BranchKey(nenmei.NenmeiBranch);
        var kounenBranch = BranchKey(nenmei.KounenBranch);
        if (nenmeiBranch is not null)
        {
            var nenmeiEntry = NenmeiKounenLibrary.FindNenmei(nenmeiBranch);
            if (nenmeiEntry is not null)
            {
                list.Add(nenmeiEntry);
            }
        }

        // The Kounen lookup is independent of the Nenmei result, so either passage can appear
        // without the other.
        if (kounenBranch is not null)
        {
            var kounenEntry = NenmeiKounenLibrary.FindKounen(kounenBranch);
            if (kounenEntry is not null)
            {
                list.Add(kounenEntry);
            }
        }

        return list;
    }

    /// <summary>
    /// Gives one passage per entry of PremiumLibraryIds.Position that the library has for this
    /// Somon, in that list's order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> SomonEntries(RikujinChart chart)
    {
        var list = new List<PremiumReadingEntry>();
        var somonKey = SomonKey(chart.Somon);
        if (somonKey is null)
        {
            return list;
        }

        foreach (var position in PremiumLibraryIds.Position)
        {
            var entry = SomonReadingLibrary.Find(somonKey, position);
            if (entry is not null)
            {
                list.Add(entry);
            }
        }

        return list;
    }

    public static IReadOnlyList<PremiumReadingEntry> GuideEntries(RikujinChart chart)
    {
        // These four guide keys are always requested; a chart has a single Somon, so at most one
        // of the two extra guides is added.
        var keys = new List<string> { "order", "hatsuyou", "junpu-gyakufu", "kubou" };
        if (chart.Somon == Somon.Fukugin)
        {
            keys.Add("fukugin-guide");
        }
        if (chart.Somon == Somon.Hengin)
        {
            keys.Add("hengin-guide");
        }

        // Keys with no guide in the library are dropped rather than producing null items.
        return keys.Select(ReadingGuideLibrary.Find).Where(e => e is not null).Cast<PremiumReadingEntry>().ToList();
    }

    /// <summary>吉将かどうか。</summary>
    public static bool IsKichiTenshou(string tenshouKey) => PremiumLibraryIds.KichiTenshou.Contains(tenshouKey);

    /// <summary>相性用。二人の本命の支に共通課で乗る天将を読む。
    /// <c>tk</c>は各人の天将、<c>pr</c>は吉将／凶将の組み合わせ、<c>same</c>は同じ天将どうし。</summary>
    public static IReadOnlyList<PremiumReadingEntry> CompatibilityTenshouEntries(RikujinChart sharedChart, NenmeiInfo nenmeiA, NenmeiInfo nenmeiB)
    {
        var list = new List<PremiumReadingEntry>();
        // Each person's Tenshou is the one the shared chart places on that person's NenmeiBranch;
        // if either does not map, no relation passages are produced.
        var tenshouA = TenshouKey(sharedChart.TenshouByEarth[nenmeiA.NenmeiBranch]);
        var tenshouB = TenshouKey(sharedChart.TenshouByEarth[nenmeiB.NenmeiBranch]);
        if (tenshouA is null || tenshouB is null)
        {
            return list;
        }

        // Distinct means two people on the same Tenshou get one tk passage, not two.
        foreach (var tenshou in new[] { tenshouA, tenshouB }.Distinct())
        {
            var entry = CompatibilityTenshouLibrary.Find($"tk-{tenshou}");
            if (entry is not null)
            {
                list.Add(entry);
            }
        }

        // Letter order follows person A then B, so "kx" and "xk" are different keys: with A on a
        // kichi Tenshou and B not, the lookups are pr-kx-support, pr-kx-gap and pr-kx-tune.
        var combo = (IsKichiTenshou(tenshouA) ? "k" : "x") + (IsKichiTenshou(tenshouB) ? "k" : "x");
        foreach (var quality in new[] { "support", "gap", "tune" })
        {
            var entry = CompatibilityTenshouLibrary.Find($"pr-{combo}-{quality}");
            if (entry is not null)
            {
                list.Add(entry);
            }
        }

        // The same- passages are added on top of the pr- ones, only when both people share one
        // Tenshou.
        if (tenshouA == tenshouB)
        {
            foreach (var quality in new[] { "support", "gap", "tune" })
            {
                var entry = CompatibilityTenshouLibrary.Find($"same-{quality}");
                if (entry is not null)
                {
                    list.Add(entry);
                }
            }
        }

        return list;
    }

    /// <summary>課式に関わる深読みを全占的・全領域・両性別でまとめ、重複を除いたもの。</summary>
    public static IReadOnlyList<PremiumReadingEntry> RelatedEntries(RikujinChart chart, string kataiId, NenmeiInfo? nenmei = null)
        => TenshouRokushinEntries(chart)
            .Concat(KataiSentekiEntries(kataiId, SupportedSentekiIds))
            .Concat(BranchPositionEntries(chart))
            .Concat(RokushinSentekiEntries(chart, SupportedSentekiIds))
            .Concat(TenshouDomainEntries(chart, RikujinSentekiIds.General, allDomains: true))
            .Concat(ShinsatsuContextEntries(chart, SupportedSentekiIds, Gender.Male))
            .Concat(ShinsatsuContextEntries(chart, SupportedSentekiIds, Gender.Female))
            .Concat(NenmeiEntries(nenmei))
            .Concat(SomonEntries(chart))
            .Concat(GuideEntries(chart))
            .Distinct()
            .ToList();

    /// <summary>
    /// Skipping empty lists keeps headings without body text out of the output; each entry keeps
    /// only its Title and Body.
    /// </summary>
    private static void AddGroup(List<RikujinDeepReadingGroup> groups, string heading, IReadOnlyList<PremiumReadingEntry> entries)
    {
        if (entries.Count == 0)
        {
            return;
        }

        groups.Add(new RikujinDeepReadingGroup(heading, entries.Select(e => new RikujinDeepReadingItem(e.Title, e.Body)).ToList()));
    }

    /// <summary>深読みグループを見出し付きのテキストに整形して追記する。</summary>
    public static void AppendTo(
        System.Text.StringBuilder sb,
        IEnumerable<RikujinDeepReadingGroup> groups)
    {
        // Each group is written as a bracketed heading, then a ■-marked title line and the body
        // for each item, then one blank line to separate it from the next group.
        foreach (var group in groups)
        {
            sb.AppendLine($"【{group.Heading}】");
            foreach (var item in group.Items)
            {
                sb.AppendLine($"■{item.Title}");
                sb.AppendLine(item.Body);
            }

            sb.AppendLine();
        }
    }
}
