/*
 * Turns chart and solar-term data into rows for month calendars, single days, multi-day digests, a
 * yearly notebook, and a two-moment comparison. Calendar, day and notebook rows come from the
 * chart calculator evaluated at noon. Switch detection walks solar terms through the calendar and
 * keeps only term onsets where the monthly general's branch changes. The digest and the comparison
 * instead go through the reading composer, and the comparison diffs rendered strings. The only
 * shared state is the three injected services, so the public methods can be called in any order.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Rulesets;
using FortuneKit.Domain;

namespace RikujinPro.Application.Operations;

/// <summary>カレンダー・ダイジェスト・手帳・比較用の表データを組み立てる。</summary>
public sealed class RikujinProToolsBuilder
{
    /// <summary>
    /// Indexed by (int)DayOfWeek, where Sunday is 0, so the array must start with Sunday.
    /// </summary>
    private static readonly string[] Weekdays = ["日", "月", "火", "水", "木", "金", "土"];

    private readonly IRikujinChartCalculator _chartCalculator;
    private readonly IRikujinCalendar _calendar;
    private readonly RikujinReadingComposer _composer;

    public RikujinProToolsBuilder(
        IRikujinChartCalculator chartCalculator,
        IRikujinCalendar calendar,
        RikujinReadingComposer composer)
    {
        _chartCalculator = chartCalculator;
        _calendar = calendar;
        _composer = composer;
    }

    /// <summary>指定年月の 1 日ごとの表と、その月に発生する月将交節を返す（各日 12:00 基準）。</summary>
    public (IReadOnlyList<RikujinCalendarDayRow> Days, IReadOnlyList<RikujinGetsushoSwitchRow> Switches)
        BuildCalendar(RikujinProfile profile, int year, int month)
    {
        // The month is the half-open range [first day, first day of next month). For year 2024 and
        // month 12, AddMonths rolls over to 2025-01-01. Terms and switches are gathered once for
        // the whole month, and BuildRow filters them by date.
        var monthFrom = new DateTime(year, month, 1);
        var monthTo = monthFrom.AddMonths(1);
        var switches = FindGetsushoSwitches(monthFrom, monthTo, profile.Yuejiang);
        var terms = EnumerateTerms(monthFrom, monthTo);

        var rows = new List<RikujinCalendarDayRow>();
        for (var date = monthFrom; date < monthTo; date = date.AddDays(1))
        {
            rows.Add(BuildRow(profile, date, terms, switches));
        }

        return (rows, switches);
    }

    /// <summary>単日の課式表。</summary>
    public RikujinCalendarDayRow BuildDay(RikujinProfile profile, DateOnly day)
    {
        // Uses a one-day window [midnight, next midnight), so only that day's term onsets and
        // switches are found.
        var date = day.ToDateTime(TimeOnly.MinValue);
        var dayTo = date.AddDays(1);
        return BuildRow(profile, date, EnumerateTerms(date, dayTo), FindGetsushoSwitches(date, dayTo, profile.Yuejiang));
    }

    private RikujinCalendarDayRow BuildRow(
        RikujinProfile profile, DateTime date,
        List<(string TermName, DateTime Moment)> terms, IReadOnlyList<RikujinGetsushoSwitchRow> switches)
    {
        // The chart is taken at 12:00, but terms and switches are matched by calendar date, so an
        // event at 23:00 still shows on that day's row.
        var noon = date.AddHours(12);
        var chart = _chartCalculator.Calculate(noon, profile, Branch.Uma);
        // The two charts differ only in the branch argument, and the second one supplies nothing
        // but its KijinBranch column.
        var nightChart = _chartCalculator.Calculate(noon, profile, Branch.Ne);

        var notes = new List<string>();
        // Term onsets are listed before switch notes, and all are joined with an ideographic space
        // at the end. The result is an empty string when the day has neither.
        foreach (var t in terms.Where(t => t.Moment.Date == date.Date))
        {
            notes.Add($"{t.TermName} {t.Moment:HH:mm}交節");
        }
        foreach (var s in switches.Where(s => s.Moment.Date == date.Date))
        {
            notes.Add($"{s.Moment:HH:mm}に月将が{s.FromName}（{s.FromBranch}）から{s.ToName}（{s.ToBranch}）へ");
        }

        return new RikujinCalendarDayRow(
            DateOnly.FromDateTime(date),
            Weekdays[(int)date.DayOfWeek],
            chart.Pillars.Day.ToKanji(),
            chart.Getsusho.ToKanjiName(),
            chart.GetsushoBranch.ToKanji(),
            chart.KijinBranch.ToKanji(),
            nightChart.KijinBranch.ToKanji(),
            string.Concat(chart.KuBo.Select(b => b.ToKanji())),
            string.Join("　", notes));
    }

    /// <summary>指定起点から日数分の課式ダイジェスト。</summary>
    public IReadOnlyList<RikujinDigestRow> BuildDigest(
        RikujinProfile profile, DateOnly from, int days, string sentekiId = RikujinSentekiIds.General)
    {
        var result = new List<RikujinDigestRow>();
        // A days value of zero or less yields an empty list, and each day is composed at noon.
        for (var i = 0; i < days; i++)
        {
            var day = from.AddDays(i);
            var moment = day.ToDateTime(new TimeOnly(12, 0));
            var doc = _composer.Compose(new RikujinReadingRequest("課式ダイジェスト", null, moment, profile, sentekiId));
            // Falls back to the document's first section when none carries the requested id.
            var section = doc.Senteki.FirstOrDefault(s => s.SentekiId == sentekiId) ?? doc.Senteki.First();
            result.Add(new RikujinDigestRow(
                day, Weekdays[(int)day.DayOfWeek],
                doc.Overview.DayPillarKanji, doc.Overview.GetsushoName,
                doc.Overview.Katai.Name, doc.Overview.SomonMethodName,
                DenText(doc.Sanden[0]), DenText(doc.Sanden[1]), DenText(doc.Sanden[2]),
                section.Level, doc.Overview.IsFubi));
        }

        return result;
    }

    /// <summary>年間の月将対比と日干ごとの貴人を算出する。</summary>
    public RikujinTechoData BuildTecho(RikujinProfile profile, int year)
    {
        var from = new DateTime(year, 1, 1);
        var to = from.AddYears(1);

        // The displayed switches follow the profile's boundary, while the Chuki and Setsu lists
        // are always computed for the comparison table.
        var switchesDisplay = FindGetsushoSwitches(from, to, profile.Yuejiang);
        var switchesChuki = FindGetsushoSwitches(from, to, YuejiangBoundary.Chuki);
        var switchesSetsu = FindGetsushoSwitches(from, to, YuejiangBoundary.Setsu);

        var compare = new List<RikujinGetsushoCompareRow>();
        // Takes the union of destination branches under both rules, without duplicates, in 子-first
        // order. A branch reached under only one rule gets a null moment and an empty term name on
        // the other side, and FirstOrDefault keeps only the first time a branch is reached in the
        // year.
        foreach (var branch in switchesChuki.Concat(switchesSetsu).Select(s => s.ToBranch)
                     .Distinct().OrderBy(b => BranchOrder(b)))
        {
            var z = switchesChuki.FirstOrDefault(s => s.ToBranch == branch);
            var j = switchesSetsu.FirstOrDefault(s => s.ToBranch == branch);
            // Cannot be null, because every branch here came from at least one of the two lists.
            var name = (z ?? j)!.ToName;
            compare.Add(new RikujinGetsushoCompareRow(name, branch, z?.Moment, z?.TermName ?? "", j?.Moment, j?.TermName ?? ""));
        }

        var kijinByStem = new List<(Stem DayStem, RikujinKijinRef Ref)>();
        // Ten consecutive days from 1 January give ten consecutive day pillars, so each day stem
        // appears exactly once. The list is later sorted by stem.
        for (var i = 0; i < 10; i++)
        {
            var moment = from.AddDays(i).AddHours(12);
            var chart = _chartCalculator.Calculate(moment, profile, Branch.Uma);
            var nightChart = _chartCalculator.Calculate(moment, profile, Branch.Ne);
            var dayStem = chart.Pillars.Day.Stem;
            kijinByStem.Add((dayStem, new RikujinKijinRef(dayStem.ToKanji(), chart.KijinBranch.ToKanji(), nightChart.KijinBranch.ToKanji())));
        }

        // Any boundary other than Chuki gets the second label.
        var boundaryLabel = profile.Yuejiang == YuejiangBoundary.Chuki ? "中気基準" : "節基準（月建と六合）";

        var months = new List<RikujinTechoMonth>();
        for (var month = 1; month <= 12; month++)
        {
            var first = new DateTime(year, month, 1);
            var next = first.AddMonths(1);
            // Uses the same half-open month window, so a switch at exactly midnight on the 1st of
            // the next month belongs to that month.
            var monthSwitches = switchesDisplay.Where(s => s.Moment >= first && s.Moment < next).ToList();
            // The month's starting general is read at midnight of the 1st.
            var startGetsusho = _calendar.GetGetsusho(first, profile.Yuejiang);
            months.Add(new RikujinTechoMonth(
                month,
                startGetsusho.Getsusho.ToKanjiName() + "（" + startGetsusho.Branch.ToKanji() + "）",
                monthSwitches,
                BuildXunSegments(profile, first, next)));
        }

        return new RikujinTechoData(year, profile.DisplayName, boundaryLabel, switchesDisplay, compare, kijinByStem.OrderBy(k => k.DayStem).Select(k => k.Ref).ToList(), months);
    }

    /// <summary>指定月の旬分割（六十干支十首の始まりの日で区切る）を返す。</summary>
    private List<RikujinXunSegment> BuildXunSegments(RikujinProfile profile, DateTime first, DateTime end)
    {
        var result = new List<RikujinXunSegment>();
        // Null until the first day is seen, so the first day always opens a segment without
        // closing one.
        int? currentXun = null;
        DateOnly xunStart = default, lastDay = default;
        string startJunKanji = "", kuBo = "";

        for (var date = first; date < end; date = date.AddDays(1))
        {
            var moment = date.AddHours(12);
            var chart = _chartCalculator.Calculate(moment, profile, Branch.Uma);
            // Integer division groups sexagenary indices in tens. For example, index 23 gives 2,
            // and the segment is named from index 20.
            var dayXun = chart.Pillars.Day.SexagenaryIndex() / 10;
            // When the group changes, the segment so far is closed with the last day seen, and a
            // new one starts on this date.
            if (currentXun != dayXun)
            {
                if (currentXun is not null)
                {
                    result.Add(new RikujinXunSegment(xunStart, lastDay, startJunKanji, kuBo));
                }

                currentXun = dayXun;
                xunStart = DateOnly.FromDateTime(date);
                startJunKanji = GanZhiExtensions.GanZhiFromSexagenaryIndex(dayXun * 10).ToKanji() + "旬";
                // The void branches are taken from the chart of the segment's first day only.
                kuBo = string.Concat(chart.KuBo.Select(b => b.ToKanji()));
            }

            lastDay = DateOnly.FromDateTime(date);
        }

        // Closes the final open segment, while an empty date range returns no segments.
        if (currentXun is not null)
        {
            result.Add(new RikujinXunSegment(xunStart, lastDay, startJunKanji, kuBo));
        }

        return result;
    }

    /// <summary>過去の時点と現在の時点の課式を比較し、切り替わった箇所の読みを添える。</summary>
    public RikujinDiffData BuildDiff(
        RikujinProfile profile, string displayName, DateTime pastMoment, DateTime nowMoment,
        string sentekiId = RikujinSentekiIds.General, DateOnly? birthDate = null, Gender gender = Gender.Unknown)
    {
        // Both documents use the same profile, id, birth date and gender, so only the moment
        // differs between them.
        var docPast = _composer.Compose(new RikujinReadingRequest(displayName, null, pastMoment, profile, sentekiId, BirthDate: birthDate, Gender: gender));
        var docNow = _composer.Compose(new RikujinReadingRequest(displayName, null, nowMoment, profile, sentekiId, BirthDate: birthDate, Gender: gender));

        var changes = new List<RikujinDiffItem>();
        var unchanged = new List<string>();

        // Compares ordinally and files the label under unchanged or records a change. Both lists
        // are captured by this local function.
        void Add(string category, string label, string before, string after)
        {
            if (string.Equals(before, after, StringComparison.Ordinal))
            {
                unchanged.Add(label);
                return;
            }

            changes.Add(new RikujinDiffItem(category, label, before, after));
        }

        // Null names become empty strings, so two missing names count as unchanged.
        Add("課体", "課体", docPast.Overview.Katai.Name ?? "", docNow.Overview.Katai.Name ?? "");
        Add("課体", "宗門（三伝の導き方）", docPast.Overview.SomonMethodName, docNow.Overview.SomonMethodName);
        Add("課体", "四課の不備", docPast.Overview.IsFubi ? "不備（三課化）" : "なし", docNow.Overview.IsFubi ? "不備（三課化）" : "なし");
        for (var i = 0; i < 3; i++)
        {
            Add("三伝", docPast.Sanden[i].PositionLabel, DenText(docPast.Sanden[i]), DenText(docNow.Sanden[i]));
        }

        Add("用神", PurposeLabelOf(sentekiId) + "の用神", YojinText(docPast, sentekiId, gender), YojinText(docNow, sentekiId, gender));

        // 現在に切り替わった課体・三伝があれば、その意味を添える
        var readings = new List<RikujinDiffReading>();
        // Matches by label, so only the first 課体 item counts here, not the 宗門 or 不備 items that
        // share its category.
        if (changes.Any(c => c.Label == "課体"))
        {
            readings.Add(new RikujinDiffReading($"課体が{docNow.Overview.Katai.Name}に切り替わりました", docNow.Overview.Katai.Meaning));
        }
        for (var i = 0; i < 3; i++)
        {
            if (changes.Any(c => c.Label == docNow.Sanden[i].PositionLabel))
            {
                readings.Add(new RikujinDiffReading($"{docNow.Sanden[i].PositionLabel}が{DenText(docNow.Sanden[i])}に切り替わりました", docNow.Sanden[i].BranchReadingText + docNow.Sanden[i].RokushinReadingText));
            }
        }
        // Adds a reading only when the current document has a section with exactly this id, with
        // no fallback.
        if (changes.Any(c => c.Category == "用神"))
        {
            var section = docNow.Senteki.FirstOrDefault(s => s.SentekiId == sentekiId);
            if (section is not null)
            {
                readings.Add(new RikujinDiffReading($"{PurposeLabelOf(sentekiId)}の用神の見方（現在）", section.LeadText));
            }
        }

        return new RikujinDiffData(
            pastMoment, nowMoment,
            docPast.Overview.GetsushoName + "（" + docPast.Overview.GetsushoBranchKanji + "）",
            docNow.Overview.GetsushoName + "（" + docNow.Overview.GetsushoBranchKanji + "）",
            docPast.Overview.Katai.Name, docNow.Overview.Katai.Name,
            changes, unchanged, readings);
    }

    /// <summary>指定期間に発生する月将交節を時刻つきで検出する。</summary>
    public IReadOnlyList<RikujinGetsushoSwitchRow> FindGetsushoSwitches(DateTime from, DateTime to, YuejiangBoundary boundary)
    {
        var result = new List<RikujinGetsushoSwitchRow>();
        // from が属する気を起点に、交節が to を超えるまで順に巡る。
        var term = _calendar.GetSolarTerm(from);
        // An onset exactly equal to to is excluded.
        while (term.NextOnsetJst < to)
        {
            var onset = term.NextOnsetJst;
            // Compares the general one second before the onset with the general at the onset. Only
            // onsets where the branch differs become rows, so under either rule many terms produce
            // none.
            var before = _calendar.GetGetsusho(onset.AddSeconds(-1), boundary);
            var after = _calendar.GetGetsusho(onset, boundary);
            if (before.Branch != after.Branch)
            {
                result.Add(new RikujinGetsushoSwitchRow(
                    onset, term.NextTermName,
                    before.Getsusho.ToKanjiName(), before.Branch.ToKanji(),
                    after.Getsusho.ToKanjiName(), after.Branch.ToKanji()));
            }

            // Advances by querying at the onset itself, and the guard stops the loop if the next
            // onset does not move forward.
            var next = _calendar.GetSolarTerm(onset);
            if (next.NextOnsetJst <= onset)
            {
                break; // 範囲外に達して停止した場合は無限ループを避ける。
            }

            term = next;
        }

        return result;
    }

    /// <summary>指定した時点から次に切り替わる月将交節を 1 件返す（結果票の「変わるまで」用）。</summary>
    public RikujinGetsushoSwitchRow? FindNextGetsushoSwitch(DateTime moment, YuejiangBoundary boundary)
    {
        // 75 日先までの範囲で次の交節を探す。
        return FindGetsushoSwitches(moment.AddSeconds(1), moment.AddDays(75), boundary).FirstOrDefault();
    }

    /// <summary>
    /// Walks terms the same way as FindGetsushoSwitches but keeps every onset, without checking the
    /// general.
    /// </summary>
    private List<(string TermName, DateTime Moment)> EnumerateTerms(DateTime from, DateTime to)
    {
        var result = new List<(string, DateTime)>();
        // from が属する気を起点に、交節が to を超えるまで順に巡る。
        var term = _calendar.GetSolarTerm(from);
        while (term.NextOnsetJst < to)
        {
            var moment = term.NextOnsetJst;
            result.Add((term.NextTermName, moment));
            var next = _calendar.GetSolarTerm(moment);
            if (next.NextOnsetJst <= moment)
            {
                break; // 範囲外に達して停止した場合は無限ループを避ける。
            }

            term = next;
        }

        return result;
    }

    /// <summary>
    /// This text is both shown in digests and compared in BuildDiff, so any change to its format
    /// changes what counts as a change.
    /// </summary>
    private static string DenText(RikujinDenRow row) => $"{row.BranchKanji}（{row.TenshouName}・{row.RokushinLabel}{(row.IsKuBo ? "・旬空" : "")}）";

    /// <summary>
    /// Returns -1 for kanji not in the list, which sorts them first.
    /// </summary>
    private static int BranchOrder(string branchKanji) => Array.IndexOf(["子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥"], branchKanji);

    private static string PurposeLabelOf(string sentekiId) => RikujinSentekiIds.Label(sentekiId);

    /// <summary>指定読みで用いる用神（性別で男命／女命を使い分け、三伝から拾う）を読み下します。</summary>
    private static string YojinText(
        RikujinReadingDocument doc, string sentekiId, Gender gender)
    {
        // An empty result gives a fixed message, and so does a list none of whose branches sit in
        // the three transmissions.
        var yojin = RikujinDeepReadingSelector.YojinBranches(doc.Chart, sentekiId, gender);
        if (yojin.Count == 0)
        {
            return "三伝に現れていません";
        }

        var parts = new List<string>();
        foreach (var den in doc.Sanden)
        {
            // Maps each displayed row to its chart entry by Order to get the branch value to test.
            var branch = doc.Chart.SanDen.First(r => r.Order == den.Order).Branch;
            if (yojin.Contains(branch))
            {
                parts.Add($"{den.PositionLabel}の{den.BranchKanji}（{den.TenshouName}）");
            }
        }

        return parts.Count == 0 ? "三伝に現れていません" : string.Join("・", parts);
    }
}
