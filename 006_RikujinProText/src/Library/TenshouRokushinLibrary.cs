/*
 * Holds the sixty short reading texts for each of the twelve heavenly generals carried by each of
 * the five kin relations on a transmission. The texts are built once, when the class is first
 * used, from two small name tables walked in the order of PremiumLibraryIds, and are indexed by key
 * for Find. TenshouDomainLibrary reads the same general table.
 */
namespace RikujinPro.Text.Library;

/// <summary>
/// 十二天将と六親の組み合わせごとの深読み。キーは「tr-{天将}-{六親}」の形式とする。
/// </summary>
public static class TenshouRokushinLibrary
{
    /// <summary>
    /// The twelve generals keyed as in PremiumLibraryIds.Tenshou, with the kanji name and the
    /// matters each one stands for. Whether a general is auspicious follows
    /// PremiumLibraryIds.KichiTenshou.
    /// </summary>
    internal static readonly IReadOnlyList<(string Key, string Name, string Matters)> Generals =
    [
        ("kijin", "貴人", "福徳と統率、救済"),
        ("tousha", "螣蛇", "驚きや不安、思い違い"),
        ("suzaku", "朱雀", "言葉や書類、口舌"),
        ("rikugou", "六合", "和合と仲介、取引の成立"),
        ("kouchin", "勾陳", "拘束や遅滞、争いごと"),
        ("seiryuu", "青龍", "慶事と財産、繁栄"),
        ("tenku", "天空", "空虚や思惑違い"),
        ("byakko", "白虎", "争いと疾病、移動"),
        ("taijou", "太常", "衣食と暮らしの安定"),
        ("genbu", "玄武", "盗難や隠しごと"),
        ("taiin", "太陰", "表に出ない支えと秘めごと"),
        ("tenkou", "天后", "情愛と内輪の縁、慈しみ"),
    ];

    /// <summary>
    /// The five kin relations keyed as in PremiumLibraryIds.Rokushin, with the kanji name and what
    /// each one points to.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, string Name, string Subject)> Relations =
    [
        ("kyodai", "兄弟", "仲間や競い合う相手"),
        ("fubo", "父母", "目上の支えや書類・住まい"),
        ("shison", "子孫", "楽しみや安らぎ、解決の力"),
        ("saizai", "妻財", "お金や実りの手応え"),
        ("kanki", "官鬼", "仕事の責任や心配ごと"),
    ];

    /// <summary>
    /// Returns the list built at type initialization, in general-then-relation order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Looks up "tr-{tenshou}-{rokushin}" ordinally; an unknown pair gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(string tenshou, string rokushin)
        => ByKey.GetValueOrDefault($"tr-{tenshou}-{rokushin}");

    // All must stay above ByKey: static initializers run in textual order.
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey =
        All.ToDictionary(e => e.Key);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var (key, name, matters) in Generals)
        {
            var kichi = PremiumLibraryIds.KichiTenshou.Contains(key);
            foreach (var (relationKey, relation, subject) in Relations)
            {
                list.Add(new PremiumReadingEntry(
                    "十二天将×六親",
                    $"tr-{key}-{relationKey}",
                    $"{name}×{relation}の深読み",
                    $"{relation}に{name}が乗る形は、{subject}に{matters}の性質が表れることを映します。"
                    + (kichi
                        ? $"{name}は吉将ですので、{relation}の事柄は追い風として素直に生かしてください。"
                        : $"{name}は凶将ですので、{relation}の事柄は一つずつ確かめながら向き合ってください。")));
            }
        }

        return list;
    }
}
