/*
 * Holds the short guides on how to read a chart, one for each guide key that the deep reading
 * selector asks for (a subset of PremiumLibraryIds.Guide). The list is built once, when the class
 * is first used, and is indexed by key for Find.
 */
namespace RikujinPro.Text.Library;

/// <summary>
/// 課式の読み方の手引き。キーは「rg-{手引き}」の形式とする。
/// </summary>
public static class ReadingGuideLibrary
{
    /// <summary>
    /// Returns the list built at type initialization, in the order BuildEntries writes it.
    /// </summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>
    /// Looks up "rg-{guideKey}" ordinally; an unknown key gives null. Callers pass it as a method
    /// group, so it keeps a single overload.
    /// </summary>
    public static PremiumReadingEntry? Find(string guideKey)
        => ByKey.GetValueOrDefault($"rg-{guideKey}");

    // All must stay above ByKey: static initializers run in textual order.
    private static readonly IReadOnlyList<PremiumReadingEntry> All = BuildEntries();

    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey =
        All.ToDictionary(e => e.Key);

    private static List<PremiumReadingEntry> BuildEntries() =>
    [
        new("課式の読み方手引き", "rg-order", "課式を読む順番",
            "まず月将と占時から天地盤を確かめ、四課、三伝、天将と六親の順に読み進めます。最後に神殺や年命を重ねて、全体の調子を整えてください。"),
        new("課式の読み方手引き", "rg-hatsuyou", "発用（初伝）の見方",
            "発用は三伝の最初にあたる初伝を選び出すことで、九宗門はその選び方の違いです。初伝は事の発端を示すので、どの課の剋から選ばれたかを確かめてから読みます。"),
        new("課式の読み方手引き", "rg-junpu-gyakufu", "順布・逆布の見方",
            "貴人の地盤の位置によって、残りの十一天将を時計回り（順布）か反対回り（逆布）に配ります。どちら回りかで各支に乗る天将が変わるので、配り方を先に確かめてください。"),
        new("課式の読み方手引き", "rg-kubou", "旬空（空亡）の見方",
            "旬空は旬ごとに定まる、干を持たない二つの支です。三伝や要の支が旬空にあたるときは、その事柄の力が及びにくいものとして割り引いて読みます。"),
        new("課式の読み方手引き", "rg-fukugin-guide", "伏吟課の読み方",
            "伏吟課は天盤と地盤が同じ位置に重なる課で、物事が動かずにじっと伏せる形です。急いで動くより、時機を待って備える読み方が基本になります。"),
        new("課式の読み方手引き", "rg-hengin-guide", "返吟課の読み方",
            "返吟課は天盤と地盤が向かい合う位置にある課で、物事が行きつ戻りつ反復する形です。一度決まった話も覆りやすいものとして、確かめを重ねて読みます。"),
    ];
}
