/*
 * Converts stems and branches between their enum values and kanji, so the kanji in the CSV masters
 * can be read into enums and shown again as kanji.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;

/// <summary>
/// Japanese kanji conversion for the internal <see cref="Stem"/> / <see cref="Branch"/> enums.
/// The CSV masters store kanji, so lookups go (enum → kanji) and reversals go (kanji → enum).
/// </summary>
internal static class KanjiText
{
    /// <summary>
    /// Array position equals the enum's integer value; both ToKanji methods and both parsers depend
    /// on this alignment. For example, index 2 is 丙.
    /// </summary>
    private static readonly string[] StemKanji =
        ["甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸"];

    private static readonly string[] BranchKanji =
        ["子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"];

    public static string ToKanji(this Stem stem) => StemKanji[(int)stem];

    public static string ToKanji(this Branch branch) => BranchKanji[(int)branch];

    /// <summary>Parses a kanji stem (甲..癸) into the internal <see cref="Stem"/> enum.</summary>
    public static Stem ParseStem(string kanji)
    {
        // Uses an exact match with no trimming, so callers trim fields first. A miss returns -1,
        // which throws.
        var index = Array.IndexOf(StemKanji, kanji);
        return index >= 0 ? (Stem)index : throw new FormatException($"Unknown stem kanji: '{kanji}'");
    }

    /// <summary>Parses a kanji branch (子..亥) into the internal <see cref="Branch"/> enum.</summary>
    public static Branch ParseBranch(string kanji)
    {
        var index = Array.IndexOf(BranchKanji, kanji);
        return index >= 0 ? (Branch)index : throw new FormatException($"Unknown branch kanji: '{kanji}'");
    }
}
