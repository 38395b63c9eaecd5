/*
 * Reduces one reading document to eight short text lines for the cockpit panel. Build reads the
 * overview, chart, sanden rows, shinsatsu hits and nenmei from the document. It asks the injected
 * tools builder for the next getsusho switch, using the chart moment and the profile's Yuejiang.
 * Missing data becomes a fixed sentence rather than an empty line.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Rulesets;

namespace RikujinPro.Application.Operations;

/// <summary>図盤コックピット用の主要結果スナップショット。
/// <see cref="RikujinCockpitSnapshotBuilder"/> が <see cref="RikujinReadingDocument"/> から片側ごとに構築する。</summary>
public sealed record RikujinCockpitSnapshot(
    string SummaryLine,
    string PillarsLine,
    string GetsushoLine,
    string KataiLine,
    string SandenLine,
    string ShinsatsuLine,
    string NenmeiLine,
    string NextSwitchLine);

/// <summary>1 片（点灯側・対向側）ぶんのコックピットスナップショットを組み立てる。</summary>
public sealed class RikujinCockpitSnapshotBuilder
{
    private readonly RikujinProToolsBuilder _tools;

    public RikujinCockpitSnapshotBuilder(RikujinProToolsBuilder tools) => _tools = tools;

    /// <summary><paramref name="doc"/> を要約する。次の月将切替は
    /// <see cref="RikujinProToolsBuilder.FindNextGetsushoSwitch"/> で課式の時刻から探す。</summary>
    public RikujinCockpitSnapshot Build(RikujinReadingDocument doc, RikujinProfile profile)
    {
        var ov = doc.Overview;
        var chart = doc.Chart;

        // Rows are joined with arrows in document order, and a row with IsKuBo set gets an extra
        // marker inside its parentheses. If there are no rows, the line is an empty string.
        var sandenLine = string.Join(" → ", doc.Sanden.Select(r =>
            $"{r.PositionLabel} {r.BranchKanji}（{r.TenshouName}・{r.RokushinLabel}{(r.IsKuBo ? "・旬空" : "")}）"));

        // Zero hits produce a fixed sentence. Otherwise each hit shows its name with its branch
        // converted to kanji, joined by a separator.
        var shinsatsuLine = doc.Shinsatsu.Hits.Count == 0
            ? "成立した神殺はありません。"
            : string.Join("・", doc.Shinsatsu.Hits.Select(h => h.Name + "（" + RikujinTextKeys.ToKanji(h.Branch) + "）"));

        // A null Nenmei produces a fixed notice instead of the branch and age values.
        string nenmeiLine = doc.Nenmei is not null
            ? $"年命 {doc.Nenmei.NenmeiBranchKanji}・行年 {doc.Nenmei.KounenBranchKanji}（虚歳{doc.Nenmei.Age}）"
            : "生年月日が未入力のため、年命・行年は算出していません。";

        string nextSwitchLine;
        // Only ArgumentOutOfRangeException is turned into a message here; any other exception from
        // the lookup escapes Build.
        try
        {
            var sw = _tools.FindNextGetsushoSwitch(chart.Moment, profile.Yuejiang);
            // A null result means no switch was found and gets its own sentence, separate from the
            // out-of-range case.
            nextSwitchLine = sw is null
                ? "次の月将切替は、暦の範囲内では見つかりませんでした。"
                : $"次の月将切替: {sw.Moment:yyyy年M月d日 HH:mm}（{sw.TermName}）に{sw.FromName}から{sw.ToName}へ";
        }
        catch (ArgumentOutOfRangeException)
        {
            nextSwitchLine = "次の月将切替は、暦の範囲外のため算出していません。";
        }

        // The katai line gains its extra marker only when IsFubi is true. Every other line is
        // formatted from the overview without any condition.
        return new RikujinCockpitSnapshot(
            SummaryLine: $"{doc.Subject.DisplayName} 様　{chart.Moment:yyyy年M月d日 HH:mm}の課式",
            PillarsLine: $"{ov.YearPillarKanji}年 {ov.MonthPillarKanji}月 {ov.DayPillarKanji}日 {ov.HourPillarKanji}時",
            GetsushoLine: $"月将 {ov.GetsushoName}（{ov.GetsushoBranchKanji}）・占時 {ov.SenJiKanji}・{ov.DayNightLabel}（{ov.JunpuGyakuFuLabel}）",
            KataiLine: $"課体 {ov.Katai.Name}（{ov.SomonMethodName}）" + (ov.IsFubi ? "・四課は不備" : ""),
            SandenLine: sandenLine,
            ShinsatsuLine: shinsatsuLine,
            NenmeiLine: nenmeiLine,
            NextSwitchLine: nextSwitchLine);
    }
}
