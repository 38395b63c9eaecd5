/*
 * Holds fixed, ordered key lists as static read-only fields set once at type initialization;
 * nothing changes them, so no setup or call order is needed. Keys such as "general", "hassen" and
 * "kubou" occur in more than one list, so a key identifies an entry only together with its list.
 */
namespace RikujinPro.Text.Library;

public static class PremiumLibraryIds
{
    /// <summary>
    /// Twelve keys; every KichiTenshou key also appears here.
    /// </summary>
    public static readonly IReadOnlyList<string> Tenshou = ["kijin", "tousha", "suzaku", "rikugou", "kouchin", "seiryuu", "tenku", "byakko", "taijou", "genbu", "taiin", "tenkou"];
    public static readonly IReadOnlyList<string> Rokushin = ["kyodai", "fubo", "shison", "saizai", "kanki"];
    public static readonly IReadOnlyList<string> Katai = ["genshu", "juushin", "chiitsu", "hiyou", "shougai", "koushi", "dansha", "bousei", "bessaku", "hassen", "fukugin", "hangin"];
    public static readonly IReadOnlyList<string> Senteki = ["general", "wealth", "illness", "lost", "waiting", "marriage", "travel"];
    public static readonly IReadOnlyList<string> Branch = ["ne", "ushi", "tora", "u", "tatsu", "mi", "uma", "hitsuji", "saru", "tori", "inu", "i"];
    /// <summary>
    /// Three entries, so valid indexes run 0 to 2.
    /// </summary>
    public static readonly IReadOnlyList<string> Position = ["shoden", "chuden", "matsuden"];
    public static readonly IReadOnlyList<string> Shinsatsu = ["kubou", "ekiba", "touka", "kagai", "gousatsu", "tentoku", "gettoku", "tenba"];
    public static readonly IReadOnlyList<string> ShinsatsuContext = ["ka", "den", "yojin"];
    public static readonly IReadOnlyList<string> Domain = ["general", "love", "work", "money", "health"];
    /// <summary>
    /// Shares "hassen" and "fukugin" with Katai, while other keys are spelled differently, such as
    /// "hiyo" against "hiyou".
    /// </summary>
    public static readonly IReadOnlyList<string> Somon = ["zokkoku", "hiyo", "shogai", "yokoku", "bosei", "besseki", "hassen", "fukugin", "hengin"];
    /// <summary>
    /// Thirty keys; some contain hyphens.
    /// </summary>
    public static readonly IReadOnlyList<string> Guide = ["getsusho", "senji", "tenchipan", "chiban-tenban", "kigu-junton", "shika-overview", "shika-nichikan", "shika-nichishi", "jougekoku", "hatsuyou", "sanden-flow", "tenshou-haichi", "junpu-gyakufu", "rokushin", "kubou", "yojin", "senteki", "kisho-kyosho", "katai", "fukugin-guide", "hengin-guide", "shinsatsu", "nenmei", "kounen", "kantei-kosei", "order", "reread", "question", "plural", "tsutaekata"];
    /// <summary>
    /// Keeps the same relative order as in Tenshou, for example "rikugou" before "seiryuu".
    /// </summary>
    public static readonly IReadOnlyList<string> KichiTenshou = ["kijin", "rikugou", "seiryuu", "taijou", "taiin", "tenkou"];
}
