/*
 * Holds the fixed chapter lists for the two report editions and builds the default settings from
 * them. The standard list has 16 chapters and the complete list has 15. Seven keys (overview,
 * board, sanden-flow, complete-guide, domain-reading, deep-reading, glossary) appear in both
 * lists, with their own descriptions in each. The two lists are kept separate. CreateDefault
 * copies each list's keys in catalog order, pairs every key with true, and leaves the custom
 * chapter title and body as empty strings. A fresh default therefore has 16 standard entries and
 * 15 complete entries.
 */
namespace RikujinPro.Application.Operations;

/// <summary>鑑定 PDF の章一覧（画面の項目リストと PDF レンダラーの唯一の対応表）。</summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>
/// CreateDefault is declared above the two list properties, but that does not matter. It is a
/// method, and the static property initializers have already run before any static member can be
/// called. The settings built here store only each chapter's Key string, with no display name or
/// description. The Key is therefore the only thing that ties a saved settings file back to an
/// entry in these lists. Display names and descriptions can change freely, but a key that is
/// renamed or removed no longer lines up with entries saved under it.
/// </summary>
public static class ReportLayoutCatalog
{
    /// <summary>すべての章を既定の順で表示し、独自章は空にした既定の設定。</summary>
    public static ReportLayoutSettings CreateDefault() => new(
        StandardChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        CompleteChapters.Select(c => new ReportChapterSetting(c.Key, true)).ToList(),
        "",
        "");

    /// <summary>標準鑑定（標準版相当）の章一覧。順序＝既定の表示順。章キーはレンダラーの switch と一致させる。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new ReportChapterInfo("basic-info", "基本情報と計算条件", "お名前・鑑定テーマ・使用流派・作成日と、六壬の概説"),
        new ReportChapterInfo("overview", "課式の概要", "四柱・月将・占時・寄宮・貴人・宗門・課体・旬空・採用流派"),
        new ReportChapterInfo("board", "課式盤", "天地盤・四課・三伝を1枚にまとめた盤面"),
        new ReportChapterInfo("sanden-flow", "三伝フロー図", "発用→中伝→末伝を天将・六親つきで横に流し、天地盤の円環に重ねた図（プロプレミアム版のみ内容が入る）"),
        new ReportChapterInfo("shika-sanden", "四課・三伝", "四課（第一課〜第四課）と三伝（初伝・中伝・末伝）の一覧"),
        new ReportChapterInfo("shika-sanden-reading", "四課三伝の読み", "四課三伝が示す発端・経過・結末の読み解き"),
        new ReportChapterInfo("katai", "課体・特殊格", "成立した課式の型（課体）と特殊格の一覧"),
        new ReportChapterInfo("katai-reading", "課体・特殊格の読み", "課式の成り立ちが示す全体傾向"),
        new ReportChapterInfo("senteki", "占的別鑑定", "総合・求財・疾病・失物・待人・婚姻・出行の7占的の吉凶"),
        new ReportChapterInfo("senteki-reading", "占的別の詳しい鑑定", "占的ごとに見た用神と、吉凶にいたる読みの詳細"),
        new ReportChapterInfo("shinsatsu-nenmei", "神殺・年命行年", "成立した神殺と、年命・行年の算出結果"),
        new ReportChapterInfo("shinsatsu-nenmei-reading", "神殺・年命の読み", "神殺が示す注意点と、年命・行年から見る巡り合わせ"),
        new ReportChapterInfo("complete-guide", "完全ガイド（十二天将・課体・星）", "十二天将12将・課体12種の完全ガイドと、今回成立した星（神殺）の深掘り（プロプレミアム版のみ内容が入る）"),
        new ReportChapterInfo("domain-reading", "領域リーディング", "課に現れた十二天将を、総合・恋愛・仕事・金運・健康の5領域ごとに読む（プロプレミアム版のみ内容が入る）"),
        new ReportChapterInfo("deep-reading", "深読み解説（解説文庫）", "課式に現れた天将・六親・課体・三伝の支を、プロプレミアムの解説文庫でさらに深く読み解く（プロプレミアム版のみ内容が入る）"),
        new ReportChapterInfo("glossary", "用語解説", "本書で使う六壬用語の意味"),
    ];

    /// <summary>完全版（プロ版・フル版相当）の章一覧。標準鑑定より深い展開の章を含む。</summary>
    public static IReadOnlyList<ReportChapterInfo> CompleteChapters { get; } =
    [
        new ReportChapterInfo("overview", "課式の概要", "四柱・月将・占時・寄宮・貴人・宗門・課体・旬空・採用流派"),
        new ReportChapterInfo("board", "課式盤", "天地盤・四課・三伝を1枚にまとめた盤面"),
        new ReportChapterInfo("sanden-flow", "三伝フロー図", "発用→中伝→末伝を天将・六親つきで横に流し、天地盤の円環に重ねた図"),
        new ReportChapterInfo("tenchi-pan", "天地盤の全展開", "十二の地盤それぞれの上に載る天盤の支と十二天将の対応表"),
        new ReportChapterInfo("shika-full", "四課の全展開", "第一課〜第四課の上神・下神・天将・旬遁干・剋の関係を1課ずつ"),
        new ReportChapterInfo("tenshou-guide", "課に現れた十二天将", "四課三伝に現れた天将それぞれの象意・吉凶・場面別のひと言"),
        new ReportChapterInfo("somon-basis", "九宗門の判定根拠", "月将→天地盤→寄宮→四課→宗門判定→三伝の全手順を根拠つきで"),
        new ReportChapterInfo("katai-full", "課体・特殊格の全解説", "成立した課体・特殊格と、採用した宗門による課式の型"),
        new ReportChapterInfo("senteki-guide", "占的別の用神ガイド", "7占的それぞれの用神の見方・今回の吉凶・結論"),
        new ReportChapterInfo("sanden-timeline", "三伝の時系列読み", "初伝＝発端・中伝＝経過・末伝＝結末を、天将・六親・旬空とともに順に読む"),
        new ReportChapterInfo("shinsatsu-nenmei-full", "神殺・年命行年の全解説", "成立した神殺の解説と、年命・行年から見る巡り合わせ"),
        new ReportChapterInfo("complete-guide", "完全ガイド（十二天将・課体・星）", "十二天将12将・課体12種の完全ガイドと、今回成立した星（神殺）の深掘り"),
        new ReportChapterInfo("domain-reading", "領域リーディング", "課に現れた十二天将を、総合・恋愛・仕事・金運・健康の5領域ごとに読む"),
        new ReportChapterInfo("deep-reading", "深読み解説（解説文庫）", "天将×六親・課体×全占的・三伝の支×位置・六親×占的を、解説文庫でさらに深く読み解く"),
        new ReportChapterInfo("glossary", "用語解説", "本書で使う六壬用語の意味"),
    ];
}
