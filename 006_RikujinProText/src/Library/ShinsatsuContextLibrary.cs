/*
 * Holds the short reading texts for each star (神殺) of PremiumLibraryIds.Shinsatsu in each of the
 * three contexts of PremiumLibraryIds.ShinsatsuContext: on a lesson, on a transmission, or on the
 * key branch of the question. The texts are built once, when the class is first used, from two
 * small tables, and are indexed by key for Find.
 */
namespace RikujinPro.Text.Library;

/// <summary>
/// 神殺が四課・三伝・要の支にかかるときの深読み。キーは「sc-{神殺}-{文脈}」の形式とする。
/// </summary>
public static class ShinsatsuContextLibrary
{
    /// <summary>
    /// The eight stars keyed as in PremiumLibraryIds.Shinsatsu, with the kanji name and meaning.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, string Name, string Meaning)> Stars =
    [
        ("kubou", "空亡", "力が及びにくく、事柄が空回りしやすい状態"),
        ("ekiba", "駅馬", "移動や動きの兆し"),
        ("touka", "桃花", "人付き合いや華やかさ"),
        ("kagai", "華蓋", "内省や専門性"),
        ("gousatsu", "劫殺", "急な妨げ"),
        ("tentoku", "天徳", "災いを和らげる天の助け"),
        ("gettoku", "月徳", "月の巡りによる守りと和らぎ"),
        ("tenba", "天馬", "勢いのある移動や昇進の兆し"),
    ];

    /// <summary>
    /// The three contexts keyed as in PremiumLibraryIds.ShinsatsuContext: the place named in the
    /// title and the part of the matter it colours.
    /// </summary>
    private static readonly IReadOnlyList<(string Key, string Place, string Part)> Contexts =
    [
        ("ka", "四課", "いまの状況の土台"),
        ("den", "三伝", "発端から結末への流れ"),
        ("yojin", "要の支", "占う事柄の要"),
    ];

    /// <summary>
    /// Returns the list built at type initialization, in star-then-context order.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Looks up "sc-{shinsatsuId}-{context}" ordinally; an unknown pair gives null.
    /// </summary>
    public static PremiumReadingEntry? Find(string shinsatsuId, string context)
        => ByKey.GetValueOrDefault($"sc-{shinsatsuId}-{context}");

    // All must stay above ByKey: static initializers run in textual order.
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey =
        All.ToDictionary(e => e.Key);

    private static List<PremiumReadingEntry> BuildEntries()
    {
        var list = new List<PremiumReadingEntry>();
        foreach (var (key, name, meaning) in Stars)
        {
            foreach (var (contextKey, place, part) in Contexts)
            {
                list.Add(new PremiumReadingEntry(
                    "神殺×文脈",
                    $"sc-{key}-{contextKey}",
                    $"{name}が{place}にかかるときの深読み",
                    $"{name}が{place}にかかると、{name}の示す{meaning}が{part}に表れます。鑑定書で{name}の支がどこに立つかを確かめてから読んでください。"));
            }
        }

        return list;
    }
}
