/*
 * Tests of the Core part (001) on the shipped master CSVs, which Core's project copies to the
 * output's data/ folder. The calendar, calculator, analyzer and narrator are built the way
 * App.ConfigureServices builds them. Expected values are worked out by hand from the traditional
 * rules; the comments show the working.
 */
using RikujinPro.Core.Domain;
using RikujinPro.Core.Services;
using RikujinPro.Rulesets;
using Xunit;

namespace RikujinPro.Tests;

/// <summary>Chart, 月将, 年命 and 立式 jobs of Core, plus the rules and error paths they rest on.</summary>
public sealed class CoreTests
{
    private static readonly string SolarCsv = DataPath("solar_term_24.csv");
    private static readonly string GetsushoCsv = DataPath("getsusho.csv");
    private static readonly string KijinCsv = DataPath("kijin.csv");
    private static readonly DateTime Moment = new(2026, 9, 1, 2, 12, 0);

    private readonly RikujinCalendar _calendar = new(SolarCsv, GetsushoCsv);
    private readonly RikujinChartCalculator _calculator;
    private readonly RikujinAnalyzer _analyzer;

    public CoreTests()
    {
        _calculator = new RikujinChartCalculator(_calendar, KijinCsv);
        _analyzer = new RikujinAnalyzer(_calendar);
    }

    private static string DataPath(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    private static string K(GanZhi g) => g.Stem.ToKanji() + g.Branch.ToKanji();

    [Fact]
    public void StandardChart_Of_2026_09_01_0212()
    {
        var chart = _calculator.Calculate(Moment, RikujinProfilePresets.Standard);

        // 2026 is 丙午 (after 立春); 立秋 08-07 → 申 month, 丙 year → 寅 month 庚寅 → 申 month 丙申;
        // 2000-01-01 is 戊午 (index 54) and 9740 days later gives index 14 = 戊寅; 02:12 is 丑, 戊 day → 癸丑.
        Assert.Equal("丙午 丙申 戊寅 癸丑", string.Join(" ", new[] { chart.Pillars.Year, chart.Pillars.Month, chart.Pillars.Day, chart.Pillars.Hour }.Select(K)));
        // Latest 中気 is 処暑 (08-23) → 太乙 巳; 巳 over 占時 丑 turns the plate by 4.
        Assert.Equal(("処暑", Getsusho.Taiotsu, Branch.Mi, Branch.Ushi, 4),
            (chart.SolarTerm.TermName, chart.Getsusho, chart.GetsushoBranch, chart.SenJi, chart.Offset));

        // 戊 lodges at 巳. Lessons: 酉/巳, 丑/酉, 午/寅 (day branch), 戌/午. The calculator judges lesson 1
        // against its lodging branch 巳 (火), which overcomes 酉 (金): the only 下剋上.
        // 夜 (酉〜寅), 旧法 戊 → night 貴人 未, which sits over earth 卯 → 順布: 卯貴人 辰螣蛇 巳朱雀 午六合
        // 未勾陳 申青龍 酉天空 戌白虎 亥太常 子玄武 丑太陰 寅天后 (by earth position).
        Assert.Equal((Branch.Mi, Branch.Hitsuji, DayNight.Night, true, false),
            (chart.KiguBranch, chart.KijinBranch, chart.DayNight, chart.IsKijinJunpu, chart.IsFubi));
        Assert.Equal(
            "酉/巳 Sujaku LowerKillsUpper, 丑/酉 Tenku None, 午/寅 Tengo None, 戌/午 Rikugo None",
            string.Join(", ", chart.ShiKa.Select(r => $"{r.Upper.ToKanji()}/{r.Lower.ToKanji()} {r.Tenshou} {r.Koku}")));

        // Single 賊 → 賊剋法 (重審課): 初伝 酉, then +4 each: 丑, 巳 (從革 金局).
        Assert.Equal(Somon.Zokkoku, chart.Somon);
        Assert.Equal("juushin", chart.Katai.Value);
        Assert.Equal("四課中、下剋上（賊）が酉の1つだけのため、賊剋法（重審課）で発用します。", chart.SomonReason);
        // 戊寅 is in the 甲戌 decade: 戌甲 亥乙 子丙 丑丁 寅戊 卯己 辰庚 巳辛 午壬 未癸, 申酉 void.
        // 六親 from 戊 (土): 酉金 = 子孫, 丑土 = 兄弟, 巳火 = 父母.
        Assert.Equal(
            "酉 Sujaku Shison - void, 丑 Tenku Kyodai 丁, 巳 Taion Fubo 辛",
            string.Join(", ", chart.SanDen.Select(r =>
                $"{r.Branch.ToKanji()} {r.Tenshou} {r.Rokushin} {r.Tonkan?.ToKanji() ?? "-"}{(r.IsKuBo ? " void" : "")}")));
        Assert.Equal([Branch.Saru, Branch.Tori], chart.KuBo);
        // Day branch 寅 (寅午戌): 駅馬 申, 桃花 卯, 華蓋 戌, 劫殺 亥.
        Assert.Equal("kubou申 kubou酉 ekiba申 touka卯 kagai戌 gousatsu亥",
            string.Join(" ", chart.Shinsatsu.Select(h => h.Id + h.Branch.ToKanji())));
    }

    [Theory]
    // At 09-01 the latest 節 (立秋, 申 → 六合 巳) gives 太乙, as the latest 中気 (処暑) does in StandardChart.
    [InlineData("2026-09-01 02:12", true, Getsusho.Taiotsu, Branch.Mi)]
    // Between 立秋 (08-07) and 処暑 (08-23): 中気 still 大暑 → 勝光 午, 節 立秋 → 太乙 巳.
    [InlineData("2026-08-15 02:12", false, Getsusho.Shoko, Branch.Uma)]
    [InlineData("2026-08-15 02:12", true, Getsusho.Taiotsu, Branch.Mi)]
    public void Getsusho_FollowsTheProfileBoundary(string moment, bool setsu, Getsusho expected, Branch expectedBranch)
    {
        var profile = setsu ? RikujinProfilePresets.Setsu : RikujinProfilePresets.Standard;
        var chart = _calculator.Calculate(DateTime.Parse(moment), profile);

        Assert.Equal((expected, expectedBranch), (chart.Getsusho, chart.GetsushoBranch));
    }

    [Fact]
    public void BirthDate_GivesNenmeiAndKounen()
    {
        var chart = _calculator.Calculate(Moment, RikujinProfilePresets.Standard);
        var birth = new DateOnly(1990, 1, 20);

        var none = _analyzer.Analyze(chart, RikujinProfilePresets.Standard);
        var male = _analyzer.Analyze(chart, RikujinProfilePresets.Standard, birth, isMale: true);
        var female = _analyzer.Analyze(chart, RikujinProfilePresets.Standard, birth, isMale: false);

        Assert.Null(none.Nenmei);
        Assert.Equal(["juushin"], none.KataiIds);
        // Born before the 1990 立春 → year 己巳 → 年命 巳; 数え 2026 − 1989 + 1 = 38.
        // 行年: male from 寅 forward 37 → 卯; female from 申 backward 37 → 未.
        Assert.Equal(new NenmeiInfo(Branch.Mi, Branch.U, 38), male.Nenmei);
        Assert.Equal(new NenmeiInfo(Branch.Mi, Branch.Hitsuji, 38), female.Nenmei);
    }

    [Fact]
    public void Narrator_ExplainsTheSixRisshikiSteps()
    {
        var chart = _calculator.Calculate(Moment, RikujinProfilePresets.Standard);

        var steps = new RisshikiNarrator().Explain(chart);

        Assert.Equal(
            ["月将の決定", "天地盤の作成（月将加時）", "十干寄宮と四課の立式", "貴人・十二天将の配布", "宗門判定（三伝の導出方法）", "三伝の確定"],
            steps.Select(s => s.Title));
        Assert.Equal([1, 2, 3, 4, 5, 6], steps.Select(s => s.Order));
        Assert.Contains("月将は太乙（巳）と定まります", steps[0].Detail);
        Assert.Contains("=4（12支中）", steps[1].Detail);
        Assert.Contains("第1課＝上酉/下巳、第2課＝上丑/下酉、第3課＝上午/下寅、第4課＝上戌/下午", steps[2].Detail);
        Assert.Contains("貴人は未に乗ります。貴人の地盤位置から順布", steps[3].Detail);
        Assert.Equal(chart.SomonReason, steps[4].Detail);
        Assert.Equal("初伝は酉（旬空）。 中伝は丑。 末伝は巳。", steps[5].Detail);
    }

    [Theory]
    // No 1898 立春 row to set the year.
    [InlineData("1898-06-01 12:00", typeof(InvalidOperationException))]
    // Before the first 節 (1899 小寒).
    [InlineData("1899-01-02 12:00", typeof(ArgumentOutOfRangeException))]
    // After the last term (2101 冬至): no next term.
    [InlineData("2101-12-31 12:00", typeof(ArgumentOutOfRangeException))]
    public void MomentOutsideTheTable_Throws(string moment, Type expected)
    {
        Assert.Throws(expected, () => _calculator.Calculate(DateTime.Parse(moment), RikujinProfilePresets.Standard));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void MissingMasterFile_ThrowsFileNotFound(int missingIndex)
    {
        var paths = new[] { SolarCsv, GetsushoCsv, KijinCsv };
        paths[missingIndex] = Path.Combine(AppContext.BaseDirectory, "data", "missing.csv");

        var ex = Assert.Throws<FileNotFoundException>(() =>
            new RikujinChartCalculator(new RikujinCalendar(paths[0], paths[1]), paths[2]));
        Assert.Equal(paths[missingIndex], ex.FileName);
    }

    [Theory]
    // 2024 立春 at 17:27 (17:26:49): year 癸卯 → 甲辰, month 乙丑 → 丙寅; 中気 still 大寒 → 子.
    [InlineData("2024-02-04 17:26", "癸卯", "乙丑", Getsusho.Jingo)]
    [InlineData("2024-02-04 17:27", "甲辰", "丙寅", Getsusho.Jingo)]
    // 2026 春分 at 23:46 (23:45:36): the general moves from 登明 亥 to 河魁 戌; month stays 辛卯.
    [InlineData("2026-03-20 23:45", "丙午", "辛卯", Getsusho.Tomei)]
    [InlineData("2026-03-20 23:46", "丙午", "辛卯", Getsusho.Kakai)]
    public void TermOnsets_SwitchYearMonthAndGetsusho(string moment, string year, string month, Getsusho getsusho)
    {
        var at = DateTime.Parse(moment);

        var pillars = _calendar.GetFourPillars(at, DayBoundaryMode.Midnight);

        Assert.Equal((year, month, getsusho), (K(pillars.Year), K(pillars.Month), _calendar.GetGetsusho(at, YuejiangBoundary.Chuki).Getsusho));
    }

    [Theory]
    // 戊 day: 旧法 昼 丑 / 夜 未, 新法 swapped. 卯〜申 is day.
    [InlineData(Branch.Tora, KijinMethod.Kyuho, DayNight.Night, Branch.Hitsuji)]
    [InlineData(Branch.U, KijinMethod.Kyuho, DayNight.Day, Branch.Ushi)]
    [InlineData(Branch.Saru, KijinMethod.Shinpo, DayNight.Day, Branch.Hitsuji)]
    [InlineData(Branch.Tori, KijinMethod.Shinpo, DayNight.Night, Branch.Ushi)]
    public void Kijin_FollowsHourAndMethod(Branch senJi, KijinMethod method, DayNight dayNight, Branch kijin)
    {
        var chart = _calculator.Calculate(Moment, RikujinProfilePresets.Standard with { Kijin = method }, senJi);

        Assert.Equal((dayNight, kijin), (chart.DayNight, chart.KijinBranch));
    }

    [Fact]
    public void Fukugin_ChainsByPunishment()
    {
        // 占時 巳 under 月将 巳: offset 0. 戊 (土) and its lodging 巳 (火) do not overcome each other,
        // so a yang day takes 巳 (自任課); 巳 刑 申, 申 刑 寅.
        var chart = _calculator.Calculate(Moment, RikujinProfilePresets.Standard, Branch.Mi);

        Assert.Equal((0, Somon.Fukugin, "fukugin"), (chart.Offset, chart.Somon, chart.Katai.Value));
        Assert.Equal([Branch.Mi, Branch.Saru, Branch.Tora], chart.SanDen.Select(r => r.Branch));
    }

    [Fact]
    public void TwoZokuRows_LeaveTheKokuRowsOutOfHiyou()
    {
        // 2026-08-15 is 辛酉; 月将 勝光 午 over 丑 turns the plate by 5. 辛 lodges at 戌. Lessons: 卯/戌 and
        // 申/卯 (剋), 寅/酉 and 未/寅 (賊). Only the two 賊 compete; of those only 未 matches 辛's 陰 → 比用課.
        var chart = _calculator.Calculate(new DateTime(2026, 8, 15, 2, 12, 0), RikujinProfilePresets.Standard);

        Assert.Equal((Somon.Hiyo, "hiyou"), (chart.Somon, chart.Katai.Value));
        Assert.Equal([Branch.Hitsuji, Branch.Ne, Branch.Mi], chart.SanDen.Select(r => r.Branch));
    }
}
