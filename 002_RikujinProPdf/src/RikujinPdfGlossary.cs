/*
 * Holds the fixed glossary for the report's appendix as an ordered list of term and explanation
 * pairs, built once with the class and exposed read-only. Nothing is computed or looked up here,
 * so any renderer simply walks the list in the order given.
 */
using System.Collections.Generic;

namespace RikujinPro.Pdf;

/// <summary>
/// 巻末付録「用語集」の項目表。
/// 式盤 PDF の本文各セクションで用いる語の定義を、本アプリ独自に一列挙するための表。
/// </summary>
internal static class RikujinPdfGlossary
{
    /// <summary>
    /// Being a record, two entries with identical Term and Meaning compare equal; a Term may join
    /// several related words with the Japanese middle dot.
    /// </summary>
    public sealed record Entry(string Term, string Meaning);

    /// <summary>
    /// The getter-only initializer returns the same list instance on every access, and its written
    /// order is the display order; no check rejects duplicate terms, so adding a term means adding
    /// a line here.
    /// </summary>
    public static IReadOnlyList<Entry> Entries { get; } =
    [
        new("月将", "太陽が宿るとされる十二支の位置を表す、六壬で最も重要な暦要素です。本書は中気（雨水・春分など12の節目）を基準に切り替えており、天地盤を組み立てる出発点になります。"),
        new("天地盤・天盤・地盤", "子から亥までを固定の順で並べた地盤の上に、月将を占う時刻（占時）へ重ねて求めた天盤を重ねた図式です。四課の上神や三伝、十二天将の配置は、すべてこの天地盤の対応から読み取ります。"),
        new("寄宮", "日干（占う日の十干）に対応づけられた特定の地支のことです。四課の第一課を立てる出発点として用いられ、旬の十干を配る旬遁干とは別の概念です。"),
        new("旬遁干", "六十干支のひとまとまり（1旬・10日間）の十干を、子から順に十二支へ割り当てたものです。余る2支が空亡（旬空）となり、四課の干のラベルや六親の判定に使われます。"),
        new("四課", "日干・日支から導く4段の干支の組です。天地盤と日干の寄宮から機械的に組み立てられる、立式の最初の到達点で、三伝を導く際の基礎資料になります。"),
        new("三伝（初伝・中伝・末伝）", "四課から導かれる3つの支です。初伝は事の発端、中伝は経過、末伝は結末を示すとされ、占う事柄を読み解く中心的な結論部分にあたります。"),
        new("発用", "三伝の最初にあたる初伝を選び出すことです。九宗門と呼ばれる9系統の作法は、この発用をどう定めるかという手順の違いにあたります。"),
        new("九宗門", "四課から三伝を導く9系統の作法（賊剋・比用・渉害・遥剋・昴星・別責・八専・伏吟・返吟）の総称です。本書は文献に基づく優先順位に従って、どの作法が適用されたかを明示します。"),
        new("課体", "九宗門の判定結果として得られる課式の型の名称です。元首課・重審課など、四課三伝の成り立ちの違いによって呼び名が変わります。"),
        new("十二天将", "貴人を筆頭とする12体の吉凶の象徴（貴人・螣蛇・朱雀・六合・勾陳・青龍・天空・白虎・太常・玄武・太陰・天后）です。地盤の上に配置され、どの支に乗るかで読みの調子が変わります。"),
        new("貴人・昼貴夜貴・順逆布", "貴人は十二天将の首座にあたる吉将で、日干から定まる支に配置されます。占う時刻が昼か夜かで昼貴人・夜貴人を使い分け、貴人の地盤位置に応じて残り11天将を時計回り（順布）または反対回り（逆布）に配ります。"),
        new("旬空（空亡）", "六十干支のひとまとまり（1旬）ごとに定まる、干を持たない2つの地支のことです。空亡とも呼ばれ、その支に乗る事柄は力が及びにくい状態を示すとされます。"),
        new("年命・行年", "年命は相談者の生年にあたる十二支、行年は性別と年齢（虚歳）から定まるその年を象徴する十二支です。課式に重ねて、本人自身の立場や巡り合わせを読む基礎資料として用います。"),
        new("六親", "日干から見た五行の関係で分類する、兄弟・父母・子孫・妻財・官鬼の5分類です。三伝のどこにどの六親が現れるかで、事柄の性質を読み分けます。"),
        new("用神", "占う事柄を象徴する、課式上の特定の支・天将・六親のことです。占的（求財・疾病・失物・待人・婚姻・出行など）に応じて対応する要素を選び、吉凶を読む中心に据えます。"),
        new("駅馬・劫殺・桃花・華蓋", "三合局（十二支の巡り合わせ）から導かれる代表的な神殺です。駅馬は移動や動きの兆し、劫殺は急な妨げ、桃花は人付き合いや華やかさ、華蓋は内省や専門性を示すとされます。"),
        new("中気", "1年を24等分した二十四節気のうち、偶数番目にあたる12の区分（雨水・春分・穀雨など）です。本書は月将の切替基準として、この中気を既定に採用しています。"),
    ];
}
