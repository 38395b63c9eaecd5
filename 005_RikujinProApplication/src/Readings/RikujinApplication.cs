/*
 * Holds the subject and request data for a reading and turns core domain values into fixed
 * Japanese display text. RikujinSubject builds one string key from all of its fields.
 * RikujinReadingRequest reduces gender to a male/female flag for the core. The extension methods
 * map enum values through switches that throw ArgumentOutOfRangeException for any value they do
 * not list. The only exceptions are the day/night and bool labels, which fall back to one side.
 * Topic ids and guide headings are plain constants grouped into read-only lists.
 */
namespace RikujinPro.Application.Readings;

using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

/// <summary>
/// 鑑定対象の情報。表示名、顧客ID、日時、プロファイル、占的、生年月日・性別を保持する。
/// 生年月日は任意情報として保持する。
/// </summary>
public sealed record RikujinSubject(
    string DisplayName,
    string? CustomerId,
    DateTime MomentJst,
    string ProfileId,
    string SentekiId,
    DateOnly? BirthDate,
    FortuneKit.Domain.Gender Gender)
{
    /// <summary>
    /// Fields are joined with '|', and a null CustomerId becomes "-". MomentJst and BirthDate use
    /// the round-trip "O" format, and a null BirthDate yields an empty segment. For example, no
    /// customer, name "A", profile "p", topic "general" and no birth date give
    /// "-|A|&lt;moment&gt;|p|general||Unknown" when Gender is Unknown.
    /// </summary>
    public string SubjectKey =>
        $"{CustomerId ?? "-"}|{DisplayName}|{MomentJst:O}|{ProfileId}|{SentekiId}|{BirthDate:O}|{Gender}";
}

/// <summary>
/// Only DisplayName, CustomerId, MomentJst and Profile are required; the topic defaults to general,
/// SenJiOverride and BirthDate to null, and Gender to Unknown.
/// </summary>
public sealed record RikujinReadingRequest(
    string DisplayName,
    string? CustomerId,
    DateTime MomentJst,
    RikujinProfile Profile,
    string SentekiId = RikujinSentekiIds.General,
    Branch? SenJiOverride = null,
    DateOnly? BirthDate = null,
    FortuneKit.Domain.Gender Gender = FortuneKit.Domain.Gender.Unknown)
{
    /// <summary>
    /// 六親判定に使う男女。<see cref="Gender"/> が女性なら女性、
    /// それ以外（未指定を含む）は男性として扱う。
    /// </summary>
    public bool IsMaleForCore => Gender != FortuneKit.Domain.Gender.Female;
}

/// <summary>
/// 六壬の各要素を表示用の文字列へ変換する拡張。
/// </summary>
internal static class RikujinTextKeys
{
    /// <summary>
    /// Looked up by the Tenshou value cast to int, so entry order must match the enum's numbering;
    /// a value outside 0–11 throws IndexOutOfRangeException rather than
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static readonly string[] TenshouTextIds =
    [
        "kijin", "tousha", "suzaku", "rikugou", "kouchin", "seiryuu",
        "tenku", "byakko", "taijou", "genbu", "taiin", "tenkou",
    ];

    public static string ToTextId(this Tenshou tenshou) => TenshouTextIds[(int)tenshou];

    /// <summary>
    /// Only the five listed relations have labels; any other value throws.
    /// </summary>
    public static string ToTextLabel(this Rokushin rokushin) => rokushin switch
    {
        Rokushin.Kyodai => "兄弟",
        Rokushin.Fubo => "父母",
        Rokushin.Shison => "子孫",
        Rokushin.Saizai => "妻財",
        Rokushin.Kanki => "官鬼",
        _ => throw new ArgumentOutOfRangeException(nameof(rokushin)),
    };

    /// <summary>
    /// Each name here is the glossary term from ToGlossaryTerm followed by 法, so a new Somon value
    /// must be added to both switches.
    /// </summary>
    public static string ToMethodName(this Somon somon) => somon switch
    {
        Somon.Zokkoku => "賊剋法",
        Somon.Hiyo => "比用法",
        Somon.Shogai => "渉害法",
        Somon.Yokoku => "遥剋法",
        Somon.Bosei => "昴星法",
        Somon.Besseki => "別責法",
        Somon.Hassen => "八専法",
        Somon.Fukugin => "伏吟法",
        Somon.Hengin => "返吟法",
        _ => throw new ArgumentOutOfRangeException(nameof(somon)),
    };

    /// <summary>
    /// Returns the term without the trailing 法, for example "賊剋" for Zokkoku.
    /// </summary>
    public static string ToGlossaryTerm(this Somon somon) => somon switch
    {
        Somon.Zokkoku => "賊剋",
        Somon.Hiyo => "比用",
        Somon.Shogai => "渉害",
        Somon.Yokoku => "遥剋",
        Somon.Bosei => "昴星",
        Somon.Besseki => "別責",
        Somon.Hassen => "八専",
        Somon.Fukugin => "伏吟",
        Somon.Hengin => "返吟",
        _ => throw new ArgumentOutOfRangeException(nameof(somon)),
    };

    /// <summary>天干の漢字名（翻訳対象ではない陰陽五行の原語）。</summary>
    public static string ToKanji(this Stem stem) => stem switch
    {
        Stem.Kinoe => "甲", Stem.Kinoto => "乙", Stem.Hinoe => "丙", Stem.Hinoto => "丁",
        Stem.Tsuchinoe => "戊", Stem.Tsuchinoto => "己", Stem.Kanoe => "庚", Stem.Kanoto => "辛",
        Stem.Mizunoe => "壬", Stem.Mizunoto => "癸",
        _ => throw new ArgumentOutOfRangeException(nameof(stem)),
    };

    /// <summary>地支の漢字名（翻訳対象ではない陰陽五行の原語）。</summary>
    public static string ToKanji(this Branch branch) => branch switch
    {
        Branch.Ne => "子", Branch.Ushi => "丑", Branch.Tora => "寅", Branch.U => "卯",
        Branch.Tatsu => "辰", Branch.Mi => "巳", Branch.Uma => "午", Branch.Hitsuji => "未",
        Branch.Saru => "申", Branch.Tori => "酉", Branch.Inu => "戌", Branch.I => "亥",
        _ => throw new ArgumentOutOfRangeException(nameof(branch)),
    };

    /// <summary>
    /// Stem text comes first, then branch text, so Stem.Kinoe with Branch.Ne gives "甲子"; an unlisted
    /// stem or branch throws.
    /// </summary>
    public static string ToKanji(this GanZhi ganZhi) => ganZhi.Stem.ToKanji() + ganZhi.Branch.ToKanji();

    /// <summary>
    /// Each of the twelve values maps to one fixed name, and any other value throws.
    /// </summary>
    public static string ToKanjiName(this Getsusho getsusho) => getsusho switch
    {
        Getsusho.Tomei => "登明", Getsusho.Kakai => "河魁", Getsusho.Jukai => "従魁",
        Getsusho.Denso => "伝送", Getsusho.Shokichi => "小吉", Getsusho.Shoko => "勝光",
        Getsusho.Taiotsu => "太乙", Getsusho.Tenko => "天罡", Getsusho.Taisho => "太衝",
        Getsusho.Koso => "功曹", Getsusho.Daikichi => "大吉", Getsusho.Jingo => "神后",
        _ => throw new ArgumentOutOfRangeException(nameof(getsusho)),
    };

    /// <summary>克の種類の表示。Core の <see cref="KokuKind"/> を変更せず UI 層で訳す。</summary>
    public static string ToLabel(this KokuKind koku) => koku switch
    {
        KokuKind.None => "-",
        KokuKind.UpperKillsLower => "上剋下（上神が下神を剋す）",
        KokuKind.LowerKillsUpper => "下剋上（下神が上神を剋す＝賊）",
        _ => throw new ArgumentOutOfRangeException(nameof(koku)),
    };

    /// <summary>
    /// 三伝位置の表示。1/2/3 を 初伝/中伝/末伝 に写す。
    /// </summary>
    public static string PositionLabel(int order) => order switch
    {
        1 => "初伝",
        2 => "中伝",
        3 => "末伝",
        _ => throw new ArgumentOutOfRangeException(nameof(order)),
    };

    /// <summary>
    /// 貴人の昼夜表示。
    /// </summary>
    public static string ToLabel(this DayNight dayNight) => dayNight switch
    {
        DayNight.Day => "昼貴人",
        _ => "夜貴人",
    };

    /// <summary>順布/逆布の表示。</summary>
    public static string ToLabel(this bool isJunpu) => isJunpu ? "順布" : "逆布";
}

internal static class RikujinSentekiIds
{
    public const string General = "general";
    public const string Wealth = "wealth";
    public const string Illness = "illness";
    public const string Lost = "lost";
    public const string Waiting = "waiting";
    public const string Marriage = "marriage";
    public const string Travel = "travel";

    /// <summary>
    /// Unknown ids are returned unchanged instead of throwing, so "career" displays as "career".
    /// </summary>
    public static string Label(string senteki) => senteki switch
    {
        General => "総合",
        Wealth => "求財",
        Illness => "疾病",
        Lost => "失物",
        Waiting => "待人",
        Marriage => "婚姻",
        Travel => "出行",
        _ => senteki,
    };

    /// <summary>
    /// Lists the seven ids in declaration order; a new id has to be added here and in Label.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        General,
        Wealth,
        Illness,
        Lost,
        Waiting,
        Marriage,
        Travel,
    ];
}

public static class RikujinV2Headings
{
    public const string TenshouGuide = "十二天将ガイド";
    public const string KataiGuide = "課体ガイド";
    public const string StarGuide = "星のガイド";
    public const string DomainReading = "領域リーディング";

    /// <summary>
    /// Holds the three guide headings in display order.
    /// </summary>
    public static readonly IReadOnlyList<string> CompleteGuide =
    [
        TenshouGuide,
        KataiGuide,
        StarGuide,
    ];

    public static readonly IReadOnlyList<string> Domain = [DomainReading];

    /// <summary>
    /// Concatenates CompleteGuide and Domain into four headings. Static initializers run in textual
    /// order, so this field must stay below both lists; if it were moved above them, the spreads
    /// would read null fields and throw.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
        [.. CompleteGuide, .. Domain];
}
