/*
 * Computes the four pillars, the current solar term and the monthly general for a JST moment. The
 * solar-term master sets the month and year switch points, and arithmetic gives the day and hour.
 * The constructor splits the master into onset-sorted 中気 and 節 lists, and each lookup scans for
 * the latest onset at or before the moment, throwing outside the master's range. The day boundary
 * mode only changes which date the day and hour pillars use.
 */
namespace RikujinPro.Core.Services;

using RikujinPro.Core.Domain;
using RikujinPro.Rulesets;

/// <summary>
/// Calendar kernel.
///
/// Four-pillar rules:
/// - Day pillars come from the Julian day number on a 60-day cycle.
/// - From 23:00 the <c>DayBoundaryMode</c> decides which date the day and hour pillars use.
/// - Hour pillars are two-hour branches, with 子 starting at 23:00.
/// - Month pillars are selected by 節気: 寅 at 立春, advancing one month per 節気.
/// - Year pillars are selected by 立春: before 立春 the effective year is the previous calendar year.
/// </summary>
public sealed class RikujinCalendar : IRikujinCalendar
{
    /// <summary>
    /// Every term name the master can carry must appear here. GetSolarTerm indexes it directly, so
    /// an unknown name throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> TermNameToId = new(StringComparer.Ordinal)
    {
        { "冬至", "dongzhi" },
        { "小寒", "xiaohan" },
        { "大寒", "dahan" },
        { "立春", "lichun" },
        { "雨水", "yushui" },
        { "啓蟄", "jingzhe" },
        { "春分", "chunfen" },
        { "清明", "qingming" },
        { "穀雨", "guyu" },
        { "立夏", "lixia" },
        { "小満", "xiaoman" },
        { "芒種", "mangzhong" },
        { "夏至", "xiazhi" },
        { "小暑", "xiaoshu" },
        { "大暑", "dashu" },
        { "立秋", "liqiu" },
        { "処暑", "chushu" },
        { "白露", "bailu" },
        { "秋分", "qiufen" },
        { "寒露", "hanlu" },
        { "霜降", "shuangjiang" },
        { "立冬", "lidong" },
        { "小雪", "xiaoxue" },
        { "大雪", "daxue" },
    };

    // Sequential month seed: at 立春 the calendar month becomes 寅, advancing 1 month per 節気.
    private static readonly Dictionary<string, (Branch Branch, int ganAdvance)> SetsuToMonth = new(StringComparer.Ordinal)
    {
        { "立春", (Branch.Tora, 1) },
        { "啓蟄", (Branch.U, 2) },
        { "清明", (Branch.Tatsu, 3) },
        { "立夏", (Branch.Mi, 4) },
        { "芒種", (Branch.Uma, 5) },
        { "小暑", (Branch.Hitsuji, 6) },
        { "立秋", (Branch.Saru, 7) },
        { "白露", (Branch.Tori, 8) },
        { "寒露", (Branch.Inu, 9) },
        { "立冬", (Branch.I, 10) },
        { "大雪", (Branch.Ne, 11) },
        { "小寒", (Branch.Ushi, 12) },
    };

    private readonly IReadOnlyList<SolarTerm24Row> _allTerms;
    private readonly IReadOnlyList<SolarTerm24Row> _chukiTerms;
    private readonly IReadOnlyList<SolarTerm24Row> _setsuTerms;
    private readonly GetsushoTable _getsusho;

    public RikujinCalendar(string solarTermCsvPath, string getsushoCsvPath)
    {
        _allTerms = SolarTerm24Loader.Load(solarTermCsvPath);
        // Sorting here matters because FindPreviousOrEqual stops at the first later onset.
        // _allTerms keeps its loaded order, so scans over it assume the master is already ordered
        // by onset.
        _chukiTerms = _allTerms.Where(t => t.IsChuki).OrderBy(t => t.OnsetJst).ToList();
        _setsuTerms = _allTerms.Where(t => t.IsSetsu).OrderBy(t => t.OnsetJst).ToList();
        _getsusho = new GetsushoTable(getsushoCsvPath);
    }

    public FourPillars GetFourPillars(DateTime momentJst, DayBoundaryMode dayBoundary)
    {
        var (dayPillarDate, hourPillarDate) = ResolveDayDates(momentJst, dayBoundary);

        var dayPillar = DayPillarOf(dayPillarDate);
        var hourPillarDay = DayPillarOf(hourPillarDate);
        var hourPillarBaseStem = hourPillarDay.Stem;

        var hourBranchIndex = HourBranchIndex(momentJst.TimeOfDay);
        // The hour stem starts from twice the base day stem mod 5 and adds the hour branch. For
        // example, day stem index 0 at 午 (branch 6) gives stem 6, while day stem index 7 gives
        // 7%5*2+6 = 10, which wraps to 0.
        var hourStemIndex = Mod((int)hourPillarBaseStem % 5 * 2 + hourBranchIndex, 10);
        var hourPillar = new GanZhi((Stem)hourStemIndex, (Branch)hourBranchIndex);
        // Example: effective year 2024 gives Mod(2020, 60) = 40.
        var yearPillar = GanZhiExtensions.GanZhiFromSexagenaryIndex(Mod(ResolveEffectiveYear(momentJst) - 4, 60));

        // Month and year use the raw moment, so the day boundary mode never shifts them.
        var currentTerm = FindPreviousSetsuOrThrow(momentJst);
        var (monthBranch, ganAdvance) = SetsuToMonth[currentTerm.TermNameJa];
        // The month stem is yearStem%5*2 + 2 at 寅 and rises by one per later month. For example,
        // year stem index 0 at 小寒 (advance 12) gives 0 + 2 + 11 = 13, which is stem 3. The 大雪 and
        // 小寒 months keep the stem of the effective year that began at the preceding 立春.
        var monthStemIndex = Mod((int)yearPillar.Stem % 5 * 2 + 2 + ganAdvance - 1, 10);
        var monthPillar = new GanZhi((Stem)monthStemIndex, monthBranch);
        return new FourPillars(yearPillar, monthPillar, dayPillar, hourPillar);
    }

    /// <summary>
    /// Resolves the current solar term (the latest onset at or before <paramref name="momentJst"/>) and the next one.
    /// </summary>
    public SolarTermInfo GetSolarTerm(DateTime momentJst)
    {
        var current = FindPreviousOrEqual(_allTerms, momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is before the solar-term-24 master range.");
        // The next term is the first onset strictly after the moment, so a moment exactly on an
        // onset reports that term as current.
        var nextTerm = _allTerms.FirstOrDefault(t => t.OnsetJst > momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is after the solar-term-24 master range.");

        return new SolarTermInfo(
            TermNameToId[current.TermNameJa],
            current.TermNameJa,
            current.OnsetJst,
            TermNameToId[nextTerm.TermNameJa],
            nextTerm.TermNameJa,
            nextTerm.OnsetJst);
    }

    public (Getsusho Getsusho, Branch Branch) GetGetsusho(DateTime momentJst, YuejiangBoundary boundary)
    {
        // In 節 mode, the month branch of the latest 節 is mapped through BranchRelations.LiuHe and
        // the row is found by that branch. Any other boundary reads the row named by the latest
        // 中気.
        if (boundary == YuejiangBoundary.Setsu)
        {
            var setsu = FindPreviousSetsuOrThrow(momentJst);
            var startBranch = SetsuToMonth[setsu.TermNameJa].Branch;
            var branch = BranchRelations.LiuHe(startBranch);
            var getsushoRow = _getsusho.ByBranch(branch);

            return (getsushoRow.Getsusho, getsushoRow.Branch);
        }

        var previousChuki = FindPreviousOrEqual(_chukiTerms, momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is before the chuki master range.");
        var row = _getsusho.ByStartTermName(previousChuki.TermNameJa);
        return (row.Getsusho, row.Branch);
    }

    private SolarTerm24Row FindPreviousSetsuOrThrow(DateTime momentJst) =>
        FindPreviousOrEqual(_setsuTerms, momentJst)
            ?? throw new ArgumentOutOfRangeException(nameof(momentJst), "Date is before the setsu master range.");

    /// <summary>
    /// The effective year: the calendar year from that year's 立春 onward, otherwise the previous year.
    /// </summary>
    private int ResolveEffectiveYear(DateTime momentJst)
    {
        // Matches by calendar year, so a January moment is compared with the 立春 of that same year.
        // For example, if the 2024 立春 onset is later than the moment, the result is 2023.
        var lichun = _allTerms.FirstOrDefault(t => t.Year == momentJst.Year && t.TermNameJa == "立春")
            ?? throw new InvalidOperationException($"立春 is missing for {momentJst.Year} in the solar-term-24 master.");

        return momentJst >= lichun.OnsetJst ? momentJst.Year : momentJst.Year - 1;
    }

    /// <summary>Effective year, switching at 立春.</summary>
    public int GetEffectiveYear(DateTime momentJst) => ResolveEffectiveYear(momentJst);

    private static SolarTerm24Row? FindPreviousOrEqual(IReadOnlyList<SolarTerm24Row> terms, DateTime momentJst)
    {
        SolarTerm24Row? selected = null;
        foreach (var row in terms)
        {
            // Returns null when the list is empty or its first onset is after the moment.
            if (row.OnsetJst > momentJst) break;
            selected = row;
        }

        return selected;
    }

    private static (DateTime DayPillarDate, DateTime HourPillarDate) ResolveDayDates(DateTime momentJst, DayBoundaryMode mode)
    {
        var date = momentJst.Date;

        // From 23:00 LateZiNextDay moves both day and hour pillars to the next date, ZiSplit only the
        // hour pillar; 00:00–22:59 use the standard date for both.
        if (momentJst.Hour >= 23)
        {
            // Any mode other than these two keeps the standard date for both pillars even after
            // 23:00.
            return mode switch
            {
                DayBoundaryMode.LateZiNextDay => (date.AddDays(1), date.AddDays(1)),
                DayBoundaryMode.ZiSplit => (date, date.AddDays(1)),
                _ => (date, date),
            };
        }

        return (date, date);
    }

    /// <summary>
    /// Day pillar from the Julian day number: <c>(JDN + 49) mod 60</c> is the sexagenary index.
    /// </summary>
    private static GanZhi DayPillarOf(DateTime dateOnly)
    {
        var julianDayNumber = JulianDayNumber(dateOnly.Year, dateOnly.Month, dateOnly.Day);
        // The outer Mod keeps the index in 0–59. Example: 2000-01-01 has JDN 2451545, and (2451545
        // + 49) mod 60 = 54.
        return GanZhiExtensions.GanZhiFromSexagenaryIndex(Mod((int)((julianDayNumber + 49) % 60), 60));
    }

    private static int HourBranchIndex(TimeSpan timeOfDay)
    {
        // Shifting by one hour makes each branch cover two hours starting at an odd hour. For
        // example, 23:30 gives floor(24.5/2) = 12, wrapped to 0, 00:59 gives 0, and 01:00 gives 1.
        return Mod((int)Math.Floor((timeOfDay.TotalHours + 1) / 2.0), 12);
    }

    private static long JulianDayNumber(int year, int month, int day)
    {
        // a is 1 for January and February, which moves them to the end of the previous counting
        // year so months are numbered from March. All steps use integer division.
        var a = (14 - month) / 12;
        var y = year + 4800 - a;
        var m = month + 12 * a - 3;

        return day + ((153L * m + 2) / 5) + 365L * y + (y / 4) - (y / 100) + (y / 400) - 32045;
    }

    /// <summary>
    /// Unlike %, this gives a result in 0..divisor-1 for negative values. For example, Mod(-3, 10)
    /// = 7.
    /// </summary>
    private static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;
}
