/*
 * Turns a reading's text into a four-chapter lecture script. The text is split into titled
 * sections, and each chapter collects the sections whose title contains one of its keywords. Each
 * chapter also gets a minute allotment for the chosen course length. Chapter order and membership
 * come only from the Chapters table, and the budget table supplies both the allotments and the
 * list of course lengths that can be chosen.
 */
namespace RikujinPro.Presentation.ViewModels;

/// <summary>講釈モード：章立ての台本を組む純ロジック。</summary>
public static class PresentationScriptBuilder
{
    /// <summary>本文の見出しキーワードで各章を拾う。</summary>
    private static readonly (ScriptChapterKind Kind, string Title, string[] Keywords)[] Chapters =
    {
        (ScriptChapterKind.Overview, "課式の概要", new[] { "課式の概要", "四課", "立式ナビ" }),
        (ScriptChapterKind.SandenKatai, "三伝と課体", new[] { "三伝", "課体・特殊格" }),
        (ScriptChapterKind.SentekiReading, "占的別の読み", new[] { "占的別鑑定", "深読み" }),
        (ScriptChapterKind.Summary, "まとめ", new[] { "神殺", "年命", "総合所見" }),
    };

    /// <summary>
    /// Each course's allotments add up to its length: 7+10+8+5 = 30 and 12+20+18+10 = 60.
    /// </summary>
    private static readonly Dictionary<int, Dictionary<ScriptChapterKind, int>> MinuteBudgets = new()
    {
        // 短講30分 / 講釈60分（概要・三伝/課体・占的別・まとめ）
        [30] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.Overview] = 7,
            [ScriptChapterKind.SandenKatai] = 10,
            [ScriptChapterKind.SentekiReading] = 8,
            [ScriptChapterKind.Summary] = 5,
        },
        [60] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.Overview] = 12,
            [ScriptChapterKind.SandenKatai] = 20,
            [ScriptChapterKind.SentekiReading] = 18,
            [ScriptChapterKind.Summary] = 10,
        },
    };

    // 選べるコースの長さ（分）
    public static IReadOnlyList<int> AvailableCourseMinutes { get; } =
        MinuteBudgets.Keys.OrderBy(m => m).ToList();

    public static IReadOnlyList<ScriptChapter> Build(string readingText, int courseMinutes)
    {
        // 本文を見出しごとの段落リストに分け、見出しで章へ振り分ける
        var sections = CockpitReadingText.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // 未知のコースは 60 分の配分を使う
        if (!MinuteBudgets.TryGetValue(courseMinutes, out var minutes))
            minutes = MinuteBudgets[60];

        // A section whose title matches keywords of two chapters is placed in both. A chapter with
        // no matching section still appears, with an empty list.
        var chapters = new List<ScriptChapter>(Chapters.Length);
        foreach (var (kind, title, keywords) in Chapters)
        {
            var sectionModels = sections
                .Where(s => keywords.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
                .Select(s => new ScriptSection(s.Heading, s.Body, FirstSentence(s.Body)))
                .ToList();

            // A kind missing from the chosen budget would get 0 minutes through GetValueOrDefault.
            chapters.Add(new ScriptChapter(
                kind,
                title,
                minutes.GetValueOrDefault(kind),
                sectionModels));
        }
        return chapters;
    }

    private static string FirstSentence(string body)
    {
        // The terminator is kept: for "AB。CD" end is 2 and the result is "AB。". When there is no
        // terminator, or the body starts with one (end 0), the whole body is returned.
        var end = body.IndexOfAny(new[] { '。', '\n' });
        return end > 0 ? body[..(end + 1)] : body;
    }
}
