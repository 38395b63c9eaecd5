/*
 * Builds the premium reading text from a reading document. It makes one guide section per heavenly
 * general in the text repository and marks where that general sits in the chart. It makes one
 * section per lesson form and marks the one the document's overview names. It makes one section
 * per star found in the chart. A separate pass makes readings by life area from the generals that
 * appear in the chart. AppendTo joins both into one StringBuilder. Every public method returns
 * nothing when PremiumReadingLibrary is disabled.
 */
using System.Text;
using System.Linq;
using RikujinPro.Core.Domain;
using RikujinPro.Text;
using RikujinPro.Text.Library;
using RikujinPro.Text.Models;

namespace RikujinPro.Application.Readings;

public sealed class RikujinV2GuideBuilder
{
    private readonly RikujinTextRepository _text;

    public RikujinV2GuideBuilder(RikujinTextRepository text)
    {
        _text = text;
    }

    public IReadOnlyList<(string Heading, string Text)> BuildCompleteGuide(RikujinReadingDocument doc)
    {
        var sections = new List<(string Heading, string Text)>();
        // When premium is disabled, callers get an empty list rather than an error.
        if (!PremiumReadingLibrary.Enabled) return sections;
        var chart = doc.Chart;
        // Computed once for the chart and reused for every entry; it maps each general in the
        // chart to its position labels.
        var appearing = AppearingTenshou(chart);

        foreach (var e in _text.Tenshou)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"{e.Name}（{e.Kikkyo}・本位{e.HonI}・五行{e.Gogyo}）");
            sb.AppendLine(e.Meaning);
            sb.AppendLine($"キーワード: {string.Join("・", e.Keywords)}。");
            sb.AppendLine($"仕事では{e.Points.Work} 金運では{e.Points.Money} 恋愛では{e.Points.Love} 健康では{e.Points.Health} 対人では{e.Points.Relationship} 移動では{e.Points.Travel}");
            // The entry's text id is turned back into the enum value. If no enum value maps to it,
            // positions stays null and the text says the general does not appear.
            var positions = TenshouFromTextId(e.Id) is { } t && appearing.TryGetValue(t, out var p) ? p : null;
            sb.Append(positions is { Count: > 0 }
                ? "今回の課では、" + string.Join("・", positions) + "に現れています。"
                : "今回の課には現れていません。");
            sections.Add((RikujinV2Headings.TenshouGuide + "（" + e.Name + "）", sb.ToString().TrimEnd()));
        }

        var katai = doc.Overview.Katai;
        foreach (var e in _text.Katai)
        {
            // An ordinal match against the document's lesson form id, so at most one entry per
            // distinct id is marked as the form in this chart.
            var here = string.Equals(e.Id, katai.Id, StringComparison.Ordinal) ? "今回の課式は、この課体にあたります。" : "今回の課式では成立していません。";
            sections.Add((RikujinV2Headings.KataiGuide + "（" + e.Name + "）",
                $"{e.Name}は{e.Method}で導かれる課体です。{e.Meaning}{here}"));
        }

        // Grouping by Id turns a star that hits several branches into one section. Its name and
        // meaning come from the first hit in the group.
        var hits = doc.Shinsatsu.Hits.GroupBy(h => h.Id).ToList();
        foreach (var group in hits)
        {
            var h = group.First();
            var positions = string.Join("・", group.Select(x => RikujinTextKeys.ToKanji(x.Branch)));
            var sb = new StringBuilder();
            sb.AppendLine($"{h.Name}が{positions}に立っています。");
            sb.AppendLine(h.Meaning);
            sb.Append(LocateOnChart(chart, group.Select(x => x.Branch).ToList()));
            sections.Add((RikujinV2Headings.StarGuide + "（" + h.Name + "）", sb.ToString().TrimEnd()));
        }

        // Counts groups, so this placeholder section appears only when the chart has no star hits
        // at all.
        if (hits.Count == 0)
            sections.Add((RikujinV2Headings.StarGuide + "（該当なし）", "この課式で成立した星はありません。"));

        return sections;
    }

    /// <summary>
    /// Sections are produced in the order of this array. The general domain builds its text from
    /// the fortune and the keywords, and the other domains take the matching point text unchanged.
    /// </summary>
    private static readonly (string Domain, Func<TenshouEntry, string> Pick)[] Domains =
    [
        ("総合", e => $"{e.Kikkyo}将です。{string.Join("・", e.Keywords)}といった事柄を象徴します。"),
        ("恋愛", e => e.Points.Love),
        ("仕事", e => e.Points.Work),
        ("金運", e => e.Points.Money),
        ("健康", e => e.Points.Health)
    ];

    public IReadOnlyList<(string Domain, string Text)> BuildDomainReading(RikujinReadingDocument doc)
    {
        var sections = new List<(string Domain, string Text)>();
        if (!PremiumReadingLibrary.Enabled) return sections;
        var appearing = AppearingTenshou(doc.Chart);

        foreach (var (domain, pick) in Domains)
        {
            var sb = new StringBuilder();
            foreach (var (t, positions) in appearing)
            {
                var entry = _text.FindTenshou(TextIdOf(t));
                // Generals with no entry in the text repository are left out of every domain.
                if (entry is null) continue;
                sb.AppendLine($"■{entry.Name}（{string.Join("・", positions)}）");
                sb.AppendLine(pick(entry));
            }
            // An empty builder means no general could be resolved, so a placeholder line is
            // written instead of an empty section.
            if (sb.Length == 0) sb.AppendLine("この課式に現れた十二天将の情報がありません。");
            sections.Add((RikujinV2Headings.DomainReading + "（" + domain + "）", sb.ToString().TrimEnd()));
        }

        return sections;
    }

    public void AppendTo(StringBuilder sb, RikujinReadingDocument doc)
    {
        if (!PremiumReadingLibrary.Enabled) return;
        // Guide sections come first, then domain sections, and each section ends with a blank
        // line.
        foreach (var (heading, text) in BuildCompleteGuide(doc).Concat(BuildDomainReading(doc)))
        {
            sb.AppendLine($"【{heading}】");
            sb.AppendLine(text);
            sb.AppendLine();
        }
    }

    // 現れた十二天将を重複なく拾い、それぞれの位置を添える
    private static Dictionary<Tenshou, List<string>> AppearingTenshou(RikujinChart chart)
    {
        var map = new Dictionary<Tenshou, List<string>>();
        void Add(Tenshou t, string pos)
        {
            if (!map.TryGetValue(t, out var list)) map[t] = list = [];
            // A general seen twice at the same label is listed once.
            if (!list.Contains(pos)) list.Add(pos);
        }
        // Transmissions are added before lessons, so a general in the first transmission and the
        // third lesson gets the transmission label first, then 第三課.
        foreach (var r in chart.SanDen.OrderBy(r => r.Order))
            Add(r.Tenshou, RikujinTextKeys.PositionLabel(r.Order));
        foreach (var r in chart.ShiKa.OrderBy(r => r.Index))
            Add(r.Tenshou, "第" + KanjiNumber(r.Index) + "課");
        return map;
    }

    // ある地支が四課（上神・下神）・三伝でどの位置にあたるか
    private static string LocateOnChart(RikujinChart chart, IReadOnlyList<Branch> branches)
    {
        var places = new List<string>();
        foreach (var r in chart.ShiKa.OrderBy(r => r.Index))
        {
            // Upper and lower are checked separately, so one branch can be listed twice for the
            // same lesson.
            if (branches.Contains(r.Upper)) places.Add("第" + KanjiNumber(r.Index) + "課の上神");
            if (branches.Contains(r.Lower)) places.Add("第" + KanjiNumber(r.Index) + "課の下神");
        }
        foreach (var r in chart.SanDen.OrderBy(r => r.Order))
            if (branches.Contains(r.Branch)) places.Add(RikujinTextKeys.PositionLabel(r.Order));
        return places.Count > 0 ? "今回の課式では、" + string.Join("・", places) + "に重なっています。"
                                : "今回の課式では、四課・三伝のどこにも立っていません。";
    }

    /// <summary>
    /// Only 1 to 4 become kanji numerals; any other index falls back to digits, so 5 gives "5".
    /// </summary>
    private static string KanjiNumber(int n) => n switch
    {
        1 => "一", 2 => "二", 3 => "三", 4 => "四", _ => n.ToString()
    };

    private static string TextIdOf(Tenshou t) => RikujinTextKeys.ToTextId(t);

    private static Tenshou? TenshouFromTextId(string id)
    {
        // A linear search over every enum value that returns the first one whose text id matches.
        foreach (var t in Enum.GetValues<Tenshou>())
            if (string.Equals(RikujinTextKeys.ToTextId(t), id, StringComparison.Ordinal)) return t;
        return null;
    }
}
