/*
 * Assembles a complete reading from one reading document in two independent forms: a list of
 * grouped label/value/note rows, and one long text with fixed sections in a fixed order. Both
 * forms take their data from the same chart, overview and section data. Tenshou names and
 * descriptions come from the text repository. When PremiumReadingLibrary.Enabled is true, the
 * deep-reading sections and the V2 guides are inserted before the closing summary. The static
 * headings class lists the deep-reading titles and can test a proposed title against the headings
 * the report already uses.
 */
using System.Text;
using FortuneKit.Application.Operations;
using RikujinPro.Core.Domain;
using RikujinPro.Text;
using RikujinPro.Text.Library;

namespace RikujinPro.Application.Readings;

/// <summary>六壬の完全鑑定書を組み立てるビルダー。</summary>
public sealed class RikujinCompleteReportBuilder
{
    /// <summary>鑑定種別マーカー。</summary>
    public const string KindMarkerGroup = "完全鑑定書";
    /// <summary>総合所見の見出し。</summary>
    public const string SummaryHeading = "総合所見";

    /// <summary>
    /// Text repository shared by the tenshou lookups here and by the V2 guide builder created from
    /// it in the constructor.
    /// </summary>
    private readonly RikujinTextRepository _text;
    private readonly RikujinV2GuideBuilder _v2Guides;

    public RikujinCompleteReportBuilder(RikujinTextRepository text)
    {
        _text = text;
        _v2Guides = new RikujinV2GuideBuilder(_text);
    }

    /// <summary>
    /// 完全鑑定書に追加する V2 ガイドの本文を返す。
    /// </summary>
    public string BuildStandardV2Addendum(RikujinReadingDocument doc)
    {
        // This is the same guide text that premium readings append inline, but this method returns
        // it whether or not the premium library is enabled.
        var sb = new StringBuilder();
        _v2Guides.AppendTo(sb, doc);
        return sb.ToString();
    }

    /// <summary>鑑定行一覧と本文から完全鑑定書を作る。</summary>
    public RikujinCompleteReport Build(RikujinReadingDocument doc)
    {
        // The text and the rows are built separately from the same document and do not depend on
        // each other, so their order does not affect the result.
        var text = BuildReadingText(doc);
        var lines = BuildLines(doc);
        return new RikujinCompleteReport(text, lines);
    }

    private IReadOnlyList<ReadingLineDto> BuildLines(RikujinReadingDocument doc)
    {
        var c = doc.Chart;
        var ov = doc.Overview;
        // The first row always carries the "complete" kind marker under KindMarkerGroup. The
        // overview rows follow in a fixed order. The 旬空 row gets a note only when the overview
        // reports 不備.
        var lines = new List<ReadingLineDto>
        {
            new(KindMarkerGroup, "種別", "complete", ""),
            new("課式概要", "四柱", $"{ov.YearPillarKanji}年・{ov.MonthPillarKanji}月・{ov.DayPillarKanji}日・{ov.HourPillarKanji}時", ""),
            new("課式概要", "節気", ov.SolarTermName, $"{c.SolarTerm.OnsetJst:yyyy年M月d日 HH:mm}交節"),
            new("課式概要", "月将・占時", $"{ov.GetsushoName}（{ov.GetsushoBranchKanji}）・{ov.SenJiKanji}", $"天地盤の回転量 {ov.Offset}"),
            new("課式概要", "日干の寄宮", ov.KiguBranchKanji, "四課の第一課の起点"),
            new("課式概要", "貴人", $"{ov.KijinBranchKanji}（{ov.DayNightLabel}・{ov.JunpuGyakuFuLabel}）", ""),
            new("課式概要", "宗門・課体", ov.SomonMethodName + "・" + ov.Katai.Name, ov.SomonReason),
            new("課式概要", "旬空", string.Join("・", ov.KuBoKanji), ov.IsFubi ? "四課は不備（3課）" : ""),
            new("課式概要", "採用流派", ov.ProfileDisplayName, ""),
        };
        // Enum.GetValues walks the branches in declaration order, so there is exactly one 天地盤 row
        // per earth branch. TenPan and TenshouByEarth are both indexed by that earth branch.
        foreach (var b in Enum.GetValues<Branch>())
        {
            var heaven = c.TenPan[b];
            lines.Add(new("天地盤", "地盤 " + RikujinTextKeys.ToKanji(b), "天盤 " + RikujinTextKeys.ToKanji(heaven), TenshouName(c.TenshouByEarth[b])));
        }
        // Sorting by Index keeps the rows in order 第1課 to 第4課 whatever order ShiKa holds them in.
        // A missing 旬遁干 on either side shows as 無.
        foreach (var k in c.ShiKa.OrderBy(r => r.Index))
        {
            lines.Add(new("四課", $"第{k.Index}課", $"上 {RikujinTextKeys.ToKanji(k.Upper)}／下 {RikujinTextKeys.ToKanji(k.Lower)}／{TenshouName(k.Tenshou)}", $"旬遁干 上{(k.TonkanUpper.HasValue ? RikujinTextKeys.ToKanji(k.TonkanUpper.Value) : "無")}・下{(k.TonkanLower.HasValue ? RikujinTextKeys.ToKanji(k.TonkanLower.Value) : "無")}　{KokuText(k.Koku)}"));
        }
        // Sanden rows keep the document's order. PositionRole turns each Order into 発端, 経過 or 結末.
        foreach (var d in doc.Sanden)
        {
            lines.Add(new("三伝", d.PositionLabel + "（" + PositionRole(d.Order) + "）", $"{d.BranchKanji}／{d.TenshouName}／{d.RokushinLabel}", "旬遁干 " + (d.TonkanKanji ?? "無") + (d.IsKuBo ? "　旬空" : "")));
        }
        foreach (var k in doc.KataiSection.Katai)
        {
            lines.Add(new("課体詳細", k.Name, k.Method, k.Meaning));
        }
        foreach (var k in doc.KataiSection.Kakukyoku)
        {
            lines.Add(new("課体詳細", k.Name, "特殊格", k.Meaning));
        }
        foreach (var s in doc.Senteki)
        {
            lines.Add(new("占的別", s.SentekiLabel, s.Level, s.LeadText));
        }
        foreach (var sh in doc.Shinsatsu.Hits)
        {
            lines.Add(new("神殺", sh.Name, RikujinTextKeys.ToKanji(sh.Branch), sh.Meaning));
        }
        var nm = doc.Nenmei;
        // The 年命 and 行年 rows are added only when 年命 data exists. Unlike the text, the rows add no
        // placeholder when it is missing.
        if (nm is not null)
        {
            lines.Add(new("年命行年", "年命", nm.NenmeiBranchKanji, nm.DirectionLabel));
            lines.Add(new("年命行年", "行年", nm.KounenBranchKanji, $"虚歳{nm.Age}"));
        }
        foreach (var risshiki in doc.RisshikiNav.Steps.OrderBy(s => s.Order))
        {
            lines.Add(new("立式ナビ", risshiki.Title, risshiki.Detail, ""));
        }

        // This guide row is always added last, even when the navigation has no steps.
        lines.Add(new("立式ナビ", "読み方の指針", doc.RisshikiNav.PositionGuideText, ""));

        return lines;
    }

    private string BuildReadingText(RikujinReadingDocument doc)
    {
        var c = doc.Chart;
        var sb = new StringBuilder();
        sb.AppendLine("【四課の全展開】");
        foreach (var k in c.ShiKa.OrderBy(r => r.Index))
        {
            // Here a null 旬遁干 reads 無（空亡）, while the rows show only 無.
            sb.AppendLine($"第{k.Index}課は、上神が{RikujinTextKeys.ToKanji(k.Upper)}（{TenshouName(k.Tenshou)}）、下神が{RikujinTextKeys.ToKanji(k.Lower)}です。旬遁干は上神が{(k.TonkanUpper is { } tu ? RikujinTextKeys.ToKanji(tu) : "無（空亡）")}、下神が{(k.TonkanLower is { } td ? RikujinTextKeys.ToKanji(td) : "無（空亡）")}。剋の関係は{KokuText(k.Koku)}です。");
        }
        if (c.IsFubi)
        {
            sb.AppendLine("この課式は四課が不備（3課）として扱われています。");
        }

        sb.AppendLine();
        sb.AppendLine("【課に現れた十二天将】");
        // The generals from the four lessons (by Index) and then the three transmissions (by
        // Order) are collected without duplicates, keeping first appearance. For example, a
        // general on 第2課 and on 末伝 is described once, in the 第2課 position.
        var occurred = new List<Tenshou>();
        foreach (var k in c.ShiKa.OrderBy(r => r.Index).Select(r => r.Tenshou)) if (!occurred.Contains(k)) occurred.Add(k);
        foreach (var k in c.SanDen.OrderBy(r => r.Order).Select(r => r.Tenshou)) if (!occurred.Contains(k)) occurred.Add(k);
        foreach (var t in occurred)
        {
            var e = _text.FindTenshou(RikujinTextKeys.ToTextId(t));
            // A general with no text entry is skipped silently here, whereas TenshouName falls
            // back to the enum name.
            if (e is null) continue;
            sb.AppendLine($"■{e.Name}（{e.Kikkyo}・本位{e.HonI}・五行{e.Gogyo}）");
            sb.AppendLine(e.Meaning);
            sb.AppendLine($"キーワード: {string.Join("・", e.Keywords)}。");
            sb.AppendLine($"仕事では{e.Points.Work} 金運では{e.Points.Money} 恋愛では{e.Points.Love} 健康では{e.Points.Health} 対人では{e.Points.Relationship} 移動では{e.Points.Travel}");
            sb.AppendLine();
        }

        sb.AppendLine();
        sb.AppendLine("【課体・特殊格の全解説】");
        sb.AppendLine($"採用した作法は{doc.Overview.SomonMethodName}で、課体は{doc.Overview.Katai.Name}（{doc.Overview.Katai.Method}）です。{doc.Overview.SomonReason}");
        foreach (var k in doc.KataiSection.Katai)
        {
            sb.AppendLine($"- {k.Name}（{k.Method}）: {k.Meaning}");
        }
        // The "no special pattern" sentence appears only when the list is empty, in which case the
        // loop below writes nothing.
        if (doc.KataiSection.Kakukyoku.Count == 0)
        {
            sb.AppendLine("成立した特殊格はありません。");
        }
        foreach (var k in doc.KataiSection.Kakukyoku)
        {
            sb.AppendLine($"- {k.Name}: {k.Meaning}");
        }

        sb.AppendLine();
        // Every 占的 gets its own guide section, including 総合, which is repeated again in the
        // closing summary.
        foreach (var s in doc.Senteki)
        {
            sb.AppendLine($"【占的別の用神ガイド（{s.SentekiLabel}）】");
            sb.AppendLine($"吉凶: {s.Level}");
            sb.AppendLine($"用神の見方: {s.LeadText}");
            sb.AppendLine(s.ConclusionText);
            sb.AppendLine();
        }

        foreach (var d in doc.Sanden)
        {
            sb.AppendLine($"【三伝の時系列読み（{d.PositionLabel}＝{PositionRole(d.Order)}）】");
            sb.AppendLine($"{d.PositionLabel}は{d.BranchKanji}、天将は{d.TenshouName}、六親は{d.RokushinLabel}です。{(d.IsKuBo ? "旬空にあたり、力が及びにくい状態です。" : "旬空ではありません。")}");
            sb.AppendLine(d.BranchReadingText);
            sb.AppendLine(d.RokushinReadingText);
            sb.AppendLine();
        }
        sb.AppendLine("【三伝の読み方の指針】");
        sb.AppendLine(doc.RisshikiNav.PositionGuideText);
        sb.AppendLine();

        sb.AppendLine("【神殺の全解説】");
        // As with special patterns, an empty hit list gets one explanatory line instead of
        // bullets.
        if (doc.Shinsatsu.Hits.Count == 0)
        {
            sb.AppendLine("この課式で成立した神殺はありません。");
        }
        foreach (var sh in doc.Shinsatsu.Hits)
        {
            sb.AppendLine($"- {sh.Name}（{RikujinTextKeys.ToKanji(sh.Branch)}）: {sh.Meaning}");
        }

        sb.AppendLine();
        sb.AppendLine("【年命・行年の読み】");
        var nm = doc.Nenmei;
        // Without 年命 data the section still appears, explaining that no birth date was given.
        if (nm is not null)
        {
            sb.AppendLine($"年命は{nm.NenmeiBranchKanji}、行年は{nm.KounenBranchKanji}（{nm.DirectionLabel}・虚歳{nm.Age}）です。");
        }
        else
        {
            sb.AppendLine("生年月日が入力されていないため、年命・行年は算出していません。");
        }

        sb.AppendLine();
        // Deep-reading expansions and V2 guides appended to premium complete readings.
        if (PremiumReadingLibrary.Enabled)
        {
            // The deep reading always uses the premium tier and takes 年命 from doc.Analysis, not
            // doc.Nenmei. The V2 guides follow it, so both land between the 年命 section and the
            // closing 総合所見.
            RikujinDeepReadingSelector.AppendTo(sb, RikujinDeepReadingSelector.Build(
                c, doc.Overview.Katai.Id, doc.Subject.SentekiId, allSenteki: true,
                nenmei: doc.Analysis.Nenmei, gender: doc.Subject.Gender));
            _v2Guides.AppendTo(sb, doc);
        }

        sb.AppendLine($"【{SummaryHeading}】");
        // Finds the 総合 guide by exact label match, taking the first. If there is none, a sentence
        // built from the method name and 課体 is written instead.
        var sum = doc.Senteki.FirstOrDefault(s => s.SentekiLabel == "総合");
        if (sum is not null)
        {
            sb.AppendLine(sum.LeadText);
            sb.AppendLine(sum.ConclusionText);
        }
        else
        {
            sb.AppendLine($"課式全体は{doc.Overview.SomonMethodName}により三伝が導かれ、課体は{doc.Overview.Katai.Name}です。");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Only 1 and 2 have their own roles. Every other value, such as 3 or 0, maps to 結末.
    /// </summary>
    private static string PositionRole(int order) => order switch { 1 => "発端", 2 => "経過", _ => "結末" };
    /// <summary>
    /// KokuKind.None gets a fixed 剋なし text, and every other kind is labelled through
    /// RikujinTextKeys.
    /// </summary>
    private static string KokuText(KokuKind koku) => koku == KokuKind.None ? "剋なし" : RikujinTextKeys.ToLabel(koku);
    /// <summary>
    /// Falls back to the enum member name when the repository has no entry, so rows never get an
    /// empty tenshou name.
    /// </summary>
    private string TenshouName(Tenshou tenshou) => _text.FindTenshou(RikujinTextKeys.ToTextId(tenshou))?.Name ?? tenshou.ToString();
}

/// <summary>One exposed deep-reading body.</summary>
public sealed record RikujinDeepReadingItem(string Title, string Body);

/// <summary>One deep-reading heading group (e.g. 天将と六親の深読み).</summary>
public sealed record RikujinDeepReadingGroup(string Heading, IReadOnlyList<RikujinDeepReadingItem> Items);

/// <summary>
/// Headings added by the deep-reading layer.
/// </summary>
public static class RikujinDeepReadingHeadings
{
    /// <summary>
    /// These titles avoid the protected keys below. For example, ShinsatsuContext does not contain
    /// 神殺 and NenmeiKounen does not contain 年命, so CollidesWithExistingKey returns false for them,
    /// while a title such as 神殺の深読み would return true.
    /// </summary>
    public const string TenshouRokushin = "天将と六親の深読み";
    public const string KataiSenteki = "課体と占的の深読み";
    public const string BranchPosition = "初伝・中伝・末伝の支の深読み";
    public const string RokushinSenteki = "六親と占的の深読み";
    public const string TenshouDomain = "天将と人生領域の深読み";
    public const string ShinsatsuContext = "星の働きの深読み";
    public const string NenmeiKounen = "生まれ年と巡り年の深読み";
    public const string SomonReading = "九宗門の読み筋の深読み";
    public const string ReadingGuide = "課式の読み方手引き";
    public const string CompatibilityTenshou = "二人の天将関係の深読み";
    public const string CompatibilityCommon = "共通課式の深読み";

    /// <summary>
    /// True when the proposed heading contains an existing protected
    /// meaning-based heading.
    /// </summary>
    public static bool CollidesWithExistingKey(string heading)
        => ExistingOnlyHeadingKeys.Any(k => heading.StartsWith(k, StringComparison.Ordinal) || heading.Contains(k, StringComparison.Ordinal));

    /// <summary>
    /// Personal holds the nine single-reading titles and Compatibility the two pair-reading titles.
    /// Neither list includes the protected existing headings.
    /// </summary>
    public static readonly IReadOnlyList<string> Personal = new[]
    {
        TenshouRokushin, KataiSenteki, BranchPosition, RokushinSenteki,
        TenshouDomain, ShinsatsuContext, NenmeiKounen, SomonReading, ReadingGuide
    };

    public static readonly IReadOnlyList<string> Compatibility = new[]
    {
        CompatibilityCommon, CompatibilityTenshou
    };

    /// <summary>Existing headings no deep heading may duplicate in meaning.</summary>
    public static readonly IReadOnlyList<string> ExistingOnlyHeadingKeys = new[]
    {
        "四課", "三伝", "課体・特殊格", "占的別鑑定", "神殺", "年命",
        "占的別鑑定（総合）", "四課の全展開", "課に現れた十二天将",
        "課体・特殊格の全解説", "占的別の用神ガイド", "三伝の時系列読み",
        "三伝の読み方の指針", "神殺の全解説", "年命・行年の読み",
        "相性の傾向", "総合所見", "相性の総合所見",
    };
}
