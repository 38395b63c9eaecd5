/*
 * Holds the sixty short reading texts for each of the twelve heavenly generals in each of the five
 * life areas. The texts are built once, when the class is first used, from the general table of
 * TenshouRokushinLibrary and a small area table, and are indexed by key for Find.
 */
namespace RikujinPro.Text.Library;

/// <summary>
/// 十二天将と人生領域（総合・恋愛・仕事・金運・健康）の組み合わせごとの深読み。
/// キーは「td-{天将}-{領域}」の形式とする。
/// </summary>
public static class TenshouDomainLibrary
{
    /// <summary>
    /// The five areas keyed as in PremiumLibraryIds.Domain, with the kanji name.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, string Name)> Domains =
    [
        ("general", "総合"),
        ("love", "恋愛"),
        ("work", "仕事"),
        ("money", "金運"),
        ("health", "健康"),
    ];

    /// <summary>
    /// Returns the list built at type initialization, in general-then-area order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Looks up "td-{tenshou}-{domain}" ordinally; an unknown pair gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(string tenshou, string domain)
        => ByKey.GetValueOrDefault($"td-{tenshou}-{domain}");

    // All must stay above ByKey: static initializers run in textual order.
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey =
        All.ToDictionary(e => e.Key);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var (key, name, matters) in TenshouRokushinLibrary.Generals)
        {
            var kichi = PremiumLibraryIds.KichiTenshou.Contains(key);
            foreach (var (domainKey, domain) in Domains)
            {
                // Health texts close with the same reminder as the illness readings of the
                // sibling libraries: a reading is not a medical diagnosis.
                var closing = domainKey == "health"
                    ? "体調の判断は、医師の診断を優先してください。"
                    : kichi
                        ? "追い風を生かして、落ち着いて進めてください。"
                        : "急がず、確かめながら進めてください。";
                list.Add(new PremiumReadingEntry(
                    "十二天将×人生領域",
                    $"td-{key}-{domainKey}",
                    $"{name}×{domain}の深読み",
                    $"{domain}の面では、{(kichi ? "吉将" : "凶将")}の{name}が示す{matters}が表れやすい時です。{closing}"));
            }
        }

        return list;
    }
}
