/*
 * Turns a profile and a date into one of three social-media card payloads. The template decides
 * which of the three slots of SnsCardContent is filled, and the other two stay null. The
 * lesson-type and transmission cards both read a full reading composed at noon of the date, while
 * the noble-branch card reads calendar rows from the tools builder.
 */
using RikujinPro.Application.Readings;
using RikujinPro.Rulesets;

namespace RikujinPro.Application.Operations;

/// <summary>SNS用カードのコンテンツ（占断データ）を生成するビルダー。</summary>
public sealed class RikujinSnsContentBuilder
{
    private readonly RikujinReadingComposer _composer;
    private readonly RikujinProToolsBuilder _tools;

    public RikujinSnsContentBuilder(RikujinReadingComposer composer, RikujinProToolsBuilder tools)
    {
        _composer = composer;
        _tools = tools;
    }

    public SnsCardContent Build(
        SnsCardTemplateKind template,
        RikujinProfile profile,
        DateOnly date,
        bool week)
    {
        // Any template other than TodaySanden or TodayKijin falls through to the lesson-type card,
        // so a new enum value gets that card unless a case is added here.
        return template switch
        {
            SnsCardTemplateKind.TodaySanden
                => new SnsCardContent(null, BuildSanden(profile, date), null),
            SnsCardTemplateKind.TodayKijin
                => new SnsCardContent(null, null, BuildKijin(profile, date, week)),
            _ => new SnsCardContent(BuildKatai(profile, date), null, null)
        };
    }

    /// <summary>
    /// Fixing the moment at 12:00 makes the lesson-type and transmission cards of one date read the
    /// same chart, whatever time the caller has in mind.
    /// </summary>
    private RikujinReadingDocument Noon(RikujinProfile profile, DateOnly date)
        => _composer.Compose(new RikujinReadingRequest(
            DisplayName: "SNS素材",
            CustomerId: null,
            MomentJst: date.ToDateTime(new TimeOnly(12, 0)),
            Profile: profile));

    public SnsKataiCard BuildKatai(RikujinProfile profile, DateOnly date)
    {
        var ov = Noon(profile, date).Overview;
        return new SnsKataiCard(
            date,
            ov.DayPillarKanji,
            $"月将 {ov.GetsushoName}（{ov.GetsushoBranchKanji}）",
            ov.Katai.Name,
            ov.Katai.Method,
            ov.SomonMethodName,
            ov.Katai.Meaning,
            ov.IsFubi);
    }

    public SnsSandenCard BuildSanden(RikujinProfile profile, DateOnly date)
    {
        var doc = Noon(profile, date);
        // Rows keep the order of doc.Sanden, and each field is copied across unchanged, including
        // IsKuBo.
        var rows = doc.Sanden.Select(d => new SnsSandenRow(
            d.PositionLabel,
            d.BranchKanji,
            d.TenshouName,
            d.RokushinLabel,
            d.BranchReadingText,
            d.IsKuBo)).ToList();
        return new SnsSandenCard(date, doc.Overview.DayPillarKanji, doc.Overview.Katai.Name, rows);
    }

    public SnsKijinCard BuildKijin(RikujinProfile profile, DateOnly date, bool week)
    {
        var today = ToDay(_tools.BuildDay(profile, date));
        // With week true the list holds seven days starting at the date itself, so date 1st gives
        // 1st to 7th and today's row is built twice. With week false the list is empty, not null.
        var days = week
            ? Enumerable.Range(0, 7)
                .Select(i => ToDay(_tools.BuildDay(profile, date.AddDays(i))))
                .ToList()
            : new List<SnsKijinDay>();
        // Every method other than KijinMethod.Kyuho gets the second label.
        var method = profile.Kijin == KijinMethod.Kyuho ? "貴人は旧法（甲戊庚牛羊）" : "貴人は新法（甲羊戊庚牛）";
        return new SnsKijinCard(
            today,
            days,
            $"{method}。昼貴人は占時が卯〜申、夜貴人は酉〜寅のときに貴人が乗る支です。");
    }

    private static SnsKijinDay ToDay(RikujinCalendarDayRow r) => new(
        r.Date,
        r.Weekday,
        r.DayPillar,
        r.GetsushoName + "（" + r.GetsushoBranch + "）",
        r.DayKijinBranch,
        r.NightKijinBranch,
        r.Note);
}
