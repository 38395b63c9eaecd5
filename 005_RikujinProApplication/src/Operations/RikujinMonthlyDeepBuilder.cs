/*
 * Builds a year of readings, one per calendar month. It asks the tools builder once for every
 * monthly-sign switch in the year. For each month it takes the first switch that falls inside that
 * month, or noon on the 1st if there is none, and composes a full reading at that moment. Each
 * composed document is then flattened into a display-ready MonthlyDeepMonth. The twelve results
 * come back in order from January to December.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Rulesets;
using FortuneKit.Domain;

namespace RikujinPro.Application.Operations;

/// <summary>
/// 年運深掘り：年内12か月分の鑑定を一括生成する。
/// 各月は、その月の中で月将が切り替わる瞬間（節入り）に立つ課で読む。
/// 月内に切り替わりが無い月は、月初の正午に立つ課で読む。
/// </summary>
public sealed class RikujinMonthlyDeepBuilder
{
    private readonly RikujinReadingComposer _composer;
    private readonly RikujinProToolsBuilder _tools;

    public RikujinMonthlyDeepBuilder(RikujinReadingComposer composer, RikujinProToolsBuilder tools)
    {
        _composer = composer;
        _tools = tools;
    }

    public IReadOnlyList<MonthlyDeepMonth> Build(
        RikujinProfile profile,
        int year,
        string displayName,
        string sentekiId = RikujinSentekiIds.General,
        DateOnly? birthDate = null,
        Gender gender = default)
    {
        var yearStart = new DateTime(year, 1, 1);
        // The year end is exclusive, so the switch search covers exactly January 1 up to, but not
        // including, the next January 1.
        var yearEnd = yearStart.AddYears(1);
        // 年初から年末までの月将の切り替わりを一度に引く
        var allSwitches = _tools.FindGetsushoSwitches(yearStart, yearEnd, profile.Yuejiang);

        var months = new List<MonthlyDeepMonth>(12);
        for (var m = 1; m <= 12; m++)
        {
            var first = new DateTime(year, m, 1);
            var end = first.AddMonths(1);
            // The range is half-open, so a switch at exactly midnight on the 1st belongs to this
            // month and not the month before. If several switches fall inside the month, the first
            // one in the list wins.
            var sw = allSwitches.FirstOrDefault(s => s.Moment >= first && s.Moment < end);
            // For example, if no switch falls in April 2025, the chart is cast at 2025-04-01 12:00
            // and the term is labelled "月初".
            var moment = sw?.Moment ?? first.AddHours(12); // 月内に切り替わりが無い月は、月初の正午に立つ課で見る
            var term = sw?.TermName ?? "月初";

            var doc = _composer.Compose(new RikujinReadingRequest(
                displayName, null, moment, profile, sentekiId, null, birthDate, gender));

            months.Add(ToMonth(m, moment, term, doc, sentekiId));
        }
        return months;
    }

    private static MonthlyDeepMonth ToMonth(int month, DateTime moment, string term, RikujinReadingDocument doc, string sentekiId)
    {
        var o = doc.Overview;
        // Falls back to the first senteki entry when the requested id is absent. First() throws if
        // the document has no senteki at all.
        var sen = doc.Senteki.FirstOrDefault(s => s.SentekiId == sentekiId) ?? doc.Senteki.First();

        var sanden = doc.Sanden.Select(d => new MonthlyDeepDen(
            d.PositionLabel, d.BranchKanji, d.TenshouName, d.RokushinLabel, d.IsKuBo,
            d.BranchReadingText, d.RokushinReadingText)).ToList();

        var senteki = doc.Senteki.Select(s => new MonthlyDeepSenteki(s.SentekiLabel, s.Level)).ToList();

        // An empty hit list gives a fixed sentence rather than an empty string. Otherwise each hit
        // prints as its name with the branch kanji in full-width parentheses, joined by "・".
        var shinsatsu = doc.Shinsatsu.Hits.Count == 0
            ? "成立した神殺はありません。"
            : string.Join("・", doc.Shinsatsu.Hits.Select(h => $"{h.Name}（{RikujinTextKeys.ToKanji(h.Branch)}）"));

        var nenmei = doc.Nenmei;

        return new MonthlyDeepMonth(
            month,
            moment,
            term,
            $"月将 {o.GetsushoName}（{o.GetsushoBranchKanji}）",
            $"{o.YearPillarKanji}年 {o.MonthPillarKanji}月 {o.DayPillarKanji}日 {o.HourPillarKanji}時",
            $"占時 {o.SenJiKanji}・{o.DayNightLabel}は{o.KijinBranchKanji}（{o.JunpuGyakuFuLabel}）",
            o.KuBoKanji.Count == 0 ? "旬空 なし" : "旬空 " + string.Concat(o.KuBoKanji),
            o.Katai.Name,
            o.Katai.Method,
            o.Katai.Meaning,
            o.SomonMethodName,
            o.IsFubi,
            sanden,
            senteki,
            sen.Level,
            sen.LeadText,
            sen.ConclusionText,
            shinsatsu,
            nenmei is null ? null : $"年命 {nenmei.NenmeiBranchKanji}・行年 {nenmei.KounenBranchKanji}（虚歳{nenmei.Age}）");
    }
}
