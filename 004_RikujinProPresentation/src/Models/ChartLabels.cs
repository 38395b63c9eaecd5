/*
 * Kanji for the core enums as the screens and diagrams print them: branches (子…亥), heavenly
 * generals (貴人…天后) and kanji numerals for lesson and step numbers, plus the reverse lookup for
 * a branch label. Array position equals the enum's integer value.
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Presentation.Models;

/// <summary>課式の表示用漢字。</summary>
public static class ChartLabels
{
    private static readonly string[] BranchKanji =
        ["子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"];

    private static readonly string[] TenshouKanji =
        ["貴人", "螣蛇", "朱雀", "六合", "勾陳", "青龍", "天空", "白虎", "太常", "玄武", "太陰", "天后"];

    private static readonly string[] Digits = ["", "一", "二", "三", "四", "五", "六", "七", "八", "九"];

    /// <summary>地支の漢字。</summary>
    public static string ToKanji(Branch branch) => BranchKanji[(int)branch];

    /// <summary>十二天将の漢字名。</summary>
    public static string ToKanji(Tenshou tenshou) => TenshouKanji[(int)tenshou];

    /// <summary>漢数字（1〜99。例: 1→一、12→十二、20→二十）。</summary>
    public static string KanjiOrdinal(int number)
    {
        if (number < 1 || number > 99)
        {
            return number.ToString();
        }
        var tens = number / 10;
        var ones = number % 10;
        var tensText = tens == 0 ? "" : (tens == 1 ? "" : Digits[tens]) + "十";
        return tensText + Digits[ones];
    }

    /// <summary>地支の漢字（子…亥）から地支へ。ほかの文字列は FormatException。</summary>
    public static Branch ParseBranch(string label)
    {
        var index = Array.IndexOf(BranchKanji, label?.Trim());
        return index >= 0 ? (Branch)index : throw new FormatException($"地支として読めません: '{label}'");
    }
}
