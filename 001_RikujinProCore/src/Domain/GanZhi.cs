/*
 * Stores stem-branch pairs and four pillars as value records, and maps a pair to and from its
 * position in the sixty-step cycle, where position i pairs stem value i mod 10 with branch value i
 * mod 12.
 */
using System;

namespace RikujinPro.Core.Domain;

/// <summary>
/// <para xml:lang="ja">干支（天干と地支の組）。</para>
/// <para xml:lang="en">Stem-branch pair (天干 ＋ 地支).</para>
/// </summary>
public readonly record struct GanZhi(Stem Stem, Branch Branch);

/// <summary>
/// <para xml:lang="ja">四柱推命の四柱（年柱・月柱・日柱・時柱）。</para>
/// <para xml:lang="en">Four Pillars (year, month, day, and hour pillars).</para>
/// </summary>
public readonly record struct FourPillars(GanZhi Year, GanZhi Month, GanZhi Day, GanZhi Hour);

/// <summary>
/// <para xml:lang="ja">六十干支の通し番号の演算を提供する。</para>
/// <para xml:lang="en">Sexagenary index arithmetic.</para>
/// </summary>
public static class GanZhiExtensions
{
    /// <summary>
    /// <para xml:lang="ja">甲子を0とする六十干支の通し番号（0〜59）を返す。</para>
    /// <para xml:lang="en">Index in the sexagenary cycle, 甲子 being 0 (0-59).</para>
    /// </summary>
    public static int SexagenaryIndex(this GanZhi ganZhi)
    {
        var s = (int)ganZhi.Stem;
        var b = (int)ganZhi.Branch;
        // Linear search over the 60 positions. A stem and branch whose integer values differ in
        // parity never match, because i mod 10 and i mod 12 always share i's parity, so such pairs
        // reach the throw. Example: stem 2 with branch 4 gives 52.
        for (var i = 0; i < 60; i++)
        {
            if (i % 10 == s && i % 12 == b)
            {
                return i;
            }
        }
        throw new System.InvalidOperationException(
            $"Invalid GanZhi combination: {ganZhi.Stem}/{ganZhi.Branch}");
    }

    /// <summary>
    /// <para xml:lang="ja">通し番号に対応する干支を返す。</para>
    /// <para xml:lang="en">The stem-branch pair at a sexagenary index.</para>
    /// </summary>
    public static GanZhi GanZhiFromSexagenaryIndex(int index)
    {
        // Wraps any int, negatives included, into 0-59, so the result round-trips with
        // SexagenaryIndex. Example: -1 becomes 59, giving stem 9 and branch 11, and 60 becomes 0.
        var normalized = ((index % 60) + 60) % 60;
        return new GanZhi((Stem)(normalized % 10), (Branch)(normalized % 12));
    }
}
