/*
 * Builds the sixty stem-branch table as six 旬 of ten days each, starting at 甲子, with the two
 * branches each 旬 leaves out (its 空亡).
 */
using RikujinPro.Core.Domain;

namespace RikujinPro.Presentation.Models;

/// <summary>六十干支・旬空の早見表を組み立てる。</summary>
public static class SexagenaryXunBuilder
{
    private static readonly string[] StemKanji = ["甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸"];

    /// <summary>甲子旬から甲寅旬までの6行。</summary>
    public static IReadOnlyList<SexagenaryXunRow> Build()
    {
        var rows = new List<SexagenaryXunRow>(6);
        for (var start = 0; start < 60; start += 10)
        {
            var days = Enumerable.Range(start, 10).Select(GanZhiExtensions.GanZhiFromSexagenaryIndex).ToList();
            // The two branches after the tenth day (the 11th and 12th positions) get no stem.
            var voids = Enumerable.Range(start + 10, 2)
                .Select(i => ChartLabels.ToKanji(GanZhiExtensions.GanZhiFromSexagenaryIndex(i).Branch));
            rows.Add(new SexagenaryXunRow(
                $"{StemKanji[(int)days[0].Stem]}{ChartLabels.ToKanji(days[0].Branch)}旬",
                days.Select(g => StemKanji[(int)g.Stem] + ChartLabels.ToKanji(g.Branch)).ToList(),
                string.Concat(voids)));
        }
        return rows;
    }
}
