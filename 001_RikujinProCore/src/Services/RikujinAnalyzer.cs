/*
 * Builds a RikujinAnalysis from a finished chart. It copies the chart's katai id and adds pattern
 * ids read from the chart's tenshou-by-earth map. Only when a birth date is given does it ask the
 * calendar for the birth and current effective years and place the 行年 branch from their
 * difference.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

/// <summary>
/// Analysis core over a computed chart: collects the katai id and the kakukyoku markers, and adds
/// 年命 (see <see cref="ComputeNenmei"/>) when a birth date is supplied.
/// </summary>
public sealed class RikujinAnalyzer : IRikujinAnalyzer
{
    private readonly IRikujinCalendar _calendar;

    public RikujinAnalyzer(IRikujinCalendar calendar)
    {
        _calendar = calendar;
    }

    /// <summary>
    /// Analyzes the chart: takes the chart's katai id, marks <c>kitoutenmon</c> when 貴人 sits on 亥,
    /// and computes 年命 from <paramref name="birthDate"/> and <paramref name="isMale"/> when a birth date is given.
    /// </summary>
    public RikujinAnalysis Analyze(RikujinChart chart, RikujinProfile profile, DateOnly? birthDate = null, bool isMale = true)
    {
        // The chart's own katai id is always the only entry in this list.
        var kataiIds = new List<string> { chart.Katai.Value };
        var kakukyokuIds = new List<string>();

        // 貴人 on 亥 (天門).
        if (chart.TenshouByEarth.TryGetValue(Branch.I, out var iTenshou) && iTenshou == Tenshou.Kijin)
        {
            kakukyokuIds.Add("kitoutenmon");
        }

        NenmeiInfo? nenmei = null;
        // Without a birth date the result carries no 年命, and isMale goes unused.
        if (birthDate is { } bd)
        {
            nenmei = ComputeNenmei(chart.Moment, bd, isMale, profile.DayBoundary);
        }

        return new RikujinAnalysis
        {
            Chart = chart,
            KataiIds = kataiIds,
            KakukyokuIds = kakukyokuIds,
            Nenmei = nenmei,
        };
    }

    /// <summary>
    /// Computes 年命 from the birth date and the reference moment. The birth-year branch comes from the
    /// year pillar at the birth date's noon; the 1-based year index counts effective years from birth to
    /// the moment. The 行年 branch moves forward from 寅 for male and backward from 申 for female.
    /// </summary>
    private NenmeiInfo ComputeNenmei(DateTime momentJst, DateOnly birthDate, bool isMale, DayBoundaryMode dayBoundary)
    {
        // The birth time is not known here, so the birth date is judged at noon. Noon lies clear
        // of the 23:00 day-boundary switch, and a birth on the 立春 date counts in the new year only
        // if that onset falls by noon.
        var standardMoment = birthDate.ToDateTime(new TimeOnly(12, 0), DateTimeKind.Unspecified);
        var nenmeiBranch = _calendar.GetFourPillars(standardMoment, dayBoundary).Year.Branch;
        var birthYr = _calendar.GetEffectiveYear(standardMoment);
        var momentYr = _calendar.GetEffectiveYear(momentJst);
        // Example: effective birth year 1990 and moment year 2024 give index 35 and offset 34. A
        // moment in an effective year before the birth year gives an index of zero or less and a
        // negative offset.
        var age = momentYr - birthYr + 1;   // 1-based: the birth year is index 1
        var offset = age - 1;
        var kounenBranch = isMale
            ? BranchRelations.BranchAt(BranchRelations.Idx(Branch.Tora) + offset)   // forward from 寅 for 男
            : BranchRelations.BranchAt(BranchRelations.Idx(Branch.Saru) - offset);  // backward from 申 for 女
        return new NenmeiInfo(nenmeiBranch, kounenBranch, age);
    }
}
