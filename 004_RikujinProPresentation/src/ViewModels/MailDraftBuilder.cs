/*
 * Builds an inquiry-mail draft from reading text by choosing whole sections whose combined length
 * falls between 85% and 115% of a target. Build splits the text into sections and drops those with
 * blank bodies. It then takes sections whose headings match the chosen category's keywords in
 * order, and if still short, takes the remaining sections in order. Every pick passes through one
 * shared length check against the upper bound. Categories is a fixed list whose first entry,
 * general, is the fallback for both resolvers.
 */
namespace RikujinPro.Presentation.ViewModels;

/// <summary>
/// 質問メールのドラフト生成のコアロジック。
/// 鑑定本文を見出しのキーワードで振り分け、目標文字数に対して
/// 中央寄り（±15%）に収める。
///
/// 採用セクションの選定は次の二段で行う:
///   1. 優先キーワード（占的固有の見出し → 共通フォールバック見出し）
///   2. 下限に届かない場合、残りのセクションを先頭から順に詰める
/// </summary>
public static class MailDraftBuilder
{
    /// <summary>すべてのカテゴリで共通して利用するフォールバック見出し（占的固有の見出しの後ろに追加）。</summary>
    private static readonly string[] CoreFillerKeywords =
    [
        "総合所見",
        "課式の概要",
        "課体・特殊格",
        "三伝",
        "四課",
        "立式ナビ",
        "神殺",
        "年命"
    ];

    /// <summary>
    /// Keep general at index 0, because both resolvers return Categories[0] when nothing matches.
    /// </summary>
    public static readonly IReadOnlyList<CategoryOption> Categories =
    [
        new CategoryOption("general",  "総合",           "general",
            Prepend(["占的別鑑定（総合）", "総合所見"], CoreFillerKeywords)),
        new CategoryOption("wealth",   "求財（金運）",   "wealth",
            Prepend(["占的別鑑定（求財）", "六親と占的の深読み"], CoreFillerKeywords)),
        new CategoryOption("illness",  "疾病（健康）",   "illness",
            Prepend(["占的別鑑定（疾病）", "神殺"], CoreFillerKeywords)),
        new CategoryOption("lost",     "失物",           "lost",
            Prepend(["占的別鑑定（失物）", "神殺"], CoreFillerKeywords)),
        new CategoryOption("waiting",  "待人",           "waiting",
            Prepend(["占的別鑑定（待人）", "年命"], CoreFillerKeywords)),
        new CategoryOption("marriage", "婚姻（恋愛・結婚）", "marriage",
            Prepend(["占的別鑑定（婚姻）", "年命"], CoreFillerKeywords)),
        new CategoryOption("travel",   "出行（移動・旅行）", "travel",
            Prepend(["占的別鑑定（出行）", "神殺"], CoreFillerKeywords)),
    ];

    /// <summary>
    /// Category keywords come before the shared filler list, so a keyword can appear twice (general
    /// lists 総合所見 twice); Build skips sections it has already used, so the repeat adds nothing.
    /// </summary>
    private static string[] Prepend(string[] head, string[] tail) =>
        [.. head.Concat(tail)];

    /// <summary>
    /// Matches the Id exactly and case-sensitively, unlike ResolveCategoryFromLoose, which ignores
    /// case.
    /// </summary>
    public static CategoryOption ResolveCategory(string? categoryId) =>
        Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// <summary>
    /// 保存済みの自由テキスト（旧テンプレート時代の記録）から、最も近い
    /// カテゴリを推定する。判定不能な場合は「総合」にフォールバックする。
    /// </summary>
    /// <remarks>
    /// 旧テンプレートは <c>category</c> が自由テキスト（例：「金運」「移動」）
    /// で保存されているため、Id と完全一致する判定だけでは取りこぼす。
    /// ここではラベル内の部分一致と典型語のエイリアスで一次カテゴリを再現する。
    /// </remarks>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return Categories[0];

        var t = text.Trim();

        var byId = Categories.FirstOrDefault(c =>
            c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        if (byId is not null) return byId;

        // Ordinal substring match against labels, so text such as 金運 selects wealth through its
        // label 求財（金運）.
        var byLabelContains = Categories.FirstOrDefault(c => c.Label.Contains(t, StringComparison.Ordinal));
        if (byLabelContains is not null) return byLabelContains;

        // 旧テンプレート時代の典型語を現行IDへマップする。
        return t switch
        {
            "金運" => Categories.First(c => c.Id == "wealth"),
            "健康" => Categories.First(c => c.Id == "illness"),
            "恋愛" or "結婚" => Categories.First(c => c.Id == "marriage"),
            "移動" or "旅行" or "転居" => Categories.First(c => c.Id == "travel"),
            _ => Categories[0],
        };
    }

    #region 生成

    public static MailDraftResult Build(string readingText, string? categoryId, int targetChars)
    {
        var category = ResolveCategory(categoryId);

        var sections = CockpitReadingText.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // For targetChars 1000, lower is 850 and upper is 1150.
        var lower = (int)Math.Floor(targetChars * 0.85);
        var upper = (int)Math.Ceiling(targetChars * 1.15);

        var usedIndex = new HashSet<int>();
        var total = 0;

        // 優先キーワード順に見出しを持つセクションを採用
        foreach (var keyword in category.PriorityKeywords)
        {
            // The lower bound is checked only between keywords, so every section matching the
            // current keyword is still tried, limited only by upper.
            if (total >= lower) break;
            for (var i = 0; i < sections.Count; i++)
            {
                if (usedIndex.Contains(i)) continue;
                if (!sections[i].Heading.Contains(keyword, StringComparison.Ordinal)) continue;
                AddSection(i);
            }
        }

        // 下限未充足のとき、残りから順に詰める（上限超えない範囲）
        if (total < lower)
        {
            // A section that would pass upper is skipped rather than ending the loop, so a shorter
            // later section can still fit.
            for (var i = 0; i < sections.Count; i++)
            {
                if (total >= lower) break;
                AddSection(i);
            }
        }

        // Picked sections keep their order in the reading, not the keyword order in which they
        // were chosen.
        var picked = sections.Where((_, i) => usedIndex.Contains(i)).ToList();
        // CharCount is measured on this text, which is 2 shorter than the internal total because
        // the last section has no trailing blank-line separator.
        var text = string.Join("\n\n", picked.Select(s => "【" + s.Heading + "】\n" + s.Body));
        return new MailDraftResult(
            text,
            text.Length,
            targetChars,
            lower,
            upper,
            picked.Select(s => s.Heading).ToList());

        void AddSection(int i)
        {
            if (usedIndex.Contains(i)) return;
            var candidate = SectionLength(sections[i]);
            // The first section is always accepted even when it alone exceeds upper, so a draft
            // holds at least one section whenever any section exists.
            if (total > 0 && total + candidate > upper) return; // 上限を超えない
            usedIndex.Add(i);
            total += candidate;
        }
    }

    /// <summary>
    /// A 4-character heading with a 100-character body counts as 109.
    /// </summary>
    private static int SectionLength((string Heading, string Body) section) =>
        section.Heading.Length + 5 + section.Body.Length; // 【】＋改行×2＋改行

    #endregion

    #region 契約

    /// <param name="Id">内部ID（保存の category 値）。</param>
    /// <param name="Label">UI に表示するラベル。</param>
    /// <param name="SentekiId">占的テンプレート ID。</param>
    /// <param name="PriorityKeywords">優先選択する見出しキーワード（順序：優先→フォールバック）。</param>
    public sealed record CategoryOption(string Id, string Label, string SentekiId, IReadOnlyList<string> PriorityKeywords);

    public sealed record MailDraftResult(string Text, int CharCount, int TargetChars, int LowerBound, int UpperBound, IReadOnlyList<string> UsedHeadings);

    #endregion
}
